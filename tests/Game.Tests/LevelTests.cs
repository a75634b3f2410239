// Jobs of the level: it rises as the server adds exp (here the main mission "升级主城", whose prize holds 200
// exp), and the game reacts: new plots and the unlock notices in the city, the map of a new level, the top bar and
// the profile, the level-5 and level-15 tips of the action queue. And the seed's slips: the sawmill mission's wood,
// the chapter mission, the historic events' unlock tour; and the helper girl's tips on the main screen.
using System.Collections.Generic;
using System.Linq;
using SimpleJson;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    public class LevelTests
    {
        /// In the city at that level and exp, with the home at level 2: the main mission "升级主城" done.
        static GameSession City(string account, int level, int exp, System.Action<JsonObject> setUp = null)
        {
            return CityTests.City(account, st => { st["level"] = level; st["exp"] = exp; st["mission"] = 2; CityTests.BuildAt(st, 1, 1, 2, 0, 0); if (setUp != null) setUp(st); });
        }

        /// Claims the mission's prize and closes the mission box once the next mission shows.
        static void ClaimTheMission(GameSession s)
        {
            s.Click("cityUIPanel(Clone)/buttons/3BtnMission");
            s.Until(() => s.Text("MissionPanel(Clone)/Container/title") == "升级主城", "the mission");
            CityTests.Press(s, "MissionPanel(Clone)/Container/btnPrize");
            s.Until(() => s.Text("MissionPanel(Clone)/Container/title") == "平定黄巾", "the next mission");
            s.Click("MissionPanel(Clone)/Container/btnClose");
        }

        [Fact]
        public void LevelTwoGivesThePlotThatIsThenBuiltOn()
        {
            using (GameSession s = City("riser", 1, 90))
            {
                ClaimTheMission(s);
                s.Until(() => (long)s.State["level"] == 2, "level 2");
                // the level's plot (location 6) joins the builds empty, and the open city places it
                JsonObject plot = CityTests.Build(s, 7);
                Assert.Equal(0L, plot["kind"]);
                Assert.Equal(6L, plot["location"]);
                s.Until(() => CityTests.Tapped(7) != null, "the new plot on the map");
                // the unlock notices: the barracks that level 2 allows, then the plot
                s.Until(() => s.Shows("UnlockPanel(Clone)/Container/title") && s.Text("UnlockPanel(Clone)/Container/title") == "新建筑解锁", "the building notice");
                Assert.Equal("兵营", s.Text("UnlockPanel(Clone)/Container/buildings/Grid/Grid(Clone)/label"));
                CityTests.Press(s, "UnlockPanel(Clone)/Container/btn");
                s.Until(() => s.Shows("UnlockPanel(Clone)/Container/title") && s.Text("UnlockPanel(Clone)/Container/title") == "空地解锁", "the plot notice");
                Assert.Equal("空地 X1", s.Text("UnlockPanel(Clone)/Container/buildings/Grid/Grid(Clone)/label"));
                CityTests.Press(s, "UnlockPanel(Clone)/Container/btn");
                s.Until(() => !s.Shows("UnlockPanel(Clone)"), "the notices closed");
                CityTests.Tap(s, 7);
                s.Until(() => Object.FindObjectsOfType<UILabel>().Any(l => l.name == "name_label" && l.text == "兵营" && l.gameObject.activeInHierarchy), "the barracks in the list");
                UICamera.Click(Object.FindObjectsOfType<UILabel>().First(l => l.name == "name_label" && l.text == "兵营" && l.gameObject.activeInHierarchy).transform.parent.gameObject);
                s.Until(() => (long)CityTests.Build(s, 7)["kind"] == 3, "the barracks under construction");
            }
        }

        [Fact]
        public void TwoLevelsAtOnceReachTheNewMapShownOnTheTopBarAndProfile()
        {
            using (GameSession s = City("mapper", 8, 4400))
            {
                Assert.Equal("1_HomeField_Bg_Down", Object.FindObjectOfType<HomeController>().transform.parent.Find("BackgroundLayer/BottomMap").GetComponent<UI2DSprite>().sprite2D.name);
                ClaimTheMission(s);
                // 4600 exp passes level 9 (3600) and level 10 (4500); level 10 moves the city to map 2, with its plot
                s.Until(() => s.Text("TopUserInfo/level") == "Lv.10", "the top bar's level");
                Assert.Equal("2", (string)s.State["mapId"]);
                s.Until(() => CityTests.Tapped(7) != null, "level 10's plot");
                s.Until(() => Object.FindObjectOfType<HomeController>().transform.parent.Find("BackgroundLayer/BottomMap").GetComponent<UI2DSprite>().sprite2D.name == "2_HomeField_Bg_Down", "the new map", 15);
                s.Click("TopUserInfo/face");
                s.Until(() => s.Shows("PersonalData(Clone)/Container/bg/baseInfo/face/guoli"), "the profile");
                Assert.Equal("Lv.10", s.Text("PersonalData(Clone)/Container/bg/baseInfo/face/guoli"));
                Assert.Equal("100 / 1000", s.Text("PersonalData(Clone)/Container/bg/baseInfo/exp/expBg/value"));
            }
        }

        /// Taps what the guide's cursor rests on: the button itself where the guide leaves its tap to it, and the cursor's border.
        static void TapGuided(GameSession s, string path, bool press = true)
        {
            s.Until(() => { GuideCursor c = Object.FindObjectOfType<GuideCursor>();
                return c != null && !c.isMoving && s.Shows(path) && c.GetComponent<TweenTransform>().to == UnityPlayer.Scene.Find(path).transform; }, "the cursor on " + path);
            if (press) s.Click(path);
            s.Click("GuiderPanel(Clone)/cursor/border");
        }

        /// The guide girl's line on screen (empty while none shows).
        internal static string Dialog(GameSession s)
        {
            return s.Shows("GuiderPanel(Clone)/StoryDialog(Clone)/dialogBg/text") ? s.Text("GuiderPanel(Clone)/StoryDialog(Clone)/dialogBg/text") : "";
        }

        [Fact]
        public void LevelFiveTipRecruitsAGeneralFreeAndPutsHimInTheTeam()
        {
            // the team holds no general of the free draw's pool, so the recruit may join it
            using (GameSession s = City("climber", 4, 900, st => { List<object> g = (List<object>)st["generals"]; ((JsonObject)g[0])["gid"] = 1020; ((JsonObject)g[1])["gid"] = 1021; }))
            {
                ClaimTheMission(s);
                s.Until(() => s.Shows("UnlockPanel(Clone)/Container/styleCommon/Label"), "the unlock box");
                Assert.Equal(5L, s.State["level"]);
                Assert.Equal("武将上阵数量增加", s.Text("UnlockPanel(Clone)/Container/styleCommon/Label"));
                s.Click("UnlockPanel(Clone)/Container/btn");
                s.Until(() => Dialog(s).StartsWith("恭喜主公，国力上升至5级"), "the guide girl's tip");
                s.Click("GuiderPanel(Clone)/fullScreenWidget");
                s.Until(() => Shop_Jiuguan.instance != null && Shop_Jiuguan.instance.info_loaded, "the tavern");
                TapGuided(s, "jiuguan/Grid/team1");
                TapGuided(s, "zhaomu_tk(Clone)/Container/Container/normalBtn");
                s.Until(() => ((List<object>)s.State["generals"]).Count == 3, "the free recruit");
                // the card flips, then the cursor points at its close
                TapGuided(s, "GetWuJiangOne(Clone)/GeneralEnlist/Container/title/back/Sprite/btnClose");
                s.Until(() => Dialog(s) == "恭喜主公喜得良将，快去让他上阵吧。", "the line on the new general");
                s.Click("GuiderPanel(Clone)/fullScreenWidget");
                // the queued step: the team button and the free slot, which the guide opens itself, then the recruit's button
                TapGuided(s, "BottomBar/buttons/8", false);
                TapGuided(s, "team/m3", false);
                TapGuided(s, "item_changewujianglist(Clone)/up_button");
                s.Until(() => Dialog(s) == "主公，您现在可以同时使用三个武将了。", "the closing line");
                Assert.Equal(3, ((List<object>)s.State["team"]).Count);
            }
        }

        [Fact]
        public void LevelFifteenPointsToTheTeamThatTakesAFourthGeneral()
        {
            using (GameSession s = City("captain", 14, 10400))
            {
                Assert.Equal(3, Player.instance().teamSize);
                ClaimTheMission(s);
                s.Until(() => (long)s.State["level"] == 15, "level 15");
                s.Until(() => s.Shows("UnlockPanel(Clone)/Container/styleCommon/Label"), "the unlock box");
                Assert.Equal("武将上阵数量增加", s.Text("UnlockPanel(Clone)/Container/styleCommon/Label"));
                CityTests.Press(s, "UnlockPanel(Clone)/Container/btn");
                s.Until(() => s.Shows("GuidePointer(Clone)/Sprite/Label") && s.Text("GuidePointer(Clone)/Sprite/Label") == "可以上阵更多武将了", "the pointer");
                s.Tap("GuidePointer(Clone)");
                s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.Team && TeamView.instance != null && TeamView.instance.isReady, "the team");
                Assert.Equal(4, Player.instance().teamSize);
                Assert.Equal(TeamFaceItem.Style.Add, UnityPlayer.Scene.Find("team/m4").GetComponent<TeamFaceItem>().style);
                Assert.Equal(TeamFaceItem.Style.Disabled, UnityPlayer.Scene.Find("team/m5").GetComponent<TeamFaceItem>().style);
            }
        }

        [Fact]
        public void TheSawmillMissionGivesWoodAndAClearedChapterDoesItsMission()
        {
            using (GameSession s = CityTests.City("quartermaster", st => { st["mission"] = 1; CityTests.BuildAt(st, 3, 18, 1, 0, 0); }))
            {
                s.Click("cityUIPanel(Clone)/buttons/3BtnMission");
                s.Until(() => s.Text("MissionPanel(Clone)/Container/title") == "建造伐木场", "the sawmill mission");
                Assert.Equal("木材", s.Text("MissionPanel(Clone)/Container/PrizeList/DropItem(Clone)/Label"));
                CityTests.Press(s, "MissionPanel(Clone)/Container/btnPrize");
                s.Until(() => (long)s.State["mission"] == 2, "the next mission");
                Assert.Equal(5500L, s.State["wood"]);
            }
            using (GameSession s = CityTests.City("pacifier", st => { st["mission"] = 3;
                st["battle"] = new JsonObject { { "fb", new JsonObject { { "1", 3 }, { "2", 3 }, { "3", 3 }, { "4", 1 } } } }; }))
            {
                s.Click("cityUIPanel(Clone)/buttons/3BtnMission");
                s.Until(() => s.Text("MissionPanel(Clone)/Container/title") == "平定黄巾", "the chapter's mission");
                CityTests.Press(s, "MissionPanel(Clone)/Container/btnPrize");
                s.Until(() => (long)s.State["mission"] == 4, "the mission claimed");
                Assert.Equal(220L, s.State["gem"]);
            }
        }

        [Fact]
        public void UnlockedHistoricEventsAreAnnouncedAndTouredToTheirEvent()
        {
            using (GameSession s = CityTests.City("historian", st => st["battle"] = new JsonObject { { "story", new JsonObject { { "11", 1 } } } }))
            {
                // the city's entry steps, its own unlock check among them, end with the battlefield's pointer
                s.Until(() => s.Shows("GuidePointer(Clone)/Sprite/Label"), "the city's entry steps");
                // what the server sends when the fifteenth stage opens the historic events
                s.Server.Edit(s.Account, st => ((JsonArray)st["unlock"]).Add("Acitvity_Normal"));
                s.Server.Push(s.Account, "onUnlock", new JsonObject { { "type", "Acitvity_Normal" } });
                s.Until(() => Player.instance().isUnlock(Player.LockType.Acitvity_Normal, false), "the unlock");
                s.Click("BottomBar/buttons/2");  // the chapters screen shows pending activity unlocks
                s.Until(() => s.Shows("UnlockPanel(Clone)/Container/styleCommon/Label"), "the unlock box");
                Assert.Equal("史实活动开启", s.Text("UnlockPanel(Clone)/Container/styleCommon/Label"));
                CityTests.Press(s, "UnlockPanel(Clone)/Container/btn");
                s.Until(() => s.Shows("GuiderPanel(Clone)/StoryDialog(Clone)/dialogBg/text"), "the guide girl");
                Assert.Equal("主公，您解锁了史实活动功能，快去看看。", s.Text("GuiderPanel(Clone)/StoryDialog(Clone)/dialogBg/text"));
                s.Click("GuiderPanel(Clone)/fullScreenWidget");
                s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.Activity && ActivityPanel.instance != null && ActivityPanel.instance.isReady, "the events");
                UnityPlayer.Scene.RunFor(1.5f);  // the cursor moves onto the historic event
                s.Click("GuiderPanel(Clone)/fullScreenWidget");
                // the tour opens the event it pointed at
                s.Until(() => Object.FindObjectsOfType<wzMissionItem>().Any(w => System.Convert.ToInt64(w.info["id"]) == 2001), "the event's stage");
                Assert.False(s.Shows("GuiderPanel(Clone)"));
            }
        }
        [Fact]
        public void TheHelperGirlShowsATipAndHidesItAgain()
        {
            using (GameSession s = CityTests.City("listener"))
            {
                s.Until(() => s.Shows("GuidePointer(Clone)/Sprite/Label"), "the city's entry steps");
                Assert.False(s.Shows("GuideGirl/box"));
                s.Click("GuideGirl/icon");
                s.Until(() => s.Shows("GuideGirl/label") && s.Text("GuideGirl/label").Length > 0, "a tip");
                Assert.Contains("[ffd974]", s.Text("GuideGirl/label"));  // one of its tips about the game
                Assert.True(s.Shows("GuideGirl/box"));
                s.Click("GuideGirl/icon");
                s.Until(() => !s.Shows("GuideGirl/box"), "the box to close");
            }
        }
    }
}
