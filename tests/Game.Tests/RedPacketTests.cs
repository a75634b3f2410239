/*
 * Drives the clan red-packet screens through the real client against the test server and checks
 * both the shown labels and the server's stored state. The helpers write a clan and its packets
 * straight into the server's state: ClanWithGift sets up clan 50 with one packet from gy, and
 * OwnPackets gives lb packets of his own to send or deposit. Each test then opens a screen, clicks
 * through it, and reads the result back via SharedState or State. Every session logs in as lb, so
 * lb is the actor in all tests and gy only sends packets.
 */
using System.Linq;
using SimpleJson;
using UnityEngine;
using UnityPlayer;
using Xunit;

namespace Game.Tests
{
    public class RedPacketTests
    {
        /// <summary>
        /// Setup passed to each GameSession: a guideStep of 1000 and a stock of 100 gems, which the
        /// paid-open test spends down to 80.
        /// </summary>
        static void PastGuide(JsonObject st) { st["guideStep"] = 1000; st["name"] = "刘备"; st["gem"] = 100; }

        /// <summary>
        /// Reads the player id the server gave an account from that account's state; the clan
        /// members, packet senders and red bags are all keyed by it.
        /// </summary>
        static long Pid(GameSession s, string account) { return (long)s.Server.State(account)["pid"]; }

        /// Clan 50 of lb (leader) and gy; gy has sent a packet of 10 shares worth 20 礼金 each.
        static void ClanWithGift(GameSession s, long sendAt = 0)
        {
            // gy has to be edited before lb's id is read on the next lines, and both accounts get
            // clan_id 50; only lb gets ClanAdmin 1.
            s.Server.Edit("gy", st => { st["guideStep"] = 1000; st["name"] = "关羽"; st["clan_id"] = 50; st["ClanAdmin"] = 0; });
            s.Server.Edit("lb", st => { st["clan_id"] = 50; st["ClanAdmin"] = 1; });
            long lb = Pid(s, "lb"), gy = Pid(s, "gy");
            // The clan and its packet are written into shared state, so lb's client sees them when
            // it first asks for the list. A send_at of 0 puts the packet's release in the past, so
            // it can be grabbed; a later time leaves it pending.
            s.Server.EditShared(sh =>
            {
                sh["clans"] = new JsonArray { new JsonObject { { "id", 50 }, { "name", "桃园" }, { "desc", "" }, { "leader", lb }, { "vices", new JsonArray() },
                    { "members", new JsonArray { lb, gy } }, { "asks", new JsonArray() }, { "invites", new JsonArray() }, { "add_time", 0 } } };
                sh["clan_gifts"] = new JsonArray { new JsonObject { { "id", 7 }, { "clan_id", 50 }, { "pid", gy }, { "content", "关羽的红包" }, { "cnt", 10 },
                    { "left", 10 }, { "red_val", 20 }, { "send_at", sendAt }, { "got", new JsonArray() } } };
            });
        }

        /// <summary>
        /// The first clan packet as the server now holds it; tests read its left count to see
        /// whether a grab went through.
        /// </summary>
        static JsonObject Gift(GameSession s) { return (JsonObject)((JsonArray)s.Server.SharedState()["clan_gifts"])[0]; }

        [Fact]
        public void GrabsAClanRedPacketAndOpensItFree()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                ClanWithGift(s);
                s.OpenSecondBar("3");
                // One ClanHongBaoItem must exist, because only gy's packet is in the clan.
                s.Until(() => Object.FindObjectsOfType<ClanHongBaoItem>().Length == 1, "the packet row");
                ClanHongBaoItem row = Object.FindObjectsOfType<ClanHongBaoItem>()[0];
                // The row is filled after it appears, so the test waits for its content before
                // reading the left count.
                s.Until(() => row.transform.Find("content").GetComponent<UILabel>().text == "关羽的红包", "the row's content");
                Assert.Equal("10 / 10", row.transform.Find("LabelLeftValue").GetComponent<UILabel>().text);
                UICamera.Click(row.transform.Find("btnGrab").gameObject);
                s.Until(() => Object.FindObjectsOfType<HongBaoOpener>().Length == 1, "the opener");
                // The share is taken from the server's count when the opener appears, before any
                // open button is pressed: 10 becomes 9.
                Assert.Equal(9L, (long)Gift(s)["left"]);
                string opener = Object.FindObjectsOfType<HongBaoOpener>()[0].name + "/";
                s.Click(opener + "Container/Button_Free");
                s.Until(() => s.Shows(opener + "ContainerOpened/styleCommon/Label/num"), "the opened packet");
                Assert.Equal("20", s.Text(opener + "ContainerOpened/styleCommon/Label/num"));
                // The free open credits the packet's red_val of 20 into gem_blue.
                Assert.Equal(20L, (long)s.State["gem_blue"]);
            }
        }

        /// lb's own packets to send: 30 of a purchase (pur_id 3), 20 礼金 each, 5 contribution each when deposited.
        static void OwnPackets(GameSession s)
        {
            string lb = Pid(s, "lb").ToString();
            s.Server.EditShared(sh => sh["red"] = new JsonObject { { lb, new JsonObject { { "bag", new JsonArray { new JsonObject {
                { "type", 1 }, { "pur_id", 3 }, { "cnt", 30 }, { "total", 30 }, { "dayMax", 30 }, { "dayLeft", 30 }, { "pur_note", "648元宝" },
                { "content", "刘备的红包" }, { "red_val", 20 }, { "per_add", 5 } } } } } } });
        }

        /// <summary>
        /// Returns null once lb's bag is empty, so a test can tell a used-up batch from one that
        /// still has packets.
        /// </summary>
        static JsonObject OwnPacket(GameSession s)
        {
            JsonArray bag = (JsonArray)((JsonObject)((JsonObject)s.Server.SharedState()["red"])[Pid(s, "lb").ToString()])["bag"];
            return bag.Count == 0 ? null : (JsonObject)bag[0];
        }

        /// <summary>
        /// Waits until exactly one component of type T exists and then returns it; a second
        /// instance would keep the wait from ending.
        /// </summary>
        static T Row<T>(GameSession s, string what) where T : Component
        {
            s.Until(() => Object.FindObjectsOfType<T>().Length == 1, what);
            return Object.FindObjectsOfType<T>()[0];
        }

        /// The packet row of that content once it has started (its grab button wired).
        static ClanHongBaoItem GiftRow(GameSession s, string content)
        {
            ClanHongBaoItem row = null;
            // The row is assigned inside the condition, so the value that ended the wait is the
            // one returned; matching on Contains also finds rows whose label wraps the content in
            // other text.
            s.Until(() => (row = Object.FindObjectsOfType<ClanHongBaoItem>().FirstOrDefault(r => r.transform.Find("content").GetComponent<UILabel>().text.Contains(content))) != null, content);
            return row;
        }

        [Fact]
        public void OpensAGrabbedPacketForGemsAtThreeTimesItsValue()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                ClanWithGift(s);
                s.OpenSecondBar("3");
                UICamera.Click(GiftRow(s, "关羽的红包").transform.Find("btnGrab").gameObject);
                string opener = Row<HongBaoOpener>(s, "the opener").name + "/";
                // The paid button is checked for being enabled as well as shown, because clicking
                // it before that would do nothing.
                s.Until(() => s.Shows(opener + "Container/Label") && Scene.Find(opener + "Container/Button_Pur").GetComponent<UIButton>().isEnabled, "the paid offer");
                Assert.Equal("花费20元宝豪华开启,即可", s.Text(opener + "Container/Label"));
                Assert.Equal("60", s.Text(opener + "Container/Label/Sprite/num"));
                // Worked numbers: the paid open costs the 20 red_val in gems, so gem falls from
                // 100 to 80, and it pays three times 20, so gem_blue becomes 60.
                s.Click(opener + "Container/Button_Pur");
                s.Until(() => s.Shows(opener + "ContainerOpened/styleCommon/Label/num"), "the opened packet");
                Assert.Equal("60", s.Text(opener + "ContainerOpened/styleCommon/Label/num"));
                Assert.Equal(80L, (long)s.State["gem"]);
                Assert.Equal(60L, (long)s.State["gem_blue"]);
            }
        }

        [Fact]
        public void SendsABatchOfMyPacketsToTheClan()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                ClanWithGift(s);
                OwnPackets(s);
                s.OpenSecondBar("3");
                GiftRow(s, "关羽的红包");
                // The list's name is read at run time and used as the path prefix for its
                // Button_Public.
                s.Click(Row<ClanHongBaoList>(s, "the packet list").name + "/Container/bottomButtons/Button_Public");
                HongBaoPublishItem row = Row<HongBaoPublishItem>(s, "my packets");
                s.Until(() => row.transform.Find("LabelNum").GetComponent<UILabel>().text == "x30", "the row's count");
                // Sending releases one batch of 10 from the 30 lb holds: a second clan_gifts entry
                // with left 10 appears, and the bag count falls to 20.
                UICamera.Click(row.transform.Find("btnGive").gameObject);
                Row<HongbMPrize>(s, "the sent prize");
                JsonArray gifts = (JsonArray)s.Server.SharedState()["clan_gifts"];
                Assert.Equal(2, gifts.Count);
                Assert.Equal(Pid(s, "lb"), (long)((JsonObject)gifts[1])["pid"]);
                Assert.Equal(10L, (long)((JsonObject)gifts[1])["left"]);
                Assert.Equal(20L, (long)OwnPacket(s)["cnt"]);
                // The other clan member's clan_red unread counter goes to 1, so gy is notified of
                // the new packet.
                Assert.Equal(1L, (long)((JsonObject)s.Server.State("gy")["unread"])["clan_red"]);
                // The clan list refreshes to show both packets, gy's and the new one.
                s.Until(() => Object.FindObjectsOfType<ClanHongBaoItem>().Length == 2, "the new packet in the clan's list");
                // the released packet's row in the world channel: a red-packet row (flag 21) with the packet and its worth
                JsonObject said = (JsonObject)((JsonArray)s.Server.SharedState()["chats"])[0];
                Assert.Equal(new object[] { 3L, 21L, (long)((JsonObject)gifts[1])["id"], 20L }, new[] { said["type"], said["flag"], said["pg_id"], said["red_val"] });
            }
        }

        [Fact]
        public void GrabsAClanPacketFromItsRowInTheWorldChat()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                ClanWithGift(s);
                // The chat entry points at gift id 7, the packet ClanWithGift created, through
                // pg_id, and carries flag 21 so the chat panel draws it as a packet row.
                s.Server.EditShared(sh => sh["chats"] = new JsonArray { new JsonObject { { "id", 1 }, { "type", 3 }, { "sender", Pid(s, "gy") }, { "clan_id", 50 },
                    { "flag", 21 }, { "pg_id", 7 }, { "red_val", 20 }, { "content", "关羽的红包" }, { "add_time", 1 } } });
                ChatTests.OpenChat(s);
                const string row = "ChatPanel(Clone)/Container/AllContentPanel/Grid/ChatOtherItem(Clone)/hongbaoItem/";
                // The button's label text is waited on along with its visibility, so the click
                // lands only after the row has been filled.
                s.Until(() => s.Shows(row + "btn/Label") && s.Text(row + "btn/Label") == "抢红包", "the packet's row");
                Assert.Equal("[6b583d]你的军团[d0461b]关羽[-]发放红包啦，价值[d0461b]20[-]礼金，赶快去抢吧。", s.Text(row + "content/Label"));
                s.Click(row + "btn");
                // A grab from chat lowers the same server count as a grab from the clan list, from
                // 10 to 9.
                s.Until(() => (long)Gift(s)["left"] == 9, "the share grabbed");
                JsonObject got = (JsonObject)((JsonArray)((JsonObject)((JsonObject)s.Server.SharedState()["red"])[Pid(s, "lb").ToString()])["bag"])[0];
                // The grabbed share goes into lb's own red bag as type 2 at the packet's value;
                // OwnPackets uses type 1 for purchased packets.
                Assert.Equal(new object[] { 2L, 20L }, new[] { got["type"], got["red_val"] });
                // The grab then brings up the clan's packet panel.
                s.Until(() => s.Shows("GrabHongBaoPanel(Clone)/Container/btnClose"), "the clan's packets");
            }
        }

        [Fact]
        public void MyClansRedPacketButtonOpensTheClansPackets()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                ClanWithGift(s);
                ClanTests.OpenMyClan(s, "桃园");
                // The clan screen's huodongBtn leads to the same packet rows that the second bar's
                // tab 3 shows.
                s.Click("MyClan(Clone)/Container/btns/huodongBtn");
                Assert.Equal("关羽的红包", GiftRow(s, "关羽的红包").transform.Find("content").GetComponent<UILabel>().text);
            }
        }

        [Fact]
        public void DepositsABatchIntoTheClanStoreForContribution()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                ClanWithGift(s);
                OwnPackets(s);
                s.OpenSecondBar("3");
                GiftRow(s, "关羽的红包");
                s.Click(Row<ClanHongBaoList>(s, "the packet list").name + "/Container/bottomButtons/Button_Store");
                HongBaoStoreClanItem row = Row<HongBaoStoreClanItem>(s, "my packets to deposit");
                s.Until(() => row.transform.Find("Label1/num").GetComponent<UILabel>().text == "30/30", "the row's count");
                // Depositing moves one batch of 10 into clan_hb_store, and at per_add 5 each lb's
                // clan_score becomes 10 × 5 = 50, while the bag keeps 30 − 10 = 20.
                UICamera.Click(row.transform.Find("btnGive").gameObject);
                Row<HongbMPrize>(s, "the deposit prize");
                JsonArray store = (JsonArray)s.Server.SharedState()["clan_hb_store"];
                Assert.Equal(10L, (long)((JsonObject)store[0])["cnt"]);
                Assert.Equal(50L, (long)s.State["clan_score"]);
                Assert.Equal(20L, (long)OwnPacket(s)["cnt"]);
            }
        }

        [Fact]
        public void RefusesAPacketNotYetSentOrAlreadyGrabbed()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                ClanWithGift(s);
                long gy = Pid(s, "gy");
                // A second packet from gy that is released an hour from now, so its row counts as
                // not yet sent.
                s.Server.EditShared(sh => ((JsonArray)sh["clan_gifts"]).Add(new JsonObject { { "id", 8 }, { "clan_id", 50 }, { "pid", gy }, { "content", "晚上的红包" },
                    { "cnt", 10 }, { "left", 10 }, { "red_val", 20 }, { "send_at", System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600 }, { "got", new JsonArray() } }));
                s.OpenSecondBar("3");
                // The pending packet is found by the text its row shows while unsent, not by its
                // content, and its grab button is disabled.
                ClanHongBaoItem pending = GiftRow(s, "后发放"), row = GiftRow(s, "关羽的红包");
                Assert.False(pending.transform.Find("btnGrab").GetComponent<UIButton>().isEnabled);
                // lb is written into the first packet's got list behind the client's back. The
                // list is not refreshed, so the button can still be clicked, and the server's
                // refusal is what gets tested.
                s.Server.EditShared(sh => ((JsonObject)((JsonArray)sh["clan_gifts"])[0])["got"] = new JsonArray { Pid(s, "lb") });
                UICamera.Click(row.transform.Find("btnGrab").gameObject);
                s.Until(() => Scene.Screen().Contains("您已经抢过这个红包了"), "the refusal");
                // The refused grab leaves the count at 10 and opens no opener.
                Assert.Equal(10L, (long)Gift(s)["left"]);
                Assert.Empty(Object.FindObjectsOfType<HongBaoOpener>());
            }
        }

        [Fact]
        public void DepositsFromTheBagsRedPacketTab()
        {
            using (GameSession s = new GameSession("lb", PastGuide))
            {
                ClanWithGift(s);
                OwnPackets(s);
                s.Login();
                s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.CityHome, "the city");
                s.Click("Container/BtnPanel/MenuButton");
                // The test waits for the tab to have click handlers because the button shows
                // before they are attached, and an earlier click would be lost.
                s.Until(() => s.Shows("BagPanel(Clone)/Container/tabs/hongbao") && Scene.Find("BagPanel(Clone)/Container/tabs/hongbao").GetComponent<UIButton>().onClick.Count > 0, "the bag's tabs");
                s.Click("BagPanel(Clone)/Container/tabs/hongbao");
                BagHongBaoItem row = Row<BagHongBaoItem>(s, "my packets in the bag");
                // The row has to show its remaining time, a label with the expiry suffix, before
                // its button is used.
                s.Until(() => row.GetComponentsInChildren<UILabel>().Any(l => l.text.EndsWith("后过期")), "the packet's expiry");
                UICamera.Click(row.transform.Find("btn").gameObject);
                string publisher = Row<HongBaoPublisher>(s, "the publisher").name + "/";
                // The publisher's line is built from the bag entry's pur_note and its count of 30.
                s.Until(() => s.Text(publisher + "Container/bg_di/Label2") == "购买648元宝获得30个红包", "the publisher's text");
                // Depositing from the bag has the same result as depositing from the clan list: 10
                // packets stored, 20 left, and 50 contribution.
                s.Click(publisher + "Container/btnPutClan");
                Row<HongbMPrize>(s, "the deposit prize");
                Assert.Equal(10L, (long)((JsonObject)((JsonArray)s.Server.SharedState()["clan_hb_store"])[0])["cnt"]);
                Assert.Equal(20L, (long)OwnPacket(s)["cnt"]);
                Assert.Equal(50L, (long)s.State["clan_score"]);
            }
        }
    }
}
