// Jobs beyond sign-in and enter (LoginTests): the gate's failure box with retry, choosing a
// server, reconnect and kick, log out, and the new-player guide's steps (naming, first general).
using System;
using System.Linq;
using SimpleJson;
using UnityEngine;
using UnityPlayer;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Sessions built without a setUp start at the server's default guide step. The others set
    /// guideStep 1000 to skip the guide, or 100 or 700 to start inside it.
    /// </summary>
    public class GuideTests
    {
        [Fact]
        public void UnreachableGateShowsTheFailureBoxAndRetryReachesTheBackup()
        {
            using (GameSession s = new GameSession("retrier"))
            {
                // The gate URL is saved so the test can check that the game puts it back for the
                // retry.
                string gate = GameApplication.GateUrl;
                GameApplication.GateUrl = "http://127.0.0.1:1/";  // nothing listens there
                s.Click("SdkLoginBtn");
                s.Until(() => s.Shows("ConfirmBox(Clone)/Label") && s.Text("ConfirmBox(Clone)/Label").Contains("连接服务器失败"), "the failure box");
                Assert.Equal("重试", s.Text("ConfirmBox(Clone)/Button_true/Label"));
                // While the box is up, the start button is either absent or disabled.
                Assert.False(s.Shows("StartBtn") && Scene.Find("StartBtn").GetComponent<UIButton>().isEnabled);
                Assert.Equal(gate, GameApplication.GateUrl);  // the retry goes to the backup gate
                s.Click("ConfirmBox(Clone)/Button_true");
                s.Until(() => s.Shows("StartBtn") && Scene.Find("StartBtn").GetComponent<UIButton>().isEnabled, "the start button");
                Assert.False(s.Shows("ConfirmBox(Clone)/Label"));
                // The retry reached the gate and loaded the server list, whose server name now
                // shows.
                Assert.Equal("桃园结义", s.Text("Server/sever/Label"));
            }
        }

        [Fact]
        public void ChosenServerIsShownAndEntered()
        {
            using (GameSession s = new GameSession("picker"))
            {
                s.SignIn();
                s.Click("Server/choose");
                // Server/choose opens the list; its row 1 carries the server's name.
                s.Until(() => s.Shows("ChooseServerPanel(Clone)/bg/Scroll View/Table/1/name"), "the server list");
                Assert.Equal("桃园结义", s.Text("Table/1/name"));
                s.Click("ChooseServerPanel(Clone)/bg/Scroll View/Table/1");
                s.Until(() => !s.Shows("Table/1/name"), "the list to close");
                Assert.Equal("1", GameApplication.instance.currServer.id);
                // After the choice, the server button's label shows the chosen id.
                Assert.Equal("1", s.Text("Server/sever"));
                s.Enter();
            }
        }

        [Fact]
        public void DroppedConnectionReconnectsAndAKickQuits()
        {
            using (GameSession s = new GameSession("roamer", st => st["guideStep"] = 1000))
            {
                s.Login();
                s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.CityHome, "the city");
                // Drop cuts the account's connection from the server side, and the status bar then
                // shows the reconnect message and later the success.
                s.Server.Drop(s.Account);
                s.Until(() => s.Shows("StatusBar(Clone)/bar/text") && s.Text("StatusBar(Clone)/bar/text").StartsWith("网络异常，准备尝试重新连接"), "the status bar");
                s.Until(() => s.Text("StatusBar(Clone)/bar/text").StartsWith("连接成功"), "the reconnect");
                s.Server.Edit(s.Account, st => st["gold"] = 4321);  // the new connection carries the pushes
                // The state is edited before the push so that both agree, and only the new
                // connection can deliver it.
                s.Server.Push(s.Account, "onChange", new JsonObject { { "gold", 4321 } });
                s.Until(() => Player.instance().gold == 4321, "a push on the new connection");
                s.Server.Kick(s.Account);
                s.Until(() => s.Shows("AlertBox(Clone)/Container/backdi/Label"), "the kick box");
                Assert.Equal("您的帐号在别处登录，点击确定退出游戏。", s.Text("AlertBox(Clone)/Container/backdi/Label"));
                // The kick box alone doesn't quit; only its close button does.
                Assert.False(EngineHost.QuitRequested);
                s.Click("AlertBox(Clone)/Container/btnClose");
                s.Until(() => EngineHost.QuitRequested, "the quit");
            }
        }

        [Fact]
        public void LogoutFromTheSettingsGoesBackToTheWelcome()
        {
            using (GameSession s = new GameSession("leaver", st => st["guideStep"] = 1000))
            {
                // OpenMenu runs EnterCity and then opens the menu, where btn6 opens the settings.
                s.OpenMenu();
                s.Click("CaiDan(Clone)/Container/content/btn6");
                s.Until(() => s.Shows("XitongShezhi(Clone)/Container/Grid/btnLogout"), "the settings");
                // The settings show logout but neither a switch-account nor an exit button.
                Assert.False(s.Shows("XitongShezhi(Clone)/Container/Grid/btnSwitchAccount") || s.Shows("XitongShezhi(Clone)/Container/Grid/btnExit"));
                s.Click("XitongShezhi(Clone)/Container/Grid/btnLogout");
                s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.Welcome && s.Shows("SdkLoginBtn"), "the welcome screen");
                Assert.Null(Player.instance());
                s.Login();  // signs in again, as the same SDK account
                s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.CityHome, "the city again");
                // The guide step comes back from the server unchanged after the second login.
                Assert.Equal(1000, Player.instance().guideStep);
            }
        }

        [Fact]
        public void BackKeyClosesTheGameThroughTheSdksExitBox()
        {
            using (GameSession s = new GameSession("quitter", st => st["guideStep"] = 1000))
            {
                s.Login();
                s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.CityHome, "the city");
                Assert.False(EngineHost.QuitRequested);
                // Escape is the back key; the SDK's exit box leads to the quit request.
                EngineHost.PressKey(KeyCode.Escape);
                s.Until(() => EngineHost.QuitRequested, "the quit");
            }
        }

        [Fact]
        public void NewAccountPlaysTheGuideToItsEnd()
        {
            // With no setUp, the account plays the guide from its start.
            using (GameSession s = new GameSession("recruit"))
            {
                s.Login();
                s.Click("BattleIntroLading(Clone)/btnSkipIntro");
                s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.Fight && s.Shows("StoryDialog(Clone)/dialogBg/text"), "the first dialog");
                Assert.Contains("我们还是来晚了吗", s.Text("StoryDialog(Clone)/dialogBg/text"));
                // By the first dialog the server has saved guide step 2.
                Assert.Equal(2, Convert.ToInt32(s.State["guideStep"]));
                Assert.Equal(4, BattleController.GetInstance().enemyArmys.Count);
                // the guide points from the army to each enemy in turn; dragging along it orders the attack
                TapUntil(s, () => Convert.ToInt32(s.State["guideStep"]) == 20, "the last enemy beaten", 60);
                Assert.All(BattleController.GetInstance().enemyArmys, e => Assert.False(e.isAlive));
                // After the battle, TapUntil keeps tapping the story until the naming box shows.
                TapUntil(s, () => s.Shows("NicknameInputer(Clone)/btnOk"), "the naming step after the battle");
                s.Click("NicknameInputer(Clone)/inputer/dice");
                s.Until(() => Scene.Find("NicknameInputer(Clone)/inputer").GetComponent<UIInput>().value.Length > 0, "a random name");
                s.Click("NicknameInputer(Clone)/btnOk");
                // four more guided battles, the equipment, two buildings built in the city, the first general chosen and put in the team
                int built = ((System.Collections.Generic.List<object>)s.State["builds"]).Count(b => Convert.ToInt64(((JsonObject)b)["kind"]) != 0);
                TapUntil(s, () => Convert.ToInt32(s.State["guideStep"]) >= 700, "the guide's last battle", 600);
                Assert.Equal(5L, Convert.ToInt64(((JsonObject)((System.Collections.Generic.List<object>)s.State["generals"])[0])["level"]));  // the battles' 110 exp
                TapUntil(s, () => Convert.ToInt32(s.State["guideStep"]) >= 1000, "the guide's end", 600);
                Assert.Equal(built + 2, ((System.Collections.Generic.List<object>)s.State["builds"]).Count(b => Convert.ToInt64(((JsonObject)b)["kind"]) != 0));
                // First throws if no general has gid 1019. TapUntil's guide-panel branch always
                // picks kuang3, which the choosing test shows is gid 1019.
                JsonObject chosen = (JsonObject)(s.State["generals"] as System.Collections.Generic.List<object>).First(g => Convert.ToInt64(((JsonObject)g)["gid"]) == 1019);
                Assert.Contains(s.State["team"] as System.Collections.Generic.List<object>, t => Convert.ToInt64(((JsonObject)t)["id"]) == Convert.ToInt64(chosen["id"]));
                // chapter one's prize held ten exp pills; the guide's one-click upgrade fed one (80 exp) to the first general,
                // on top of the battles' exp that the second has too, and raised him to level 7 as the guide's line says
                Assert.Equal(9L, ((JsonObject)s.State["items"])["genExpPk"]);
                System.Collections.Generic.List<object> gens = (System.Collections.Generic.List<object>)s.State["generals"];
                // Both generals gained the battles' exp; only the first also got the one pill's
                // 80.
                Assert.Equal(Convert.ToInt64(((JsonObject)gens[1])["exp"]) + 80, Convert.ToInt64(((JsonObject)gens[0])["exp"]));
                Assert.Equal(7L, Convert.ToInt64(((JsonObject)gens[0])["level"]));
            }
        }

        [Fact]
        public void UnlockedDuelIsAnnouncedAndToured()
        {
            using (GameSession s = new GameSession("duelist", st => st["guideStep"] = 1000))
            {
                s.Login();
                s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.CityHome, "the city");
                // what the server sends when a cleared stage opens the duel
                s.Server.Edit(s.Account, st => ((JsonArray)st["unlock"]).Add("Fight_PvP"));
                s.Server.Push(s.Account, "onUnlock", new JsonObject { { "type", "Fight_PvP" } });
                // Waits until the client has applied the pushed unlock before opening the chapters
                // screen.
                s.Until(() => Player.instance().isUnlock(Player.LockType.Fight_PvP, false), "the unlock");
                s.Click("BottomBar/buttons/2");  // the chapters screen shows pending unlocks
                TapUntil(s, () => s.Shows("UnlockPanel(Clone)/Container/styleCommon/Label"), "the unlock box");
                Assert.Equal("功能解锁", s.Text("UnlockPanel(Clone)/Container/title"));
                Assert.Equal("决战功能开启", s.Text("UnlockPanel(Clone)/Container/styleCommon/Label"));
                s.Click("UnlockPanel(Clone)/Container/btn");
                // Closing the unlock box starts the guide's tour with its dialog panel.
                s.Until(() => s.Shows("GuiderPanel(Clone)/fullScreenWidget"), "the guide girl");
                Assert.Equal("恭喜主公，决斗功能开启，去看看吧。", s.Text("GuiderPanel(Clone)/StoryDialog(Clone)/dialogBg/text"));
                s.Click("GuiderPanel(Clone)/fullScreenWidget");
                Scene.RunFor(1.5f);  // the cursor moves onto the bottom bar's duel button
                s.Click("GuiderPanel(Clone)/fullScreenWidget");
                // The second tap follows the cursor to the duel button, which opens the Rank
                // controller.
                s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.Rank, "the duel screen");
                s.Until(() => s.Shows("StoryDialog(Clone)/dialogBg/text") && s.Text("StoryDialog(Clone)/dialogBg/text").StartsWith("在决战里面可以挑战其他玩家"), "the duel tip");
                s.Click("GuiderPanel(Clone)/fullScreenWidget");
                s.Until(() => !s.Shows("GuiderPanel(Clone)/fullScreenWidget"), "the tour to end");
            }
        }

        [Fact]
        public void NamingStepTakesARandomNameAndSavesIt()
        {
            // Step 100 starts the account at the naming part of the guide.
            using (GameSession s = new GameSession("namer", st => st["guideStep"] = 100))
            {
                s.Login();
                s.Until(() => s.Shows("ScreenClickListener(Clone)"), "the villager's question");
                s.Click("ScreenClickListener(Clone)");
                s.Click("inputer/dice");
                s.Until(() => s.Shows("NicknameInputer(Clone)/inputer") && Scene.Find("NicknameInputer(Clone)/inputer").GetComponent<UIInput>().value.Length > 0, "a random name");
                string name = Scene.Find("NicknameInputer(Clone)/inputer").GetComponent<UIInput>().value;
                // A one-character name is typed over the random one, and the game refuses it with
                // the length alert.
                Scene.Type("NicknameInputer(Clone)/inputer", "曹");
                s.Click("NicknameInputer(Clone)/btnOk");
                s.Until(() => Scene.Screen().Contains("名称长度不符合要求"), "the length alert");
                // The refused name isn't saved, so the server's name stays empty.
                Assert.Equal("", (string)s.State["name"]);
                // Types the random name back, which passes the length check.
                Scene.Type("NicknameInputer(Clone)/inputer", name);
                s.Click("NicknameInputer(Clone)/btnOk");
                s.Until(() => !s.Shows("NicknameInputer(Clone)/btnOk"), "the name box to close");
                Assert.Equal(name, (string)s.State["name"]);
                Assert.Equal(name, Player.instance().name);
                // Accepting the name moves the saved guide step to at least 102.
                s.Until(() => Convert.ToInt32(s.State["guideStep"]) >= 102, "the step saved");
            }
        }

        /// Taps through the guide's story lines until the condition holds.
        static void TapUntil(GameSession s, Func<bool> condition, string what, float seconds = 30)
        {
            // This lambda is Until's condition. Each poll takes at most one action, runs 0.2 s of
            // frames and returns false, so the guide moves only through these polls until the
            // condition holds or the time runs out.
            s.Until(() =>
            {
                if (condition()) return true;
                // Checks run in a fixed order, and only the first one that matches is acted on:
                // the slide pointer, the general choice, the win box, the cursor, the click
                // listener, then the story mask.
                SlidePointer pointer = UnityEngine.Object.FindObjectOfType<SlidePointer>();
                if (pointer != null && pointer.gameObject.activeInHierarchy)
                {
                    Camera ui = NGUITools.FindCameraForLayer(pointer.gameObject.layer);
                    // The finger's tween end point, taken to world space, marks where the pointer
                    // is aiming.
                    Vector3 end = pointer.transform.TransformPoint(pointer.transform.Find("finger").GetComponent<TweenPosition>().to);
                    // aims at the enemy or marked spot that the pointer's finger points towards
                    Vector3 from = ui.WorldToScreenPoint(pointer.transform.position), to = ui.WorldToScreenPoint(end);
                    // Candidates are every enemy army and every GuidePosition clone; the one whose
                    // screen direction makes the smallest angle with the finger's wins. If the
                    // finger points right and enemies lie at 10° and 90°, the first is chosen.
                    // First needs at least one candidate.
                    GameObject aim = BattleController.GetInstance().enemyArmys.Select(a => a.gameObject).Concat(EngineHost.AllObjects().Where(g => g.name == "GuidePosition(Clone)"))
                        .OrderBy(g => Vector3.Angle(to - from, Scene.OnScreen(g) - from)).First();
                    // Drags from the pointer's own screen point to the chosen target, which orders
                    // the attack.
                    Scene.Drag(from, Scene.OnScreen(aim));
                }
                else if (s.Shows("Guide_Panel(Clone)/Container/bg/kuang3")) { Scene.Click("Guide_Panel(Clone)/Container/bg/kuang3"); Scene.Click("Guide_Panel(Clone)/Container/bg/btn"); }
                else if (s.Shows("Transcript_PVE/winBox/btn")) Scene.Click("Transcript_PVE/winBox/btn");
                else if (s.Shows("cursor(Clone)/border")) Scene.Click("cursor(Clone)/border");
                else if (s.Shows("ScreenClickListener(Clone)")) Scene.Click("ScreenClickListener(Clone)");
                else if (s.Shows("FbStoryPlayer(Clone)/mask")) Scene.Click("FbStoryPlayer(Clone)/mask");
                Scene.RunFor(0.2f);
                return false;
            }, what, seconds);
        }

        [Fact]
        public void FirstGeneralIsChosenFromThreeAndJoinsMyGenerals()
        {
            // Step 700 with a name already set makes login resume at the choice of the first
            // general.
            using (GameSession s = new GameSession("chooser", st => { st["guideStep"] = 700; st["name"] = "郑奉先"; }))
            {
                s.Login();
                TapUntil(s, () => s.Shows("Container/bg/kuang3/name"), "the three generals");
                // The first of the three cards holds this general; the test then picks the third.
                Assert.Equal("马超", s.Text("Container/bg/kuang1/name"));
                s.Click("Guide_Panel(Clone)/Container/bg/kuang3");
                Assert.StartsWith("其技能可以治疗", s.Text("Container/bg/shuxing/desc/Label"));
                Assert.Equal("弓兵", s.Text("Container/bg/shuxing/leixing/name"));
                s.Click("Guide_Panel(Clone)/Container/bg/btn");
                // Confirming the choice saves a guide step of at least 800.
                s.Until(() => Convert.ToInt32(s.State["guideStep"]) >= 800, "the general to join");
                Assert.Contains(s.State["generals"] as System.Collections.Generic.List<object>, g => Convert.ToInt64(((JsonObject)g)["gid"]) == 1019);
            }
        }
    }
}
