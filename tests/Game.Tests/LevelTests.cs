// Jobs of issue 19: the level rises as the server adds exp (here the main mission "升级主城", whose prize holds 200
// exp), and the game reacts: new plots and the unlock notices in the city, the map of a new level, the top bar and
// the profile, the level-5 and level-15 tips of the action queue. And the seed's slips: the sawmill mission's wood,
// the chapter mission, the historic events' unlock tour.
using System.Linq;
using SimpleJson;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    public class LevelTests
    {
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
    }
}
