using System;
using System.Linq;
using SimpleJson;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityPlayer;
using Xunit;

namespace Game.Tests
{
    /// The game menu that the main screen's menu button opens: growth guide, generals, profile, mail, settings.
    public class MenuTests
    {
        const string Menu = "CaiDan(Clone)/Container/";

        static void PastGuide(JsonObject st) { st["guideStep"] = 1000; st["name"] = "刘备"; }

        [Fact]
        public void TheMenuOpensTheGrowthGuide()
        {
            using (GameSession s = new GameSession("grower", PastGuide))
            {
                s.OpenMenu();
                s.Click(Menu + "content/btn1");
                s.Until(() => s.Shows("Scroll View0/grid/0/title") && s.Text("Scroll View0/grid/0/title") == "武将上阵", "the tips");
                Assert.Equal(Player.instance().power.ToString(), s.Text("BreeUp(Clone)/Container/mainPanel/bg/Sprite/power"));
                s.Until(() => !s.Shows("CaiDan(Clone)"), "the menu to close");
            }
        }

        [Fact]
        public void TheMenuOpensTheGenerals()
        {
            using (GameSession s = new GameSession("general", PastGuide))
            {
                s.OpenMenu();
                s.Click(Menu + "content/btn2");
                s.Until(() => s.Shows("Generals/bottom/wujiang_label") && s.Text("Generals/bottom/wujiang_label") == "武将数: 2 / 50", "the generals");
            }
        }

        [Fact]
        public void TheMenuOpensMyProfile()
        {
            using (GameSession s = new GameSession("profiled", st => { PastGuide(st); st["gold"] = 4321; }))
            {
                s.OpenMenu();
                s.Click(Menu + "content/btn3");
                s.Until(() => s.Text("PersonalData(Clone)/Container/bg/box1/gold/value") == "4321", "the profile's gold");
                Assert.Equal("刘备", s.Text("PersonalData(Clone)/Container/bg/baseInfo/nameLabel"));
            }
        }

        [Fact]
        public void TheMenuClosesAndOpensAgain()
        {
            using (GameSession s = new GameSession("closer", PastGuide))
            {
                s.OpenMenu();
                s.Click(Menu + "titleBg/close");
                s.Until(() => !s.Shows("CaiDan(Clone)"), "the menu to close");
                s.Click("Container/MoreBtns/CaiDanButton");
                s.Until(() => s.Shows(Menu + "content/btn6"), "the menu again");
            }
        }
    }
}
