/*
 * Tests the chat panel, the friends list and quick phrases against the test server. Each test
 * seeds per-account state and the shared keys "chats", "friends", "clans" and "chat", drives the
 * UI with clicks, typing and key presses, and waits with s.Until for either the screen or the
 * server to change before asserting. The read-back helpers tolerate keys never written: Chats
 * returns an empty array and Friendship returns null. Contents and Names scrape the labels
 * currently in the scene. The assertions show chat types in use: 3 for world messages, 1 for clan
 * messages carrying clan_id, and 2 for private messages carrying tid.
 */
using System.Linq;
using SimpleJson;
using UnityEngine;
using UnityPlayer;
using Xunit;

namespace Game.Tests
{
    public class ChatTests
    {
        /// <summary>
        /// Unlike the brother tests, no level is set here.
        /// </summary>
        static void PastGuide(JsonObject st) { st["guideStep"] = 1000; st["name"] = "刘备"; }

        /// <summary>
        /// Internal so other test classes can open the chat; it clicks the icon only once a
        /// UIEventListener is attached, then waits for the send button.
        /// </summary>
        internal static void OpenChat(GameSession s)
        {
            s.EnterCity();
            s.Until(() => s.Shows("Chat/ChatWidget/icon") && Scene.Find("Chat/ChatWidget/icon").GetComponents<UIEventListener>().Length > 0, "the chat icon");
            s.Click("Chat/ChatWidget/icon");
            s.Until(() => s.Shows("ChatPanel(Clone)/Container/Inputer/Container/sendBtn"), "the chat panel");
        }

        /// <summary>
        /// Collects message texts from ChatOtherItem rows whose grandparent is named after the
        /// panel (AllContentPanel or ClanContentPanel), taking only labels named "Label" under a
        /// "content" node; callers match with EndsWith rather than equality.
        /// </summary>
        static string[] Contents(string panel)
        {
            return Object.FindObjectsOfType<ChatOtherItem>().Where(i => i.transform.parent.parent.name == panel)
                .SelectMany(i => i.GetComponentsInChildren<UILabel>()).Where(l => l.name == "Label" && l.transform.parent.name == "content")
                .Select(l => l.text).ToArray();
        }

        /// <summary>
        /// Returns an empty array while "chats" has never been written, so Count and indexing read
        /// as zero messages.
        /// </summary>
        static JsonArray Chats(GameSession s)
        {
            object v;
            return s.Server.SharedState().TryGetValue("chats", out v) ? (JsonArray)v : new JsonArray();
        }

        /// 关羽 has greeted in the world channel; the chat opens on it. Answers 关羽's pid.
        static long WorldGreetingOpened(GameSession s)
        {
            s.Server.Edit("gy", st => { st["guideStep"] = 1000; st["name"] = "关羽"; });
            long gy = (long)s.Server.State("gy")["pid"];
            // Replaces "chats" with a single world message from gy, so any message sent later in
            // the test lands at index 1.
            s.Server.EditShared(sh => sh["chats"] = new JsonArray {
                new JsonObject { { "id", 1 }, { "type", 3 }, { "sender", gy }, { "content", "兄长安好" }, { "add_time", 1 } } });
            OpenChat(s);
            // The message is awaited before returning, so callers start with the chat panel open
            // on the world channel.
            s.Until(() => Contents("AllContentPanel").Any(t => t.EndsWith("兄长安好")), "the world message");
            return gy;
        }

        [Fact]
        public void ReadsTheWorldChannelAndSaysSomething()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                WorldGreetingOpened(s);
                Scene.Type("ChatPanel(Clone)/Container/Inputer/Container/inputer", "二弟辛苦");
                s.Click("ChatPanel(Clone)/Container/Inputer/Container/sendBtn");
                s.Until(() => Contents("AllContentPanel").Any(t => t.EndsWith("二弟辛苦")), "my message, pushed back");
                // Index 1 is the message just sent, because the seeded greeting occupies index 0.
                JsonObject mine = (JsonObject)Chats(s)[1];
                Assert.Equal(3L, (long)mine["type"]);
                Assert.Equal((long)s.State["pid"], (long)mine["sender"]);
            }
        }

        /// <summary>
        /// Path prefix of the friends panel, shared by the friends tests below.
        /// </summary>
        const string Friends = "friends_Panel(Clone)/Container/mainPanel/";

        /// <summary>
        /// Appends a friendship with the given id from "from" (a) to "to" (b), creating the array
        /// on first use; the tests show state 1 listed as a friend and state 0 as a request from a
        /// to b.
        /// </summary>
        static void Friend(GameSession s, long id, string from, string to, int state)
        {
            long a = (long)s.Server.State(from)["pid"], b = (long)s.Server.State(to)["pid"];
            s.Server.EditShared(sh =>
            {
                if (!sh.ContainsKey("friends")) sh["friends"] = new JsonArray();
                ((JsonArray)sh["friends"]).Add(new JsonObject { { "id", id }, { "a", a }, { "b", b }, { "state", state } });
            });
        }

        /// <summary>
        /// Returns null when "friends" is missing or no entry has the id, which the tests use to
        /// assert a deletion.
        /// </summary>
        static JsonObject Friendship(GameSession s, long id)
        {
            object v;
            return s.Server.SharedState().TryGetValue("friends", out v) ? ((JsonArray)v).Cast<JsonObject>().FirstOrDefault(f => (long)f["id"] == id) : null;
        }

        /// <summary>
        /// Names of active username labels, which are the rows currently visible in whichever
        /// friends tab is open.
        /// </summary>
        static string[] Names()
        {
            return Object.FindObjectsOfType<UILabel>().Where(l => l.name == "username" && l.gameObject.activeInHierarchy).Select(l => l.text).ToArray();
        }

        /// Clicks a button of the friend row that shows that name.
        static void ClickRowButton(string name, string button)
        {
            // First throws if no visible row shows the name; the button is looked up among the
            // children of the label's parent.
            UILabel label = Object.FindObjectsOfType<UILabel>().First(l => l.name == "username" && l.text == name && l.gameObject.activeInHierarchy);
            UICamera.Click(label.transform.parent.Find(button).gameObject);
        }

        /// <summary>
        /// Takes alternating account and name pairs, for example ("gy", "关羽", "zf", "张飞"), and
        /// gives each account guide step 1000 and that name.
        /// </summary>
        static void Named(GameSession s, params string[] accountAndName)
        {
            for (int i = 0; i < accountAndName.Length; i += 2)
                s.Server.Edit(accountAndName[i], st => { st["guideStep"] = 1000; st["name"] = accountAndName[i + 1]; });
        }

        [Fact]
        public void FriendsListAcceptsARequestRejectsOneAndCancelsMine()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Named(s, "gy", "关羽", "zf", "张飞", "mc", "马超", "zy", "赵云");
                // Seeds one friend (mc), two requests to lb (ids 2 and 4) and one request from lb
                // (id 3), so the friends tab shows only 马超 and the requests badge reads 2.
                Friend(s, 1, "lb", "mc", 1);
                Friend(s, 2, "gy", "lb", 0);
                Friend(s, 3, "lb", "zf", 0);
                Friend(s, 4, "zy", "lb", 0);
                s.OpenMenu();
                s.Click("Container/content/btn5");
                s.Until(() => Names().SequenceEqual(new[] { "马超" }), "my friends");
                Assert.Equal("2", s.Text(Friends + "uiPanel/bgSprite/btn3/countSprite/Label"));
                s.Click(Friends + "uiPanel/bgSprite/btn3");
                s.Until(() => Names().OrderBy(n => n).SequenceEqual(new[] { "关羽", "赵云" }.OrderBy(n => n)), "the requests to me");
                // btn_1 on gy's request accepts it, setting entry 2's state to 1, while btn_2 on
                // zy's rejects it, removing entry 4.
                ClickRowButton("关羽", "btn_1");
                ClickRowButton("赵云", "btn_2");
                // Once both requests are handled the rows go and the count badge is hidden.
                s.Until(() => Names().Length == 0 && !s.Shows(Friends + "uiPanel/bgSprite/btn3/countSprite"), "the rows to go");
                Assert.Equal(1L, (long)Friendship(s, 2)["state"]);
                Assert.Null(Friendship(s, 4));
                // btn2 lists requests lb sent, which is only zf's; btn_3 cancels it and removes
                // entry 3.
                s.Click(Friends + "uiPanel/bgSprite/btn2");
                s.Until(() => Names().SequenceEqual(new[] { "张飞" }), "my request");
                s.Click("bgSprite/btn_3");
                s.Until(() => Names().Length == 0, "the request to go");
                Assert.Null(Friendship(s, 3));
            }
        }

        [Fact]
        public void FindsAPlayerByNameAndAsksHimToBeFriends()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Named(s, "gy", "关羽", "zf", "张飞");
                // An existing request from lb to zf makes the later request to zf fail.
                Friend(s, 3, "lb", "zf", 0);
                s.OpenMenu();
                s.Click("Container/content/btn5");
                s.Click(Friends + "uiPanel/titlebg/search_btn");
                // The search button with no keyword lists gy and zf.
                s.Until(() => Names().OrderBy(n => n).SequenceEqual(new[] { "关羽", "张飞" }.OrderBy(n => n)), "the players of my level range");
                ClickRowButton("张飞", "btn_4");
                s.Until(() => s.Shows("MessageBox(Clone)/Text") && s.Text("MessageBox(Clone)/Text") == "申请盟友失败，请重试！", "the refusal (asked before)");
                string keyword = Friends + "uiPanel/searchBox/keyword";
                s.Click(keyword);
                // Typing a keyword and pressing Return narrows the list to matching names.
                Scene.Type(keyword, "关");
                EngineHost.PressKey(KeyCode.Return);
                s.Until(() => Names().SequenceEqual(new[] { "关羽" }), "the player found by name");
                ClickRowButton("关羽", "btn_4");
                s.Until(() => s.Text("bgSprite/btn_4/Label") == "已申请", "the request sent");
                long lb = (long)s.State["pid"], gy = (long)s.Server.State("gy")["pid"];
                // The new request is stored as a state-0 entry from lb to gy, and gy's unread
                // friend count becomes 1.
                Assert.Contains(((JsonArray)s.Server.SharedState()["friends"]).Cast<JsonObject>(), f => (long)f["a"] == lb && (long)f["b"] == gy && (long)f["state"] == 0);
                Assert.Equal(1L, (long)((JsonObject)s.Server.State("gy")["unread"])["friend"]);
            }
        }

        [Fact]
        public void ViewsAFriendAndDeletesHim()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                Named(s, "mc", "马超");
                // mc's level is set to 3 so the details page's level value can be checked.
                s.Server.Edit("mc", st => st["level"] = 3);
                Friend(s, 1, "lb", "mc", 1);
                s.OpenMenu();
                s.Click("Container/content/btn5");
                s.Until(() => Names().SequenceEqual(new[] { "马超" }), "my friend");
                s.Click(Friends + "List_Panel/grid/0");
                s.Until(() => s.Text("FriendDetail(Clone)/contentSprite/content/friend_total/Value") == "1/50", "his details");
                Assert.Equal("马超", s.Text("FriendDetail(Clone)/titleSprite/Label"));
                Assert.Equal("3", s.Text("FriendDetail(Clone)/contentSprite/content/level/Value"));
                // Confirming on the details page deletes friendship 1 and closes the page.
                s.Click("FriendDetail(Clone)/btnConfirm");
                s.Until(() => Names().Length == 0 && !s.Shows("FriendDetail(Clone)"), "the friend's row and details to go");
                Assert.Null(Friendship(s, 1));
            }
        }

        [Fact]
        public void SaysSomethingOnTheClanChannel()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                s.Server.Edit("gy", st => { st["guideStep"] = 1000; st["name"] = "关羽"; });
                long lb = (long)s.Server.State("lb")["pid"], gy = (long)s.Server.State("gy")["pid"];
                // Seeds clan 50 with lb as leader and gy as member; both accounts also get clan_id
                // 50 below.
                s.Server.EditShared(sh => sh["clans"] = new JsonArray { new JsonObject { { "id", 50 }, { "name", "桃园" }, { "desc", "" }, { "leader", lb },
                    { "vices", new JsonArray() }, { "members", new JsonArray { lb, gy } }, { "asks", new JsonArray() }, { "invites", new JsonArray() }, { "add_time", 0 } } });
                s.Server.Edit("lb", st => { st["clan_id"] = 50; st["ClanAdmin"] = 1; });
                s.Server.Edit("gy", st => st["clan_id"] = 50);
                OpenChat(s);
                // The world channel shows its empty marker because no chats are seeded.
                s.Until(() => s.Shows("ChatPanel(Clone)/Container/AllContentPanel/Container/empty"), "the world channel");
                s.Click("ChatPanel(Clone)/Container/tabButtons/btnClan");
                s.Until(() => s.Shows("ChatPanel(Clone)/Container/ClanContentPanel/Container/empty") && !s.Shows("ChatPanel(Clone)/Container/AllContentPanel/Grid"), "the clan channel");
                // The clan channel types into inputer2, while world and private messages use
                // inputer.
                Scene.Type("ChatPanel(Clone)/Container/Inputer/Container/inputer2", "今夜议事");
                s.Click("ChatPanel(Clone)/Container/Inputer/Container/sendBtn");
                s.Until(() => Contents("ClanContentPanel").Any(t => t.EndsWith("今夜议事")), "the clan message, pushed back");
                // Index 0 is this message because "chats" started empty; it is stored with type 1
                // and clan_id 50.
                JsonObject said = (JsonObject)Chats(s)[0];
                Assert.Equal(1L, (long)said["type"]);
                Assert.Equal(50L, (long)said["clan_id"]);
            }
        }

        [Fact]
        public void ClicksAWorldSpeakersHeadAndTalksToHimPrivately()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                long gy = WorldGreetingOpened(s);
                // Picks the first GeneralHead inside a chat row, which is gy's, since the greeting
                // is the only message.
                GameObject head = Object.FindObjectsOfType<GeneralHead>().First(h => h.GetComponentInParent<ChatOtherItem>() != null).gameObject;
                UICamera.Click(head);
                s.Until(() => s.Shows("UserDetailChat(Clone)/btnAdd") && Scene.Find("UserDetailChat(Clone)/btnAdd").activeInHierarchy
                    && s.Text("UserDetailChat(Clone)/contentSprite/content/nickname") == "关羽", "his details");
                // Adding from the details page switches the input to a private channel labelled
                // with gy's name.
                s.Click("UserDetailChat(Clone)/btnAdd");
                s.Until(() => s.Text("ChatPanel(Clone)/Container/Inputer/Container/channel2/Label") == "关羽", "the private channel to him");
                Scene.Type("ChatPanel(Clone)/Container/Inputer/Container/inputer", "二弟辛苦");
                s.Click("ChatPanel(Clone)/Container/Inputer/Container/sendBtn");
                // Two chats exist after sending: the greeting and this private message, stored
                // with type 2 and gy's pid as tid.
                s.Until(() => Chats(s).Count == 2, "the private message");
                JsonObject said = (JsonObject)Chats(s)[1];
                Assert.Equal(2L, (long)said["type"]);
                Assert.Equal(gy, (long)said["tid"]);
            }
        }

        [Fact]
        public void MyClansTalkButtonOpensTheClanChannelAndItsQuickPhrases()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                long lb = (long)s.Server.State("lb")["pid"];
                s.Server.EditShared(sh =>
                {
                    sh["clans"] = new JsonArray { new JsonObject { { "id", 50 }, { "name", "桃园" }, { "desc", "" }, { "leader", lb },
                        { "vices", new JsonArray() }, { "members", new JsonArray { lb } }, { "asks", new JsonArray() }, { "invites", new JsonArray() }, { "add_time", 0 } } };
                    // Quick phrases live under "chat", keyed by the owner's pid string, in list
                    // order.
                    sh["chat"] = new JsonObject { { lb.ToString(), new JsonObject { { "quick", new JsonArray { "集合", "冲锋" } } } } };
                });
                s.Server.Edit("lb", st => { st["clan_id"] = 50; st["ClanAdmin"] = 1; });
                // Reaches the clan page through the second bar instead of the bottom bar used in
                // the brother tests.
                s.OpenSecondBar("2");
                s.Until(() => s.Shows("MyClan(Clone)/Container/ClanName") && s.Text("MyClan(Clone)/Container/ClanName") == "桃园", "my clan");
                // The clan page's talk button opens the chat directly on the clan channel.
                s.Click("MyClan(Clone)/Container/btns/talkBtn");
                s.Until(() => s.Shows("ChatPanel(Clone)/Container/ClanContentPanel/Container/empty") && s.Shows("ChatPanel(Clone)/Container/Inputer/Container/inputer2")
                    && !s.Shows("ChatPanel(Clone)/Container/AllContentPanel/Grid"), "the clan channel");
                Scene.Type("ChatPanel(Clone)/Container/Inputer/Container/inputer2", "集合");
                s.Click("ChatPanel(Clone)/Container/Inputer/Container/sendBtn");
                s.Until(() => Contents("ClanContentPanel").Any(t => t.EndsWith("集合")), "the clan message, pushed back");
                Assert.Equal(1L, (long)((JsonObject)Chats(s)[0])["type"]);
                // the quick phrases come with the world channel's list
                s.Click("ChatPanel(Clone)/Container/tabButtons/btnWorld");
                // The clan message also appears in the world channel's list after switching tabs.
                s.Until(() => Contents("AllContentPanel").Any(t => t.EndsWith("集合")), "the world channel");
                s.Click("ChatPanel(Clone)/Container/Panel/QuickBtn");
                // The quick list shows the seeded phrases in their stored order.
                s.Until(() => Object.FindObjectsOfType<ChatQuickItem>().Select(i => i.transform.Find("Label").GetComponent<UILabel>().text).SequenceEqual(new[] { "集合", "冲锋" }), "my quick phrases");
            }
        }

        [Fact]
        public void FindsAPlayerByNameToTalkToPrivately()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                s.Server.Edit("gy", st => { st["guideStep"] = 1000; st["name"] = "关羽"; });
                OpenChat(s);
                // With no private partner yet, the private tab opens the name search.
                s.Click("ChatPanel(Clone)/Container/tabButtons/btnPrivate");
                // no one to talk to yet: the name search opens; an empty or unknown name is refused
                s.Click("ChatSearch(Clone)/Container/btnSearch");
                s.Until(() => Scene.Screen().Contains("请输入好友昵称"), "the empty name refused");
                Scene.Type("ChatSearch(Clone)/Container/Input", "曹操");
                s.Click("ChatSearch(Clone)/Container/btnSearch");
                s.Until(() => Scene.Screen().Contains("找不到该昵称的人物！"), "the unknown name refused");
                Scene.Type("ChatSearch(Clone)/Container/Input", "关羽");
                s.Click("ChatSearch(Clone)/Container/btnSearch");
                // A known name closes the search and sets the private channel label to that
                // player.
                s.Until(() => !s.Shows("ChatSearch(Clone)/Container/btnSearch") && s.Text("ChatPanel(Clone)/Container/Inputer/Container/channel2/Label") == "关羽", "the private channel to him");
                Scene.Type("ChatPanel(Clone)/Container/Inputer/Container/inputer", "云长何在");
                s.Click("ChatPanel(Clone)/Container/Inputer/Container/sendBtn");
                // This is the only chat, and its tid is gy's pid.
                s.Until(() => Chats(s).Count == 1, "the private message");
                Assert.Equal((long)s.Server.State("gy")["pid"], (long)((JsonObject)Chats(s)[0])["tid"]);
            }
        }

        /// <summary>
        /// Path prefix of the quick-phrase area inside the chat panel.
        /// </summary>
        const string Quick = "ChatPanel(Clone)/Container/Panel/";

        /// My quick phrases as the server keeps them.
        static string[] QuickPhrases(GameSession s)
        {
            // Returns an empty array when "chat" or the "quick" key is missing.
            object chat, quick;
            return s.Server.SharedState().TryGetValue("chat", out chat) && ((JsonObject)((JsonObject)chat)[s.State["pid"].ToString()]).TryGetValue("quick", out quick)
                ? ((JsonArray)quick).Select(q => (string)q).ToArray() : new string[0];
        }

        [Fact]
        public void AddsAQuickPhraseAndChoosesIt()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                OpenChat(s);
                s.Until(() => s.Shows("ChatPanel(Clone)/Container/AllContentPanel/Container/empty"), "the world channel with my phrases");
                s.Click(Quick + "QuickBtn");
                // btnAdd opens the phrase editor; entering with nothing typed is refused and the
                // editor stays open.
                s.Click(Quick + "Quick/btnAdd");
                // an empty phrase is refused and the box stays
                s.Click("ChatOpener(Clone)/Container/btnEnter");
                s.Until(() => Scene.Screen().Contains("请输入快捷文字内容！"), "the empty phrase refused");
                Scene.Type("ChatOpener(Clone)/Container/Container", "集合");
                s.Click("ChatOpener(Clone)/Container/btnEnter");
                // Entering a phrase stores it on the server as lb's only quick phrase.
                s.Until(() => QuickPhrases(s).SequenceEqual(new[] { "集合" }), "the phrase kept");
                s.Tap(Quick + "QuickBtn");
                s.Until(() => s.Shows(Quick + "Quick/Grid/QuickItem(Clone)/Label") && s.Text(Quick + "Quick/Grid/QuickItem(Clone)/Label") == "集合", "the phrase's row");
                // Choosing a phrase's row fills the chat input with it.
                s.Click(Quick + "Quick/Grid/QuickItem(Clone)");
                s.Until(() => Scene.Find("ChatPanel(Clone)/Container/Inputer/Container/inputer").GetComponent<UIInput>().value == "集合", "the phrase in the input");
            }
        }

        /// The edit button of a phrase's row in the list, once the row has started (rows of a list shown before are let go at once).
        static GameObject EditButton(GameSession s, string phrase)
        {
            // Besides the text, a row must have a parent and a listener on btnEdit before it is
            // returned, so the click reaches a row that can act.
            ChatQuickItem row = null;
            s.Until(() => (row = Object.FindObjectsOfType<ChatQuickItem>().FirstOrDefault(i => i.content == phrase && i.transform.parent != null
                && i.transform.Find("btnEdit").GetComponents<UIEventListener>().Length > 0)) != null, phrase + "'s row");
            return row.transform.Find("btnEdit").gameObject;
        }

        [Fact]
        public void EditsOneQuickPhraseAndDeletesAnother()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                long lb = (long)s.Server.State("lb")["pid"];
                // Seeds two phrases for lb so that one can be edited and the other deleted.
                s.Server.EditShared(sh => sh["chat"] = new JsonObject { { lb.ToString(), new JsonObject { { "quick", new JsonArray { "集合", "冲锋" } } } } });
                OpenChat(s);
                s.Until(() => s.Shows("ChatPanel(Clone)/Container/AllContentPanel/Container/empty"), "the world channel with my phrases");
                s.Click(Quick + "QuickBtn");
                UICamera.Click(EditButton(s, "冲锋"));
                // The editor opens pre-filled with the chosen phrase.
                s.Until(() => s.Shows("ChatOpener(Clone)/Container/Container/Label") && s.Text("ChatOpener(Clone)/Container/Container/Label") == "冲锋", "the phrase to edit");
                Scene.Type("ChatOpener(Clone)/Container/Container", "全军冲锋");
                s.Click("ChatOpener(Clone)/Container/btnEnter");
                s.Until(() => Scene.Screen().Contains("聊天快捷键更新成功！"), "the phrase edited");
                // The edit replaces the phrase in its place, keeping the order.
                Assert.Equal(new[] { "集合", "全军冲锋" }, QuickPhrases(s));
                s.Tap(Quick + "QuickBtn");
                // The list is opened again before the other phrase's edit button is clicked.
                UICamera.Click(EditButton(s, "集合"));
                // btnDel in the editor removes that phrase, leaving only the edited one.
                s.Click("ChatOpener(Clone)/Container/btnDel");
                s.Until(() => QuickPhrases(s).SequenceEqual(new[] { "全军冲锋" }), "the phrase deleted");
            }
        }
    }
}
