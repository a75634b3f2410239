/*
 * End-to-end xUnit tests that drive the game's UI through a GameSession seeded with saved state.
 * Each test builds a session with Veteran, enters the city, and opens a screen from the bottom or
 * second bar. It then alternates Until waits with taps and clicks, and asserts on shown label text
 * and on the session's State JSON after the server round trip. WatchStory, ToFb and FightToEnd
 * chain the dungeon flow: city, intro story, stage list, then fight and result screen. Label,
 * TapRow and TapStage find rows by their text or stage id, and TapStage's rows must be on screen
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;
using UnityEngine;
using UnityPlayer;
using Xunit;

namespace Game.Tests
{
    public class BattleTests
    {
        /// <summary>
        /// Sets guideStep to 1000 before running the caller's setUp, so setUp can still overwrite
        /// it; a null setUp leaves only that one key set.
        /// </summary>
        static GameSession Veteran(string name, Action<JsonObject> setUp = null)
        {
            return new GameSession(name, st => { st["guideStep"] = 1000; if (setUp != null) setUp(st); });
        }

        /// Taps through the story that plays, line by line; answers the lines shown.
        static List<string> WatchStory(GameSession s)
        {
            // Lines come back in the order shown, with consecutive repeats collapsed, so a line
            // still on screen after its click is neither recorded nor clicked twice.
            List<string> lines = new List<string>();
            // Waits for the story's mask first, otherwise the loop below would end at once and
            // return an empty list.
            s.Until(() => s.Shows("FbStoryPlayer(Clone)/mask"), "the story");
            while (s.Shows("FbStoryPlayer(Clone)/mask"))
            {
                // An absent dialog label counts as empty, so the loop only idles 0.1 s until the
                // next line appears or the mask goes away.
                string line = s.Shows("TitleBg/DialogContent") ? s.Text("TitleBg/DialogContent") : "";
                if (line != "" && (lines.Count == 0 || lines[lines.Count - 1] != line))
                {
                    lines.Add(line);
                    s.Click("FbStoryPlayer(Clone)/mask");
                }
                Scene.RunFor(0.1f);
            }
            return lines;
        }

        /// From the city to the dungeon screen (bottom bar), through the chapter's intro story.
        static void ToFb(GameSession s)
        {
            // Unlike the ChapterOneDone tests, this calls WatchStory, so it needs a state whose
            // current chapter still has an unseen intro story.
            s.EnterCity();
            s.Click("BottomBar/buttons/2");
            WatchStory(s);
            // isInfoReady is awaited as well as the node's name, since the first node can show
            // before the chapter's data has arrived.
            s.Until(() => s.Shows("Grid/fbMissionNode(Clone)/name") && FbPanel.instance.isInfoReady, "the stage list");
        }

        /// Runs the battle (auto-attack as the armies fight on their own) until its result screen.
        static void FightToEnd(GameSession s, string result)
        {
            // Two phases: up to 10 s for the fight controller to take over, then up to 60 s for
            // the given result path, which can be a win box or the continue box.
            s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.Fight, "the fight", 10);
            s.Until(() => s.Shows(result), result, 60);
        }

        [Fact]
        public void BrowseChaptersAndWatchTheIntroStory()
        {
            // Stars seeded for chapter one are 3 + 2 + 3 + 3 = 11 of a possible 4 × 3 = 12, which
            // is the "11 / 12" asserted below.
            using (GameSession s = Veteran("fbbrowse", st => st["battle"] = new JsonObject { { "fb", new JsonObject { { "1", 3 }, { "2", 2 }, { "3", 3 }, { "4", 3 } } } }))
            {
                s.EnterCity();
                s.Click("BottomBar/buttons/2");
                // the newest chapter opens, and its intro story plays once
                Assert.Equal(new List<string> { "董卓暴虐，诸侯共讨之！" }, WatchStory(s));
                s.Until(() => s.Shows("Grid/fbMissionNode(Clone)/name"), "the stage list");
                Assert.Equal("第二章 讨伐董卓", s.Text("Panel/title/text"));
                Assert.Equal("201.虎牢关", s.Text("fbMissionNode(Clone)/name"));
                // The seed has no story object, so this passes only once the intro's play has been
                // written back to state, with key "21" holding a long.
                Assert.Equal(1, ((JsonObject)((JsonObject)s.State["battle"])["story"])["21"] is long ? 1 : 0);
                // the previous chapter: four stages, 11 of 12 stars, its ending story not yet seen
                s.Tap("buttonsContainer/btnPrev");
                Assert.Equal(new List<string> { "黄巾已平，天下却未安。" }, WatchStory(s));
                s.Until(() => s.Text("Panel/title/text") == "第一章 黄巾之乱", "chapter one");
                Assert.Equal("11 / 12", s.Text("title/box/Label"));
                Assert.Equal(4, Scene.Find("Container/Scroll View/Grid").transform.childCount);
                // Rows are sorted by x, then by descending y, so the names read left to right and
                // top to bottom, whatever the grid's child order.
                Assert.Equal(new[] { "1.涿郡初战", "2.护城之战", "3.激斗人公将军", "4.太平妖术师" }, Scene.Find("Container/Scroll View/Grid").transform.Cast<Transform>()
                    .OrderBy(t => t.localPosition.x).ThenBy(t => -t.localPosition.y).Select(t => t.Find("name").GetComponent<UILabel>().text));
            }
        }

        [Fact]
        public void FightAStageToAWin()
        {
            using (GameSession s = Veteran("fbfight"))
            {
                ToFb(s);
                Assert.Equal("1.涿郡初战", s.Text("fbMissionNode(Clone)/name"));
                s.Tap("Grid/fbMissionNode(Clone)");
                Assert.Equal("全歼敌军", s.Text("FbDetail/star3/Label"));
                s.Tap("FbDetail/btnFight");
                FightToEnd(s, "Transcript_PVE/winBox/btn");
                // Food drops 100 → 95 and gold rises 5000 → 5100 by the shown 100, and stage "1"
                // is stored as a long 3.
                Assert.Equal("100", s.Text("Transcript_PVE/winBox/gold/value"));
                Assert.Equal("icon_fight_star_01", Scene.Find("Transcript_PVE/winBox/starBox/star3").GetComponent<UISprite>().spriteName);
                JsonObject st = s.State;
                Assert.Equal(95L, st["food"]);
                Assert.Equal(5100L, st["gold"]);
                Assert.Equal(3L, ((JsonObject)((JsonObject)st["battle"])["fb"])["1"]);
                s.Tap("Transcript_PVE/winBox/btn");
                // back on the dungeon screen, the next stage is open
                s.Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.Fb, "the dungeon screen");
                // A second node in the grid is the newly unlocked stage; the wait also covers the
                // grid being rebuilt after the return.
                s.Until(() => s.Shows("Container/Scroll View/Grid") && Scene.Find("Container/Scroll View/Grid").transform.childCount == 2, "two stages");
            }
        }

        [Fact]
        public void StrikingAnEnemyFromBehindDropsAChestThatOpensAfterTheWin()
        {
            using (GameSession s = Veteran("fbchest"))
            {
                ToFb(s);
                s.Tap("Grid/fbMissionNode(Clone)");
                s.Tap("FbDetail/btnFight");
                // The VS card label must be gone too, since the pause button can show while the
                // start cards still cover the field.
                s.Until(() => s.Shows("FightUIPanel/pause") && !s.Shows("BattleStart(Clone)/bottom_txt/Label1"), "the battle", 15);
                Assert.False(s.Shows("BattlePauseUI/end"));
                // while one army holds an enemy, the other goes round behind it and strikes its back
                BattleController battle = BattleController.GetInstance();
                BattleArmy enemy = null;
                // The lambda assigns enemy as a side effect: the first enemy army within 1.5 units
                // of any of the player's armies.
                s.Until(() => (enemy = battle.enemyArmys.FirstOrDefault(e => battle.myArmys.Any(m => (m.pos - e.pos).magnitude < 1.5f))) != null, "a melee");
                // The flanking army must be at least 1.5 units from that enemy; First throws if
                // every army is already in the melee.
                BattleArmy other = battle.myArmys.First(m => (m.pos - enemy.pos).magnitude >= 1.5f);
                // 2.5 units opposite the enemy's facing; the Vector2's y is used as world z below,
                // since armies move on the XZ plane.
                Vector2 behind = enemy.pos - enemy.armydirection * 2.5f;
                // Dragging the army's screen position to the spot's screen projection orders it to
                // move there.
                Scene.Drag(Scene.OnScreen(other.gameObject), Camera.main.WorldToScreenPoint(new Vector3(behind.x, 0, behind.y)));
                s.Until(() => (other.pos - behind).magnitude < 0.5f, "the army behind the enemy");
                // Dragging the army onto the enemy then orders the attack from that rear position.
                Scene.Drag(other.gameObject, enemy.gameObject);
                FightToEnd(s, "Transcript_PVE/winBox/btn");
                // the drop's chest opens on the result screen, and the server gave it with the kills' gold
                s.Until(() => s.Shows("BoxPrefab(Clone)/DropItem/num"), "the open chest");
                Assert.Equal("x100", s.Text("BoxPrefab(Clone)/DropItem/num"));
                // 5200 is 100 above the 5100 that FightAStageToAWin reaches without the chest.
                s.Until(() => s.State["gold"].Equals(5200L), "the gold");
                // The fight, chest and result screen must leave exactly one BattleController.
                Assert.Single(UnityEngine.Object.FindObjectsOfType<BattleController>());
            }
        }

        /// <summary>
        /// Replaces the whole battle object: all four chapter-one stages at 3 stars (12 / 12) and
        /// stories 11, 12 and 21 marked seen. That is why its tests skip WatchStory and go straight
        /// to the stage list.
        /// </summary>
        static Action<JsonObject> ChapterOneDone = st => st["battle"] = new JsonObject { { "fb", new JsonObject { { "1", 3 }, { "2", 3 }, { "3", 3 }, { "4", 3 } } },
            { "story", new JsonObject { { "11", 1 }, { "12", 1 }, { "21", 1 } } } };

        [Fact]
        public void LoseAStageAndContinueForFiftyGems()
        {
            using (GameSession s = Veteran("fblose", ChapterOneDone))
            {
                s.EnterCity();
                s.Click("BottomBar/buttons/2");
                s.Until(() => s.Shows("Grid/fbMissionNode(Clone)/name") && FbPanel.instance.isInfoReady, "the stage list");
                Assert.Equal("201.虎牢关", s.Text("fbMissionNode(Clone)/name"));
                s.Tap("Grid/fbMissionNode(Clone)");
                Assert.Equal("吕布", s.Text("FbDetail/armyName"));
                s.Tap("FbDetail/btnFight");
                // 吕布 beats the team: the continue box offers 50 of the 200 gems
                FightToEnd(s, "isContinueBattle/LeaveBattleBtn_1");
                // 200 gems shown; paying 50 to continue leaves the 150 awaited below.
                Assert.Equal("200", s.Text("isContinueBattle/bgLy/bg1/value1"));
                s.Tap("isContinueBattle/LeaveBattleBtn_1");
                s.Until(() => s.State["gem"].Equals(150L), "the gems paid");
                // Revival is checked as the battle being back in progress with every one of the
                // player's armies above zero hp.
                s.Until(() => BattleController.GetInstance().battleState == BattleController.BattleState.Battle_InBattle
                    && BattleController.GetInstance().myArmys.All(a => a.curHp > 0), "the revived team");
                // lost again: this time leave; the loss goes to the server and nothing is won
                FightToEnd(s, "isContinueBattle/LeaveBattleBtn_2");
                s.Tap("isContinueBattle/LeaveBattleBtn_2");
                s.Tap("LeaveBattle/LeaveBattleBtn_1");
                // The "war" key leaving the state marks the server having taken the loss.
                s.Until(() => !s.State.ContainsKey("war"), "the battle's end");
                // No "201" key in fb means the loss recorded no stars for the stage.
                Assert.Equal(0L, ((JsonObject)((JsonObject)s.State["battle"])["fb"]).ContainsKey("201") ? 1L : 0L);
                // The lost stage still costs its 8 food: 100 − 8 = 92.
                Assert.Equal(100L - 8, s.State["food"]);
            }
        }

        /// The active label showing exactly this text (a row's name, an alert).
        static UILabel Label(string text)
        {
            // Only labels active in the hierarchy count, matched on exact text; the result is null
            // when none shows it.
            return UnityEngine.Object.FindObjectsOfType<UILabel>().FirstOrDefault(l => l.gameObject.activeInHierarchy && l.text == text);
        }

        /// Taps the row (the label's parent) that shows this text.
        static void TapRow(GameSession s, string text)
        {
            // Waits for the row, lets the list settle for 0.3 s, then looks the label up again
            // rather than reusing one found during the wait.
            s.Until(() => Label(text) != null, text);
            Scene.RunFor(0.3f);
            UICamera.Click(Label(text).transform.parent.gameObject);
        }

        [Fact]
        public void SweepAThreeStarStage()
        {
            // ChapterOneDone must run first: it creates battle.fb, which the cast then reaches to
            // drop stage "2" to 2 stars.
            using (GameSession s = Veteran("fbsweep", st => { ChapterOneDone(st); st["vip"] = 3; ((JsonObject)((JsonObject)st["battle"])["fb"])["2"] = 2L; }))
            {
                s.EnterCity();
                s.Click("BottomBar/buttons/2");
                s.Until(() => s.Shows("Grid/fbMissionNode(Clone)/name") && FbPanel.instance.isInfoReady, "the stage list");
                s.Tap("buttonsContainer/btnPrev");
                s.Until(() => s.Text("Panel/title/text") == "第一章 黄巾之乱" && FbPanel.instance.isInfoReady, "chapter one");
                // 2 has two stars: no sweep
                TapRow(s, "2.护城之战");
                s.Tap("FbDetail/btnQuickAttack");
                s.Until(() => Label("需要三星通过本关，才可进行扫荡！") != null, "the refusal");
                // The refused sweep spends no food.
                Assert.Equal(100L, s.State["food"]);
                // Gives the refusal alert time to clear before the back button is tapped.
                Scene.RunFor(3);
                s.Tap("FbDetail/btnBack");
                TapRow(s, "1.涿郡初战");
                s.Tap("FbDetail/btnQuickAttack");
                s.Until(() => s.Shows("sweep/winBox/gold/value"), "the sweep's result");
                Assert.Equal("100", s.Text("sweep/winBox/gold/value"));
                Assert.Equal("20", s.Text("sweep/winBox/exp/value"));
                JsonObject st2 = s.State;
                Assert.Equal(95L, st2["food"]);
                // The sweep's 100 food-for-gold trip costs 5 food, as the fight did, and the
                // expected gold is written as 5000 + 100 + 100.
                Assert.Equal(5000L + 100 + 100, st2["gold"]);
            }
        }

        [Fact]
        public void ClaimTheChapterStarChest()
        {
            using (GameSession s = Veteran("fbchest", ChapterOneDone))
            {
                s.EnterCity();
                s.Click("BottomBar/buttons/2");
                s.Until(() => s.Shows("Grid/fbMissionNode(Clone)/name") && FbPanel.instance.isInfoReady, "the stage list");
                s.Tap("buttonsContainer/btnPrev");
                s.Until(() => s.Text("Panel/title/text") == "第一章 黄巾之乱" && FbPanel.instance.isInfoReady, "chapter one");
                // 12 / 12 comes straight from ChapterOneDone's seed, which makes the chest
                // claimable.
                Assert.Equal("12 / 12", s.Text("title/box/Label"));
                s.Tap("Panel/title/box");
                s.Tap("fbRewardPanel(Clone)/Container/btnPrize");
                s.Until(() => s.Shows("fbRewardPanel(Clone)/Container/getDown"), "the claimed stamp");
                // The stamp must show and then go away, 5 s at most, before the box turns to its
                // empty sprite.
                s.Until(() => !s.Shows("fbRewardPanel(Clone)/Container/getDown"), "the chest closing", 5);
                Assert.True(s.Shows("title/box/boxSpriteEmpty"));
                JsonObject st = s.State;
                // The claim leaves 220 gems and 6000 gold in the state.
                Assert.Equal(220L, st["gem"]);
                Assert.Equal(6000L, st["gold"]);
            }
        }

        /// <summary>
        /// Converts the row's id so any numeric type in info compares equal; First throws when no
        /// row has the id.
        /// </summary>
        static void TapStage(long id)
        {
            Scene.RunFor(0.3f);
            // The 0.3 s settle comes before the search, so rows still being laid out are not
            // clicked.
            UICamera.Click(UnityEngine.Object.FindObjectsOfType<wzMissionItem>().First(w => Convert.ToInt64(w.info["id"]) == id).gameObject);
        }

        [Fact]
        public void FightAnActivityStage()
        {
            using (GameSession s = Veteran("wzfight", st => st["unlock"] = new JsonArray { "Acitvity_Normal", "Activity_Resource" }))
            {
                s.EnterCity();
                s.Click("BottomBar/buttons/3");
                Assert.Equal("击败黄巾军，夺回大量金币", s.Text("ActivityItem(Clone)/bg/Label#1"));
                s.Tap("FirstPanel/Scroll View/grid/ActivityItem(Clone)#1");
                // Exactly two stages, 1001 and 1002, are expected for this event.
                s.Until(() => UnityEngine.Object.FindObjectsOfType<wzMissionItem>().Length == 2, "the event's stages");
                // 150 food is more than the granary holds
                TapStage(1002);
                s.Until(() => Label("粮草总量不足，请先升级农田！") != null, "the refusal");
                Scene.RunFor(3);
                TapStage(1001);
                s.Tap("FbDetail/btnFight");
                FightToEnd(s, "Transcript_Activity/winBox/contentBox/resource/Label");
                Assert.Contains("1000", s.Text("Transcript_Activity/winBox/contentBox/resource/Label"));
                // 6000 is the 1000 shown on the result screen added to 5000.
                s.Until(() => s.State["gold"].Equals(6000L), "the gold won");
                // Stage 1001 costs 10 food: 100 − 10 = 90.
                Assert.Equal(90L, s.State["food"]);
            }
        }

        [Fact]
        public void BuyFoodForAnActivityStage()
        {
            // Food starts at 5, under the 10 that stage 1001 needs, so tapping it opens the
            // purchase instead of the details.
            using (GameSession s = Veteran("wzfood", st => { st["unlock"] = new JsonArray { "Acitvity_Normal", "Activity_Resource" }; st["food"] = 5; }))
            {
                s.EnterCity();
                s.Click("BottomBar/buttons/3");
                s.Tap("FirstPanel/Scroll View/grid/ActivityItem(Clone)#1");
                s.Until(() => UnityEngine.Object.FindObjectsOfType<wzMissionItem>().Length == 2, "the event's stages");
                // 10 food needed, 5 left: the purchase offers 50 food for 20 gems
                TapStage(1001);
                // Waits on the price too, since the box can show before its cost label is filled.
                s.Until(() => s.Shows("BuyFood(Clone)/Container/btnBuy") && s.Text("BuyFood(Clone)/Container/cost/num") == "20", "the price");
                Assert.Equal("50", s.Text("BuyFood(Clone)/Container/food/num"));
                Assert.Equal("5/100", s.Text("BuyFood(Clone)/Container/myFood/num"));
                s.Tap("BuyFood(Clone)/Container/btnBuy");
                // bought, the stage's click goes on to its details
                s.Until(() => s.Shows("FbDetail/btnFight"), "the stage's details");
                JsonObject st = s.State;
                // 5 + 50 = 55 food, and 200 − 20 = 180 gems.
                Assert.Equal(55L, st["food"]);
                Assert.Equal(180L, st["gem"]);
            }
        }

        [Fact]
        public void OpenTheArenaShowsItsPrizesAndExchange()
        {
            using (GameSession s = Veteran("arena"))
            {
                s.EnterCity();
                s.Tap("SecondBar/buttons/0");
                // The arena counts as open only once RankIndex exists and the gem prize label
                // shows.
                s.Until(() => UnityEngine.Object.FindObjectOfType<RankIndex>() != null && Label("元宝") != null, "the arena's prizes");
                Assert.NotNull(Label("金币"));
                // Two exchange entries in the grid.
                Assert.Equal(2, Scene.Find("Container/Container/exch/Grid").transform.childCount);
            }
        }

        [Fact]
        public void ArenaScreenAttacksARivalCity()
        {
            // Fight_PvP must be unlocked for the bottom bar's PvP button to lead to the rival
            // list.
            using (GameSession s = Veteran("arenafight", st => st["unlock"] = new JsonArray { "Fight_PvP" }))
            {
                s.EnterCity();
                s.Tap("BottomBar/buttons/4");
                Assert.Equal("[0070cf]袁绍[-]", s.Text("Scroll View_juezhan/Grid/1/name_label"));
                Assert.Equal("[78523a]可抢夺[ab3e3e]金币600+, 木材500+[-]", s.Text("Scroll View_juezhan/Grid/1/getRes/Label"));
                s.Tap("Scroll View_juezhan/Grid/1/fight_button");
                // the PvP battle opens on its VS cards, the rival's side named, for the arena's 2 food
                Assert.Equal("袁绍", s.Text("BattleStart(Clone)/bottom_txt/Label1"));
                Assert.Equal("[186f09]廖化[-]", s.Text("BattleStart(Clone)/poker_top/Sprite1/Label"));
                // Starting the fight costs 2 food: 100 − 2 = 98.
                Assert.Equal(98L, s.State["food"]);
            }
        }
    }
}
