/*
 * Each test seeds an account's server state, logs in to the city through City, and drives the
 * game's screens by clicking object paths. It then waits on both the shown labels and the server's
 * saved state. s.State asks the server again on every read, so a wait such as Until(() => Num(...)
 * == 2) polls until the client's request has been saved. Gens and Equips build seed records from
 * (id, second id) pairs, while Gen, Num and Wearer read fields back from the saved state. Rows
 * lists a grid's active rows so a test can pick a row by its label text and click that row's
 * object directly.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJson;
using UnityEngine;
using UnityPlayer;
using Xunit;

namespace Game.Tests
{
    public class GeneralTests
    {
        /// An account past the guide, in the city; setUp edits its state first.
        internal static GameSession City(string account, System.Action<JsonObject> setUp = null)
        {
            // guideStep is set to 1000 before the caller's setUp runs, so a setUp can still change
            // it. GameSession applies the whole lambda with Server.Edit before the scene is built.
            GameSession s = new GameSession(account, st => { st["guideStep"] = 1000; if (setUp != null) setUp(st); });
            s.Login();
            // Login alone returns once the player exists. This also waits for the city controller
            // and for UIMain, so the caller can click the main screen's bars at once.
            s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.CityHome && UIMain.instance != null, "the city");
            return s;
        }

        /// Adds general records (id, seed gid) to the roster.
        internal static void Gens(JsonObject st, params long[] idGid)
        {
            // The seed state must already hold "generals" as a List<object>, and new records go
            // after the ones it has. Values come in pairs: Gens(st, 3, 1003, 4, 1019) adds id 3
            // with gid 1003 and id 4 with gid 1019, both at level 1 with no exp or rank. An odd
            // count makes the last idGid[i + 1] read past the array.
            List<object> gens = (List<object>)st["generals"];
            for (int i = 0; i < idGid.Length; i += 2)
                gens.Add(new JsonObject { { "id", idGid[i] }, { "gid", idGid[i + 1] }, { "level", 1 }, { "exp", 0 }, { "evo", 0 } });
        }

        static JsonObject Gen(GameSession s, long id)
        {
            // Each call reads the server's latest save. It returns null when no record has the id,
            // which the breakdown test uses to check that a general is gone.
            return ((List<object>)s.State["generals"]).Cast<JsonObject>().FirstOrDefault(g => System.Convert.ToInt64(g["id"]) == id);
        }

        /// <summary>
        /// A missing key reads as 0, so a result of 0 can't tell an absent field from a zero one.
        /// </summary>
        static long Num(JsonObject o, string k) { return o.ContainsKey(k) ? System.Convert.ToInt64(o[k]) : 0; }

        [Fact]
        public void TeamScreenShowsTheLineupAndTheFirstMember()
        {
            using (GameSession s = City("team1"))
            {
                // Bottom-bar button 8 opens the team screen, as the wait on teamView below shows.
                s.Click("BottomBar/buttons/8");
                s.Until(() => s.Shows("teamView(Clone)/info/level"), "the team screen");
                // The label text keeps the colour tags, so they are part of the expected value.
                Assert.Equal("[5be100]廖化[-]", s.Text("FrontPanel/info/name"));
                Assert.Equal("1 / 20", s.Text("teamView(Clone)/info/level"));
                Assert.Equal("坚守", s.Text("info/skill/name"));
                s.Until(() => s.Shows("team/m2/border"), "the second face");
                Assert.Empty(Object.FindObjectsOfType<TeamPanel>());  // the equipment slots are no team popups
                // The seed roster fills two slots, so the third slot shows no face.
                Assert.False(s.Shows("team/m3/border"));
                s.Click("team/m2");
                s.Until(() => s.Text("FrontPanel/info/name") == "[5be100]周仓[-]", "the second member");
            }
        }

        [Fact]
        public void PuttingAGeneralInAnEmptySlotSavesTheTeam()
        {
            // Ids 3 and 4 join the two generals the account already has, which leaves the third
            // team slot empty.
            using (GameSession s = City("team2", st => Gens(st, 3, 1003, 4, 1019)))
            {
                s.Click("BottomBar/buttons/8");
                // m3 is that empty third slot, and clicking it opens the list of generals to put
                // in it.
                s.Click("team/m3");
                // the list opens sorted by 战斗力, as its popup says: 小乔 before 裴元绍, whose id comes first
                s.Until(() => Rows(s, "changewujiang_Panel(Clone)/Container/ContentPanel/Grid").Select(r => r.Find("name_label").GetComponent<UILabel>().text)
                    .SequenceEqual(new[] { "[186f09]小乔[-]", "[186f09]裴元绍[-]" }), "the list sorted");
                Assert.Equal("战斗力", s.Text("liebiaoBottom/choose_Popup/Label"));
                s.Click("item_changewujianglist(Clone)/up_button#1");
                s.Until(() => ((List<object>)s.State["team"]).Count == 3, "the saved team");
                // The third team place must now hold id 4, the general the sorted list shows
                // first.
                Assert.Equal(4L, Num((JsonObject)((List<object>)s.State["team"])[2], "id"));
                s.Until(() => s.Shows("team/m3/border") && s.Text("FrontPanel/info/name") == "[5be100]小乔[-]", "the new member shown");
            }
        }

        [Fact]
        public void StrengtheningFeedsPillsAndRaisesTheLevel()
        {
            // Seeds twelve exp pills and no other items.
            using (GameSession s = City("qh", st => st["items"] = new JsonObject { { "genExpPk", 12 } }))
            {
                s.Click("BottomBar/buttons/8");
                s.Click("info/btnQh");
                s.Until(() => s.Text("back/ExpPk/num") == "12", "the pills");
                s.Click("oneBtn");
                // the ten-pill button is off while the one pill is fed
                s.Click("TenBtn");
                // One pill fed brings the first general to level 5, leaving 12 − 1 = 11 pills.
                s.Until(() => s.Text("back/level/num") == "5", "level 5");
                Assert.Equal("11", s.Text("back/ExpPk/num"));
                // The ten-pill button is disabled while a feed is under way, so the test waits
                // until it is enabled again before clicking it.
                s.Until(() => s.Shows("TenBtn") && Scene.Find("TenBtn").GetComponent<UIButton>().isEnabled, "the buttons back");
                s.Click("TenBtn");
                // Ten more pills fed: 11 − 10 leaves 1.
                s.Until(() => s.Text("back/ExpPk/num") == "1", "ten pills fed");
                JsonObject g = Gen(s, 1);
                // Eleven pills at 80 exp each give 880 exp, which the server saves as level 15.
                Assert.Equal(880L, Num(g, "exp"));
                Assert.Equal(15L, Num(g, "level"));
                Assert.Equal(1L, Num((JsonObject)s.State["items"], "genExpPk"));
            }
        }

        [Fact]
        public void AdvancingSpendsSoulsAndGoldAndRaisesTheRank()
        {
            // Seeds 25 green souls and unlocks GeneralMerge, which the advance button needs in
            // this test.
            using (GameSession s = City("evo", st => { st["greenSoulCount"] = 25; st["unlock"] = new JsonArray { "GeneralMerge" }; }))
            {
                s.Click("BottomBar/buttons/8");
                s.Click("info/btnEvo");
                // Before the advance the panel shows 20 as the current value and 30 as the next
                // one; after it, the next value shows 40.
                s.Until(() => s.Shows("back/Container/levelTo/num") && s.Text("back/Container/levelTo/num") == "30", "the next rank");
                Assert.Equal("20", s.Text("back/Container/level/num"));
                Assert.Equal("100%", s.Text("back/wuhun/back/Label"));
                s.Click("back/Container/Button");
                s.Until(() => Num(Gen(s, 1), "evo") == 1, "the new rank");
                // 25 − 15 = 10 souls spent on one rank.
                Assert.Equal(15L, Num(s.State, "greenSoulCount"));
                Assert.Equal(4000L, Num(s.State, "gold"));
                // the panel shows the next rank's needs once, however many refreshes the changes asked for
                s.Until(() => s.Text("back/Container/levelTo/num") == "40", "the rank after");
                // One more second of frames lets any queued refresh run. The need grid must still
                // hold two children, not a second copy of them.
                Scene.RunFor(1);
                Assert.Equal(2, Object.FindObjectOfType<GeneralAdvance>().transform.Find("Container/bottom/needObj/Panel/Grid").childCount);
            }
        }

        [Fact]
        public void RecruitingOnePurpleUsesTheFreeDrawThenGems()
        {
            // Seeds 500 gems; the purple card's first draw is free.
            using (GameSession s = City("enlist1", st => st["gem"] = 500))
            {
                s.Click("BottomBar/buttons/7");
                s.Until(() => Shop_Jiuguan.instance != null && Shop_Jiuguan.instance.info_loaded, "the tavern");
                Assert.Equal("免费招募", s.Text("team3/Sprite/Label"));
                s.Click("jiuguan/Grid/team3");
                s.Click("zhaomu_tk(Clone)/Container/Container/zm1");
                s.Until(() => ((List<object>)s.State["generals"]).Count == 3, "the free recruit");
                // The free draw spends no gems.
                Assert.Equal(500L, Num(s.State, "gem"));
                s.Until(() => s.Shows("GetWuJiangOne(Clone)/GeneralEnlist/Container/labelPanel/soloBorder/name"), "the recruit's card");
                // The tavern reloads its info after a draw, and the card's label then no longer
                // shows the free text.
                s.Until(() => Shop_Jiuguan.instance.info_loaded && s.Text("team3/Sprite/Label") != "免费招募", "the free draw used");
                s.Click("jiuguan/Grid/team3");
                s.Click("zhaomu_tk(Clone)/Container/Container/zm1");
                s.Until(() => ((List<object>)s.State["generals"]).Count == 4, "the paid recruit");
                // 500 − 212 = 288 gems paid for the second single draw.
                Assert.Equal(212L, Num(s.State, "gem"));
            }
        }

        [Fact]
        public void RecruitingTenWithGiftMoneyAddsTenGenerals()
        {
            // Seeds 3000 gift gems, which the ten-draw card team2 spends.
            using (GameSession s = City("enlist10", st => st["gem_blue"] = 3000))
            {
                s.Click("BottomBar/buttons/7");
                s.Until(() => Shop_Jiuguan.instance != null && Shop_Jiuguan.instance.info_loaded, "the tavern");
                s.Click("jiuguan/Grid/team2");
                s.Click("zhaomu_tk(Clone)/Container/Container/zm10");
                // 2 seed generals + 10 recruits = 12.
                s.Until(() => ((List<object>)s.State["generals"]).Count == 12, "ten recruits");
                // 3000 − 500 = 2500 gift gems for ten.
                Assert.Equal(500L, Num(s.State, "gem_blue"));
                // Either of the two result views counts as shown.
                s.Until(() => s.Shows("WujiangTen") || s.Shows("TenGeneral/Container/tenBack"), "the ten shown");
            }
        }

        /// <summary>
        /// Pairs are (id, eid), like Gens. Every item starts at level 1 and worn by no one (gen 0),
        /// and each call returns a new JsonArray.
        /// </summary>
        static JsonArray Equips(params long[] idEid)
        {
            JsonArray a = new JsonArray();
            for (int i = 0; i < idEid.Length; i += 2)
                a.Add(new JsonObject { { "id", idEid[i] }, { "eid", idEid[i + 1] }, { "level", 1 }, { "gen", 0 } });
            return a;
        }

        /// The rows (active children) of a list.
        static List<Transform> Rows(GameSession s, string grid)
        {
            // A grid that isn't shown yields an empty list, so a wait on a row count keeps polling
            // instead of throwing.
            if (!s.Shows(grid)) return new List<Transform>();
            Transform g = Scene.Find(grid).transform;
            List<Transform> rows = new List<Transform>();
            // Checks each row's own activeSelf flag, not whether a parent hides it.
            for (int i = 0; i < g.childCount; i++) if (g.GetChild(i).gameObject.activeSelf) rows.Add(g.GetChild(i));
            return rows;
        }

        static long Wearer(GameSession s, long id)
        {
            // "gen" holds the id of the general wearing the item, 0 when free. First throws when
            // no item has the id.
            return Num(((List<object>)s.State["equips"]).Cast<JsonObject>().First(e => Num(e, "id") == id), "gen");
        }

        [Fact]
        public void WearingAnItemFromTheTeamScreen()
        {
            // Three items: id 1 (eid 1), id 2 (eid 11) and id 3 (eid 2), none worn.
            using (GameSession s = City("wear", st => st["equips"] = Equips(1, 1, 2, 11, 3, 2)))
            {
                s.Click("BottomBar/buttons/8");
                s.Click("equipments/Weapon");
                // Counts only item rows with a non-empty name; two of the three items are weapons.
                // The failure text is built once, so it lists the rows' names as they were when
                // the wait began.
                s.Until(() => Rows(s, "EquipmentSetupPanel(Clone)/Container/ContentPanel/Grid").Count(r => r.name == "EquipmentListItem(Clone)" && r.Find("name").GetComponent<UILabel>().text != "") == 2, "the two weapons " + string.Join(",", Rows(s, "EquipmentSetupPanel(Clone)/Container/ContentPanel/Grid").Select(r => r.name)));
                Transform row = Rows(s, "EquipmentSetupPanel(Clone)/Container/ContentPanel/Grid").First(r => r.name == "EquipmentListItem(Clone)" && r.Find("name").GetComponent<UILabel>().text.Contains("青釭剑"));
                // Every row's button has the same path, so the chosen row's button object is
                // clicked directly.
                UICamera.Click(row.Find("btnSetup").gameObject);
                s.Until(() => Wearer(s, 2) == 1, "the weapon worn");
                // Item 1 stays free after item 2 goes on.
                Assert.Equal(0L, Wearer(s, 1));
                s.Until(() => s.Text("equipments/Weapon/inner_border/name") == "[00ccff]青釭剑[-]", "the weapon shown");
            }
        }

        [Fact]
        public void AutoEquipPutsOnTheBestFreeItemsAndTakingOffReturnsOne()
        {
            using (GameSession s = City("auto", st => st["equips"] = Equips(1, 1, 2, 11, 3, 2)))
            {
                s.Click("BottomBar/buttons/8");
                // The first member's power is 330 before any gear.
                s.Until(() => s.Shows("FrontPanel/info/powerBg/power") && s.Text("FrontPanel/info/powerBg/power") == "330", "the first member");
                s.Click("info/btnAutoChange");
                // Auto-equip puts item 2 on instead of item 1 as the weapon, and item 3 as the
                // armor, all on general 1.
                s.Until(() => Wearer(s, 2) == 1 && Wearer(s, 3) == 1, "the best weapon and the armor worn");
                Assert.Equal(0L, Wearer(s, 1));
                // With that gear the power label reads 420.
                s.Until(() => s.Text("FrontPanel/info/powerBg/power") == "420", "the power with the gear");
                s.Click("equipments/Weapon");
                s.Click("btns/btnTakeOff");
                s.Until(() => Wearer(s, 2) == 0, "the weapon taken off");
                // Taking off the weapon leaves the armor on.
                Assert.Equal(1L, Wearer(s, 3));
            }
        }

        [Fact]
        public void StrengtheningAnItemSpendsGoldAndStones()
        {
            // A single item, id 1, already worn by general 1, plus three eqStoneR.
            using (GameSession s = City("eqadv", st => { JsonArray e = Equips(1, 1); ((JsonObject)e[0])["gen"] = 1; st["equips"] = e; st["items"] = new JsonObject { { "eqStoneR", 3 } }; }))
            {
                s.Click("BottomBar/buttons/8");
                s.Click("equipments/Weapon");
                s.Click("btnStrengthen");
                s.Until(() => s.Shows("back/Container/meGrid/level/Label") && s.Text("back/Container/meGrid/level/Label") == "1", "the item's level");
                // The next-level column shows the attack gain for level 2.
                Assert.Equal("+22", s.Text("nextGrid/atk/num"));
                s.Click("back/Container/Button");
                s.Until(() => Num(((List<object>)s.State["equips"]).Cast<JsonObject>().First(), "level") == 2, "level 2");
                Assert.Equal(4800L, Num(s.State, "gold"));
                // One stone spent: 3 − 1 = 2.
                Assert.Equal(2L, Num((JsonObject)s.State["items"], "eqStoneR"));
                s.Until(() => s.Text("back/Container/meGrid/level/Label") == "2", "the panel refreshed");
            }
        }

        [Fact]
        public void StrengtheningWithoutPillsOffersThePillsInTheShop()
        {
            // The default account has no exp pills.
            using (GameSession s = City("qh0"))
            {
                s.Click("BottomBar/buttons/8");
                s.Click("info/btnQh");
                s.Until(() => s.Text("back/ExpPk/num") == "0", "no pills");
                s.Click("oneBtn");
                // With no pills, the one-pill button opens a shop offer instead of feeding.
                Assert.Equal("[78523a][ab3e3e]经验丹[-]不足,是否购买[ab3e3e]经验丹[-]", s.Text("ChangeToShop(Clone)/Label"));
                // The general's exp stays 0, so nothing was fed.
                Assert.Equal(0L, Num(Gen(s, 1), "exp"));
            }
        }

        [Fact]
        public void RecruitingTenIsRefusedWhenTheRosterHasNoRoom()
        {
            // Two generals and maxGen 5: 2 + 10 = 12 would pass the limit.
            using (GameSession s = City("full", st => { st["gem"] = 3000; st["maxGen"] = 5; }))
            {
                s.Click("BottomBar/buttons/7");
                s.Until(() => Shop_Jiuguan.instance != null && Shop_Jiuguan.instance.info_loaded, "the tavern");
                s.Click("jiuguan/Grid/team3");
                s.Click("zhaomu_tk(Clone)/Container/Container/zm10");
                s.Until(() => s.Shows("ConfirmBox(Clone)/Button_true"), "the roster-full notice");
                // Two seconds of frames give any late request time to reach the server before the
                // state checks.
                Scene.RunFor(2);
                Assert.Equal(2, ((List<object>)s.State["generals"]).Count);
                Assert.Equal(3000L, Num(s.State, "gem"));
                s.Click("ConfirmBox(Clone)/Button_true");
                // Confirming the notice opens the generals screen, which shows the count as 2 of
                // 5.
                s.Until(() => s.Shows("Generals/bottom/wujiang_label") && s.Text("Generals/bottom/wujiang_label") == "武将数: 2 / 5", "the generals");
            }
        }

        [Fact]
        public void BreakingDownAGeneralGivesSouls()
        {
            // 2 + 2 = 4 generals with maxGen 4, so the ten-draw gets the same full-roster notice,
            // and its confirm opens the generals screen.
            using (GameSession s = City("fenjie", st => { st["gem"] = 3000; st["maxGen"] = 4; Gens(st, 3, 1003, 4, 1019); }))
            {
                s.Click("BottomBar/buttons/7");
                s.Until(() => Shop_Jiuguan.instance != null && Shop_Jiuguan.instance.info_loaded, "the tavern");
                s.Click("jiuguan/Grid/team3");
                s.Click("zhaomu_tk(Clone)/Container/Container/zm10");
                s.Click("ConfirmBox(Clone)/Button_true");
                string grid = "Generals/ListViewPanel/Grid";
                s.Until(() => Rows(s, grid).Count(r => r.Find("name_label").GetComponent<UILabel>().text != "") == 4, "the four generals");
                // the button's first sprite (icon_explode) was the prefab's: the first click only sets it
                s.Click("btns/sell_button");
                s.Click("btns/sell_button");
                s.Until(() => s.Shows("fenjie/SellDownBtn"), "the breakdown mode");
                // This row's general is id 3, as the sort test's order shows, and Gen(s, 3) must
                // be null afterwards.
                Transform row = Rows(s, grid).First(r => r.Find("name_label").GetComponent<UILabel>().text.Contains("裴元绍"));
                UICamera.Click(row.gameObject);
                s.Click("fenjie/SellDownBtn");
                s.Until(() => ((List<object>)s.State["generals"]).Count == 3, "the general broken down");
                // The single breakdown leaves the account with 2 green souls.
                Assert.Equal(2L, Num(s.State, "greenSoulCount"));
                Assert.Null(Gen(s, 3));
            }
        }

        [Fact]
        public void TheMemberPortraitOpensTheGeneralsDetails()
        {
            using (GameSession s = City("detail"))
            {
                s.Click("BottomBar/buttons/8");
                s.Until(() => s.Shows("teamView(Clone)/info/level"), "the team screen");
                // The portrait opens the details panel, and the values checked next match the team
                // screen test's.
                s.Click("teamView(Clone)/Container/pic");
                s.Until(() => s.Shows("GeneralDetailPanel(Clone)/Container/List_Panel/soloBorder/name"), "the details");
                Assert.Equal("[5be100]廖化[-]", s.Text("List_Panel/soloBorder/name"));
                Assert.Equal("1 / 20", s.Text("box1/levelBg/level"));
                Assert.Equal("坚守", s.Text("box2/attr/nameBg/name"));
            }
        }
    }
}
