/*
 * Two sign-in paths are tested. A fresh account signs in, sees the server name, enters, and lands
 * in the new-player guide. An account seeded with guideStep 1000, gold and exp logs straight into
 * the city with no guide, and its top bar shows the seeded gold and exp.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LoginTests
    {
        [Fact]
        public void NewAccountSignsInPicksTheServerAndBeginsTheGuide()
        {
            using (GameSession s = new GameSession("newbie"))
            {
                s.SignIn();
                Assert.Equal("桃园结义", s.Text("Server/sever/Label"));
                s.Enter();
                s.Until(() => Object.FindObjectOfType<NewPlayerGuider>() != null, "the new-player guide");
                Assert.False(Player.instance().HasOverGuide);
                Assert.NotNull(s.State);
            }
        }

        [Fact]
        public void AccountPastTheGuideEntersTheCity()
        {
            // guideStep 1000 puts the account past the guide, which is why the test below finds no
            // NewPlayerGuider.
            using (GameSession s = new GameSession("veteran", st => { st["guideStep"] = 1000; st["gold"] = 1234; st["exp"] = 90; }))
            {
                s.Login();
                s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.CityHome, "the city");
                s.Until(() => s.Shows("TopUserInfo/gold"), "the top bar");
                Assert.Equal("1234", s.Text("TopUserInfo/gold"));
                // With 90 exp against the 100 that level needs, the bar's value is 90 / 100 = 0.9;
                // the 0.001 margin absorbs float error.
                s.Until(() => System.Math.Abs(UnityPlayer.Scene.Find("TopUserInfo/exp").GetComponent<UIProgressBar>().value - 0.9f) < 0.001f, "the exp bar at 90 / 100");
                Assert.Null(Object.FindObjectOfType<NewPlayerGuider>());
                Assert.Equal(1234, Player.instance().gold);
            }
        }
    }
}
