/*
 * Runs the city screen end to end: each case starts a GameSession for its own account, may seed
 * that account's server state before login, drives the client by clicking scene paths or tapping
 * building objects, then polls with Until until the server state and the scene show the expected
 * result. City logs in past the guide and closes the two entry popups. Tapped, Tap and Press wait
 * until a building or button is ready before acting, because views set up their handlers a frame
 * or more after they appear. Build reads, and BuildAt seeds, one entry of the builds array by its
 * plot id.
 */
using System;
using System.Linq;
using SimpleJson;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    /// The city: its entry popups, tapping buildings and plots, building, collecting, upgrading and the main mission.
    public class CityTests
    {
        /// <summary>
        /// Read once, when the class is first used, so every case that seeds timestamps through
        /// BuildAt shares the same reference second. Seeding "end" as Now - 1 makes a build already
        /// due when the client loads it; Now + 600 leaves ten minutes to run.
        /// </summary>
        static readonly long Now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// An account past the guide, in the city with the entry popups closed.
        internal static GameSession City(string account, Action<JsonObject> setUp = null)
        {
            // The setUp callback runs after guideStep and name are set, so a caller can override
            // either one (lb2 replaces the name with its own). A guideStep of 1000 puts the
            // account past the guide.
            GameSession s = new GameSession(account, st => { st["guideStep"] = 1000; st["name"] = "曹操"; if (setUp != null) setUp(st); });
            s.Login();
            // The two popups are closed only after the city controller is current. Clicking
            // earlier could miss them.
            s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.CityHome, "the city");
            s.Click("BroadPanel(Clone)/Container/btnClose");
            s.Click("AdPopupPanel(Clone)/Container/btnClose");
            // Waits until every plot in the server's builds array has a BuildingController on the
            // map. Tapped and Tap can then find any plot id.
            s.Until(() => Object.FindObjectsOfType<BuildingController>().Length == ((JsonArray)s.State["builds"]).Count, "the buildings on the map");
            return s;
        }

        /// The building with that id on the map, or null.
        internal static BuildingController Tapped(int id)
        {
            // Skips controllers whose dataSource is not yet bound, so a half-built map returns
            // null rather than throwing. FirstOrDefault gives null for an id with no controller,
            // which Tap's Until keeps polling on.
            return Object.FindObjectsOfType<BuildingController>().FirstOrDefault(b => b.dataSource != null && b.dataSource.id == id);
        }

        /// <summary>
        /// Taps the building on plot id once its controller exists and reports hasInit. Clicking
        /// before init could reach a controller whose handlers are not yet in place.
        /// </summary>
        internal static void Tap(GameSession s, int id)
        {
            // Tapped is called twice because the first call can be null. Until keeps retrying
            // until both the lookup and the init flag hold.
            s.Until(() => Tapped(id) != null && Tapped(id).hasInit, "building " + id);
            UICamera.Click(Tapped(id).gameObject);
        }

        /// Clicks a button once its view has wired it (in its Start, a frame after it shows).
        internal static void Press(GameSession s, string path)
        {
            // Both conditions are needed: the path must be shown, and at least one UIButton on it
            // must have a listener in onClick. A click on a shown but unwired button would do
            // nothing and the next Until would time out.
            s.Until(() => s.Shows(path) && UnityPlayer.Scene.Find(path).GetComponents<UIButton>().Any(b => b.onClick.Count > 0), path + " wired");
            s.Click(path);
        }

        /// <summary>
        /// Reads the server-side record of plot id from the session's state. First throws if no
        /// entry has that id, so only ids present in the builds array can be asked for.
        /// </summary>
        internal static JsonObject Build(GameSession s, int id)
        {
            return ((JsonArray)s.State["builds"]).Cast<JsonObject>().First(b => Convert.ToInt32(b["id"]) == id);
        }

        /// <summary>
        /// Seeds plot id in the state given to a setUp callback before login: kind, level and state
        /// are written, and "since" becomes Now unless a positive since is passed. "end" is written
        /// only for a non-zero state, so a normal building (state 0) keeps whatever end the entry
        /// already had.
        /// </summary>
        internal static void BuildAt(JsonObject st, int id, int kind, int level, int state, long end, long since = 0)
        {
            JsonObject b = ((JsonArray)st["builds"]).Cast<JsonObject>().First(x => Convert.ToInt32(x["id"]) == id);
            // A since of 0 or less means "now". The harvest case passes Now - 3600 so the shop has
            // an hour of output waiting.
            b["kind"] = kind; b["level"] = level; b["state"] = state; b["since"] = since > 0 ? since : Now;
            if (state != 0) b["end"] = end;
        }

        [Fact]
        public void EnteringTheCityShowsTheHomeNoticeThenTheAd()
        {
            // Uses GameSession directly instead of City, so the entry popups are still open and
            // their order can be checked.
            using (GameSession s = new GameSession("notice", st => st["guideStep"] = 1000))
            {
                s.Login();
                // The notice panel must show its title before the ad is checked. The ad popup is
                // expected to stay hidden until the notice is closed.
                s.Until(() => s.Text("BroadPanel(Clone)/Container/back/view/item/titleleft/name") == "公告", "the notice's title");
                Assert.StartsWith("欢迎主公", s.Text("BroadPanel(Clone)/Container/back/view/item/titleleft/note"));
                Assert.False(s.Shows("AdPopupPanel(Clone)"));
                s.Click("BroadPanel(Clone)/Container/btnClose");
                // Only after the notice closes does an ad entry appear, which shows the two popups
                // open one after the other, not together.
                s.Until(() => s.Shows("AdPopupPanel(Clone)/back/View/Grid/adpopItem(Clone)"), "the ad popup");
            }
        }

        [Fact]
        public void BuildingAShopOnAnEmptyPlotTakesItsCost()
        {
            using (GameSession s = City("builder"))
            {
                // Plot 3 starts empty, so tapping it opens the build list rather than a building
                // menu.
                Tap(s, 3);
                Assert.Equal("商店", s.Text("BuildPanel/Container/Panel View/Panel_list/grid/item_jianzu(Clone)/name_label#1"));
                // The #1 suffix picks the first match of a repeated path. Here that is the first
                // list entry, the shop, with a cost of 300.
                Assert.Equal("300", s.Text("item_jianzu(Clone)/need2_sprite/need2_number#1"));
                s.Click("BuildPanel/Container/Panel View/Panel_list/grid/item_jianzu(Clone)#1");
                // The (long) unboxing casts only succeed because the state's numbers are boxed as
                // long. An int there would throw InvalidCastException instead of failing the
                // assertion.
                s.Until(() => (long)Build(s, 3)["kind"] == 17, "the shop under construction");
                s.Until(() => Tapped(3).dataSource.target == BuildTypes.SHOP && Tapped(3).dataSource.state != Building.State.Normal, "the shop on the map");
                Assert.Equal(1L, Build(s, 3)["state"]);
                // The expected 4700 is the 300 cost taken from the 5000 that other cases find
                // untouched. The top bar's wood label is then awaited to show the same figure.
                Assert.Equal(4700L, s.State["gold"]);
                s.Until(() => s.Text("TopUserInfo/wood") == "4700", "the wood on the top bar");
            }
        }

        [Fact]
        public void TappingAFinishedBuildCollectsIt()
        {
            // Seeds plot 3 as kind 18, level 1, state 1, with its end one second before Now. The
            // client should then see the build as already finished when the map loads.
            using (GameSession s = City("collector", st => BuildAt(st, 3, 18, 1, 1, Now - 1)))
            {
                // Waits for the client to mark the build Completed before tapping. Tapping while
                // it still counts as under way would not collect it.
                s.Until(() => Tapped(3).dataSource.state == Building.State.Completed, "the finished build");
                Tap(s, 3);
                // Collection is confirmed twice: the server's state goes back to 0, and the map's
                // controller returns to Normal.
                s.Until(() => (long)Build(s, 3)["state"] == 0, "the build collected");
                s.Until(() => Tapped(3).dataSource.state == Building.State.Normal, "the sawmill standing");
            }
        }

        [Fact]
        public void BuildingWithTooLittleWoodIsNotSent()
        {
            // Only wood is lowered, to 100, so the first entry of the build list cannot be paid
            // for.
            using (GameSession s = City("poor", st => st["wood"] = 100))
            {
                Tap(s, 4);
                s.Click("BuildPanel/Container/Panel View/Panel_list/grid/item_jianzu(Clone)#1");
                // The shortage is checked right after the click, without Until. The message naming
                // wood is expected in the same step, and the server's plot and wood are expected
                // unchanged.
                Assert.Contains("木材", s.Text("ChangeToShop(Clone)/Label"));
                Assert.Equal(0L, Build(s, 4)["kind"]);
                Assert.Equal(100L, s.State["wood"]);
            }
        }
            [Fact]
        public void TappingAShopWithGoldMadeHarvestsIt()
        {
            // Seeds a finished shop (kind 17, state 0) built an hour before Now, so it has gold to
            // harvest when the map loads.
            using (GameSession s = City("harvester", st => BuildAt(st, 3, 17, 1, 0, 0, Now - 3600)))
            {
                // canBeCrop must be true before the tap, or the tap would open the building menu
                // instead of harvesting.
                s.Until(() => Tapped(3).canBeCrop, "the harvest ready");
                Tap(s, 3);
                // The gold is checked with >= because the amount grows with the seconds passed
                // since the seeded time. The top bar is then compared with whatever the server
                // holds.
                s.Until(() => (long)s.State["gold"] >= 5600, "the gold harvested");
                s.Until(() => s.Text("TopUserInfo/gold") == s.State["gold"].ToString(), "the gold on the top bar");
            }
        }

        [Fact]
        public void StoringABuildingFromItsDetailEmptiesItsPlotAndPuttingItBackRebuildsIt()
        {
            // Seeds a level-3 farm (kind 2) on plot 2. The case then stores it and puts it back on
            // plot 5 to check that the level survives the move.
            using (GameSession s = City("mover", st => BuildAt(st, 2, 2, 3, 0, 0)))
            {
                Tap(s, 2);
                s.Click("BuildingMenu/Grid/Item2");
                s.Until(() => s.Text("BuildingDetail/Container/name_label") == "农田", "the farm's detail");
                // Press is used for the remove button and its confirmation because both belong to
                // views that wire their buttons a frame after showing.
                Press(s, "BuildingDetail/Container/RemoveButton");
                Press(s, "BuildingRemovePanel/need/Button");
                s.Until(() => (long)Build(s, 2)["kind"] == 0, "the plot emptied");
                // The stored building keeps its level in keep_build. This is what lets it return
                // at level 3 later.
                Assert.Equal(3L, ((JsonObject)((JsonArray)s.State["keep_build"])[0])["level"]);
                s.Until(() => Tapped(2).dataSource.isSpace(), "the empty plot on the map");

                Tap(s, 5);
                // Plot 5 is empty, so tapping it opens the build list. The stored farm is expected
                // first in that list, ahead of new buildings.
                s.Until(() => s.Text("item_jianzu(Clone)/name_label#1").StartsWith("农田"), "the stored farm first in the list");
                s.Click("BuildPanel/Container/Panel View/Panel_list/grid/item_jianzu(Clone)#1");
                s.Until(() => (long)Build(s, 5)["kind"] == 2, "the farm put back");
                Assert.Equal(3L, Build(s, 5)["level"]);
                Assert.Empty((JsonArray)s.State["keep_build"]);
                // Putting the stored farm back empties keep_build and leaves the gold at 5000, so
                // placing it costs nothing.
                Assert.Equal(5000L, s.State["gold"]);
            }
        }

        [Fact]
        public void TheBottomBarLeadsToTheShopAndBackToTheCity()
        {
            using (GameSession s = City("traveller"))
            {
                // Each bar button is named by the int value of the ControllerId it opens.
                // Appending (int)ControllerId.Shop builds the path of the shop's button.
                const string Bar = "Container/BottomPanel/BottomBar/buttons/";
                s.Click(Bar + (int)ControllerId.Shop);
                s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.Shop, "the shop");
                // Exactly one button is expected to carry a shown "selected" child. The check
                // covers both the new button being marked and the old one being cleared.
                s.Until(() => s.Shows(Bar + (int)ControllerId.Shop + "/selected") && !s.Shows(Bar + (int)ControllerId.CityHome + "/selected"), "the shop's button marked");
                s.Click(Bar + (int)ControllerId.CityHome);
                // The controller id can change before the city's HomeController exists again, so
                // both are awaited.
                s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.CityHome && Object.FindObjectOfType<HomeController>() != null, "the city again");
                s.Until(() => s.Shows(Bar + (int)ControllerId.CityHome + "/selected"), "the city's button marked");
            }
        }

        [Fact]
        public void TheProfileFromTheTopBarSavesItsNote()
        {
            // Seeds 4321 gold and 7 blue gems, so the profile's values can be told apart from the
            // defaults.
            using (GameSession s = City("writer", st => { st["gold"] = 4321; st["gem_blue"] = 7; }))
            {
                s.Click("TopUserInfo/face");
                s.Until(() => s.Text("PersonalData(Clone)/Container/bg/box1/gold/value") == "4321", "the profile's gold");
                Assert.Equal("7", s.Text("PersonalData(Clone)/Container/bg/box1/gem1/value"));
                Assert.Equal("曹操", s.Text("PersonalData(Clone)/Container/bg/baseInfo/nameLabel"));
                // Type writes straight into the input at that path. The note is saved only when
                // the panel closes, which is why the server is polled after Press on close.
                UnityPlayer.Scene.Type("PersonalData(Clone)/Container/bg/shuoming/Input", "兴复汉室");
                Press(s, "PersonalData(Clone)/Container/title/close");
                s.Until(() => (string)s.State["note"] == "兴复汉室", "the note saved");
            }
        }

        [Fact]
        public void TappingTheBareMapClosesTheBuildingMenu()
        {
            using (GameSession s = City("wanderer"))
            {
                Tap(s, 2);
                // The menu title shows the building's name and level. A fresh account's plot 2 is
                // a level-1 farm.
                Assert.Equal("农田 (Lv.1)", s.Text("BuildingMenu/title"));
                s.Click("Map Root(Clone)/BackgroundLayer");
                // The menu is gone only when its title is hidden and the building is no longer
                // selected. Both are awaited together.
                s.Until(() => !s.Shows("BuildingMenu/title") && !Tapped(2).isSelected, "the menu closed");
            }
        }

        [Fact]
        public void TheBagFromTheMenuButtonUsesAGoldPack()
        {
            // Two gold packs (goldPk) in the bag. Using one should add gold and leave one behind.
            using (GameSession s = City("opener", st => st["items"] = new JsonObject { { "goldPk", 2 } }))
            {
                s.Click("Container/BtnPanel/MenuButton");
                s.Until(() => s.Text("BagItem(Clone)/ItemName") == "招财符" && s.Text("BagItem(Clone)/NumLabel") == "2", "the pack in the bag");
                s.Click("BagItem(Clone)/btn");
                // The quantity picker starts at 1. It is awaited so that confirming uses exactly
                // one pack.
                s.Until(() => s.Text("QuantityChoose(Clone)/Container/quantity/Label") == "1", "the quantity");
                Press(s, "QuantityChoose(Clone)/Container/btnPut");
                // 6000 is 1000 above the 5000 untouched elsewhere, so one pack gives 1000 gold.
                // The shortage-of-gold case relies on the same amount.
                s.Until(() => (long)s.State["gold"] == 6000, "the gold given");
                Assert.Equal(1L, ((JsonObject)s.State["items"])["goldPk"]);
                s.Until(() => s.Text("TopUserInfo/gold") == "6000", "the gold on the top bar");
            }
        }

        [Fact]
        public void OpeningTwoOfThreePieceBoxesGivesTheirFragments()
        {
            // Three piece boxes (genSpRPk) are held. Two are opened to check that the picker caps
            // the count at what is held.
            using (GameSession s = City("boxes", st => st["items"] = new JsonObject { { "genSpRPk", 3 } }))
            {
                s.Click("Container/BtnPanel/MenuButton");
                s.Until(() => s.Text("BagItem(Clone)/ItemName") == "蓝将碎片宝箱", "the box in the bag");
                s.Click("BagItem(Clone)/btn");
                // btn4 is pressed with Press because the picker wires its buttons late. The count
                // it sets is expected to stop at the 3 held.
                Press(s, "QuantityChoose(Clone)/Container/quantity/btn4");
                Assert.Equal("3", s.Text("QuantityChoose(Clone)/Container/quantity/Label"));  // no more than held
                // After Press has waited for the picker's wiring, a plain Click on btn2 is enough,
                // and it sets the count to 2.
                s.Click("QuantityChoose(Clone)/Container/quantity/btn2");
                Assert.Equal("2", s.Text("QuantityChoose(Clone)/Container/quantity/Label"));
                Press(s, "QuantityChoose(Clone)/Container/btnPut");
                s.Until(() => s.Shows("SuccessPanel(Clone)"), "the drops shown");
                // Two boxes give 10 genSp1020 fragments and leave 1 of the 3 boxes.
                Assert.Equal(10L, ((JsonObject)s.State["items"])["genSp1020"]);
                Assert.Equal(1L, ((JsonObject)s.State["items"])["genSpRPk"]);
            }
        }

        [Fact]
        public void RegisteringA17GAccountBindsItAndItsGiftIsFetchedOnce()
        {
            // A bindState of 199 leads to the register-and-bind form. The SDK case uses 200 and
            // binds without a form.
            using (GameSession s = City("bind17", st => st["bindState"] = 199))
            {
                s.Click("cityUIPanel(Clone)/buttons/4Btn17G");
                Assert.Equal("注册并绑定17G账号", s.Text("17LibaoPanel(Clone)/Container/btn/Label"));
                s.Tap("17LibaoPanel(Clone)/Container/btn");
                s.Until(() => s.Shows("17Zhuce(Clone)/Container/lbMain/Input"), "the form");
                UnityPlayer.Scene.Type("17Zhuce(Clone)/Container/lbMain/Input", "liubei17");
                UnityPlayer.Scene.Type("17Zhuce(Clone)/Container/lbPassword/Input", "abc123");
                // The second password differs from the first on purpose. The mismatch is expected
                // to show at once, with no server round trip (no Until before the assertion).
                UnityPlayer.Scene.Type("17Zhuce(Clone)/Container/lbPassword2/Input", "abc124");
                s.Tap("17Zhuce(Clone)/Container/btn");
                Assert.Equal("两次输入密码不一致!", s.Text("17Zhuce(Clone)/Container/False4/Label"));
                UnityPlayer.Scene.Type("17Zhuce(Clone)/Container/lbPassword2/Input", "abc123");
                // Gives another account the name liubei17, so the server refuses it as already
                // registered.
                s.Server.Edit("other", st => st["acc17G"] = "liubei17");
                s.Click("17Zhuce(Clone)/Container/btn");
                s.Until(() => s.Shows("17Zhuce(Clone)/Container/False4/Label") && s.Text("17Zhuce(Clone)/Container/False4/Label") == "该账号已被注册", "the refusal");
                UnityPlayer.Scene.Type("17Zhuce(Clone)/Container/lbMain/Input", "liubei18");
                s.Click("17Zhuce(Clone)/Container/btn");
                s.Until(() => s.Shows("17Bangding(Clone)/Container/btn/Label") && s.Text("17Bangding(Clone)/Container/btn/Label") == "确 定", "the bind done");
                // After the successful bind, bindState becomes 211 and acc17G holds the new name.
                Assert.Equal(211L, s.State["bindState"]);
                Assert.Equal("liubei18", s.State["acc17G"]);
                Press(s, "17Bangding(Clone)/Container/btn");
                s.Until(() => !s.Shows("17Bangding(Clone)/Container/btn"), "the panel closed");
                // Opening the 17G button again now offers the gift instead of the form.
                s.Click("cityUIPanel(Clone)/buttons/4Btn17G");
                s.Until(() => s.Shows("17Bangding(Clone)/Container/btn/Label") && s.Text("17Bangding(Clone)/Container/btn/Label") == "领取奖励", "the gift");
                Press(s, "17Bangding(Clone)/Container/btn");
                // Fetching the gift sets gems to 488 and bindState to 0. Equals is used because
                // the values are compared as boxed longs.
                s.Until(() => s.State["gem"].Equals(488L) && s.State["bindState"].Equals(0L), "the gift fetched");
                // After the gift is fetched, the 17G button leaves the city, so the gift cannot be
                // fetched twice.
                s.Until(() => !s.Shows("cityUIPanel(Clone)/buttons/4Btn17G"), "the 17G button gone");
            }
        }

        [Fact]
        public void TheSdkBindsTheSignedInAccountTo17G()
        {
            // bindState 200 makes the first tap bind through the SDK. acc17G is expected to become
            // the session's own account name, sdk17.
            using (GameSession s = City("sdk17", st => st["bindState"] = 200))
            {
                s.Click("cityUIPanel(Clone)/buttons/4Btn17G");
                s.Tap("17LibaoPanel(Clone)/Container/btn");
                s.Until(() => s.Shows("17Bangding(Clone)/Container/Sprite/Label"), "the bind done");
                // The panel can show before the server has the new state, so bindState is polled
                // separately from the panel.
                s.Until(() => s.State["bindState"].Equals(211L), "the bind synced");
                Assert.Equal("sdk17", s.State["acc17G"]);
            }
        }

        [Fact]
        public void UpgradingTheMainCityFromItsMenuStartsTheUpgrade()
        {
            using (GameSession s = City("upgrader"))
            {
                Tap(s, 1);
                Assert.Equal("主城 (Lv.1)", s.Text("BuildingMenu/title"));
                // Item3 is the upgrade entry, and its label shows the 2000 gold that the upgrade
                // takes.
                Assert.Equal("2000", s.Text("BuildingMenu/Grid/Item3/gold"));
                s.Click("BuildingMenu/Grid/Item3");
                Assert.Equal("Lv.2", s.Text("BuildingUpgradePanel/bg/name_label/name_number2"));
                Press(s, "BuildingUpgradePanel/need/Button");
                // Upgrade state is 2 (construction is 1). 3000 gold is left, which is 5000 minus
                // the 2000 cost.
                s.Until(() => (long)Build(s, 1)["state"] == 2, "the upgrade on the server");
                Assert.Equal(3000L, s.State["gold"]);
                s.Until(() => Tapped(1).dataSource.state != Building.State.Normal, "the upgrade on the map");
            }
        }

        [Fact]
        public void UpgradingAboveTheMainCityIsRefusedWithTheServersReason()
        {
            using (GameSession s = City("tooHigh"))
            {
                // Plot 2's level-1 farm cannot be raised above the level-1 main city. The server
                // refuses, and the message shows its reason.
                Tap(s, 2);
                s.Click("BuildingMenu/Grid/Item3");
                Press(s, "BuildingUpgradePanel/need/Button");
                s.Until(() => s.Shows("MessageBox(Clone)/Text") && s.Text("MessageBox(Clone)/Text") == "请先升级主城", "the refusal");
                // The refusal leaves the plot's state and the gold unchanged.
                Assert.Equal(0L, Build(s, 2)["state"]);
                Assert.Equal(5000L, s.State["gold"]);
            }
        }

        [Fact]
        public void FinishingAnUpgradeWithGemsRaisesTheLevel()
        {
            // Seeds the farm on plot 2 in the middle of an upgrade (state 2) that ends ten minutes
            // after Now, so finishing it costs gems.
            using (GameSession s = City("hasty", st => BuildAt(st, 2, 2, 1, 2, Now + 600)))
            {
                Tap(s, 2);
                s.Click("BuildingMenu/Grid/Item4");
                // The confirm text carries markup, so only the part "10[-]元宝" is matched, not the
                // whole label.
                Assert.Contains("10[-]元宝", s.Text("ConfirmBox(Clone)/Label"));
                s.Click("ConfirmBox(Clone)/Button_true");
                s.Until(() => (long)Build(s, 2)["level"] == 2, "the level raised");
                // 10 gems are taken, so 190 are left from the 200 the account starts with here.
                Assert.Equal(190L, s.State["gem"]);
                s.Until(() => Tapped(2).dataSource.level == 2 && Tapped(2).dataSource.state == Building.State.Normal, "the farm at level 2");
            }
        }

        [Fact]
        public void CancellingABuildGivesTheCostBackAndEmptiesThePlot()
        {
            // Seeds a shop under construction on plot 3 with ten minutes left, so the menu offers
            // cancelling.
            using (GameSession s = City("canceller", st => BuildAt(st, 3, 17, 1, 1, Now + 600)))
            {
                Tap(s, 3);
                s.Click("BuildingMenu/Grid/Item1");
                Press(s, "BuildingCancelConfirm/Button");
                s.Until(() => (long)Build(s, 3)["kind"] == 0, "the plot emptied");
                // 5300 is 5000 plus the shop's 300 cost given back in full.
                Assert.Equal(5300L, s.State["gold"]);
                s.Until(() => Tapped(3).dataSource.state == Building.State.Normal && Tapped(3).dataSource.isSpace(), "the empty plot on the map");
            }
        }

        [Fact]
        public void HiringAFarmerFromTheMainCityCostsGems()
        {
            // 300 gems are enough for a farmer priced at 250. The label "2/5" shows two farmers
            // out of five before the purchase.
            using (GameSession s = City("employer", st => st["gem"] = 300))
            {
                Tap(s, 1);
                Assert.Equal("2/5", s.Text("BuildingMenu/Grid/Item5/value"));
                s.Click("BuildingMenu/Grid/Item5");
                s.Until(() => s.Text("BuyFarmer/Sprite/Sprite2/Label") == "250", "the price");
                Press(s, "BuyFarmer/Button");
                s.Until(() => (long)s.State["farmer"] == 3, "the third farmer");
                // 300 - 250 = 50 gems left after the third farmer.
                Assert.Equal(50L, s.State["gem"]);
            }
        }

        [Fact]
        public void TheDoneMainMissionIsClaimedFromTheMissionButton()
        {
            // A finished shop on plot 3 completes the first main mission ("建造商店") before login, so
            // its prize can be claimed at once.
            using (GameSession s = City("achiever", st => BuildAt(st, 3, 17, 1, 0, 0)))
            {
                s.Click("cityUIPanel(Clone)/buttons/3BtnMission");
                s.Until(() => s.Text("MissionPanel(Clone)/Container/title") == "建造商店", "the mission's title");
                s.Click("MissionPanel(Clone)/Container/btnPrize");
                s.Until(() => (long)s.State["mission"] == 1, "the next mission");
                // The prize brings the gold from 5000 to 5500. The client's next mission name is
                // awaited separately from the server's mission index.
                Assert.Equal(5500L, s.State["gold"]);
                s.Until(() => Player.instance().mainMission.name == "建造伐木场", "the next mission on the client");
            }
        }

        [Fact]
        public void UpgradingAtOnceForGemsRaisesTheLevelAndTakesTheCost()
        {
            using (GameSession s = City("instant"))
            {
                Tap(s, 1);
                s.Click("BuildingMenu/Grid/Item3");
                Press(s, "BuildingUpgradePanel/need/fastBtn");
                // The fast-upgrade dialog shows the gem price (Sprite2, 10) and the gems held
                // (Sprite1, 200).
                s.Until(() => s.Text("tankuang_FastUpgrade(Clone)/Sprite/Sprite2/Label") == "10", "the gem price");
                Assert.Equal("200", s.Text("tankuang_FastUpgrade(Clone)/Sprite/Sprite1/Label"));
                Press(s, "tankuang_FastUpgrade(Clone)/Button");
                s.Until(() => (long)Build(s, 1)["level"] == 2, "the level raised");
                Assert.Equal(190L, s.State["gem"]);
                // An instant upgrade takes the 10 gems and also the 2000 gold cost, leaving 190
                // and 3000.
                Assert.Equal(3000L, s.State["gold"]);
                s.Until(() => Tapped(1).dataSource.level == 2 && s.Text("TopUserInfo/gem") == "190", "the main city at level 2");
            }
        }

        /// <summary>
        /// Named Input, so inside this class it hides UnityEngine.Input. Find must return a node at
        /// that path, or GetComponent is called on null.
        /// </summary>
        static UIInput Input(string path) { return UnityPlayer.Scene.Find(path).GetComponent<UIInput>(); }

        [Fact]
        public void RenamingWithACardUsesOneCard()
        {
            // Two rename cards (chgName). A successful rename should use one of them.
            using (GameSession s = City("renamer", st => st["items"] = new JsonObject { { "chgName", 2 } }))
            {
                s.Click("Container/BtnPanel/MenuButton");
                s.Until(() => s.Text("BagItem(Clone)/NumLabel") == "2", "the card in the bag");
                Assert.Equal("改名卡", s.Text("BagItem(Clone)/ItemName"));
                s.Click("BagItem(Clone)/btn");
                // The panel fills the input with a random name. Typing only after that value is
                // present keeps the random name from landing after the typed one.
                s.Until(() => s.Shows("ChangeName(Clone)/inputer") && Input("ChangeName(Clone)/inputer").value.Length > 0, "the random name");
                UnityPlayer.Scene.Type("ChangeName(Clone)/inputer", "孙仲谋");
                Press(s, "ChangeName(Clone)/btnOk");
                s.Until(() => (string)s.State["name"] == "孙仲谋", "the new name");
                Assert.Equal(1L, ((JsonObject)s.State["items"])["chgName"]);
                // The success message and the bag's new count of 1 are awaited together, since
                // both follow the same server reply.
                s.Until(() => s.Text("MessageBox(Clone)/Text") == "角色名修改成功" && s.Text("BagItem(Clone)/NumLabel") == "1", "the card used");
                s.Until(() => Player.instance().name == "孙仲谋", "the name on the client");
            }
        }

        [Fact]
        public void RenamingToAnotherPlayersNameIsRefused()
        {
            using (GameSession s = City("renamer2", st => st["items"] = new JsonObject { { "chgName", 1 } }))
            {
                // Another account takes 刘玄德 first, so the server refuses that name for this one.
                s.Server.Edit("other", st => st["name"] = "刘玄德");
                s.Click("Container/BtnPanel/MenuButton");
                s.Click("BagItem(Clone)/btn");
                s.Until(() => s.Shows("ChangeName(Clone)/inputer") && Input("ChangeName(Clone)/inputer").value.Length > 0, "the random name");
                UnityPlayer.Scene.Type("ChangeName(Clone)/inputer", "刘玄德");
                Press(s, "ChangeName(Clone)/btnOk");
                s.Until(() => s.Shows("MessageBox(Clone)/Text") && s.Text("MessageBox(Clone)/Text") == "该名称已被使用", "the refusal");
                Assert.Equal("曹操", (string)s.State["name"]);
                // The refusal leaves the name as 曹操 and the card unused.
                Assert.Equal(1L, ((JsonObject)s.State["items"])["chgName"]);
            }
        }

        [Fact]
        public void UpgradingAtOnceWithTooFewGemsShowsTheNextTopUpReward()
        {
            // Only 5 gems, below the 10 that an instant upgrade costs.
            using (GameSession s = City("shortOfGems", st => st["gem"] = 5))
            {
                Tap(s, 1);
                s.Click("BuildingMenu/Grid/Item3");
                Press(s, "BuildingUpgradePanel/need/fastBtn");
                s.Until(() => s.Text("tankuang_FastUpgrade(Clone)/Sprite/Sprite1/Label") == "5", "the gems held");
                Press(s, "tankuang_FastUpgrade(Clone)/Button");
                // Lacking gems opens the gem tips, which name the next top-up reward and repeat
                // the 10-gem cost. The level and the gems stay unchanged.
                s.Until(() => s.Text("GemTips(Clone)/Container/LibaoItem/title/name") == "再充值 6 元,即可获得", "the next top-up reward");
                Assert.Equal("10", s.Text("GemTips(Clone)/Container/back_title/numBack/cost/num"));
                Assert.Equal(1L, Build(s, 1)["level"]);
                Assert.Equal(5L, s.State["gem"]);
                // The top-up button leads to the shop controller.
                Press(s, "GemTips(Clone)/Container/back_title/ChongBtn");
                s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.Shop, "the shop");
            }
        }

        [Fact]
        public void AnotherPlayersHeadInTheChatShowsTheirProfile()
        {
            using (GameSession s = City("reader"))
            {
                // Creates a second account, zf, with its own name, level and note, so the profile
                // can be checked against known values.
                s.Server.Edit("zf", st => { st["guideStep"] = 1000; st["name"] = "张飞"; st["level"] = 7; st["note"] = "燕人张翼德"; });
                long zf = (long)s.Server.State("zf")["pid"];
                // Puts a single chat message from zf into the shared state. The client receives it
                // through its chat polling or push.
                s.Server.EditShared(sh => sh["chats"] = new JsonArray {
                    new JsonObject { { "id", 1 }, { "type", 3 }, { "sender", zf }, { "content", "俺也一样" }, { "add_time", 1 } } });
                // The icon is clicked only once a UIEventListener is attached, because a click
                // before that would have no handler.
                s.Until(() => s.Shows("Chat/ChatWidget/icon") && UnityPlayer.Scene.Find("Chat/ChatWidget/icon").GetComponents<UIEventListener>().Length > 0, "the chat icon");
                s.Click("Chat/ChatWidget/icon");
                // Waits for the chat entry whose model is zf's pid and whose head image has a
                // listener. Entries of other senders are skipped.
                s.Until(() => Object.FindObjectsOfType<ChatOtherItem>().Any(i => i.model != null && i.model.pid == zf && i.transform.Find("otherItem/GeneralHead") != null
                    && i.transform.Find("otherItem/GeneralHead").GetComponents<UIEventListener>().Length > 0), "zf's message");
                UICamera.Click(Object.FindObjectsOfType<ChatOtherItem>().First(i => i.model != null && i.model.pid == zf).transform.Find("otherItem/GeneralHead").gameObject);
                s.Until(() => s.Shows("UserDetailChat(Clone)/contentSprite/content/nickname") && s.Text("UserDetailChat(Clone)/contentSprite/content/nickname") == "张飞", "the profile");
                Assert.Equal("Lv.7", s.Text("UserDetailChat(Clone)/contentSprite/content/level"));
                Assert.Equal("燕人张翼德", s.Text("UserDetailChat(Clone)/contentSprite/content/desc/Label"));
            }
        }

        [Fact]
        public void TheBagOpenedOnItsRedPacketTabOpensOnItemsTheNextTime()
        {
            using (GameSession s = City("bagger", st => st["items"] = new JsonObject { { "goldPk", 1 } }))
            {
                // as the chat's "send a red packet" and the guide open it
                BagPanel.tab_on_start = BagPanel.TabId.HongBao;
                s.Click("Container/BtnPanel/MenuButton");
                s.Until(() => s.Shows("BagPanel(Clone)/Container/contents/hongbaoBar") && !s.Shows("BagPanel(Clone)/Container/contents/propBar"), "the red-packet tab");
                Press(s, "BagPanel(Clone)/Container/btnClose");
                // The bag must be closed before it is opened again. Otherwise the second click
                // could act on the panel that is still open.
                s.Until(() => !s.Shows("BagPanel(Clone)/Container/contents/hongbaoBar"), "the bag closed");
                s.Click("Container/BtnPanel/MenuButton");
                s.Until(() => s.Shows("BagPanel(Clone)/Container/contents/propBar") && s.Text("BagItem(Clone)/ItemName") == "招财符", "the items tab");
            }
        }

        [Fact]
        public void AStageMissionLeadsToItsChapterNotTheLatest()
        {
            using (GameSession s = City("goer", st => {
                // The fb and story entries open chapter two while stage 3 stays unwon, so the
                // mission's chapter (one) differs from the latest one open.
                st["mission"] = 3;  // stage 3 not won: chapter one's mission is not done, though chapter two is open
                st["battle"] = new JsonObject { { "fb", new JsonObject { { "1", 3 }, { "2", 3 }, { "4", 3 } } }, { "story", new JsonObject { { "11", 1 }, { "12", 1 }, { "21", 1 } } } }; }))
            {
                // FbPanel.ChapterToShow is static and is set on the way to the stage. The finally
                // block resets it to -1 so later cases start from the latest chapter.
                try
                {
                    s.Click("cityUIPanel(Clone)/buttons/3BtnMission");
                    s.Until(() => s.Text("MissionPanel(Clone)/Container/title") == "平定黄巾", "the stage mission");
                    Press(s, "MissionPanel(Clone)/Container/btn");
                    // The chapter title is checked only once the panel reports its data ready.
                    // Earlier, the title could still show a default chapter.
                    s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.Fb && FbPanel.instance != null && FbPanel.instance.isInfoReady
                        && s.Shows("Panel/title/text") && s.Text("Panel/title/text") == "第一章 黄巾之乱", "chapter one");
                    Assert.Equal("1.涿郡初战", s.Text("fbMissionNode(Clone)/name#1"));
                }
                finally { FbPanel.ChapterToShow = -1; }
            }
        }

        [Fact]
        public void UpgradingAtOnceWithTooLittleGoldBuysAGoldPackAndUsesIt()
        {
            // 1000 gold is less than the 2000 upgrade cost, so the instant upgrade offers to buy a
            // gold pack first.
            using (GameSession s = City("shortOfGold", st => st["gold"] = 1000))
            {
                Tap(s, 1);
                s.Click("BuildingMenu/Grid/Item3");
                Press(s, "BuildingUpgradePanel/need/fastBtn");
                s.Until(() => s.Text("tankuang_FastUpgrade(Clone)/Sprite/Sprite1/Label") == "200", "the gems held");
                Press(s, "tankuang_FastUpgrade(Clone)/Button");
                // The whole label, colour markup included, is compared right after the click.
                Assert.Equal("[78523a][ab3e3e]金币[-]不足,是否购买[ab3e3e]招财符[-]", s.Text("ChangeToShop(Clone)/Label"));
                s.Click("ChangeToShop(Clone)/Button_true");
                s.Until(() => s.Text("ShopBuyTankuang(Clone)/Container/need/type/needNum") == "20", "the pack's price");
                s.Click("ShopBuyTankuang(Clone)/Container/btnPut");
                // Buying costs 20 gems (200 - 20 = 180), and using the pack adds 1000 gold. The
                // upgrade itself is not made, so the level stays 1.
                s.Until(() => (long)s.State["gold"] == 2000, "the pack bought and used");
                Assert.Equal(180L, s.State["gem"]);
                Assert.Equal(0L, ((JsonObject)s.State["items"])["goldPk"]);
                Assert.Equal(1L, Build(s, 1)["level"]);
            }
        }

        [Fact]
        public void AClanRedPacketSentShowsOnTheBannerWhoseButtonOpensTheClansPackets()
        {
            // Uses GameSession directly because the sending flow later opens its own popups. Each
            // of them, the entry popups included, is closed in the loop further down.
            using (GameSession s = new GameSession("lb", st => { st["guideStep"] = 1000; st["name"] = "刘备"; st["clan_id"] = 50; st["ClanAdmin"] = 1; }))
            {
                long lb = (long)s.State["pid"];
                s.Server.EditShared(sh =>
                {
                    // The account leads clan 50 with no applications or invitations, so the packet
                    // it sends belongs to that clan.
                    sh["clans"] = Clan(lb, new JsonArray(), new JsonArray());
                    // The "red" entry is keyed by the sender's pid as a string. It gives the
                    // account one packet in its bag, worth 20 (red_val), which the banner later
                    // reports.
                    sh["red"] = new JsonObject { { lb.ToString(), new JsonObject { { "bag", new JsonArray { new JsonObject { { "type", 1 }, { "pur_id", 3 }, { "cnt", 30 },
                        { "total", 30 }, { "dayMax", 30 }, { "dayLeft", 30 }, { "pur_note", "648元宝" }, { "content", "刘备的红包" }, { "red_val", 20 }, { "per_add", 5 } } } } } } };
                });
                s.OpenSecondBar("3");
                s.Until(() => Object.FindObjectsOfType<ClanHongBaoList>().Length == 1, "the packet list");
                // The list's object name is read from the scene rather than written out, and its
                // paths are built from that name.
                string panel = Object.FindObjectsOfType<ClanHongBaoList>()[0].name + "/";
                Press(s, panel + "Container/bottomButtons/Button_Public");
                Press(s, "ClanHongBaoGiveItem(Clone)/btnGive");
                s.Until(() => Object.FindObjectsOfType<HongbMPrize>().Length == 1, "the sent prize");
                Press(s, "HongbMPrize(Clone)/Container/btn");
                // These four popups are expected to be open at this point. Closing them clears the
                // screen so the banner can be checked.
                foreach (string popup in new[] { "ClanHongBaoGivePanel", "GrabHongBaoPanel", "BroadPanel", "AdPopupPanel" })
                    s.Click(popup + "(Clone)/Container/btnClose");
                s.Until(() => s.Shows("Broadcast/bar/qiang"), "the banner's button");
                // The banner's text combines the clan's name, the sender's name and red_val 20
                // from the seeded packet.
                Assert.Equal("[ffd74c]桃园[-]军团的[ffd74c]刘备[-]发放红包啦，价值[ffd74c]20[-]礼金，已被万人敬仰。", s.Text("Broadcast/bar/text"));
                s.Click("Broadcast/bar/qiang");
                s.Until(() => Object.FindObjectsOfType<ClanHongBaoPanel>().Length == 1, "the clan's packets");
            }
        }

        /// Clan 50, 桃园, of the leader alone, with the applications and invitations given.
        static JsonArray Clan(long leader, JsonArray asks, JsonArray invites)
        {
            // A single clan: id 50, named 桃园, led by leader, who is also its only member. The asks
            // and invites arrays are passed through as given.
            return new JsonArray { new JsonObject { { "id", 50 }, { "name", "桃园" }, { "desc", "" }, { "leader", leader }, { "vices", new JsonArray() },
                { "members", new JsonArray { leader } }, { "asks", asks }, { "invites", invites }, { "add_time", 0 } } };
        }

        /// A second account on the server, 张飞, with no clan; his pid.
        static long WithZhangFei(GameSession s)
        {
            // Edit on another account name gives the server a second account. Its pid is then read
            // back from that account's state.
            s.Server.Edit("zf", st => st["name"] = "张飞");
            return (long)s.Server.State("zf")["pid"];
        }

        static void Broadcast(GameSession s, long sender, int clan, string pname, int flag)
        {
            // Pushes an onBroadcast message to this session's account. The flag selects the kind
            // of broadcast (the case below uses 22 for a top-up and 21 for a packet); red_val 10
            // and the clan name 桃园 are fixed.
            s.Server.Push(s.Account, "onBroadcast", new JsonObject { { "flag", flag }, { "sender", sender }, { "clan_id", clan }, { "pname", pname }, { "cname", "桃园" }, { "red_val", 10 } });
        }

        [Fact]
        public void TheBannersButtonActsOnTheBroadcastShownAndTellsARefusedInviteOrApplication()
        {
            using (GameSession s = City("lb2", st => { st["name"] = "刘备"; st["clan_id"] = 50; st["ClanAdmin"] = 1; }))
            {
                long lb = (long)s.State["pid"], zf = WithZhangFei(s);
                // Clan 50 already has an invitation for zf. Acting on zf's top-up banner should
                // therefore be refused.
                s.Server.EditShared(sh => sh["clans"] = Clan(lb, new JsonArray(), new JsonArray { new JsonObject { { "id", 1 }, { "pid", zf } } }));
                // 张飞's top-up (an invite for a clan's leader), then, while it runs, a packet of 刘备's own
                Broadcast(s, zf, 0, "张飞", 22);
                s.Until(() => s.Shows("Broadcast/bar/qiang"), "the banner's button");
                Broadcast(s, lb, 50, "刘备", 21);
                // The second broadcast waits in the queue while the first is shown. A Count of 1
                // confirms it did not replace the first.
                s.Until(() => BroadcastTop.instance.Broadcast.Count == 1, "the second broadcast queued");
                Assert.Equal("[ffd74c]张飞[-]充值获得大量红包，价值[ffd74c]10[-]礼金，赶快拉他入会。", s.Text("Broadcast/bar/text"));
                // The banner's button acts on the broadcast now shown (zf's top-up), not the one
                // queued behind it.
                s.Click("Broadcast/bar/qiang");
                s.Until(() => s.Shows("MessageBox(Clone)/Text"), "the answer");
                Assert.Equal("已经邀请过该玩家", s.Text("MessageBox(Clone)/Text"));
            }
            // one without a clan applies from a packet's banner to a clan that has his application already
            using (GameSession s = City("gy"))
            {
                long gy = (long)s.State["pid"], zf = WithZhangFei(s);
                // zf now leads clan 50, and its asks already hold gy's application, so applying
                // again from zf's packet banner is refused.
                s.Server.EditShared(sh => sh["clans"] = Clan(zf, new JsonArray { new JsonObject { { "id", 1 }, { "pid", gy }, { "desc", "" } } }, new JsonArray()));
                Broadcast(s, zf, 50, "张飞", 21);
                s.Click("Broadcast/bar/qiang");
                s.Until(() => s.Shows("MessageBox(Clone)/Text"), "the answer");
                Assert.Equal("已经申请过该军团", s.Text("MessageBox(Clone)/Text"));
            }
        }

        [Fact]
        public void BuyingTheCityWallFromItsMenuTakesGemsAndShowsItsTimeLeft()
        {
            using (GameSession s = City("wall"))
            {
                // Plot 6 holds the city wall. Item0 is the buy entry, which is offered only while
                // the wall is not bought.
                Tap(s, 6);
                s.Click("BuildingMenu/Grid/Item0");
                Assert.Equal("200", s.Text("BuildingChengqiang/Sprite/Sprite1/Label"));
                Press(s, "BuildingChengqiang/Button");
                // After the purchase the gem count drops to 100 and the wall's expiry time is more
                // than 10000. Both are awaited because the server and the map update apart.
                s.Until(() => (long)s.State["gem"] == 100 && Tapped(6).dataSource.getExpireTime() > 10000, "the wall bought");
                Tap(s, 6);
                s.Until(() => s.Shows("BuildingMenu/Grid/Item2") && !s.Shows("BuildingMenu/Grid/Item0"), "the wall's menu without the buy button");
                s.Click("BuildingMenu/Grid/Item2");
                Assert.Equal("Lv1", s.Text("ChengqiangDetail/Label/num"));
                // Only the start of the time-left text is matched. The seconds go on counting down
                // while the case runs.
                Assert.StartsWith("2小时59分", s.Text("ChengqiangDetail/back/time"));
            }
        }
    }
}
