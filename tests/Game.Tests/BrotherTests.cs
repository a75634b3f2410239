/*
 * Drives the game client against a test server through GameSession. Each test seeds the server's
 * per-account state and the shared state: one clan with id 50 and a "brother" map keyed by pid
 * strings. It then opens the brothers screen from the clan page, clicks through it, and asserts on
 * both the rows shown and the brother entries the server stores. Clan must run before
 * OpenBrothers, because the clan page is awaited by the clan name that Clan seeds. Row and s.Until
 * poll because rows and labels appear only after the server answers.
 */
using System.Linq;
using SimpleJson;
using UnityEngine;
using UnityPlayer;
using Xunit;

namespace Game.Tests
{
    /// Brothers (结义) inside clan 50, through my clan's brothers button.
    public class BrotherTests
    {
        /// <summary>
        /// Gives the session's own account a guide step of 1000, a name and level 12; that level
        /// clears the condition in BecomesABigBrother, and BelowTheLevelCannotBecomeABigBrother
        /// lowers it to 9 after this runs.
        /// </summary>
        static void PastGuide(JsonObject st) { st["guideStep"] = 1000; st["name"] = "刘备"; st["level"] = 12; }

        /// <summary>
        /// Reads the account's pid from server state as a long; Clan, Bro and SetBro all key the
        /// brother map by this value turned into a string.
        /// </summary>
        static long Pid(GameSession s, string account) { return (long)s.Server.State(account)["pid"]; }

        /// Clan 50 led by lb with the others (account, name, level); bigs are big brothers, smalls[i] follow bigs[0].
        static void Clan(GameSession s, string[] bigs, string[] smalls, params (string acc, string name, int level)[] others)
        {
            // Every other account gets the same guide step, its own name and level, clan 50 and
            // ClanAdmin 0.
            foreach (var o in others) s.Server.Edit(o.acc, st => { st["guideStep"] = 1000; st["name"] = o.name; st["level"] = o.level; st["clan_id"] = 50; st["ClanAdmin"] = 0; });
            // "lb" is always made the clan's admin, matching the account every test opens its
            // GameSession with.
            s.Server.Edit("lb", st => { st["clan_id"] = 50; st["ClanAdmin"] = 1; });
            // lb's pid goes first so that pids[0] can be used as the clan leader below.
            JsonArray pids = new JsonArray { Pid(s, "lb") };
            foreach (var o in others) pids.Add(Pid(s, o.acc));
            JsonObject bro = new JsonObject();
            // Big brothers are marked with isBig 1 and no "big" key.
            foreach (string b in bigs) bro[Pid(s, b).ToString()] = new JsonObject { { "isBig", 1 } };
            // Every small brother follows bigs[0], so non-empty smalls with empty bigs throws; an
            // account listed in both ends up with only the small entry, since it is written last
            // under the same key.
            foreach (string m in smalls) bro[Pid(s, m).ToString()] = new JsonObject { { "big", Pid(s, bigs[0]) } };
            // Replaces the whole clans array and brother map, so nothing seeded earlier in those
            // keys survives.
            s.Server.EditShared(sh =>
            {
                sh["clans"] = new JsonArray { new JsonObject { { "id", 50 }, { "name", "桃园" }, { "desc", "" }, { "leader", pids[0] }, { "vices", new JsonArray() },
                    { "members", pids }, { "asks", new JsonArray() }, { "invites", new JsonArray() }, { "add_time", 0 } } };
                sh["brother"] = bro;
            });
        }

        /// <summary>
        /// Reads an account's brother entry back from the server's shared state after the UI has
        /// acted.
        /// </summary>
        static JsonObject Bro(GameSession s, string account)
        {
            return (JsonObject)((JsonObject)s.Server.SharedState()["brother"])[Pid(s, account).ToString()];
        }

        /// <summary>
        /// Overwrites one key in an existing brother entry, so the account must already have one
        /// from Clan.
        /// </summary>
        static void SetBro(GameSession s, string account, string key, long value)
        {
            string pid = Pid(s, account).ToString();
            s.Server.EditShared(sh => ((JsonObject)((JsonObject)sh["brother"])[pid])[key] = value);
        }

        /// <summary>
        /// Enters the city, opens bottom-bar button 6, waits for the clan page to show the seeded
        /// clan name, then presses its brothers button.
        /// </summary>
        static void OpenBrothers(GameSession s)
        {
            s.EnterCity();
            s.Click("BottomBar/buttons/6");
            s.Until(() => s.Shows("MyClan(Clone)/Container/ClanName") && s.Text("MyClan(Clone)/Container/ClanName") == "桃园", "my clan");
            s.Click("MyClan(Clone)/Container/btns/xdBtn");
        }

        /// <summary>
        /// Polls until some live T has a child at label whose UILabel text matches, and returns
        /// that row; the text doubles as the wait's description.
        /// </summary>
        static T Row<T>(GameSession s, string label, string text) where T : Component
        {
            T row = null;
            s.Until(() => (row = Object.FindObjectsOfType<T>().FirstOrDefault(r => r.transform.Find(label).GetComponent<UILabel>().text == text)) != null, text);
            return row;
        }

        [Fact]
        public void FollowsABigBrotherOfTheClan()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                // gy and zf are big brothers and zy follows gy, while lb has no entry, so lb has
                // someone to join; gy's row reads 1/10 because zy alone follows gy.
                Clan(s, new[] { "gy", "zf" }, new[] { "zy" }, ("gy", "关羽", 20), ("zf", "张飞", 15), ("zy", "赵云", 9));
                OpenBrothers(s);
                BigBrotherListItem row = Row<BigBrotherListItem>(s, "name_label", "张飞");
                Assert.Equal(2, Object.FindObjectsOfType<BigBrotherListItem>().Length);
                Assert.Equal("1/10", Row<BigBrotherListItem>(s, "name_label", "关羽").transform.Find("XDNum/Value").GetComponent<UILabel>().text);
                // Joining zf's row stores zf's pid as lb's "big".
                UICamera.Click(row.transform.Find("join_button").gameObject);
                s.Until(() => Scene.Screen().Contains("恭喜您，结义成功！"), "the message");
                Assert.Equal(Pid(s, "zf"), (long)Bro(s, "lb")["big"]);
            }
        }

        [Fact]
        public void AsksForTheBigBrothersGeneralThenLeavesHim()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                // lb already follows gy, so the screen lists gy's generals for lb to ask for.
                Clan(s, new[] { "gy" }, new[] { "lb" }, ("gy", "关羽", 20));
                OpenBrothers(s);
                BigBrotherGeneralItem row = Row<BigBrotherGeneralItem>(s, "name_label", "周仓");
                Assert.Equal(2, Object.FindObjectsOfType<BigBrotherGeneralItem>().Length);
                Assert.Equal("3/3", row.transform.Find("share/num").GetComponent<UILabel>().text);
                // Asking stores the row's general id as lb's "ask" and turns the button label to
                // the asked mark.
                UICamera.Click(row.transform.Find("up_button").gameObject);
                s.Until(() => row.transform.Find("up_button/Label").GetComponent<UILabel>().text == "已申请", "the asked mark");
                Assert.Equal((long)row.model.id, (long)Bro(s, "lb")["ask"]);
                // Leaving clears lb's "big" to 0 and closes the panel.
                s.Click("ClanGroupIndexPanel(Clone)/Container/headContainer/tuichu_button");
                s.Until(() => Scene.Screen().Contains("您已与大哥决裂"), "the message");
                s.Until(() => !s.Shows("ClanGroupIndexPanel(Clone)/Container/headContainer"), "the panel closing");
                Assert.Equal(0L, (long)Bro(s, "lb")["big"]);
            }
        }

        [Fact]
        public void BecomesABigBrother()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                // No brothers are seeded; lb, at level 12, is allowed to become a big brother.
                Clan(s, new string[0], new string[0], ("gy", "关羽", 20));
                OpenBrothers(s);
                s.Click("ClanGroupIndexPanel(Clone)/Container/headContainer/shouxiaodi_table");
                const string toBe = "ClanGroupIndexPanel(Clone)/Container/SmallBrother/ToBeBigBrother/";
                s.Until(() => s.Text(toBe + "ConditionSprite/label2").Contains("10级"), "the condition");
                // After the claim, lb's entry has isBig 1, two of lb's generals are offered for
                // sharing, and the harvest button becomes active.
                s.Click(toBe + "ShouyiContainer/btnPrize");
                s.Until(() => Object.FindObjectsOfType<BrotherShareGeneralItem>().Length == 2, "my generals to share");
                Assert.Equal(1L, (long)Bro(s, "lb")["isBig"]);
                Assert.True(Scene.Find("ClanGroupIndexPanel(Clone)/Container/headContainer/shouhuo_button").activeInHierarchy);
            }
        }

        /// <summary>
        /// Maps a general's gid to that account's general instance id; First throws if the account
        /// has no general with that gid.
        /// </summary>
        static long GenId(GameSession s, string account, long gid)
        {
            return ((JsonArray)s.Server.State(account)["generals"]).Cast<JsonObject>().Where(g => (long)g["gid"] == gid).Select(g => (long)g["id"]).First();
        }

        [Fact]
        public void SharesAGeneralWithOneSmallBrotherAndTakesItBackFromAnother()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Clan(s, new[] { "lb" }, new[] { "gy", "zf" }, ("gy", "关羽", 20), ("zf", "张飞", 15));
                // The test treats this general as the one shown in the 廖化 row, since that row's
                // share ends up stored as this id.
                long liao = GenId(s, "lb", 1001);
                // gy already holds the general while zf has only asked for it, so gy's row offers
                // take-back and zf's row shows the asked label.
                SetBro(s, "gy", "gen", liao);
                SetBro(s, "zf", "ask", liao);
                OpenBrothers(s);
                s.Click("ClanGroupIndexPanel(Clone)/Container/headContainer/shouxiaodi_table");
                BrotherShareGeneralItem gen = Row<BrotherShareGeneralItem>(s, "name_label", "廖化");
                Assert.Equal("2/3", gen.transform.Find("share/num").GetComponent<UILabel>().text);
                UICamera.Click(gen.transform.Find("up_button").gameObject);
                BrotherGeneralShareItem gy = Row<BrotherGeneralShareItem>(s, "name", "关羽"), zf = Row<BrotherGeneralShareItem>(s, "name", "张飞");
                s.Until(() => gy.transform.Find("btn/Label").GetComponent<UILabel>().text == "收回", "gy's take-back button");
                Assert.Equal("申请使用", zf.transform.Find("is_sq/label").GetComponent<UILabel>().text);
                // Taking it back from gy resets gy's "gen" to 0 and turns gy's button back to
                // share.
                UICamera.Click(gy.transform.Find("btn").gameObject);
                s.Until(() => gy.transform.Find("btn/Label").GetComponent<UILabel>().text == "分享", "gy's share button");
                Assert.Equal(0L, (long)Bro(s, "gy")["gen"]);
                // Sharing with zf then stores the general as zf's "gen" and clears zf's "ask" to
                // 0.
                UICamera.Click(zf.transform.Find("btn").gameObject);
                s.Until(() => Scene.Screen().Contains("share success"), "the shared message");
                s.Until(() => zf.transform.Find("btn/Label").GetComponent<UILabel>().text == "收回", "zf's take-back button");
                Assert.Equal(liao, (long)Bro(s, "zf")["gen"]);
                Assert.Equal(0L, (long)Bro(s, "zf")["ask"]);
            }
        }

        [Fact]
        public void SeesTheHarvestKicksASmallBrotherAndInvitesAnother()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                // lb leads gy and zf, while mc is a clan member with no brother entry, so mc is
                // someone lb can invite.
                Clan(s, new[] { "lb" }, new[] { "gy", "zf" }, ("gy", "关羽", 20), ("zf", "张飞", 15), ("mc", "马超", 11));
                OpenBrothers(s);
                s.Click("ClanGroupIndexPanel(Clone)/Container/headContainer/shouxiaodi_table");
                s.Click("ClanGroupIndexPanel(Clone)/Container/headContainer/shouhuo_button");
                const string head = "ClanXDShouhuo1(Clone)/Container/back_title/";
                s.Until(() => s.Shows(head + "gold/value") && s.Text(head + "gold/value") == "1750", "the harvest totals");
                Assert.Equal("1750", s.Text(head + "wood/value"));
                Assert.Equal("175", s.Text(head + "sw/value"));
                Assert.Equal("收获", s.Text(head + "btn/Label"));
                SmallBrotherManagerItem zf = null;
                s.Until(() => (zf = Object.FindObjectsOfType<SmallBrotherManagerItem>().FirstOrDefault(r => r.model.name == "张飞")) != null, "zf's row");
                // The kick is clicked only once the button has an onClick handler, so the click is
                // not lost on a row still being set up.
                s.Until(() => zf.transform.Find("btn").GetComponent<UIButton>().onClick.Count > 0, "zf's kick button");
                UICamera.Click(zf.transform.Find("btn").gameObject);
                // After the kick only gy's row remains, and zf's "big" is 0.
                s.Until(() => Object.FindObjectsOfType<SmallBrotherManagerItem>().Length == 1, "zf kicked");
                Assert.Equal(0L, (long)Bro(s, "zf")["big"]);
                s.Click("SmallBrotherInviteBtn(Clone)#1");
                BrotherInvitePlayerItem mc = Row<BrotherInvitePlayerItem>(s, "name", "马超");
                Assert.Equal(2, Object.FindObjectsOfType<BrotherInvitePlayerItem>().Length);
                s.Until(() => mc.transform.Find("btn").GetComponent<UIButton>().onClick.Count > 0, "mc's invite button");
                UICamera.Click(mc.transform.Find("btn").gameObject);
                s.Until(() => Scene.Screen().Contains("invite success"), "the invited message");
                // The invite is stored on mc's entry as an "invites" array holding exactly lb's
                // pid.
                Assert.Equal(new[] { Pid(s, "lb") }, ((JsonArray)Bro(s, "mc")["invites"]).Select(x => (long)x).ToArray());
            }
        }

        [Fact]
        public void BelowTheLevelCannotBecomeABigBrother()
        {
            // The session's account is set to level 9 after PastGuide, which is below the
            // condition.
            using (GameSession s = new GameSession("lb", st => { PastGuide(st); st["level"] = 9; }))
            {
                // With no others, the clan holds only lb and the brother map starts empty.
                Clan(s, new string[0], new string[0]);
                OpenBrothers(s);
                s.Click("ClanGroupIndexPanel(Clone)/Container/headContainer/shouxiaodi_table");
                const string toBe = "ClanGroupIndexPanel(Clone)/Container/SmallBrother/ToBeBigBrother/";
                s.Until(() => s.Shows(toBe + "ConditionSprite/label2"), "the condition");
                s.Click(toBe + "ShouyiContainer/btnPrize");
                s.Until(() => Scene.Screen().Contains("您还没有达成当大哥的条件."), "the refusal");
                // The refusal leaves lb's entry without an isBig key.
                Assert.False(Bro(s, "lb").ContainsKey("isBig"));
            }
        }
    }
}
