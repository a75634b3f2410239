using System.Linq;
using SimpleJson;
using UnityEngine;
using UnityPlayer;
using Xunit;

namespace Game.Tests
{
    public class ClanWarTests
    {
        static void PastGuide(JsonObject st) { st["guideStep"] = 1000; st["name"] = "刘备"; }

        static long Pid(GameSession s, string account) { return (long)s.Server.State(account)["pid"]; }

        /// Clan 50 led by lb (ClanAdmin admin) with n - 1 other members.
        static void Clan(GameSession s, int n, int admin = 1)
        {
            JsonArray pids = new JsonArray { Pid(s, "lb") };
            for (int i = 1; i < n; i++)
            {
                string a = "m" + i;
                s.Server.Edit(a, st => { st["guideStep"] = 1000; st["name"] = "兵" + a; st["clan_id"] = 50; st["ClanAdmin"] = 0; });
                pids.Add(Pid(s, a));
            }
            s.Server.Edit("lb", st => { st["clan_id"] = 50; st["ClanAdmin"] = admin; });
            s.Server.EditShared(sh => sh["clans"] = new JsonArray { new JsonObject { { "id", 50 }, { "name", "桃园" }, { "desc", "" }, { "leader", pids[admin == 1 ? 0 : 1] },
                { "vices", new JsonArray() }, { "members", pids }, { "asks", new JsonArray() }, { "invites", new JsonArray() }, { "add_time", 0 } } });
        }

        const string Apply = "ClanFight(Clone)/Container/not_open/bottom/btnApply";

        static JsonArray Signed(GameSession s)
        {
            object v;
            return s.Server.SharedState().TryGetValue("cwar", out v) ? (JsonArray)((JsonObject)v)["signed"] : new JsonArray();
        }

        [Fact]
        public void LeaderSignsTheClanUp()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Clan(s, 5);
                s.OpenSecondBar("1");
                s.Until(() => s.Shows(Apply + "/Label") && s.Text(Apply + "/Label") == "立即报名", "the sign-up button");
                s.Click(Apply);
                s.Until(() => s.Text(Apply + "/Label") == "已报名", "the signed-up button");
                Assert.False(Scene.Find(Apply).GetComponent<UIButton>().isEnabled);
                Assert.Equal(50L, (long)Signed(s)[0]);
            }
        }

        [Fact]
        public void RefusesAClanOfFewerThanFive()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Clan(s, 4);
                s.OpenSecondBar("1");
                s.Until(() => s.Shows(Apply + "/Label") && s.Text(Apply + "/Label") == "立即报名", "the sign-up button");
                s.Click(Apply);
                s.Until(() => Scene.Screen().Contains("军团人数不足5人,不能报名"), "the refusal");
                Assert.Empty(Signed(s));
            }
        }

        [Fact]
        public void AMemberOnlySeesWhetherTheClanSignedUp()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Clan(s, 5, 0);
                s.Server.EditShared(sh => sh["cwar"] = new JsonObject { { "signed", new JsonArray { 50 } } });
                s.OpenSecondBar("1");
                s.Until(() => s.Shows(Apply + "/Label") && s.Text(Apply + "/Label") == "已报名", "the signed-up button");
                Assert.False(Scene.Find(Apply).GetComponent<UIButton>().isEnabled);
            }
        }

        const string Open = "ClanFight(Clone)/Container/opened/";

        /// Clans 50 (lb's, five strong), 51 and 52 signed up, so their war is open; lb's own war record as given.
        static void OpenWar(GameSession s, JsonObject fighter)
        {
            Clan(s, 5);
            long lb = Pid(s, "lb"), m1 = Pid(s, "m1");
            s.Server.EditShared(sh =>
            {
                JsonArray clans = (JsonArray)sh["clans"];
                clans.Add(new JsonObject { { "id", 51 }, { "name", "燕山" }, { "desc", "" }, { "leader", m1 }, { "vices", new JsonArray() }, { "members", new JsonArray { m1 } }, { "asks", new JsonArray() }, { "invites", new JsonArray() } });
                clans.Add(new JsonObject { { "id", 52 }, { "name", "江东" }, { "desc", "" }, { "leader", m1 }, { "vices", new JsonArray() }, { "members", new JsonArray { m1 } }, { "asks", new JsonArray() }, { "invites", new JsonArray() } });
                sh["cwar"] = new JsonObject { { "signed", new JsonArray { 50, 51, 52 } }, { "scores", new JsonObject { { "51", 300 } } } };
                sh["cwar_own"] = new JsonObject { { lb.ToString(), fighter } };
            });
        }

        static JsonObject Fighter(GameSession s) { return (JsonObject)((JsonObject)s.Server.SharedState()["cwar_own"])[Pid(s, "lb").ToString()]; }

        [Fact]
        public void RevivesAtOnceForGems()
        {
            using (GameSession s = new GameSession("lb", st => { PastGuide(st); st["gem"] = 100; }))
            {
                OpenWar(s, new JsonObject { { "multi", 1 }, { "free", 1 }, { "relive_at", System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 600 } });
                s.OpenSecondBar("1");
                s.Until(() => s.Shows(Open + "bottom/huoBtn") && !s.Shows(Open + "bottom/fightBtn"), "the revive button");
                Assert.Equal("300分", Scene.Find("ClanFight(Clone)").GetComponentInChildren<ClanFightOpen>().fen2.text);
                Assert.Equal("燕山", Scene.Find("ClanFight(Clone)").GetComponentInChildren<ClanFightOpen>().name2.text);
                s.Click(Open + "bottom/huoBtn");
                Assert.Contains("20元宝", s.Text("ConfirmBox(Clone)/Label"));
                s.Click("ConfirmBox(Clone)/Button_true");
                s.Until(() => s.Shows(Open + "bottom/fightBtn") && !s.Shows(Open + "bottom/huoBtn"), "the fight button back");
                Assert.Equal(80L, (long)s.State["gem"]);
                Assert.Equal(0L, (long)Fighter(s)["relive_at"]);
            }
        }

        [Fact]
        public void DrawsADamageMultiplierCardFreeThenPaid()
        {
            using (GameSession s = new GameSession("lb", st => { PastGuide(st); st["gem"] = 100; st["gem_blue"] = 5; }))
            {
                OpenWar(s, new JsonObject { { "multi", 1 }, { "free", 1 }, { "relive_at", 0 } });
                s.OpenSecondBar("1");
                s.Until(() => s.Shows(Open + "bottom/beishu") && s.Text(Open + "bottom/beishu") == "1", "the war's view");
                s.Click(Open + "bottom/posBtn");
                s.Until(() => s.Text(Open + "PostKuang/tips2/Label") == "本次免费", "the free draw");
                ClanFightOpen view = Scene.Find("ClanFight(Clone)").GetComponentInChildren<ClanFightOpen>();
                UICamera.Click(view.card1);
                s.Until(() => (long)Fighter(s)["free"] == 0 && s.Text(Open + "bottom/beishu") == Fighter(s)["multi"].ToString(), "the first card");
                Assert.Equal(100L, (long)s.State["gem"]);
                s.Until(() => view.card2.GetComponent<UIButton>().isEnabled, "the cards back");
                Assert.Equal("消费 [fff600]10礼金[-] 或 [fff600]10元宝[-] 再抽一次!", s.Text(Open + "PostKuang/tips2/Label"));
                long before = (long)Fighter(s)["multi"];
                UICamera.Click(view.card2);
                s.Until(() => (long)s.State["gem"] == 95, "the paid draw");
                Assert.Equal(0L, (long)s.State["gem_blue"]);
                long after = (long)Fighter(s)["multi"];
                Assert.True(after == before || after == before + 1);
                s.Until(() => s.Text(Open + "bottom/beishu") == after.ToString(), "the new multiplier");
            }
        }
    }
}
