/*
 * Each test drives a GameSession through the game's screens: it taps or clicks scene paths, waits
 * with Until for an element or a state change, then checks the texts shown and the account's JSON
 * state on the server. Veteran seeds an account named 刘备 with the PvP unlock, and Strong raises
 * every general to level 400 so the auto battles end in a win. WinToTheMap is the shared win that
 * the log, rankings, shop and rules tests build on. After a battle the tests wait for the state to
 * change before reading it.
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
    /// The arena's PvP battle, its log, rankings, prestige exchange and rules; the unlock pushes of cleared stages.
    public class ArenaTests
    {
        /// <summary>
        /// The seed runs before the session starts, and setUp runs last, so it can override name,
        /// guideStep or unlock (the unlock test replaces unlock with an empty array).
        /// </summary>
        static GameSession Veteran(string name, Action<JsonObject> setUp = null)
        {
            return new GameSession(name, st => { st["guideStep"] = 1000; st["name"] = "刘备"; st["unlock"] = new JsonArray { "Fight_PvP" }; if (setUp != null) setUp(st); });
        }

        /// An active label shows this text (an alert).
        static bool Alert(string text)
        {
            // The match is exact and counts only labels active in the hierarchy, so an alert that
            // has closed no longer matches.
            return Label(text) != null;
        }

        /// The rows a list shows so far (0 until it shows).
        static int Rows(GameSession s, string grid)
        {
            // childCount counts every child of the grid, inactive ones included.
            return s.Shows(grid) ? Scene.Find(grid).transform.childCount : 0;
        }

        /// The team's generals at level 400 (forty times their base stats): strong enough to win.
        static Action<JsonObject> Strong = st => { foreach (JsonObject g in (List<object>)st["generals"]) g["level"] = 400; };

        [Fact]
        public void AttackARivalCityAndWin()
        {
            using (GameSession s = Veteran("pvpwin", Strong))
            {
                s.EnterCity();
                // The fifth bottom button opens the rival list, and the row named "1" is attacked.
                s.Tap("BottomBar/buttons/4");
                s.Tap("Scroll View_juezhan/Grid/1/fight_button");
                // the VS cards pause midway while the battle loads, then give way to the battle
                s.Until(() => s.Shows("BattleStart(Clone)/bottom_txt/Label1"), "the VS cards");
                // Both waits are needed: the first makes sure the VS cards have appeared, so the
                // second can't pass before they show.
                s.Until(() => !s.Shows("BattleStart(Clone)/bottom_txt/Label1"), "the battle", 10);
                // the armies attack on their own
                s.Tap("FightUIPanel/auto");
                s.Until(() => s.Shows("Transcript_PVP/winBox/btn"), "the result", 60);
                // The win's rewards as the result screen shows them: 600 gold, 500 wood, x15
                // prestige, and rank 1.
                Assert.Equal("600", s.Text("Transcript_PVP/winBox/gold/value"));
                Assert.Equal("500", s.Text("Transcript_PVP/winBox/wood/value"));
                Assert.Equal("x15", s.Text("Transcript_PVP/winBox/fp/value"));
                Assert.Equal("1", s.Text("Transcript_PVP/winBox/rank"));
                // The state is read only once battle.log exists, so the asserts below see the
                // recorded battle.
                s.Until(() => ((JsonObject)s.State["battle"]).ContainsKey("log"), "the battle's end");
                JsonObject st = s.State;
                // Each total is the gain shown above (600 gold, 500 wood) on top of what the
                // account held before, and fp matches the x15.
                Assert.Equal(5600L, st["gold"]);
                Assert.Equal(5500L, st["wood"]);
                Assert.Equal(15L, st["fp"]);
                // The taken city's key now sits under battle.arena.
                Assert.True(((JsonObject)((JsonObject)st["battle"])["arena"]).ContainsKey("20002"));
                s.Tap("Transcript_PVP/winBox/btn");
                // the lottery: the card drawn shows the won one (10 gems), the others the rest
                s.Tap("BattleLottery(Clone)/winBox/cards/Grid/card2");
                s.Until(() => s.Shows("Grid/card2/selected"), "the drawn card");
                // The gem count includes the 10 gems drawn from card2.
                Assert.Equal(210L, s.State["gem"]);
                // back in the city, the arena's map opens
                s.Until(() => UnityEngine.Object.FindObjectOfType<RankMap>() != null, "the arena map");
            }
        }

        [Fact]
        public void OpenTheMapFromTheArenaScreenAndAttackACityOnIt()
        {
            using (GameSession s = Veteran("pvpmap", Strong))
            {
                // The screen opens from the second bar's first entry; btnGo leaves its not-open
                // state for the map.
                s.OpenSecondBar("0");
                s.Tap("RankIndex(Clone)/Container/not_open/btnGo");
                // two generals in a team of three: the screen offers the team first
                Assert.Contains("您有多余的武将栏没有上阵武将", s.Text("ConfirmBox(Clone)/Label"));
                // Closing the box declines the offer, so the attack goes ahead with two generals.
                s.Click("ConfirmBox(Clone)/Button_close");
                s.Tap("RankMap(Clone)/Container/map/Texture/7");
                // The start panel names the city's owner in blue color tags.
                Assert.Equal("[0070cf]袁绍[-]", s.Text("RankStart(Clone)/Container/name"));
                s.Tap("RankStart(Clone)/Container/btnPrize");
                s.Until(() => !s.Shows("BattleStart(Clone)/bottom_txt/Label1") && s.Shows("FightUIPanel/auto"), "the battle", 10);
                // The attack spends food, and the state holds 98 once the battle is under way.
                Assert.Equal(98L, s.State["food"]);
                s.Tap("FightUIPanel/auto");
                s.Until(() => s.Shows("Transcript_PVP/winBox/btn"), "the result", 60);
                // The chat is read only after the city is recorded as taken.
                s.Until(() => ((JsonObject)((JsonObject)s.State["battle"])["arena"]).ContainsKey("20002"), "the city taken");
                // the win's row in the world channel (flag 31, a fight)
                JsonObject row = (JsonObject)((JsonArray)s.Server.SharedState()["chats"])[0];
                // Numbers compare as long, the type the state holds them as.
                Assert.Equal(new object[] { 3L, 31L, "刘备攻下了袁绍的城池" }, new[] { row["type"], row["flag"], row["content"] });
            }
        }

        [Fact]
        public void TheFirstVisitGuideLeadsToTheFirstCitysBattleAndItsClosingLines()
        {
            using (GameSession s = Veteran("pvpguide", Strong))
            {
                s.OpenSecondBar("0");
                s.Tap("RankIndex(Clone)/Container/not_open/btnGo");
                // The team offer is closed as in the test above before the guide begins.
                s.Click("ConfirmBox(Clone)/Button_close");
                // a tap goes on past each line; the city and the button that the pointer marks are tapped, then the pointer
                GuideLine(s, "主公，我们来到了");
                s.Until(() => LevelTests.Dialog(s).StartsWith("征战天下"), "the first city's line");
                Scene.RunFor(1f);
                // The city named "3" is clicked first, then the border the guide's pointer marks.
                s.Click("RankMap(Clone)/Container/map/Texture/3");
                s.Click("GuiderPanel(Clone)/cursor/border");
                Assert.Equal("[0070cf]董卓[-]", s.Text("RankStart(Clone)/Container/name"));
                GuideLine(s, "这是斥候侦查回来的消息");
                GuideLine(s, "主公，只要战胜此人");
                Scene.RunFor(1f);
                s.Tap("RankStart(Clone)/Container/btnPrize");
                s.Click("GuiderPanel(Clone)/cursor/border");
                s.Until(() => !s.Shows("BattleStart(Clone)/bottom_txt/Label1") && s.Shows("FightUIPanel/auto"), "the battle", 10);
                s.Tap("FightUIPanel/auto");
                // No wait for the result here: the taps go straight through the result and the
                // lottery.
                s.Tap("Transcript_PVP/winBox/btn");
                s.Tap("BattleLottery(Clone)/winBox/cards/Grid/card1");
                GuideLine(s, "恭喜主公获得了胜利并占领了敌方的城市");
                GuideLine(s, "主公，乘现在士气高涨");
                // the city taken is the player's base: the map shows it as his own, and the guide is not queued again
                Assert.Equal("刘备", s.Text("RankMap(Clone)/Container/map/Texture/3/Container/tip3/name"));
                Scene.RunFor(2f);
                // Two more seconds pass with no dialog line, so the guide did not start again.
                Assert.Equal("", LevelTests.Dialog(s));
            }
        }

        /// The guide's line shows; a tap goes on past it.
        static void GuideLine(GameSession s, string start)
        {
            // The match is by prefix, so only the start of a long line is needed; the wait allows
            // up to 60.
            s.Until(() => LevelTests.Dialog(s).StartsWith(start), "the line " + start, 60);
            s.Click("GuiderPanel(Clone)/fullScreenWidget");
        }

        /// Wins the attack on 袁绍's city (the lottery drawn); the arena's map opens after it.
        static void WinToTheMap(GameSession s)
        {
            s.EnterCity();
            s.Tap("BottomBar/buttons/4");
            s.Tap("Scroll View_juezhan/Grid/1/fight_button");
            // The battle counts as under way once the VS cards are gone and the auto button shows.
            s.Until(() => !s.Shows("BattleStart(Clone)/bottom_txt/Label1") && s.Shows("FightUIPanel/auto"), "the battle", 10);
            s.Tap("FightUIPanel/auto");
            s.Tap("Transcript_PVP/winBox/btn");
            s.Tap("BattleLottery(Clone)/winBox/cards/Grid/card1");
            // The map is taken as open once its current-reward label shows; callers then tap
            // btnPanel's buttons 1 to 4.
            s.Until(() => s.Shows("RankMap(Clone)/btnPanel/Current/lbGet"), "the arena map");
        }

        [Fact]
        public void ReadTheBattleLog()
        {
            using (GameSession s = Veteran("pvplog", Strong))
            {
                WinToTheMap(s);
                s.Tap("RankMap(Clone)/btnPanel/Container/btn1");
                // the won attack, newest first: the rival, the win, what was taken
                Assert.Equal("[0070cf]袁绍[-][78523a] (1服)[-]", s.Text("RankZhanji(Clone)/Container/back_title/View/Grid/item_zhanji(Clone)/name"));
                // The loot matches the win: 600 gold and 500 wood.
                Assert.Equal("[78523a]抢夺[-][ab3e3e]金币600+, 木材500+[-]", s.Text("item_zhanji(Clone)/getRes"));
                // A won attack uses this sprite; the lost defence in the revenge test shows
                // wz_lose.
                Assert.Equal("wz_win_02", Scene.Find("item_zhanji(Clone)/SpState").GetComponent<UISprite>().spriteName);
            }
        }

        [Fact]
        public void TakeRevengeFromTheBattleLog()
        {
            using (GameSession s = Veteran("pvpvictim", Strong))
            {
                // 曹操, a player, took 500 gold and 500 wood from my city: his attack in my log
                s.Server.Edit("raider", st => { st["guideStep"] = 1000; st["name"] = "曹操"; st["unlock"] = new JsonArray { "Fight_PvP" }; });
                // Player ids in log rows take the form "1:" plus the account's pid; pid and tpid
                // below use the same form.
                string raider = "1:" + s.Server.State("raider")["pid"];
                // The seeded row has result 0, war_back 0, and loot data listing 500 gold only.
                s.Server.Edit(s.Account, st => st["battle"] = new JsonObject { { "log", new JsonArray { new JsonObject { { "id", 1 }, { "name", "曹操" },
                    { "level", 1 }, { "pass", "刚刚" }, { "pid", raider }, { "tpid", "1:" + st["pid"] }, { "result", 0 }, { "war_back", 0 }, { "gpic", "1001_0" },
                    { "grow", 1 }, { "kind", "N" }, { "evo", 0 }, { "data", new JsonArray { new JsonObject { { "key", "gold" }, { "cnt", 500 } } } } } } } });
                WinToTheMap(s);
                s.Tap("RankMap(Clone)/btnPanel/Container/btn1");
                // Two rows: the win from WinToTheMap first (newest first), then the seeded attack
                // at index 1.
                s.Until(() => Rows(s, "RankZhanji(Clone)/Container/back_title/View/Grid") == 2, "two rows");
                Transform lost = Scene.Find("RankZhanji(Clone)/Container/back_title/View/Grid").transform.GetChild(1);
                // Only the gold is listed, since the row's data holds only gold.
                Assert.Equal("[78523a]损失[-][ab3e3e]金币500+, [-]", lost.Find("getRes").GetComponent<UILabel>().text);
                Assert.Equal("wz_lose", lost.Find("SpState").GetComponent<UISprite>().spriteName);
                // the revenge: a PvP battle against his team, won
                Assert.True(lost.Find("fightBtn").gameObject.activeSelf);
                Scene.RunFor(0.3f);
                UICamera.Click(lost.Find("fightBtn").gameObject);
                // The VS cards name 曹操, which shows the battle is against his team.
                s.Until(() => s.Shows("BattleStart(Clone)/bottom_txt/Label1") && s.Text("BattleStart(Clone)/bottom_txt/Label1") == "曹操", "the VS cards");
                s.Until(() => !s.Shows("BattleStart(Clone)/bottom_txt/Label1") && s.Shows("FightUIPanel/auto"), "the battle", 10);
                s.Tap("FightUIPanel/auto");
                s.Until(() => s.Shows("Transcript_PVP/winBox/btn"), "the result", 60);
                // Three rows once the revenge is recorded: the seeded one, the first win and the
                // revenge.
                s.Until(() => ((List<object>)((JsonObject)s.State["battle"])["log"]).Count == 3, "the battle's end");
                // avenged; and the attack lands in his log as a defence he lost
                List<object> mine = (List<object>)((JsonObject)s.State["battle"])["log"];
                // The seeded row, now last, is marked as avenged (war_back 1).
                Assert.Equal(1L, ((JsonObject)mine[2])["war_back"]);
                // The newest row is the revenge, with the raider as its target.
                Assert.Equal(raider, ((JsonObject)mine[0])["tpid"]);
                JsonObject his = s.Server.State("raider");
                JsonObject defence = (JsonObject)((List<object>)((JsonObject)his["battle"])["log"])[0];
                // His log gets a row for the attack with the player as attacker and result 0.
                Assert.Equal("1:" + s.State["pid"], defence["pid"]);
                Assert.Equal(0L, defence["result"]);
                // His gold is lowered by what the revenge took.
                Assert.Equal(4500L, his["gold"]);
                // One unread war entry waits for him.
                Assert.Equal(1L, ((JsonObject)his["unread"])["war"]);
            }
        }

        [Fact]
        public void SeeTheRankings()
        {
            using (GameSession s = Veteran("pvprank", Strong))
            {
                WinToTheMap(s);
                s.Tap("RankMap(Clone)/btnPanel/Container/btn4");
                // by power: me first (1040), then 袁绍 (1000) and 董卓 (960); the top three in red
                s.Until(() => Rows(s, "RankBang(Clone)/Container/back_title/ScrollView/Grid") == 3, "three rows");
                Transform grid = Scene.Find("RankBang(Clone)/Container/back_title/ScrollView/Grid").transform;
                // Rows can appear before their texts are filled, so the wait is on the last row's
                // name.
                s.Until(() => grid.GetChild(2).Find("name").GetComponent<UILabel>().text != "", "the rows filled");
                // All three names are red, as each is in the top three.
                Assert.Equal(new[] { "[ff2727]刘备[-]", "[ff2727]袁绍[-]", "[ff2727]董卓[-]" },
                    Enumerable.Range(0, 3).Select(i => grid.GetChild(i).Find("name").GetComponent<UILabel>().text).ToArray());
                // The player's power, 1040, above 袁绍's 1000 and 董卓's 960.
                Assert.Equal("战斗力: 1040", grid.GetChild(0).Find("level").GetComponent<UILabel>().text);
                Assert.Equal("1", grid.GetChild(0).Find("cnt").GetComponent<UILabel>().text);
                // The player's own place, shown below the list.
                Assert.Equal("1", s.Text("RankBang(Clone)/Container/back_title/lbPaim/num"));
            }
        }

        [Fact]
        public void SeeTheRankingsByCitiesTaken()
        {
            using (GameSession s = Veteran("pvprank2", Strong))
            {
                WinToTheMap(s);
                s.Tap("RankMap(Clone)/btnPanel/Container/btn4");
                s.Until(() => Rows(s, "RankBang(Clone)/Container/back_title/ScrollView/Grid") == 3, "the first tab");
                // The special tab ranks by cities taken.
                s.Click("RankBang(Clone)/Container/back_title/SpecialBtn");
                // by cities taken (rank {type:1}): me first with the one taken, one attack and one win
                s.Until(() => Rows(s, "RankBang(Clone)/Container/back_title/SpecialView/Grid") == 3, "three rows");
                Transform grid = Scene.Find("RankBang(Clone)/Container/back_title/SpecialView/Grid").transform;
                s.Until(() => grid.GetChild(2).Find("name").GetComponent<UILabel>().text != "", "the rows filled");
                Assert.Equal("[ff2727]刘备[-]", grid.GetChild(0).Find("name").GetComponent<UILabel>().text);
                // One attack and one win give 100%.
                Assert.Equal("100%", grid.GetChild(0).Find("cnt").GetComponent<UILabel>().text);
                Assert.Equal("1", s.Text("RankBang(Clone)/Container/back_title/lbSpPaim/num"));
                // Switching tabs hides the power list's grid.
                Assert.False(s.Shows("RankBang(Clone)/Container/back_title/ScrollView/Grid"));
            }
        }

        [Fact]
        public void ExchangePrestige()
        {
            using (GameSession s = Veteran("pvpshop", Strong))
            {
                WinToTheMap(s);
                s.Tap("RankMap(Clone)/btnPanel/Container/btn2");
                // the 15 prestige won buy 1000 gold for 10, twice a day; 20 gems cost 50
                Assert.Equal("15", s.Text("RankShopPanel(Clone)/Container/mainPanel/bg/bgdi/num"));
                s.Until(() => Rows(s, "RankShopPanel(Clone)/Container/mainPanel/list_Panel/Grid") == 2, "two rows");
                Transform grid = Scene.Find("RankShopPanel(Clone)/Container/mainPanel/list_Panel/Grid").transform;
                s.Until(() => grid.GetChild(1).Find("name").GetComponent<UILabel>().text != "", "the rows filled");
                Assert.Equal("[78523a]金币[-][78523a]X1000", grid.GetChild(0).Find("name").GetComponent<UILabel>().text);
                Scene.RunFor(0.3f);
                UICamera.Click(grid.GetChild(0).Find("btn").gameObject);
                // The counter drops from 2/2 to 1/2 after one exchange.
                s.Until(() => grid.GetChild(0).Find("cishu/num").GetComponent<UILabel>().text == "1/2", "one exchange left");
                // 15 - 10 = 5 prestige left.
                Assert.Equal("5", s.Text("RankShopPanel(Clone)/Container/mainPanel/bg/bgdi/num"));
                JsonObject st = s.State;
                Assert.Equal(5L, st["fp"]);
                // The 5600 after the win plus the 1000 bought.
                Assert.Equal(5600L + 1000, st["gold"]);
                // the gems cost more prestige than is left: refused on the client, nothing sent
                UICamera.Click(grid.GetChild(1).Find("btn").gameObject);
                s.Until(() => Alert("声望不足"), "the refusal");
                // Still 5: no exchange was sent to the server.
                Assert.Equal(5L, s.State["fp"]);
            }
        }

        [Fact]
        public void ReadTheRules()
        {
            using (GameSession s = Veteran("pvprules", Strong))
            {
                WinToTheMap(s);
                s.Tap("RankMap(Clone)/btnPanel/Container/btn3");
                // the rules picture (cfg.pvpRankPic) takes the spinner's place
                s.Until(() => s.Shows("RankShuoming(Clone)/Container/back_title/View/Texture")
                    && Scene.Find("RankShuoming(Clone)/Container/back_title/View/Texture").GetComponent<UITexture>().mainTexture != null, "the rules picture");
                // The loading spinner is gone once the picture shows.
                Assert.False(s.Shows("RankShuoming(Clone)/loading"));
                s.Tap("RankShuoming(Clone)/Container/back_title/CloseBtn");
                s.Until(() => !s.Shows("RankShuoming(Clone)/Container/back_title/CloseBtn"), "the rules closing");
            }
        }

        [Fact]
        public void ClearingTheSeventhStageUnlocksGeneralMerge()
        {
            using (GameSession s = Veteran("unlock7", st => {
                // The empty array replaces Veteran's Fight_PvP, so nothing starts unlocked.
                st["unlock"] = new JsonArray();
                // battle.fb and battle.story seed enough cleared progress that the stage labelled
                // 203.荥阳 can be fought.
                st["battle"] = new JsonObject { { "fb", new JsonObject { { "1", 3 }, { "2", 3 }, { "3", 3 }, { "4", 3 }, { "201", 1 }, { "202", 1 } } },
                    { "story", new JsonObject { { "11", 1 }, { "12", 1 }, { "21", 1 } } } }; }))
            {
                s.EnterCity();
                // Merging starts locked.
                Assert.False(Player.instance().isUnlock(Player.LockType.GeneralMerge, false));
                s.Click("BottomBar/buttons/2");
                // The stage list must show the label and have its info ready before the entry can
                // be clicked.
                s.Until(() => Label("203.荥阳") != null && FbPanel.instance.isInfoReady, "the seventh stage");
                Scene.RunFor(0.3f);
                // The click goes to the label's parent, the stage entry itself.
                UICamera.Click(Label("203.荥阳").transform.parent.gameObject);
                s.Tap("FbDetail/btnFight");
                s.Until(() => s.Shows("Transcript_PVE/winBox/btn"), "the win", 60);
                // the server's onUnlock push opens merging on the client
                s.Until(() => Player.instance().isUnlock(Player.LockType.GeneralMerge, false), "the unlock");
                // unlock started empty, so after the push it holds only GeneralMerge.
                Assert.Equal(new List<object> { "GeneralMerge" }, (List<object>)s.State["unlock"]);
            }
        }

        static UILabel Label(string text)
        {
            // Returns the first active label with exactly this text, or null when there is none.
            return UnityEngine.Object.FindObjectsOfType<UILabel>().FirstOrDefault(l => l.gameObject.activeInHierarchy && l.text == text);
        }
    }
}
