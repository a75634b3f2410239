/*
 * UI tests that drive a GameSession by clicks and polling waits, then check both on-screen labels
 * and the session's State. Each test seeds a fresh account through City's set-up callback, reaches
 * a panel through the helpers, acts, and asserts on text and state. Rows and ClickIn find and
 * press list rows. OpenGenerals and OpenEquipment reach their popups through the bag. Num, Items
 * and L read counts and lists back out of State. Server.Edit changes the server side mid-test so
 * that refusals can be exercised.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJson;
using UnityEngine;
using UnityPlayer;
using Xunit;

namespace Game.Tests
{
    /// Generals, team and equipment jobs: pieces, roster limit, catalogue, bag, shop, formation.
    public class RosterAndEquipmentTests
    {
        /// <summary>
        /// Passes straight through to GeneralTests.City. The optional setUp receives the account's
        /// state object, and the tests fill it with items, gems, equips, generals or unlocks.
        /// </summary>
        static GameSession City(string account, System.Action<JsonObject> setUp = null) { return GeneralTests.City(account, setUp); }

        /// <summary>
        /// A missing key reads as 0, so an item used up or never seeded compares equal to 0L.
        /// Convert.ToInt64 accepts whichever numeric type the JSON value holds.
        /// </summary>
        static long Num(JsonObject o, string k) { return o.ContainsKey(k) ? System.Convert.ToInt64(o[k]) : 0; }
        /// <summary>
        /// Assumes State holds "items" as a JsonObject.
        /// </summary>
        static JsonObject Items(GameSession s) { return (JsonObject)s.State["items"]; }
        /// <summary>
        /// Cast fails if any element is not a JsonObject. ToList takes a snapshot, so later State
        /// changes need a fresh call.
        /// </summary>
        static List<JsonObject> L(GameSession s, string k) { return ((List<object>)s.State[k]).Cast<JsonObject>().ToList(); }

        /// The active children of a list whose child at sub has a non-empty label.
        static List<Transform> Rows(GameSession s, string grid, string sub)
        {
            // Returns an empty list instead of failing while the grid is hidden, so Until
            // predicates can poll before the panel opens.
            if (!s.Shows(grid)) return new List<Transform>();
            Transform g = Scene.Find(grid).transform;
            List<Transform> rows = new List<Transform>();
            for (int i = 0; i < g.childCount; i++)
            {
                // A child with no sub path gives l == null and is skipped rather than throwing.
                Transform r = g.GetChild(i), l = r.Find(sub);
                // Inactive pooled children and rows with a blank label are left out, so counts
                // cover only filled rows. For example, three children with one inactive give 2.
                if (r.gameObject.activeSelf && l != null && l.GetComponent<UILabel>() != null && l.GetComponent<UILabel>().text != "") rows.Add(r);
            }
            return rows;
        }

        /// <summary>
        /// Find returns null for a wrong path, and that makes the click throw.
        /// </summary>
        static void ClickIn(Transform row, string path) { UICamera.Click(row.Find(path).gameObject); }

        /// UIMain's bag (MenuButton), then the exp pills' row, which opens the generals popup.
        static void OpenGenerals(GameSession s)
        {
            s.Click("BtnPanel/MenuButton");
            // The bag fills asynchronously, so the test waits. This row exists only because every
            // caller seeds genExpPk.
            s.Until(() => Rows(s, "propPanel/Grid", "ItemName").Any(r => r.Find("ItemName").GetComponent<UILabel>().text == "经验丹"), "the pills in the bag");
            ClickIn(Rows(s, "propPanel/Grid", "ItemName").First(r => r.Find("ItemName").GetComponent<UILabel>().text == "经验丹"), "btn");
            s.Until(() => s.Shows("Generals/bottom/wujiang_label"), "the generals");
        }

        [Fact]
        public void MergingGeneralPiecesMakesTheGeneral()
        {
            // Seeds 25 pieces of 1019, 4 of 1003 and one chest. The merge needs 10, so only the
            // 1019 pieces are ready.
            using (GameSession s = City("gensp", st => st["items"] = new JsonObject { { "genExpPk", 1 }, { "genSp1019", 25 }, { "genSp1003", 4 }, { "genSpRPk", 1 } }))
            {
                OpenGenerals(s);
                // OrderBy makes the check independent of the bag's row order.
                Assert.Equal(new[] { "经验丹", "蓝将碎片宝箱" }, Rows(s, "propPanel/Grid", "ItemName").Select(r => r.Find("ItemName").GetComponent<UILabel>().text).OrderBy(n => n));  // the pieces are not in the bag
                s.Click("title/btnPieceTab");
                string grid = "Pieces/ListViewPanel/Grid";
                s.Until(() => Rows(s, grid, "name_label").Count == 2, "the two pieces");
                Transform ready = Rows(s, grid, "name_label").First(r => r.Find("name_label").GetComponent<UILabel>().text.Contains("小乔"));
                // Owned over needed: 25 owned, 10 needed.
                Assert.Equal("25/10", ready.Find("shuxing1_sprite/exp/Label").GetComponent<UILabel>().text);
                // The other row holds 4 pieces, below 10, so its merge button is disabled.
                Assert.False(Rows(s, grid, "name_label").First(r => r != ready).Find("button1").GetComponent<UIButton>().isEnabled);
                ClickIn(ready, "button1");
                s.Until(() => s.Shows("SuiPianMerry(Clone)/Container/name"), "the merged general");
                Assert.Equal("[186f09]小乔[-]", s.Text("SuiPianMerry(Clone)/Container/name"));
                // 25 minus the 10 spent leaves 15.
                Assert.Equal(15L, Num(Items(s), "genSp1019"));
                Assert.Contains(L(s, "generals"), g => Num(g, "gid") == 1019);
                // Reads the row Transform captured before the merge, so this checks that the list
                // updates that row in place.
                Assert.Equal("15/10", ready.Find("shuxing1_sprite/exp/Label").GetComponent<UILabel>().text);
            }
        }

        [Fact]
        public void ExtendingTheRosterLimitSpendsGems()
        {
            // 150 gems is enough for one extension at 100 but not for two.
            using (GameSession s = City("maxgen", st => { st["gem"] = 150; st["items"] = new JsonObject { { "genExpPk", 1 } }; }))
            {
                OpenGenerals(s);
                s.Until(() => s.Text("Generals/bottom/wujiang_label") == "武将数: 2 / 50", "the count");
                s.Click("btns/add_button");
                // The popup's label can appear before its price is filled, hence the wait on the
                // value.
                s.Until(() => s.Shows("ExtendGeneralLimit(Clone)/Container/cost/num") && s.Text("ExtendGeneralLimit(Clone)/Container/cost/num") == "100", "the price");
                Assert.Equal("+5", s.Text("ExtendGeneralLimit(Clone)/Container/add/num"));
                s.Click("ExtendGeneralLimit(Clone)/Container/btnOk");
                // Limit 50 plus 5 gives 55, and gems 150 minus 100 leave 50.
                s.Until(() => s.Text("Generals/bottom/wujiang_label") == "武将数: 2 / 55", "the new limit");
                Assert.Equal(55L, Num(s.State, "maxGen"));
                Assert.Equal(50L, Num(s.State, "gem"));
                // 50 gems left: the second purchase stops at the client's gem check
                s.Click("btns/add_button");
                s.Until(() => s.Shows("ExtendGeneralLimit(Clone)/Container/btnOk") && Scene.Find("ExtendGeneralLimit(Clone)/Container/btnOk").GetComponent<UIButton>().isEnabled, "the price");
                s.Click("ExtendGeneralLimit(Clone)/Container/btnOk");
                // Gives any request a second to land before checking that maxGen stayed at 55.
                Scene.RunFor(1);
                Assert.Equal(55L, Num(s.State, "maxGen"));
            }
        }

        [Fact]
        public void TheGeneralsSortByHpFilterByCountryAndAHeadOpensItsGeneral()
        {
            using (GameSession s = City("sorter", st => { st["items"] = new JsonObject { { "genExpPk", 1 } }; GeneralTests.Gens(st, 3, 1003, 4, 1019); }))
            {
                OpenGenerals(s);
                string grid = "Generals/ListViewPanel/Grid";
                s.Click("Generals/bottom/choose_Popup");
                s.Click("choose_Popup/Drop-down List/生命力");
                // Waiting for both the count and the first name avoids reading the list
                // mid-resort.
                s.Until(() => Rows(s, grid, "name_label").Count == 4 && Rows(s, grid, "name_label")[0].Find("name_label").GetComponent<UILabel>().text.Contains("小乔"), "小乔 (450 hp) first");
                Assert.Contains("周仓", Rows(s, grid, "name_label")[3].Find("name_label").GetComponent<UILabel>().text);
                // The chosen sort key is also stored in the player's preferences.
                Assert.Equal("生命力", Player.instance()[Defines.PlayerPrefType.General_Sort_Key]);
                s.Click("Generals/bottom/country_filter");
                s.Click("country_filter/Drop-down List/群");
                s.Until(() => Rows(s, grid, "name_label").Count == 1, "the one general of 群");
                // The count label follows the filter, showing 1 rather than the roster's total.
                Assert.Equal("武将数: 1 / 50", s.Text("Generals/bottom/wujiang_label"));
                // an owned general's head opens his details, at his level
                ClickIn(Rows(s, grid, "name_label")[0], "GeneralHead");
                s.Until(() => s.Shows("GeneralDetailPanel(Clone)/Container/List_Panel/soloBorder/name"), "the details");
                Assert.Contains("裴元绍", s.Text("List_Panel/soloBorder/name"));
                // An owned general's head opens his details, not the item popup.
                Assert.False(s.Shows("ItemIntroduction(Clone)"));
            }
        }

        [Fact]
        public void TheFamousGeneralCatalogueListsEveryGeneralByPower()
        {
            using (GameSession s = City("story", st => st["items"] = new JsonObject { { "genExpPk", 1 } }))
            {
                OpenGenerals(s);
                s.Click("btns/mingJiangBtn");
                string grid = "ShenJiang_Panel(Clone)/Container/List_Panel/Grid";
                // All seven catalogue rows must be filled before the first row is read.
                s.Until(() => Rows(s, grid, "name_label").Count == 7, "the seven generals");
                Assert.Equal("[ab1dca]吕布[-]", Rows(s, grid, "name_label")[0].Find("name_label").GetComponent<UILabel>().text);
            }
        }
            /// <summary>
            /// Takes flat (id, eid) pairs. Equips(1, 1, 2, 11, 3, 2) gives ids 1, 2, 3 with eids 1,
            /// 11, 2, all level 1 and gen 0, meaning worn by nobody. An odd count throws at idEid[i
            /// + 1].
            /// </summary>
            static JsonArray Equips(params long[] idEid)
        {
            JsonArray a = new JsonArray();
            for (int i = 0; i < idEid.Length; i += 2)
                a.Add(new JsonObject { { "id", idEid[i] }, { "eid", idEid[i + 1] }, { "level", 1 }, { "gen", 0 } });
            return a;
        }

        /// UIMain's bag, then the stones' row, which opens the equipment bag.
        static void OpenEquipment(GameSession s)
        {
            s.Click("BtnPanel/MenuButton");
            // The stones row exists only because every caller seeds eqStoneR.
            s.Until(() => Rows(s, "propPanel/Grid", "ItemName").Any(r => r.Find("ItemName").GetComponent<UILabel>().text == "强化石"), "the stones in the bag");
            ClickIn(Rows(s, "propPanel/Grid", "ItemName").First(r => r.Find("ItemName").GetComponent<UILabel>().text == "强化石"), "btn");
            s.Until(() => s.Shows("EquipmentPanel(Clone)/Container/EquipmentPanel/btnToggle"), "the equipment bag");
        }

        [Fact]
        public void BreakingDownGreenItemsFromTheBagGivesStones()
        {
            using (GameSession s = City("eqbag", st => { st["equips"] = Equips(1, 1, 2, 11, 3, 2); st["items"] = new JsonObject { { "eqStoneR", 1 } }; }))
            {
                OpenEquipment(s);
                string grid = "EquipmentPanel/ContentPanel/Grid";
                // The grid holds other children too, so only EquipmentListItem rows are counted.
                s.Until(() => Rows(s, grid, "name").Count(r => r.name == "EquipmentListItem(Clone)") == 3, "the three items");
                // the button's first sprite (icon_explode) was the prefab's: the first click only sets it
                s.Click("EquipmentPanel/btnToggle");
                s.Click("EquipmentPanel/btnToggle");
                s.Click("barFenjie/btnGreen");
                // Of the three seeded items, the ones with eids 1 and 2 (ids 1 and 3) get chosen.
                // Id 2 stays, as the final check shows.
                s.Until(() => s.Text("barFenjie/Choose_number/sell_label/choose_number") == "2", "two green items chosen");
                // one of them gone meanwhile: the server refuses, and the list keeps both with the reason shown
                JsonObject gone = null;
                // Removes index 2, the id 3 item, on the server only, and keeps it in gone so it
                // can be put back.
                s.Server.Edit("eqbag", st => { gone = (JsonObject)((JsonArray)st["equips"])[2]; ((JsonArray)st["equips"]).RemoveAt(2); });
                s.Click("barFenjie/btnRecycle");
                s.Until(() => s.Shows("MessageBox(Clone)/Text"), "the refusal");
                Assert.Equal("装备不存在", s.Text("MessageBox(Clone)/Text"));
                // After the refusal the client still lists all three items.
                Assert.Equal(3, Rows(s, grid, "name").Count(r => r.name == "EquipmentListItem(Clone)"));
                // Restoring the item lets the retry with the same selection succeed.
                s.Server.Edit("eqbag", st => ((JsonArray)st["equips"]).Add(gone));
                s.Click("barFenjie/btnRecycle");
                s.Until(() => s.Shows("RecycleResult(Clone)/number"), "the result");
                Assert.Equal("2", s.Text("RecycleResult(Clone)/number"));
                // One seeded stone plus the breakdown's yield gives 5.
                Assert.Equal(5L, Num(Items(s), "eqStoneR"));
                Assert.Equal(new long[] { 2 }, L(s, "equips").Select(e => Num(e, "id")).ToArray());
            }
        }

        [Fact]
        public void MergingAndBuyingEquipmentPieces()
        {
            // 12 armor pieces cover one merge of 10 with 2 left. 100 gems pay for the 8 missing at
            // 10 each.
            using (GameSession s = City("eqsp", st => { st["gem"] = 100; st["items"] = new JsonObject { { "eqStoneR", 1 }, { "eqSp2", 12 }, { "eqSp11", 6 } }; }))
            {
                OpenEquipment(s);
                s.Click("title/Tabs/btn2");
                string grid = "PiecePanel/Grid";
                s.Until(() => Rows(s, grid, "lbCount").Count == 2, "the two pieces");
                Transform armor = Rows(s, grid, "lbCount").First(r => r.Find("name").GetComponent<UILabel>().text.Contains("皮甲"));
                ClickIn(armor, "btnMix");
                s.Until(() => s.Shows("equipMerry(Clone)/base_info/name"), "the merged item");
                Assert.Equal("皮甲", s.Text("equipMerry(Clone)/base_info/name"));
                // 12 minus 10 leaves 2.
                Assert.Equal(2L, Num(Items(s), "eqSp2"));
                Assert.Contains(L(s, "equips"), e => Num(e, "eid") == 2);
                s.Click("equipMerry(Clone)/back/SpBtn");
                // 2 of 10: buying the 8 missing at 10 each
                s.Until(() => armor.Find("btnBuy").gameObject.activeInHierarchy, "the buy button");
                ClickIn(armor, "btnBuy");
                // 10 needed minus 2 owned is 8, and at 10 each that is 80.
                s.Until(() => s.Shows("BuySuipian(Clone)/Container/need/needNum") && s.Text("BuySuipian(Clone)/Container/need/needNum") == "80", "the price of eight");
                s.Click("BuySuipian(Clone)/Container/btnBuy");
                s.Until(() => Num(Items(s), "eqSp2") == 10, "the pieces bought");
                // 100 minus 80 leaves 20.
                Assert.Equal(20L, Num(s.State, "gem"));
                s.Until(() => armor.Find("lbCount").GetComponent<UILabel>().text == "[ab3e3e]10 / 10[-]", "the new count");
            }
        }

        [Fact]
        public void BuyingAnItemInTheEquipmentBag()
        {
            using (GameSession s = City("eqbuy", st => { st["gem"] = 150; st["items"] = new JsonObject { { "eqStoneR", 1 } }; }))
            {
                OpenEquipment(s);
                string grid = "BuyEquipContainer(Clone)/BuyGrid";
                // Four goods are listed even with an empty equipment list.
                s.Until(() => Rows(s, grid, "name").Count == 4, "the four goods");
                ClickIn(Rows(s, grid, "name").First(r => r.Find("name").GetComponent<UILabel>().text.Contains("青釭剑")), "getBtn");
                s.Until(() => s.Shows("EquipmentBuy(Clone)/Container/base_info/name") && s.Text("EquipmentBuy(Clone)/Container/base_info/name") == "青釭剑", "the item");
                s.Click("EquipmentBuy(Clone)/Container/buyBtn");
                // State gains the item first; the bag list is checked afterwards.
                s.Until(() => L(s, "equips").Count == 1, "the item bought");
                Assert.Equal(11L, Num(L(s, "equips")[0], "eid"));
                // 150 gems minus the price leaves 30.
                Assert.Equal(30L, Num(s.State, "gem"));
                s.Until(() => Rows(s, "EquipmentPanel/ContentPanel/Grid", "name").Any(r => r.name == "EquipmentListItem(Clone)"), "the item in the bag");
            }
        }
            [Fact]
        public void TheGrowthGuideShowsTipsAndJumpsToTheGenerals()
        {
            // Only GeneralMerge is unlocked. The guide is reached from bottom bar button 8 through
            // the evolve view.
            using (GameSession s = City("breeup", st => st["unlock"] = new JsonArray { "GeneralMerge" }))
            {
                s.Click("BottomBar/buttons/8");
                s.Click("info/btnEvo");
                s.Click("Container/bottom/BreeBtn");
                s.Until(() => s.Shows("Scroll View0/grid/2/title") && s.Text("Scroll View0/grid/2/title") == "获得武魂", "the tips");
                s.Click("mainPanel/bg/back/btn1");
                // Requires the first tab's rows to be hidden too, so a tab that only added rows
                // would not pass.
                s.Until(() => s.Shows("Scroll View1/grid/0/title") && !s.Shows("Scroll View0/grid/0/title") && s.Text("Scroll View1/grid/0/title") == "主城建设", "the second tab");
                s.Click("mainPanel/bg/back/btn0");
                s.Click("Scroll View0/grid/2/btn");
                // Jumping from tip row 2 lands in the generals list with the default roster of 2
                // of 50.
                s.Until(() => s.Shows("Generals/bottom/wujiang_label") && s.Text("Generals/bottom/wujiang_label") == "武将数: 2 / 50", "the generals");
            }
        }
            /// <summary>
            /// gen holds the wearer's roster id, with 0 for none. First throws if no equip has that
            /// id.
            /// </summary>
            static long Wearer(GameSession s, long id) { return Num(L(s, "equips").First(e => Num(e, "id") == id), "gen"); }

        [Fact]
        public void TheTeamPopupChangesTheMemberAndHisEquipment()
        {
            // Adds a second general, roster id 3 with gid 1019, and one weapon. The front member
            // starts as the default one.
            using (GameSession s = City("teampop", st => { st["equips"] = Equips(1, 1); ((List<object>)st["generals"]).Add(new JsonObject { { "id", 3 }, { "gid", 1019 }, { "level", 1 }, { "exp", 0 }, { "evo", 0 } }); }))
            {
                s.Click("BtnPanel/TeamButton");
                s.Until(() => s.Shows("teamPanel(Clone)/Container/FrontPanel/name") && s.Text("teamPanel(Clone)/Container/FrontPanel/name") == "[5be100]廖化[-]", "the team popup");
                s.Click("FrontPanel/equipments/btnChange");
                s.Click("item_changewujianglist(Clone)/up_button");
                // Team slot 0 now holds roster id 3 rather than the old member.
                s.Until(() => Num((JsonObject)((List<object>)s.State["team"])[0], "id") == 3, "the member replaced");
                s.Until(() => s.Shows("teamPanel(Clone)/Container/FrontPanel/name") && s.Text("teamPanel(Clone)/Container/FrontPanel/name") == "[5be100]小乔[-]", "the new member shown");
                string weapon = "teamPanel(Clone)/Container/FrontPanel/equipments/Weapon";
                s.Click(weapon);
                s.Until(() => Rows(s, "EquipmentSetupPanel(Clone)/Container/ContentPanel/Grid", "name").Any(r => r.name == "EquipmentListItem(Clone)"), "the weapons");
                ClickIn(Rows(s, "EquipmentSetupPanel(Clone)/Container/ContentPanel/Grid", "name").First(r => r.name == "EquipmentListItem(Clone)"), "btnSetup");
                // The weapon's gen becomes 3, the roster id, not the gid 1019.
                s.Until(() => Wearer(s, 1) == 3, "the weapon worn");
                s.Until(() => s.Text(weapon + "/inner_border/name") == "[5be100]铁剑[-]", "the weapon shown");
                s.Click(weapon);
                s.Click("EquipmentDetail(Clone)/Container/btns/btnTakeOff");
                // Taking the weapon off resets gen to 0.
                s.Until(() => Wearer(s, 1) == 0, "the weapon taken off");
            }
        }
        [Fact]
        public void TheFormationPopupMovesAMemberToAnotherSlot()
        {
            using (GameSession s = City("former"))
            {
                // The member's id and slot are read before the popup opens, because the slot
                // node's path depends on the current pos.
                long id = Num((JsonObject)((List<object>)s.State["team"])[0], "id"), from = Num((JsonObject)((List<object>)s.State["team"])[0], "pos");
                s.Click("BtnPanel/TeamButton");
                s.Click("teamPanel(Clone)/Container/team/mBtnGeneralList");
                string item = "TeamPositionSetting(Clone)/Container/pos" + from + "/buzhenItem(Clone)";
                s.Until(() => s.Shows(item), "the member in his slot");
                // Dragging onto pos4 is what triggers the save checked next.
                Scene.Drag(Scene.Find(item), Scene.Find("TeamPositionSetting(Clone)/Container/pos4"));
                s.Until(() => Num((JsonObject)((List<object>)s.State["team"])[0], "pos") == 4, "the new slot saved");
                // The same id in the first team entry shows the member moved rather than being
                // swapped for another.
                Assert.Equal(id, Num((JsonObject)((List<object>)s.State["team"])[0], "id"));
            }
        }

            [Fact]
        public void GivingUpAnArenaBattleComparesTheTeams()
        {
            // The seeded name is what appears as "mine" in the comparison, and Fight_PvP opens the
            // arena.
            using (GameSession s = City("compare", st => { st["name"] = "刘备"; st["unlock"] = new JsonArray { "Fight_PvP" }; }))
            {
                s.Click("BottomBar/buttons/4");
                s.Click("Scroll View_juezhan/Grid/1/fight_button");
                // The third argument gives the battle start a longer wait, and the start banner
                // must have gone before pause can be clicked.
                s.Until(() => s.Shows("FightUIPanel/pause") && !s.Shows("BattleStart(Clone)/bottom_txt/Label1"), "the battle", 15);
                s.Click("FightUIPanel/pause");
                s.Click("BattlePauseUI/end");
                // Ending a paused battle counts as a loss, and the loss screen's team button opens
                // the comparison.
                s.Click("BattleLose(Clone)/buttons/btnTeam");
                s.Until(() => s.Shows("TeamCompare_Panel(Clone)/Container/title/Team/enemy1/name"), "the comparison");
                Assert.Equal("刘备", s.Text("TeamCompare_Panel(Clone)/Container/title/Sprite/mine/name"));
                Assert.Equal("袁绍", s.Text("TeamCompare_Panel(Clone)/Container/title/Sprite/enemy/name"));
                Assert.Equal("[186f09]廖化[-]", s.Text("Team/mine0/name"));
                // Shows the front member's power beside his name.
                Assert.Equal("330", s.Text("Team/mine0/power"));
                Assert.Equal("[186f09]周仓[-]", s.Text("Team/enemy1/name"));
            }
        }
            [Fact]
        public void MergingPiecesIsRefusedWhenTheRosterIsFull()
        {
            // The default roster has 2 generals, so maxGen 2 makes it full, while 10 pieces are
            // exactly enough for one merge.
            using (GameSession s = City("genspfull", st => { st["maxGen"] = 2; st["items"] = new JsonObject { { "genExpPk", 1 }, { "genSp1019", 10 } }; }))
            {
                OpenGenerals(s);
                s.Click("title/btnPieceTab");
                s.Until(() => Rows(s, "Pieces/ListViewPanel/Grid", "name_label").Count == 1, "the pieces");
                ClickIn(Rows(s, "Pieces/ListViewPanel/Grid", "name_label")[0], "button1");
                // The refusal text has no known path, so every active UILabel is searched.
                s.Until(() => Object.FindObjectsOfType<UILabel>().Any(l => l.gameObject.activeInHierarchy && l.text.Contains("武将数量已达上限")), "the refusal");
                // The refusal costs nothing: pieces stay at 10, the roster stays at 2, and no
                // merge popup opens.
                Assert.Equal(10L, Num(Items(s), "genSp1019"));
                Assert.Equal(2, L(s, "generals").Count);
                Assert.False(s.Shows("SuiPianMerry(Clone)/Container/name"));
            }
        }
    }
}
