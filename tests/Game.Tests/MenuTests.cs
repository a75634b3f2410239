/*
 * Each test seeds an account, opens the game menu with OpenMenu, follows one entry, and checks the
 * screen together with the server's stored state (s.State). Seeds are JsonObject edits handed to
 * GameSession. PastGuide skips the guide and names the player, and Letter with Prize builds mails
 * and their attachments. Row finds a mail's row by its title, and Shows reads a child of that row,
 * so the tests can tell a claim button ("btnGet/btnGet") from a claimed stamp ("btnGet/getDown").
 * Server.Edit and Server.Push change the account or send messages mid-test, to cover refusals and
 * pushed counts.
 */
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
        /// <summary>
        /// Path prefixes of the menu, mailbox and settings panels; each ends in "/" so that Menu +
        /// "content/btn1" forms the full path.
        /// </summary>
        const string Menu = "CaiDan(Clone)/Container/", Mail = "MailBox(Clone)/Container/", Settings = "XitongShezhi(Clone)/Container/";

        /// <summary>
        /// guideStep 1000 skips the guide; the profile test reads the name back.
        /// </summary>
        static void PastGuide(JsonObject st) { st["guideStep"] = 1000; st["name"] = "刘备"; }

        /// <summary>
        /// One attachment: the resource key and its count.
        /// </summary>
        static JsonObject Prize(string key, long cnt) { return new JsonObject { { "key", key }, { "cnt", cnt } }; }

        /// <summary>
        /// state 0 is unclaimed and 1 claimed, as the seeds and the refusal test use it; with no
        /// prize arguments the prize array stays empty.
        /// </summary>
        static JsonObject Letter(long id, string title, long state, params JsonObject[] prize)
        {
            JsonObject mail = new JsonObject { { "id", id }, { "title", title }, { "content", "" }, { "state", state }, { "prize", new JsonArray() } };
            ((JsonArray)mail["prize"]).AddRange(prize);
            return mail;
        }

        /// <summary>
        /// The row is the parent of the first active "title" label with that text; null while none
        /// shows, so the waits check for null before using a row.
        /// </summary>
        static GameObject Row(string title)
        {
            return Object.FindObjectsOfType<UILabel>().Where(l => l.name == "title" && l.text == title && l.gameObject.activeInHierarchy).Select(l => l.transform.parent.gameObject).FirstOrDefault();
        }

        /// <summary>
        /// A child that is missing, or is inactive itself or through a parent, counts as not shown.
        /// </summary>
        static bool Shows(GameObject row, string path)
        {
            Transform t = row.transform.Find(path);
            return t != null && t.gameObject.activeInHierarchy;
        }

        [Fact]
        public void TheMenuOpensTheGrowthGuide()
        {
            using (GameSession s = new GameSession("grower", PastGuide))
            {
                s.OpenMenu();
                s.Click(Menu + "content/btn1");
                s.Until(() => s.Shows("Scroll View0/grid/0/title") && s.Text("Scroll View0/grid/0/title") == "武将上阵", "the tips");
                Assert.Equal(Player.instance().power.ToString(), s.Text("BreeUp(Clone)/Container/mainPanel/bg/Sprite/power"));
                // Following an entry closes the menu.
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
                // The label counts the account's generals against the cap.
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

        [Fact]
        public void MailFromTheMenuGivesTheNewPlayersGift()
        {
            using (GameSession s = new GameSession("reader", PastGuide))
            {
                s.OpenMenu();
                // The seed's unclaimed mail lights the dot on the mail button.
                s.Until(() => s.Shows(Menu + "content/btn4/light"), "the unread dot");
                s.Click(Menu + "content/btn4");
                s.Until(() => Row("新手礼包") != null && Row("欢迎来到桃园结义") != null, "the seed's two mails");
                // The welcome mail has no attachment and gets the text-only row, while the gift
                // row shows its claim button and no stamp.
                Assert.Equal("MailItemTextOnly(Clone)", Row("欢迎来到桃园结义").name);
                Assert.False(Shows(Row("新手礼包"), "btnGet/getDown"));
                UICamera.Click(Row("新手礼包").transform.Find("btnGet/btnGet").gameObject);
                // The gift lifts the seed's 200 gems, which the refusal test keeps untouched, to
                // 250.
                s.Until(() => Convert.ToInt64(s.State["gem"]) == 250 && Convert.ToInt64(s.State["gold"]) == 6000, "the gift");
                // With the only claimable mail taken, the claim-all button hides too.
                s.Until(() => Shows(Row("新手礼包"), "btnGet/getDown") && !Shows(Row("新手礼包"), "btnGet/btnGet") && !s.Shows(Mail + "btnGetAll"), "the claimed stamp");
                s.Until(() => Player.instance().GetUnread(Player.UnreadMsgType.Mail) == 0, "the unread count");
                s.Click(Mail + "btnClose");
                s.Click("Container/MoreBtns/CaiDanButton");
                s.Until(() => s.Shows(Menu + "content/btn4"), "the menu again");
                // The dot stays off because the unread count reached 0.
                Assert.False(s.Shows(Menu + "content/btn4/light"));
            }
        }

        [Fact]
        public void ClaimAllTakesEveryAttachmentLeft()
        {
            using (GameSession s = new GameSession("hoarder", st => { PastGuide(st); st["gem"] = 0;
                // Claim-all should take 30 + 20 = 50 gems from the two unclaimed mails and skip
                // the 99 on the mail already claimed (state 1); gem starts at 0 so the sum reads
                // directly.
                st["mails"] = new JsonArray { Letter(1, "补偿", 0, Prize("gem", 30)), Letter(2, "活动奖励", 0, Prize("gem", 20), Prize("stock", 500)), Letter(3, "旧奖励", 1, Prize("gem", 99)) };
                // The unread count of 2 matches the two unclaimed mails and is expected back at 0.
                st["unread"] = new JsonObject { { "msg1", 2 } }; }))
            {
                s.OpenMenu();
                s.Click(Menu + "content/btn4");
                s.Until(() => Row("旧奖励") != null && Shows(Row("旧奖励"), "btnGet/getDown"), "the mails, one claimed before");
                s.Click(Mail + "btnGetAll");
                s.Until(() => s.Shows("MessageBox(Clone)/Text") && s.Text("MessageBox(Clone)/Text") == "领取成功！", "the claim");
                Assert.Equal(50L, Convert.ToInt64(s.State["gem"]));
                Assert.Equal(5500L, Convert.ToInt64(s.State["wood"]));
                Assert.All(new[] { "补偿", "活动奖励" }, t => Assert.True(Shows(Row(t), "btnGet/getDown") && !Shows(Row(t), "btnGet/btnGet")));
                Assert.Equal(0L, Convert.ToInt64(((JsonObject)s.State["unread"])["msg1"]));
            }
        }

        [Fact]
        public void AClaimRefusedByTheServerGivesTheButtonBack()
        {
            using (GameSession s = new GameSession("twice", st => { PastGuide(st); st["mails"] = new JsonArray { Letter(1, "补偿", 0, Prize("gem", 30)) }; }))
            {
                s.OpenMenu();
                s.Click(Menu + "content/btn4");
                s.Until(() => Row("补偿") != null && Shows(Row("补偿"), "btnGet/btnGet"), "the mail");
                // The client still lists the mail as claimable, so its click reaches the server,
                // which refuses it.
                s.Server.Edit(s.Account, st => ((JsonObject)((JsonArray)st["mails"])[0])["state"] = 1);  // claimed meanwhile on another device
                UICamera.Click(Row("补偿").transform.Find("btnGet/btnGet").gameObject);
                s.Until(() => s.Shows("MessageBox(Clone)/Text") && s.Text("MessageBox(Clone)/Text") == "抱歉，领取失败，请稍候再试。（附件已领取）", "the refusal");
                // After the refusal the row keeps its claim button and gets no stamp.
                Assert.True(Shows(Row("补偿"), "btnGet/btnGet") && !Shows(Row("补偿"), "btnGet/getDown"));
                s.Click(Mail + "btnGetAll");
                // Claim-all now finds nothing left to claim on the server.
                s.Until(() => Scene.Screen().Contains("MessageBox(Clone)/Text: 抱歉，发生错误，请稍候再试。（没有可领取的附件）"), "the claim-all refusal");
                // Neither claim added its 30 gems, so the seed's 200 stay.
                Assert.Equal(200L, Convert.ToInt64(s.State["gem"]));
            }
        }

        [Fact]
        public void TheSettingsSwitchTheSoundAndThePushesOffAndOn()
        {
            using (GameSession s = new GameSession("quiet", PastGuide))
            {
                s.OpenMenu();
                // The music source is taken before the toggles so that both of its states can be
                // checked.
                AudioSource music = Object.FindObjectOfType<SoundHelper>().bgmSource;
                Assert.True(music.isPlaying);
                s.Click(Menu + "content/btn6");
                // btn1 stops music and sound together; the second tap on it below turns both back
                // on.
                s.Tap(Settings + "bg/back/btn1");
                Assert.False(SoundManager.playBgm || SoundManager.playSound || music.isPlaying);
                s.Tap(Settings + "bg/back/btn2");
                // btn2 stores the push switch on the server as 0 or 1 and mirrors it on Player.
                s.Until(() => Convert.ToInt64(s.State["pushEnabled"]) == 0 && !Player.instance().pushEnabled, "the pushes off");
                s.Tap(Settings + "bg/back/btn1");
                s.Tap(Settings + "bg/back/btn2");
                s.Until(() => Convert.ToInt64(s.State["pushEnabled"]) == 1 && Player.instance().pushEnabled, "the pushes on");
                Assert.True(SoundManager.playBgm && SoundManager.playSound && music.isPlaying);
            }
        }

        [Fact]
        public void TheRedPacketSwitchStopsThePopup()
        {
            using (GameSession s = new GameSession("busy", PastGuide))
            {
                s.OpenMenu();
                s.Click(Menu + "content/btn6");
                // With btn3 off, the pushed count still updates, but no popup may follow;
                // RunFor(1) gives a popup a second to show before its absence is checked.
                s.Tap(Settings + "bg/back/btn3");
                s.Server.Push(s.Account, "onUnread", new JsonObject { { "unread", new JsonObject { { "clan_red", 1 } } } });
                s.Until(() => Player.instance().GetUnread(Player.UnreadMsgType.HongBao) == 1, "the red packet count");
                Scene.RunFor(1);
                Assert.False(s.Shows("QiangHbPanel(Clone)"));
                s.Tap(Settings + "bg/back/btn3");
                // After btn3 is turned back on, a new count opens the popup.
                s.Server.Push(s.Account, "onUnread", new JsonObject { { "unread", new JsonObject { { "clan_red", 2 } } } });
                s.Until(() => s.Shows("QiangHbPanel(Clone)"), "the red packet popup");
            }
        }

        [Fact]
        public void ExitFromTheSettingsAsksTheSdksQuitBox()
        {
            using (GameSession s = new GameSession("goer", PastGuide))
            {
                // With logoutEnabled false, the settings hide log out and account switching and
                // leave only exit, which ends in a quit request.
                SdkApadter.cfg = new SdkApadter.SdkCfg { logoutEnabled = false };  // an SDK without its own log out
                s.OpenMenu();
                s.Click(Menu + "content/btn6");
                s.Until(() => s.Shows(Settings + "Grid/btnExit"), "the exit button");
                Assert.False(s.Shows(Settings + "Grid/btnLogout") || s.Shows(Settings + "Grid/btnSwitchAccount"));
                s.Click(Settings + "Grid/btnExit");
                s.Until(() => EngineHost.QuitRequested, "the quit");
            }
        }
    }
}
