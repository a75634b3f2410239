/*
 * End-to-end tests of the clan war, for lb's clan 50. Tests seed the clan, the signed-up list
 * under cwar, boss state and lb's own fighter record under cwar_own directly into the server's
 * shared state, then drive ClanFight and read both its labels and the state. Member opens a second
 * client for another account. It logs in through the gate over HTTP, connects with Pomelo,
 * collects the server's pushes, and can send requests or boss hits, so a test can check what other
 * players see. The seeding helpers must run before the war screen opens, and a Member must be
 * created before the hits it should observe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Pomelo.DotNetClient;
using SimpleJson;
using UnityEngine;
using UnityPlayer;
using Xunit;

namespace Game.Tests
{
    public class ClanWarTests
    {
        /// <summary>
        /// Unlike ClanTests, no gems are set here; tests that spend gems add them themselves.
        /// </summary>
        static void PastGuide(JsonObject st) { st["guideStep"] = 1000; st["name"] = "刘备"; }

        static long Pid(GameSession s, string account) { return (long)s.Server.State(account)["pid"]; }

        /// Clan 50 led by lb (ClanAdmin admin) with n - 1 other members.
        static void Clan(GameSession s, int n, int admin = 1)
        {
            // lb's pid first, then accounts m1 to m(n-1). For n = 5 that is lb plus m1..m4, the
            // smallest clan that may sign up.
            JsonArray pids = new JsonArray { Pid(s, "lb") };
            for (int i = 1; i < n; i++)
            {
                string a = "m" + i;
                // Each extra account is put past the guide, given a name built from its account,
                // and placed in clan 50 as a plain member.
                s.Server.Edit(a, st => { st["guideStep"] = 1000; st["name"] = "兵" + a; st["clan_id"] = 50; st["ClanAdmin"] = 0; });
                pids.Add(Pid(s, a));
            }
            s.Server.Edit("lb", st => { st["clan_id"] = 50; st["ClanAdmin"] = admin; });
            // Replaces the whole clans array with clan 50. When admin is not 1, lb is a plain
            // member and the clan is led by m1's pid.
            s.Server.EditShared(sh => sh["clans"] = new JsonArray { new JsonObject { { "id", 50 }, { "name", "桃园" }, { "desc", "" }, { "leader", pids[admin == 1 ? 0 : 1] },
                { "vices", new JsonArray() }, { "members", pids }, { "asks", new JsonArray() }, { "invites", new JsonArray() }, { "add_time", 0 } } });
        }

        /// <summary>
        /// Path of the sign-up button on the war view shown before the war opens.
        /// </summary>
        const string Apply = "ClanFight(Clone)/Container/not_open/bottom/btnApply";

        static JsonArray Signed(GameSession s)
        {
            object v;
            // The clan ids signed up for the war, or an empty array when no cwar entry exists yet.
            return s.Server.SharedState().TryGetValue("cwar", out v) ? (JsonArray)((JsonObject)v)["signed"] : new JsonArray();
        }

        [Fact]
        public void LeaderSignsTheClanUp()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Clan(s, 5);
                s.OpenSecondBar("1");
                // The button first offers sign-up; after the click its label changes, it is
                // disabled, and clan 50 is the first signed id.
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
                // With only 4 members the refusal message appears on screen and nothing is signed
                // up.
                s.Until(() => Scene.Screen().Contains("军团人数不足5人,不能报名"), "the refusal");
                Assert.Empty(Signed(s));
            }
        }

        [Fact]
        public void AMemberOnlySeesWhetherTheClanSignedUp()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                // lb is a plain member here, and clan 50 is already in the signed list.
                Clan(s, 5, 0);
                // The member sees the signed-up label on a disabled button rather than a way to
                // sign up.
                s.Server.EditShared(sh => sh["cwar"] = new JsonObject { { "signed", new JsonArray { 50 } } });
                s.OpenSecondBar("1");
                s.Until(() => s.Shows(Apply + "/Label") && s.Text(Apply + "/Label") == "已报名", "the signed-up button");
                Assert.False(Scene.Find(Apply).GetComponent<UIButton>().isEnabled);
            }
        }

        [Fact]
        public void ReadsTheRewardsOfEachPlace()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Clan(s, 5);
                s.OpenSecondBar("1");
                s.Until(() => s.Shows(Apply + "/Label"), "the clan war");
                s.Click("ClanFight(Clone)/Container/btnJiangli");
                string[] places = null;
                // Collects the name labels whose parent is a title object, expected as exactly
                // three places in order.
                s.Until(() => (places = UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => l.name == "name" && l.transform.parent.name == "title").Select(l => l.text).ToArray()).Length == 3, "three places");
                Assert.Equal(new[] { "第一名", "第二名", "第三名" }, places);
                // The first reward of the first place shows an amount of x300.
                Assert.Equal("x300", Scene.Find("Clanjiang(Clone)/view/Grid").transform.GetChild(0).Find("Grid").GetChild(0).Find("num").GetComponent<UILabel>().text);
                s.Click("Clanjiang(Clone)/btnClose");
                s.Until(() => !s.Shows("Clanjiang(Clone)/btnClose"), "the rewards closing");
            }
        }

        [Fact]
        public void MyClansWarButtonOpensTheWarAndItsRules()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Clan(s, 5);
                ClanTests.OpenMyClan(s, "桃园");
                s.Click("MyClan(Clone)/Container/btns/FightBtn");
                s.Until(() => s.Shows(Apply + "/Label"), "the clan war");
                s.Click("ClanFight(Clone)/Container/btnShuoming");
                // the rules picture (cfg.cwarNotePic), at its own size
                s.Until(() => s.Shows("ClanFight(Clone)/Container/rankShuoming/Container/backtitle/View/Texture")
                    && Scene.Find("ClanFight(Clone)/Container/rankShuoming/Container/backtitle/View/Texture").GetComponent<UITexture>().mainTexture != null, "the rules picture");
                s.Click("ClanFight(Clone)/Container/rankShuoming/Container/btnClose");
                s.Until(() => !s.Shows("ClanFight(Clone)/Container/rankShuoming/Container/btnClose"), "the rules closing");
                Assert.True(s.Shows(Apply));
            }
        }

        const string Open = "ClanFight(Clone)/Container/opened/";

        /// Clans 50 (lb's, five strong), 51 and 52 signed up, so their war is open; lb's own war record as given.
        static void OpenWar(GameSession s, JsonObject fighter)
        {
            // Clan 50 has five members. Clans 51 and 52 each have only m1 as leader and member,
            // which is enough for them to appear in the war.
            Clan(s, 5);
            long lb = Pid(s, "lb"), m1 = Pid(s, "m1");
            s.Server.EditShared(sh =>
            {
                JsonArray clans = (JsonArray)sh["clans"];
                clans.Add(new JsonObject { { "id", 51 }, { "name", "燕山" }, { "desc", "" }, { "leader", m1 }, { "vices", new JsonArray() }, { "members", new JsonArray { m1 } }, { "asks", new JsonArray() }, { "invites", new JsonArray() } });
                clans.Add(new JsonObject { { "id", 52 }, { "name", "江东" }, { "desc", "" }, { "leader", m1 }, { "vices", new JsonArray() }, { "members", new JsonArray { m1 } }, { "asks", new JsonArray() }, { "invites", new JsonArray() } });
                // Signing up three clans opens the war. Clan 51 starts with 300 points; clan 50
                // has no score entry.
                sh["cwar"] = new JsonObject { { "signed", new JsonArray { 50, 51, 52 } }, { "scores", new JsonObject { { "51", 300 } } } };
                // cwar_own maps a pid string to that player's war record: multi is the damage
                // multiplier, free is the free draws left, and relive_at is the Unix second when
                // the fallen player can revive.
                sh["cwar_own"] = new JsonObject { { lb.ToString(), fighter } };
            });
        }

        /// <summary>
        /// Reads lb's war record back from the shared state, keyed by lb's pid as a string.
        /// </summary>
        static JsonObject Fighter(GameSession s) { return (JsonObject)((JsonObject)s.Server.SharedState()["cwar_own"])[Pid(s, "lb").ToString()]; }

        [Fact]
        public void RevivesAtOnceForGems()
        {
            using (GameSession s = new GameSession("lb", st => { PastGuide(st); st["gem"] = 100; }))
            {
                // relive_at lies 600 seconds ahead, so lb is down and the view offers revive
                // instead of fight.
                OpenWar(s, new JsonObject { { "multi", 1 }, { "free", 1 }, { "relive_at", System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 600 } });
                s.OpenSecondBar("1");
                s.Until(() => s.Shows(Open + "bottom/huoBtn") && !s.Shows(Open + "bottom/fightBtn"), "the revive button");
                // Clan 51, with its 300 points, fills the first place slot of the score board.
                Assert.Equal("300分", Scene.Find("ClanFight(Clone)").GetComponentInChildren<ClanFightOpen>().fen1.text);
                Assert.Equal("燕山", Scene.Find("ClanFight(Clone)").GetComponentInChildren<ClanFightOpen>().name1.text);
                s.Click(Open + "bottom/huoBtn");
                // The confirm box names a price of 20 gems; paying takes 100 to 80 and resets
                // relive_at to 0.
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
                // One free draw is left and the multiplier starts at 1.
                OpenWar(s, new JsonObject { { "multi", 1 }, { "free", 1 }, { "relive_at", 0 } });
                s.OpenSecondBar("1");
                s.Until(() => s.Shows(Open + "bottom/beishu") && s.Text(Open + "bottom/beishu") == "1", "the war's view");
                s.Click(Open + "bottom/posBtn");
                s.Until(() => s.Text(Open + "PostKuang/tips2/Label") == "本次免费", "the free draw");
                ClanFightOpen view = Scene.Find("ClanFight(Clone)").GetComponentInChildren<ClanFightOpen>();
                UICamera.Click(view.card1);
                // The free draw sets free to 0 and leaves gems at 100; the view's multiplier must
                // match the server's new one.
                s.Until(() => (long)Fighter(s)["free"] == 0 && s.Text(Open + "bottom/beishu") == Fighter(s)["multi"].ToString(), "the first card");
                Assert.Equal(100L, (long)s.State["gem"]);
                s.Until(() => view.card2.GetComponent<UIButton>().isEnabled, "the cards back");
                // After the free draw the tip offers a draw for 10 gem_blue or 10 gems.
                Assert.Equal("消费 [fff600]10礼金[-] 或 [fff600]10元宝[-] 再抽一次!", s.Text(Open + "PostKuang/tips2/Label"));
                long before = (long)Fighter(s)["multi"];
                UICamera.Click(view.card2);
                // The paid draw costs 10 in total: 5 gem_blue take gem_blue from 5 to 0, and 5
                // gems take gems from 100 to 95.
                s.Until(() => (long)s.State["gem"] == 95, "the paid draw");
                Assert.Equal(0L, (long)s.State["gem_blue"]);
                long after = (long)Fighter(s)["multi"];
                // A draw may leave the multiplier the same or raise it by exactly 1.
                Assert.True(after == before || after == before + 1);
                s.Until(() => s.Text(Open + "bottom/beishu") == after.ToString(), "the new multiplier");
            }
        }

        /// Another player of the war, on his own connection: logged in at the gate, entered; his pushes kept.
        internal sealed class Member : IDisposable
        {
            /// <summary>
            /// Every server push received, in order. Pomelo callbacks fill it, so each access takes
            /// its lock.
            /// </summary>
            public readonly List<JsonObject> Pushes = new List<JsonObject>();
            readonly PomeloClient client;
            public readonly long Pid;

            public Member(GameSession s, string account)
            {
                Pid = ClanWarTests.Pid(s, account);
                using (HttpClient http = new HttpClient())
                {
                    // Logs in at the gate's game.login with the account as thuid. The JSON answer
                    // carries the connector port and a token.
                    string login = http.PostAsync("http://127.0.0.1:" + s.Server.GatePort + "/game.login",
                        new FormUrlEncodedContent(new Dictionary<string, string> { { "thuid", account } })).Result.Content.ReadAsStringAsync().Result;
                    JsonObject r = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(login);
                    client = new PomeloClient("127.0.0.1", Convert.ToInt32(r["port"]));
                    // The notify handler is registered before connect, so pushes that arrive right
                    // after entry are kept.
                    client.on("notify", p => { lock (Pushes) Pushes.Add(p); });
                    client.connect(null, h => { }, true);
                    // The entry request with the gate's token binds this connection to the
                    // account; other requests come after it.
                    Request("connector.entryHandler.entry", new JsonObject { { "token", r["token"] } });
                }
            }

            public JsonObject Request(string route, JsonObject body)
            {
                JsonObject answer = null;
                // Blocks until the answer callback fires. If no answer comes within 5000 ms the
                // assertion fails, naming the route.
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    client.request(route, body, a => { answer = a; done.Set(); });
                    Assert.True(done.Wait(5000), route);
                }
                return answer;
            }

            /// Starts a battle and reports damage done to the boss, as BattleMain's BossStatusSync does.
            public void Hit(long hurt)
            {
                // Each hit starts a fresh battle; cwStart answers with the wid that the update's
                // signature must include.
                long wid = Convert.ToInt64(((JsonObject)Request("player.cwarHandler.cwStart", new JsonObject { { "clan_id", 50 } })["data"])["wid"]);
                // MD5 of "pid|hurt|wid", for example "7|100|3" for pid 7, 100 damage and battle 3.
                // The server expects code 200 for a correctly signed update.
                string sign = Util.getMd5(Pid + "|" + hurt + "|" + wid);
                Assert.Equal(200L, Request("player.cwarHandler.cwUpdate", new JsonObject { { "hurt", hurt }, { "sign", sign } })["code"]);
            }

            public List<List<object>> Cmds()
            {
                // Keeps only the war command pushes and returns each one's cmd list. Index 0 is
                // the kind, and kind 2 is the boss change the last test waits for.
                lock (Pushes) return Pushes.Where(p => (string)p["route"] == "onClanWarCmd").Select(p => (List<object>)p["cmd"]).ToList();
            }

            public void Dispose() { client.disconnect(); }
        }

        static JsonObject War(GameSession s) { return (JsonObject)s.Server.SharedState()["cwar"]; }

        [Fact]
        public void AttacksTheBossAndTheOthersSeeTheHits()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                // lb starts with multiplier 2, no free draw, and can fight at once.
                OpenWar(s, new JsonObject { { "multi", 2 }, { "free", 0 }, { "relive_at", 0 } });
                using (Member m1 = new Member(s, "m1"))
                {
                    s.OpenSecondBar("1");
                    // With no boss seeded, the view shows a full boss at 200000 of 200000.
                    s.Until(() => s.Shows(Open + "bottom/fightBtn") && s.Text(Open + "bottom/hp/value") == "200000/200000", "the fight button");
                    s.Click(Open + "bottom/fightBtn");
                    // The battle gets a wait limit of 10 to start and 60 to finish, where the
                    // other waits use the default.
                    s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.Fight, "the fight", 10);
                    s.Until(() => s.Shows("Transcript_ClanWar/winBox/contentBox/btn"), "the result", 60);
                    long hurt = long.Parse(s.Text("Transcript_ClanWar/winBox/contentBox/num1"));
                    Assert.True(hurt > 0);
                    // Score is damage divided by 10 in integer division; for example 1234 damage
                    // gives 123 points.
                    Assert.Equal((hurt / 10).ToString(), s.Text("Transcript_ClanWar/winBox/contentBox/num2"));
                    JsonObject rec = null;
                    // The server stores damage per clan and pid as hits are reported during the
                    // battle, so the wait polls until the total equals the damage shown.
                    s.Until(() => (rec = (JsonObject)((JsonObject)((JsonObject)War(s)["hurt"])["50"])[Pid(s, "lb").ToString()]) != null && (long)rec["hurt"] == hurt, "every hit reported");
                    Assert.Equal(2L, (long)rec["multi"]);
                    // Boss 50 loses exactly the damage dealt, and clan 50's score equals damage
                    // divided by 10.
                    Assert.Equal(200000 - hurt, (long)((JsonObject)((JsonObject)War(s)["bosses"])["50"])["cur_hp"]);
                    Assert.Equal(hurt / 10, (long)((JsonObject)War(s)["scores"])["50"]);
                    // m1, another member online, saw each hit: [1, boss, hp left, damage, who]
                    List<List<object>> cmds = m1.Cmds();
                    // m1's pushes must add up to the whole damage, name lb's player as the hitter
                    // each time, and end with the boss's remaining hp.
                    Assert.Equal(hurt, cmds.Sum(c => Convert.ToInt64(c[3])));
                    Assert.All(cmds, c => Assert.Equal("刘备", c[4]));
                    Assert.Equal(200000 - hurt, Convert.ToInt64(cmds.Last()[2]));
                    // back on the war's view: the fallen fighter waits to revive
                    s.Click("Transcript_ClanWar/winBox/contentBox/btn");
                    // After the battle lb is down: the revive button shows, along with the boss's
                    // reduced hp.
                    s.Until(() => s.Shows(Open + "bottom/huoBtn") && s.Text(Open + "bottom/hp/value") == (200000 - hurt) + "/200000", "the revive button");
                    Assert.Equal((hurt / 10) + "分", Scene.Find("ClanFight(Clone)").GetComponentInChildren<ClanFightOpen>().fen2.text);
                }
            }
        }

        /// <summary>
        /// True when t or any ancestor has this name. Reaching a null parent ends the climb with
        /// false.
        /// </summary>
        static bool Under(Transform t, string name) { return t != null && (t.name == name || Under(t.parent, name)); }

        /// The rows (name and damage) of the fighter list in the view.
        static string[] Rows(string panel)
        {
            // Name labels that are active, inside a row whose parent is a Grid, and under the
            // given panel's clone. Each is paired with its row's hurt/fen label, separated by a
            // space.
            return UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => l.name == "name" && l.gameObject.activeInHierarchy && l.transform.parent.parent.name == "Grid"
                && Under(l.transform, panel + "(Clone)")).Select(l => l.text + " " + l.transform.parent.Find("hurt/fen").GetComponent<UILabel>().text).ToArray();
        }

        [Fact]
        public void SeesAClansDamageThenTheWarsEndAndItsRecord()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                OpenWar(s, new JsonObject { { "multi", 1 }, { "free", 1 }, { "relive_at", 0 } });
                // Boss 50 is seeded as boss idx 1 with only 100 hp left, which the view shows as
                // 100 of 300000.
                s.Server.EditShared(sh => ((JsonObject)sh["cwar"])["bosses"] = new JsonObject { { "50", new JsonObject { { "idx", 1 }, { "cur_hp", 100 } } } });
                using (Member m1 = new Member(s, "m1"))
                {
                    s.OpenSecondBar("1");
                    s.Until(() => s.Shows(Open + "bottom/fightBtn") && s.Text(Open + "bottom/hp/value") == "100/300000", "the war's view");
                    // m1 beats 吕布: the next boss comes to everyone
                    m1.Hit(100);
                    // m1's 100 damage finishes that boss, and a command of kind 2 announces the
                    // next boss.
                    s.Until(() => m1.Cmds().Any(c => (long)c[0] == 2), "the boss change");
                    Assert.Equal("董卓", ((JsonObject)m1.Cmds().Last()[1])["name"]);
                    ClanFightOpen view = Scene.Find("ClanFight(Clone)").GetComponentInChildren<ClanFightOpen>();
                    UICamera.Click(view.search2.gameObject);
                    // The second search button lists clan 50's fighters: m1 with 100 damage so
                    // far.
                    s.Until(() => Rows("FightInfo").SequenceEqual(new[] { "兵m1 100" }), "m1's damage");
                    // the last boss falls: the war ends, and its result shows
                    m1.Hit(500000);
                    s.Until(() => s.Shows("FightEnd(Clone)/back/clan/1/name") && s.Text("FightEnd(Clone)/back/clan/1/name") == "桃园", "the war's end");
                    // Clan 50 wins with (100 + 500000) / 10 = 50010 points; clan 51 is second with
                    // its 300.
                    Assert.Equal("50010分", s.Text("FightEnd(Clone)/back/clan/1/fen"));
                    Assert.Equal("燕山", s.Text("FightEnd(Clone)/back/clan/2/name"));
                    s.Click("FightEnd(Clone)/back/clan/1/search1");
                    // The end screen's fighter list shows m1 with the total of both hits, 100 +
                    // 500000 = 500100.
                    s.Until(() => Rows("FightEnd").SequenceEqual(new[] { "兵m1 500100" }), "the clan's fighters");
                    // The war's end clears the signed-up list, so the war view offers sign-up
                    // again.
                    Assert.Empty(Signed(s));
                }
                // back on the clan war: not signed up any more; the record keeps the war
                s.Click("FightEnd(Clone)/titleback/close");
                // Once the end screen is closed the view is back to sign-up, while the record
                // keeps the finished war with clan 50 first and clan 51's 300 points.
                s.Until(() => s.Shows(Apply + "/Label") && s.Text(Apply + "/Label") == "立即报名", "the sign-up button");
                s.Click("ClanFight(Clone)/Container/btnRecord");
                s.Until(() => s.Shows("FightRecord(Clone)/back/clan/1/name") && s.Text("FightRecord(Clone)/back/clan/1/name") == "桃园", "the record");
                Assert.Equal("1", s.Text("FightRecord(Clone)/back/title/name"));
                Assert.Equal("300分", s.Text("FightRecord(Clone)/back/clan/2/fen"));
            }
        }
    }
}
