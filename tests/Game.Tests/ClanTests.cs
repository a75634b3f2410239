/*
 * End-to-end tests of the clan screens. Each test opens a GameSession as account lb past the
 * guide, then seeds other accounts and clans straight into the server's per-account state and its
 * shared clans array. It drives the UI by scene paths and checks both the labels shown and the
 * server state. Seeding must happen before the clan screen opens, because each test then polls
 * with s.Until for the screen to reflect that state. Each account's clan_id and ClanAdmin (1 for
 * the leader, 0 for a plain member, 2 once made vice) must agree with the shared clan record, so
 * the helpers always write both sides together.
 */
using System.Linq;
using SimpleJson;
using UnityEngine;
using UnityPlayer;
using Xunit;

namespace Game.Tests
{
    public class ClanTests
    {
        /// <summary>
        /// Initial state for lb: a guideStep of 1000 skips the guide. The 1000 gems leave room for
        /// the 500 a clan costs; CreatesAClanForItsGemsAndOpensIt asserts 1000 becomes 500.
        /// </summary>
        static void PastGuide(JsonObject st) { st["guideStep"] = 1000; st["name"] = "刘备"; st["gem"] = 1000; }

        /// Logs in to the city and clicks a button of the city's second bar once the bar has started.
        static void Type(GameSession s, string path, string text)
        {
            // Types into an input at the given path, waiting first until that path shows so the
            // text never goes to an input that does not exist yet.
            s.Until(() => s.Shows(path), path);
            Scene.Type(path, text);
        }

        /// <summary>
        /// The pid the server assigned to an account, read from that account's state as a long.
        /// </summary>
        static long Pid(GameSession s, string account) { return (long)s.Server.State(account)["pid"]; }

        /// Another account past the guide, with a name and a level.
        static void Other(GameSession s, string account, string name, int level = 5)
        {
            // Sets another account's guideStep, name and level so it exists with a pid and a name
            // the screens can show.
            s.Server.Edit(account, st => { st["guideStep"] = 1000; st["name"] = name; st["level"] = level; });
        }

        /// 关羽's clan 桃园 (50) and 张飞's 燕山 (51); answers lb's pid.
        static long TwoClans(GameSession s)
        {
            Other(s, "gy", "关羽");
            Other(s, "zf", "张飞");
            AddClan(s, 50, "桃园", "gy");
            AddClan(s, 51, "燕山", "zf");
            return Pid(s, "lb");
        }

        /// A clan in the server's shared state, led by leader, with the other members; ids from 50 up.
        static void AddClan(GameSession s, long id, string name, string leader, params string[] members)
        {
            // The leader's pid goes first, so pids[0] is always the leader and the same array
            // serves as members.
            JsonArray pids = new JsonArray { Pid(s, leader) };
            foreach (string m in members) pids.Add(Pid(s, m));
            s.Server.EditShared(sh =>
            {
                // The first clan added creates the shared clans array, and later calls append to
                // it, so ids must be passed in the order the tests index them.
                if (!sh.ContainsKey("clans")) sh["clans"] = new JsonArray();
                ((JsonArray)sh["clans"]).Add(new JsonObject { { "id", id }, { "name", name }, { "desc", "" }, { "leader", pids[0] },
                    { "vices", new JsonArray() }, { "members", pids }, { "asks", new JsonArray() }, { "invites", new JsonArray() }, { "add_time", 0 } });
            });
            // The shared record alone is not enough: each account also carries its own clan_id and
            // ClanAdmin, and the screens read these. Leader gets 1, members get 0.
            s.Server.Edit(leader, st => { st["clan_id"] = id; st["ClanAdmin"] = 1; });
            foreach (string m in members) s.Server.Edit(m, st => { st["clan_id"] = id; st["ClanAdmin"] = 0; });
        }

        /// <summary>
        /// Looks a clan up by id in the shared state. Returns null when no clans array exists yet
        /// or no entry matches, which LeaderDisbandsTheClan relies on.
        /// </summary>
        static JsonObject Clan(GameSession s, long id)
        {
            object clans;
            if (!s.Server.SharedState().TryGetValue("clans", out clans)) return null;
            return ((JsonArray)clans).Cast<JsonObject>().FirstOrDefault(c => (long)c["id"] == id);
        }

        /// <summary>
        /// Path prefix of the first clan list row. With several rows it matches the first in the
        /// scene, so tests use it when one row is expected.
        /// </summary>
        const string List = "ClanList(Clone)/ContentPanel/Grid/ClanListItem(Clone)/";

        [Fact]
        public void FindsAClanAndAppliesToJoinIt()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                TwoClans(s);
                s.OpenSecondBar("2");
                // Waits for both seeded clans and for the search button to have a click handler,
                // so the search click below is not lost on a button still being set up.
                s.Until(() => Object.FindObjectsOfType<ClanListItem>().Length == 2 && Scene.Find("ClanList(Clone)/searchBtn").GetComponents<UIButton>()[0].onClick.Count > 0, "the clan list");
                Type(s, "ClanList(Clone)/Input", "桃");
                s.Click("ClanList(Clone)/searchBtn");
                // Typing one character of a name and searching should narrow the list to the one
                // clan whose name contains it.
                s.Until(() => s.Shows(List + "name") && s.Text(List + "name") == "桃园", "the search result");
                Assert.Equal("关羽", s.Text(List + "row1/value"));
                s.Click(List + "btnApply");
                // Waits on both sides: the applied stamp in the row and the ask stored on clan 50
                // on the server.
                s.Until(() => s.Shows(List + "spApply") && ((JsonArray)Clan(s, 50)["asks"]).Count > 0, "the applied stamp and the ask");
                JsonArray asks = (JsonArray)Clan(s, 50)["asks"];
                Assert.Equal(Pid(s, "lb"), (long)((JsonObject)asks[0])["pid"]);
                // Applying also raises the leader's unread clan_ask count, from nothing to 1.
                Assert.Equal(1L, (long)((JsonObject)s.Server.State("gy")["unread"])["clan_ask"]);
            }
        }

        [Fact]
        public void CreatesAClanForItsGemsAndOpensIt()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                s.OpenSecondBar("2");
                // With no clans seeded the list may show its empty marker or rows, so either
                // counts as loaded.
                s.Until(() => s.Shows("ClanList(Clone)/Container/empty") || s.Shows(List + "name"), "the clan list");
                s.Click("Clan_Panel(Clone)/Container/btns/Button1");
                Type(s, "ClanCreat(Clone)/Sprite/Input", "蜀汉");
                s.Click("ClanCreat(Clone)/creatBtn");
                s.Until(() => s.Shows("MyClan(Clone)/Container/ClanName") && s.Text("MyClan(Clone)/Container/ClanName") == "蜀汉", "my new clan");
                // 1000 starting gems minus the 500 a clan costs leave 500, and the creator becomes
                // leader (ClanAdmin 1).
                Assert.Equal(500L, (long)s.State["gem"]);
                Assert.Equal(1L, (long)s.State["ClanAdmin"]);
                Assert.Equal("刘备", s.Text("MyClan(Clone)/Container/ClanInfo/leader/name"));
            }
        }

        /// Clicks a child of the member row that shows that name.
        static void ClickRow(GameSession s, string name, string child)
        {
            // The lambda assigns row on each poll, so when Until returns, row holds the matching
            // row whose child is active.
            ClanMemberItem row = null;
            s.Until(() => (row = Object.FindObjectsOfType<ClanMemberItem>().FirstOrDefault(r => r.transform.Find("name").GetComponent<UILabel>().text == name)) != null
                && row.transform.Find(child).gameObject.activeInHierarchy, name + "'s " + child);
            UICamera.Click(row.transform.Find(child).gameObject);
        }

        /// <summary>
        /// Opens the clan screen from the city's second bar and waits until it shows the named
        /// clan. ClanWarTests uses it too.
        /// </summary>
        internal static void OpenMyClan(GameSession s, string name)
        {
            s.OpenSecondBar("2");
            s.Until(() => s.Shows("MyClan(Clone)/Container/ClanName") && s.Text("MyClan(Clone)/Container/ClanName") == name, "my clan");
        }

        [Fact]
        public void LeaderAppointsAViceAndKicksAMember()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Other(s, "gy", "关羽");
                Other(s, "zf", "张飞");
                AddClan(s, 50, "桃园", "lb", "gy", "zf");
                OpenMyClan(s, "桃园");
                // Leader plus two members shows as 3 against a capacity of 30.
                Assert.Equal("3 / 30", s.Text("MyClan(Clone)/Container/ClanInfo/members/num"));
                s.Click("MyClan(Clone)/Container/ClanInfo/members");
                s.Until(() => Object.FindObjectsOfType<ClanMemberItem>().Length == 3, "the members");
                Assert.Equal("3 / 30", s.Text("ClanMembers(Clone)/Container/LabelCount/value"));
                // Opens the admin menu on gy's row, then makes gy vice; the server marks a vice
                // with ClanAdmin 2.
                ClickRow(s, "关羽", "btnAdmin");
                s.Click("ClanMemberAdminMenu(Clone)/Container/btns/btnVice");
                s.Until(() => (long)s.Server.State("gy")["ClanAdmin"] == 2, "the vice");
                Assert.Equal(3, Object.FindObjectsOfType<ClanMemberItem>().Length);  // the menu holds the row, not a copy
                // The vices array of clan 50 must hold exactly gy's pid.
                Assert.Equal(new[] { Pid(s, "gy") }, ((JsonArray)Clan(s, 50)["vices"]).Select(x => (long)x).ToArray());
                // Once gy is vice the same menu button turns into the cancel action, so its label
                // is polled.
                s.Until(() => s.Text("ClanMemberAdminMenu(Clone)/Container/btns/btnVice/Label") == "取消副团长", "the vice label");
                s.Click("ClanMemberAdminMenu(Clone)/Container/btnClose");
                // Waits for the menu to close before opening another row's menu, so the kick click
                // cannot land on the old menu.
                s.Until(() => !s.Shows("ClanMemberAdminMenu(Clone)/Container/btns/btnKick"), "the menu to close");
                ClickRow(s, "张飞", "btnAdmin");
                s.Click("ClanMemberAdminMenu(Clone)/Container/btns/btnKick");
                s.Click("ConfirmBox(Clone)/Button_true");
                // The kick goes through a confirm box; the row count falls from 3 to 2 and zf's
                // clan_id is cleared to 0.
                s.Until(() => Object.FindObjectsOfType<ClanMemberItem>().Length == 2, "the row to go");
                Assert.Equal(0L, (long)s.Server.State("zf")["clan_id"]);
                Assert.Equal("2 / 30", s.Text("ClanMembers(Clone)/Container/LabelCount/value"));
            }
        }

        [Fact]
        public void LeaderApprovesAnApplicationAndEditsTheNotice()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Other(s, "gy", "关羽");
                AddClan(s, 50, "桃园", "lb");
                // Injects one pending ask (id 7, from gy) into the first and only clan, which is
                // clan 50.
                s.Server.EditShared(sh => ((JsonObject)((JsonArray)sh["clans"])[0])["asks"] = new JsonArray { new JsonObject { { "id", 7 }, { "pid", Pid(s, "gy") }, { "desc", "" } } });
                OpenMyClan(s, "桃园");
                s.Click("MyClan(Clone)/Container/ClanInfo/admin/ApproveBtn");
                s.Until(() => s.Shows("ClanApplyItem(Clone)/name") && s.Text("ClanApplyItem(Clone)/name") == "关羽", "the application");
                Assert.Equal("1", s.Text("ClanApplyList(Clone)/Container/LabelCount/value"));
                s.Click("ClanApplyItem(Clone)/agreeBtn");
                // Approving drops the pending count from 1 to 0, sets gy's clan_id to 50 and grows
                // the members to 2.
                s.Until(() => s.Text("ClanApplyList(Clone)/Container/LabelCount/value") == "0", "the approval");
                Assert.Equal(50L, (long)s.Server.State("gy")["clan_id"]);
                Assert.Equal(2, ((JsonArray)Clan(s, 50)["members"]).Count);

                s.Click("MyClan(Clone)/Container/ClanName/ChangeMessBtn");
                s.Until(() => s.Shows("ClanNoteChange(Clone)/Container/back_title/OkBtn"), "the notice editor");
                Type(s, "ClanNoteChange(Clone)/Container/back_title/Input", "明日攻城");
                s.Click("ClanNoteChange(Clone)/Container/back_title/OkBtn");
                // The new notice must reach both the label on the clan screen and the clan's desc
                // on the server.
                s.Until(() => s.Text("MyClan(Clone)/Container/ClanName/clanMessage") == "明日攻城", "the new notice");
                Assert.Equal("明日攻城", (string)Clan(s, 50)["desc"]);
                // OK without typing keeps the notice
                s.Click("MyClan(Clone)/Container/ClanName/ChangeMessBtn");
                s.Until(() => s.Shows("ClanNoteChange(Clone)/Container/back_title/OkBtn"), "the notice editor again");
                s.Click("ClanNoteChange(Clone)/Container/back_title/OkBtn");
                // Waits for the editor to close, then checks that neither the desc nor the label
                // was blanked.
                s.Until(() => !s.Shows("ClanNoteChange(Clone)/Container/back_title/OkBtn"), "the editor closed");
                Assert.Equal("明日攻城", (string)Clan(s, 50)["desc"]);
                Assert.Equal("明日攻城", s.Text("MyClan(Clone)/Container/ClanName/clanMessage"));
            }
        }

        [Fact]
        public void MemberQuitsTheClan()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Other(s, "gy", "关羽");
                // gy leads and lb is a plain member, so lb's exit button quits rather than
                // disbands.
                AddClan(s, 50, "桃园", "gy", "lb");
                OpenMyClan(s, "桃园");
                s.Click("MyClan(Clone)/Container/ClanInfo/members");
                s.Click("ClanMembers(Clone)/Container/exitBtn");
                s.Click("ConfirmBox(Clone)/Button_true");
                s.Until(() => s.Shows("Clan_Panel(Clone)/Container/btns/Button1"), "the no-clan panel");
                Assert.False(s.Shows("MyClan(Clone)/Container/ClanName"));
                Assert.Equal(0L, (long)s.State["clan_id"]);
                // Quitting removes only lb: the clan keeps 1 member, lb's clan_id is 0 and the
                // no-clan panel returns.
                Assert.Equal(1, ((JsonArray)Clan(s, 50)["members"]).Count);
            }
        }

        [Fact]
        public void LeaderDisbandsTheClan()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Other(s, "gy", "关羽");
                AddClan(s, 50, "桃园", "lb", "gy");
                OpenMyClan(s, "桃园");
                // The leader's exit button sits under admin; for the leader it disbands the whole
                // clan.
                s.Click("MyClan(Clone)/Container/ClanInfo/admin/exitBtn");
                s.Click("ConfirmBox(Clone)/Button_true");
                s.Until(() => s.Shows("Clan_Panel(Clone)/Container/btns/Button1"), "the no-clan panel");
                // The clan entry is gone from the shared state and gy's clan_id is reset, not just
                // lb's.
                Assert.Null(Clan(s, 50));
                Assert.Equal(0L, (long)s.Server.State("gy")["clan_id"]);
                // Player.instance() holds the client's own copy of the clan id, so it is polled
                // separately from the server state.
                s.Until(() => Player.instance().clan_id == 0, "my clan id cleared");
            }
        }

        [Fact]
        public void AgreesToAClanInvitation()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                long lb = TwoClans(s);
                // Both clans invite lb; index 0 is clan 50 and index 1 is clan 51 because TwoClans
                // adds them in that order.
                s.Server.EditShared(sh =>
                {
                    ((JsonObject)((JsonArray)sh["clans"])[0])["invites"] = new JsonArray { new JsonObject { { "id", 8 }, { "pid", lb } } };
                    ((JsonObject)((JsonArray)sh["clans"])[1])["invites"] = new JsonArray { new JsonObject { { "id", 9 }, { "pid", lb } } };
                });
                s.OpenSecondBar("2");
                s.Until(() => s.Shows("ClanList(Clone)/Container/empty") || Object.FindObjectsOfType<ClanListItem>().Length > 0, "the clan list");
                // Button2 on the clan panel opens lb's invitations, expected as one row per clan.
                s.Click("Clan_Panel(Clone)/Container/btns/Button2");
                s.Until(() => Object.FindObjectsOfType<ClanInviteItem>().Length == 2, "the invitations");
                ClanInviteItem yan = null;
                // Finds clan 51's row by its name label and waits until its reject button is
                // active before clicking it.
                s.Until(() => (yan = Object.FindObjectsOfType<ClanInviteItem>().FirstOrDefault(i => i.transform.Find("name").GetComponent<UILabel>().text == "燕山")) != null
                    && yan.transform.Find("btnReject").gameObject.activeInHierarchy, "燕山's row");
                UICamera.Click(yan.transform.Find("btnReject").gameObject);
                // Rejecting drops the row from 2 to 1 and empties clan 51's invites on the server.
                s.Until(() => Object.FindObjectsOfType<ClanInviteItem>().Length == 1, "the refused row to go");
                Assert.Empty((JsonArray)Clan(s, 51)["invites"]);
                // Only clan 50's row is left, so the plain scene path reaches its agree button;
                // agreeing needs a confirm.
                s.Click("ClanInvitationItem(Clone)/btnAgree");
                s.Click("ConfirmBox(Clone)/Button_true");
                s.Until(() => s.Shows("MyClan(Clone)/Container/ClanName") && s.Text("MyClan(Clone)/Container/ClanName") == "桃园", "my new clan");
                Assert.Equal(50L, (long)s.State["clan_id"]);
                Assert.False(s.Shows("Clan_Panel(Clone)/Container/btns/Button1"));
            }
        }

        [Fact]
        public void RanksTheClansByPower()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Other(s, "gy", "关羽");
                Other(s, "zf", "张飞");
                AddClan(s, 50, "桃园", "lb");
                // Clan 51 has two members against clan 50's one, and the screen ranks clan 50
                // second.
                AddClan(s, 51, "燕山", "zf", "gy");
                OpenMyClan(s, "桃园");
                Assert.Equal("2", s.Text("MyClan(Clone)/Container/ClanInfo/paihang/num"));
                s.Click("MyClan(Clone)/Container/btns/rankBtn");
                // Ranking rows can exist before their names are filled in, so the wait counts only
                // rows with a non-empty name.
                s.Until(() => Object.FindObjectsOfType<ClanRankingItem>().Count(r => r.transform.Find("name").GetComponent<UILabel>().text.Length > 0) == 2, "the ranking");
                // Sorts rows by their rank label text. This compares strings, which keeps the
                // right order for single-digit ranks like 1 and 2.
                string[] order = Object.FindObjectsOfType<ClanRankingItem>().OrderBy(r => r.transform.Find("lbRanking").GetComponent<UILabel>().text)
                    .Select(r => r.transform.Find("name").GetComponent<UILabel>().text).ToArray();
                Assert.Equal(new[] { "燕山", "桃园" }, order);
            }
        }

        [Fact]
        public void BuysGoldInTheClanShopWithContribution()
        {
            // lb starts with 120 clan contribution (clan_score) to spend in the shop.
            using (GameSession s = new GameSession("lb", st => { PastGuide(st); st["clan_score"] = 120; }))
            {
                AddClan(s, 50, "桃园", "lb");
                OpenMyClan(s, "桃园");
                s.Click("MyClan(Clone)/Container/btns/shopBtn");
                // The shop is ready once three items show a filled note label.
                s.Until(() => Object.FindObjectsOfType<clanShopItem>().Count(i => i.transform.Find("note").GetComponent<UILabel>().text.Length > 0) == 3, "the clan shop");
                Assert.Equal("120", s.Text("ClanShop_Panel(Clone)/Container/mainPanel/bg/bgdi/num"));
                clanShopItem gold = Object.FindObjectsOfType<clanShopItem>().First(i => i.transform.Find("note").GetComponent<UILabel>().text == "金币");
                UICamera.Click(gold.transform.Find("btn").gameObject);
                // Buying gold takes 50 contribution (120 to 70) and gives 7000 gold; the shop's
                // own counter then updates to 70.
                s.Until(() => (long)s.State["clan_score"] == 70, "the contribution taken");
                Assert.Equal(7000L, (long)s.State["gold"]);
                s.Until(() => s.Text("ClanShop_Panel(Clone)/Container/mainPanel/bg/bgdi/num") == "70", "the new contribution");
            }
        }

        [Fact]
        public void InvitesAPlayerWithoutAClan()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Other(s, "gy", "关羽");
                Other(s, "zf", "张飞");
                // gy is in clan 50 and zf is in none, so zf alone should be listed as invitable.
                AddClan(s, 50, "桃园", "lb", "gy");
                OpenMyClan(s, "桃园");
                s.Click("MyClan(Clone)/Container/ClanInfo/admin/inviteBtn");
                s.Until(() => s.Shows("invite_player_item(Clone)/name_label") && s.Text("invite_player_item(Clone)/name_label") == "张飞", "the players without a clan");
                s.Click("invite_player_item(Clone)/addBtn");
                // The add button swaps to the invited stamp, clan 50 stores zf's pid in invites,
                // and zf's unread clan_invite becomes 1.
                s.Until(() => s.Shows("invite_player_item(Clone)/getDown"), "the invited stamp");
                Assert.Equal(Pid(s, "zf"), (long)((JsonObject)((JsonArray)Clan(s, 50)["invites"])[0])["pid"]);
                Assert.Equal(1L, (long)((JsonObject)s.Server.State("zf")["unread"])["clan_invite"]);
            }
        }

        [Fact]
        public void CreatingAClanIsRefusedForATakenNameAndForTooFewGems()
        {
            // 600 gems are more than the 500 a clan costs, so the first refusal can only come from
            // the taken name.
            using (GameSession s = new GameSession("lb", st => { PastGuide(st); st["gem"] = 600; }))
            {
                Other(s, "gy", "关羽");
                AddClan(s, 50, "桃园", "gy");
                s.OpenSecondBar("2");
                s.Until(() => Object.FindObjectsOfType<ClanListItem>().Length == 1, "the clan list");
                s.Click("Clan_Panel(Clone)/Container/btns/Button1");
                Type(s, "ClanCreat(Clone)/Sprite/Input", "桃园");
                s.Click("ClanCreat(Clone)/creatBtn");
                s.Until(() => s.Shows("ClanCreat(Clone)/Sprite/tips") && s.Text("ClanCreat(Clone)/Sprite/tips") == "该军团名称已被使用", "the name refusal");
                // Gems are then cut to 100 on the server, so the second try with a free name is
                // refused for gems.
                s.Server.Edit("lb", st => st["gem"] = 100);
                Type(s, "ClanCreat(Clone)/Sprite/Input", "蜀汉");
                s.Click("ClanCreat(Clone)/creatBtn");
                // Neither refusal may charge or create anything: clan_id stays 0, gems stay at 100
                // and the shared state still holds only clan 50.
                s.Until(() => s.Text("ClanCreat(Clone)/Sprite/tips") == "元宝不足", "the gem refusal");
                Assert.Equal(0L, (long)s.State["clan_id"]);
                Assert.Equal(100L, (long)s.State["gem"]);
                Assert.Single((JsonArray)s.Server.SharedState()["clans"]);
            }
        }

        [Fact]
        public void TheBottomBarsClanButtonShowsTheClansToJoin()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Other(s, "gy", "关羽");
                AddClan(s, 50, "桃园", "gy");
                s.EnterCity();
                // Button 6 of the bottom bar opens the clan list straight from the city.
                s.Click("BottomBar/buttons/6");
                s.Until(() => s.Shows(List + "name") && s.Text(List + "name") == "桃园", "the clan list");
                // With no clan, Button0 of the clan panel is disabled.
                Assert.False(Scene.Find("Clan_Panel(Clone)/Container/btns/Button0").GetComponent<UIButton>().isEnabled);
            }
        }

        [Fact]
        public void WithoutAClanTheClanWarButtonShowsNoWarAndCloses()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                // Button 1 of the second bar opens the clan war; without a clan it shows a no-war
                // panel instead of ClanFight.
                s.OpenSecondBar("1");
                s.Click("NoClanFight(Clone)/Container/btnClose");
                s.Until(() => !s.Shows("NoClanFight(Clone)/Container/btnClose"), "the panel closing");
                Assert.Null(Object.FindObjectOfType<ClanFight>());
            }
        }

        [Fact]
        public void AnInvitationArrivingOpensTheInvitationsAndOneIsAgreedTo()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                long lb = TwoClans(s);
                // Clan 51 already invites lb, and lb's unread clan_invite is set to 1 before
                // entering the city.
                s.Server.EditShared(sh => ((JsonObject)((JsonArray)sh["clans"])[1])["invites"] = new JsonArray { new JsonObject { { "id", 9 }, { "pid", lb } } });
                s.Server.Edit("lb", st => st["unread"] = new JsonObject { { "clan_invite", 1 } });
                s.EnterCity();
                // the notice and the home ad go first
                s.Click("BroadPanel(Clone)/Container/btnClose");
                s.Click("AdPopupPanel(Clone)/Container/btnClose");
                // gy's own connection sends a live invite from clan 50 to lb, and the server must
                // answer code 200.
                using (ClanWarTests.Member gy = new ClanWarTests.Member(s, "gy"))
                    Assert.Equal(200L, gy.Request("player.clanHandler.invite", new JsonObject { { "clan_id", 50 }, { "tid", lb } })["code"]);
                ClanInvitationOpenItem tao = null;
                // Waits for two invitation items, one per clan, and keeps clan 50's item in tao.
                s.Until(() => Object.FindObjectsOfType<ClanInvitationOpenItem>().Length == 2
                    && (tao = Object.FindObjectsOfType<ClanInvitationOpenItem>().FirstOrDefault(i => i.transform.Find("title/txt").GetComponent<UILabel>().text == "桃园")) != null, "the two invitations");
                // Lets the scene run 0.3 seconds before the click on the invitation item.
                Scene.RunFor(0.3f);
                UICamera.Click(tao.transform.Find("btn/btn_agree").gameObject);
                s.Until(() => (long)s.State["clan_id"] == 50, "the clan joined");
                // the other clan's invitation goes with the join, and no invitation is left to count
                Assert.Empty((JsonArray)Clan(s, 51)["invites"]);
                // Joining clan 50 also clears clan 51's invite and resets lb's unread clan_invite
                // to 0.
                Assert.Equal(0L, (long)((JsonObject)s.State["unread"])["clan_invite"]);
            }
        }

        [Fact]
        public void OrdersThePlayersToInviteByPowerAndSearchesAName()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Other(s, "gy", "关羽");
                Other(s, "zf", "张飞");
                // gy has VIP 3 and zf has power 5000, so the two sort orders put them differently
                // and each order can be told apart.
                s.Server.Edit("gy", st => st["vip"] = 3);
                s.Server.Edit("zf", st => st["power"] = 5000);
                AddClan(s, 50, "桃园", "lb");
                OpenMyClan(s, "桃园");
                s.Click("MyClan(Clone)/Container/ClanInfo/admin/inviteBtn");
                const string search = "ClanInvite(Clone)/Container/SearchPanel/searchBox/";
                // The default order is by VIP level, so gy comes before zf.
                s.Until(() => Invitable(s).SequenceEqual(new[] { "关羽", "张飞" }), "the players by VIP level");
                s.Click(search + "levels");
                s.Click(search + "levels/Drop-down List/战斗力");
                // Choosing the power entry of the drop-down reverses the order and shows that
                // entry as the label.
                s.Until(() => Invitable(s).SequenceEqual(new[] { "张飞", "关羽" }), "the players by power");
                Assert.Equal("战斗力", s.Text(search + "levels/Label"));
                s.Click(search + "keyword");
                Scene.Type(search + "keyword", "关");
                // The Return key submits the keyword, leaving only the names that contain it.
                EngineHost.PressKey(KeyCode.Return);
                s.Until(() => Invitable(s).SequenceEqual(new[] { "关羽" }), "the name searched");
            }
        }

        /// The names in the invite list, in its order.
        static string[] Invitable(GameSession s)
        {
            // Returns an empty array until the grid shows, so the polls above can call it before
            // the list opens.
            if (!s.Shows("ClanInvite(Clone)/Container/ContentPanel/Grid")) return new string[0];
            Transform grid = Scene.Find("ClanInvite(Clone)/Container/ContentPanel/Grid").transform;
            // Walks the grid's children in their order and keeps only invite rows, skipping other
            // children, then reads each row's name label.
            return Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i)).Where(t => t.GetComponents<ClanInvitePlayerItem>().Length > 0)
                .Select(t => t.Find("name_label").GetComponent<UILabel>().text).ToArray();
        }
    }
}
