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
    }
}
