/*
 * Exercises the shop, recharge, VIP, sign-in and coupon-hub screens through the client, checking
 * labels on screen together with the server's stored state. Veteran creates a session for a player
 * who is past the guide, with any extra state applied on top. The helpers OpenGemShop, OpenSignIn
 * and OpenHubFromCoupons click from the city to each screen and wait for it, so tests begin on a
 * filled view. Row finds list rows by their label text, because cloned rows share one name. Item
 * reads item counts from the state, with 0 meaning absent. Results are checked in three places:
 * the server's state in s.State, the client's Player.instance() copy, and the labels on screen.
 */
using System;
using System.Linq;
using GameServer;
using SimpleJson;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ShopTests
    {
        /// <summary>
        /// The extra setup runs after the guide and name fields are set, so a test can override
        /// them; a null setUp leaves just those two.
        /// </summary>
        static GameSession Veteran(string account, Action<JsonObject> setUp = null)
        {
            return new GameSession(account, st => { st["guideStep"] = 1000; st["name"] = "刘备"; if (setUp != null) setUp(st); });
        }

        static long Item(JsonObject state, string key)
        {
            object items;
            // Returns 0 when the state has no items object or no entry for the key, so asserting 0
            // covers an item that was used up and removed. Convert.ToInt64 accepts whichever
            // numeric type the JSON value holds.
            return state.TryGetValue("items", out items) && ((JsonObject)items).ContainsKey(key) ? Convert.ToInt64(((JsonObject)items)[key]) : 0;
        }

        /// The top bar's gems open the shop on the recharge tab; its third tab is the gem shop.
        static void OpenGemShop(GameSession s)
        {
            // The gem counter in the top bar opens the recharge tab first, so the test waits for
            // the VIP bar there before switching tabs.
            s.Click("TopUserInfo/gem");
            s.Until(() => s.Shows("vipContainer/vipLevel/Value"), "the recharge tab");
            s.Click("sprite1/btn3");
            // The gem shop's first good has to be shown, since tests click it next.
            s.Until(() => s.Shows("ShopPanel/grid1/1/name"), "the gem shop goods");
        }

        [Fact]
        public void BuysTwoExpPillsInTheGemShop()
        {
            using (GameSession s = Veteran("shopper", st => st["gem"] = 100))
            {
                s.EnterCity();
                OpenGemShop(s);
                s.Click("ShopPanel/grid1/1/getBtn");
                s.Until(() => s.Shows("Container/quantity/num"), "the quantity");
                // After one press on btn3 the quantity total reads 20: two pills at 10 gems each,
                // so 100 gems become 80.
                s.Click("Container/quantity/btn3");
                Assert.Equal("20", s.Text("Container/need/type/needNum"));
                s.Click("Container/btnPut");
                // The client's gem count is waited on, because the server's answer arrives after
                // the click.
                s.Until(() => Player.instance().gem == 80, "the gems taken");
                Assert.Equal(2, Item(s.State, "genExpPk"));
                Assert.Equal("80", s.Text("TopUserInfo/gem"));
            }
        }
    
        /// The row of a list whose label at labelPath (under the row) reads text; rows of the recharge list share one name.
        static GameObject Row(string rowName, string labelPath, string text)
        {
            // Checks only rows that are active in the hierarchy and returns the first match. First
            // throws when no row matches, which fails the test rather than clicking nothing.
            return EngineHost.AllObjects().First(go => go.activeInHierarchy && go.name == rowName
                && go.transform.Find(labelPath) != null && go.transform.Find(labelPath).GetComponent<UILabel>().text == text);
        }

        [Fact]
        public void RechargePaidShowsTheCreditAndTheShareReward()
        {
            using (GameSession s = Veteran("payer", st => st["gem"] = 100))
            {
                s.EnterCity();
                s.Click("TopUserInfo/gem");
                s.Until(() => s.Shows("vipContainer/vipLevel/Value"), "the recharge tab");
                // Before paying, VIP progress reads 0 of the 60 needed for the next level.
                Assert.Equal("0 / 60", s.Text("vipContainer/exp/expBg/value"));
                // The paid flag persists outside the test, so the finally below resets it even
                // when an assertion fails; otherwise later recharge tests would see purchases as
                // paid.
                SdkActivity.SetPaidForTest(true);
                try
                {
                    UICamera.Click(Row("item_cost(Clone)", "back/cost/money", "30 元").transform.Find("back/btn").gameObject);
                    // Clicking a product first creates an order in the player's state, and its id
                    // is needed for the payment notice.
                    s.Until(() => s.State.ContainsKey("orders"), "the order");
                    string order = (string)((JsonObject)((JsonArray)s.State["orders"])[0])["order_id"];
                    // the payment platform tells the server the order was paid
                    Billing.Notify(s.Server, s.Account, order);
                    s.Until(() => s.Shows("ChongzPanel(Clone)/Container/bgTitle/Label"), "the purchase popup");
                    Assert.Equal("充值成功", s.Text("ChongzPanel(Clone)/Container/bgTitle/Label"));
                    // After the 30 yuan payment the client shows 430 gems and VIP 2, and the VIP
                    // bar is rebuilt to 300 / 1000.
                    Assert.Equal(430, Player.instance().gem);
                    Assert.Equal(2, Player.instance().vip);
                    s.Until(() => s.Text("vipContainer/vipLevel/Value") == "VIP2", "the VIP bar rebuilt");
                    Assert.Equal("300 / 1000", s.Text("vipContainer/exp/expBg/value"));
                    s.Click("ChongzPanel(Clone)/Container/btn");
                    // The popup's button pays a further 10 gems as the share reward, 430 to 440,
                    // and the server's count agrees.
                    s.Until(() => Player.instance().gem == 440, "the share reward");
                    Assert.Equal(440, Convert.ToInt64(s.State["gem"]));
                    // the 6 and 30 yuan cumulative tiers came with the payment
                    Assert.Equal(15000, Convert.ToInt64(s.State["gold"]));
                    Assert.Equal(10, Convert.ToInt64(s.State["purpleSoulCount"]));
                }
                finally { SdkActivity.SetPaidForTest(false); }
            }
        }

        [Fact]
        public void UnpaidRechargeCreditsNothing()
        {
            using (GameSession s = Veteran("nopay", st => st["gem"] = 100))
            {
                s.EnterCity();
                s.Click("TopUserInfo/gem");
                s.Until(() => s.Shows("vipContainer/vipLevel/Value"), "the recharge tab");
                // each product's picture loads in place of its loading mark
                s.Until(() => !Row("item_cost(Clone)", "back/cost/money", "98 元").transform.Find("back/loading").gameObject.activeSelf, "the picture");
                // The paid flag is off in this test, so the purchase fails: an alert shows, and
                // gems and VIP stay unchanged.
                UICamera.Click(Row("item_cost(Clone)", "back/cost/money", "6 元").transform.Find("back/btn").gameObject);
                s.Until(() => s.Shows("MessageBox(Clone)/Text"), "the alert");
                Assert.Equal("支付失败，请重试！", s.Text("MessageBox(Clone)/Text"));
                Assert.Equal(100, Convert.ToInt64(s.State["gem"]));
                Assert.Equal(0, Convert.ToInt64(s.State["vip"]));
            }
        }
    
        [Fact]
        public void VipPrivilegesPageThroughTheLevelsAndTheirGifts()
        {
            using (GameSession s = Veteran("vipreader"))
            {
                s.EnterCity();
                s.Click("TopUserInfo/vipLabel");
                // The privileges view opens on VIP 1 for a VIP 0 player, showing the same 0 / 60
                // progress as the recharge tab.
                s.Until(() => s.Shows("tqContainer/Value") && s.Text("tqContainer/Value") == "VIP 1", "the VIP privileges");
                Assert.Equal("0 / 60", s.Text("VipTequanDesc(Clone)/Container/back_title/vipContainer/exp/expBg/value"));
                // One step right moves to VIP 2, and the description and gift title change with
                // the level.
                s.Click("tqContainer/btnRight");
                Assert.Equal("VIP 2", s.Text("tqContainer/Value"));
                Assert.Equal("VIP2：解锁扫荡，每日粮草购买次数+2", s.Text("Scroll View/Grid/vipDesc"));
                Assert.Equal("VIP2尊享礼包内容", s.Text("VipTequanDesc(Clone)/Container/bg/Label"));
            }
        }

        /// The city's start shows the notice and the ad popup; closing them brings the sign-in view.
        static void OpenSignIn(GameSession s)
        {
            // Both popups that open at the city's start have to be closed, in this order, before
            // the sign-in view is reachable.
            s.Click("BroadPanel(Clone)/Container/btnClose");
            s.Click("AdPopupPanel(Clone)/Container/btnClose");
            s.Until(() => s.Shows("DayPrizeView(Clone)/Container/back_title/CloseBtn"), "the sign-in view");
        }

        [Fact]
        public void SignsInForTheDayOnce()
        {
            // The sign unread flag of 1 is what makes the city open the sign-in view; the test
            // ends by checking that claiming clears it to 0.
            using (GameSession s = Veteran("signer", st => st["unread"] = new JsonObject { { "sign", 1 }, { "msg1", 0 } }))
            {
                s.EnterCity();
                OpenSignIn(s);
                Assert.Equal("第 1 天", s.Text("Grid/1/Label"));
                // Only today's day can be claimed: day 2's button is disabled.
                Assert.False(UnityPlayer.Scene.Find("Grid/2/btnGet").GetComponent<UIButton>().isEnabled);
                s.Click("Grid/1/btnGet");
                s.Until(() => Player.instance().gold == 10000, "the day's gold");
                // A claimed day hides its button, so it can be claimed only once.
                Assert.False(s.Shows("Grid/1/btnGet"));
                Assert.Equal(0, Player.instance().GetUnread(Player.UnreadMsgType.SignMission));
            }
        }

        [Fact]
        public void ClaimsTheDailyTopUpTierReachedToday()
        {
            // Today is counted in whole UTC days since the epoch; dayPur counts only when its day
            // equals this value, so 6 yuan counts as paid today.
            long today = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 86400;
            using (GameSession s = Veteran("topper", st => {
                st["gem"] = 0;
                st["unread"] = new JsonObject { { "sign", 1 }, { "msg1", 0 } };
                st["dayPur"] = new JsonObject { { "day", today }, { "money", 6 } };
            }))
            {
                s.EnterCity();
                OpenSignIn(s);
                s.Click("DayPrizeView(Clone)/Container/back_title/SpecialBtn");
                s.Until(() => s.Shows("SpecialView/Grid/2/chongzhiBtn"), "the top-up tiers");
                // one button a row, by its state: the tier not yet paid offers a top-up, not a claim
                Assert.False(s.Shows("SpecialView/Grid/2/btnGet"));
                Assert.False(s.Shows("SpecialView/Grid/1/chongzhiBtn"));
                s.Click("SpecialView/Grid/1/btnGet");
                // Claiming tier 1 gives 30 gems, starting from 0, and 15000 gold.
                s.Until(() => Player.instance().gem == 30, "the tier's gems");
                Assert.Equal(15000, Convert.ToInt64(s.State["gold"]));
            }
        }
    
        [Fact]
        public void SecretShopFromTheBagRefreshesWithTheTokenAndSellsAGood()
        {
            // Starts with one rfShop token and 200 gems, so a refresh that costs gems would show
            // in the count.
            using (GameSession s = Veteran("secret", st => { st["gem"] = 200; st["items"] = new JsonObject { { "rfShop", 1 } }; }))
            {
                s.EnterCity();
                s.Click("BroadPanel(Clone)/Container/btnClose");
                s.Click("AdPopupPanel(Clone)/Container/btnClose");
                s.Click("MenuButton");
                // The bag has to show the token before its button is clicked, which opens the
                // secret shop with a count of 1.
                s.Until(() => s.Shows("BagItem(Clone)/ItemName") && s.Text("BagItem(Clone)/ItemName") == "刷新令", "the bag");
                s.Click("BagItem(Clone)/btn");
                s.Until(() => s.Shows("bg/spts/num") && s.Text("bg/spts/num") == "1", "the secret shop");
                Assert.Equal("剩余刷新令:", s.Text("bg/spts/Label"));
                JsonArray before = (JsonArray)((JsonObject)s.State["mshop"])["list"];
                // The refresh uses up the token and leaves the gems at 200.
                s.Click("bg/refreshBtn");
                s.Until(() => s.Text("bg/spts/num") == "20", "the refresh");
                Assert.Equal(0, Item(s.State, "rfShop"));
                Assert.Equal(200, Convert.ToInt64(s.State["gem"]));
                // Picks a good whose cost has no key2 field, so its price can be read from cnt
                // alone.
                JsonObject good = ((JsonArray)((JsonObject)s.State["mshop"])["list"]).Cast<JsonObject>()
                    .First(g => !((JsonObject)g["cost"]).ContainsKey("key2"));
                long price = Convert.ToInt64(((JsonObject)good["cost"])["cnt"]);
                // The row is found by the price label, so if two goods share a price the first
                // active row is bought, which may not be the same good.
                UICamera.Click(Row("item_secret(Clone)", "need/type/needNum", price.ToString()).transform.Find("btn").gameObject);
                s.Click("SecretBuy(Clone)/Button_true");
                // Buying takes exactly the chosen price from the 200 gems.
                s.Until(() => Player.instance().gem == 200 - price, "the price taken");
                // The bought good is found again by idx in the refreshed list, and its state
                // becomes 1.
                JsonObject bought = ((JsonArray)((JsonObject)s.State["mshop"])["list"]).Cast<JsonObject>().First(g => g["idx"].Equals(good["idx"]));
                Assert.Equal(1L, Convert.ToInt64(bought["state"]));
            }
        }
    
        [Fact]
        public void HomeAdOpensTheGemShop()
        {
            using (GameSession s = Veteran("adreader"))
            {
                s.EnterCity();
                s.Click("BroadPanel(Clone)/Container/btnClose");
                // Only the notice is closed here; the ad popup stays open, because its item is the
                // link under test.
                s.Until(() => s.Shows("AdPopupPanel(Clone)/back/View/Grid/adpopItem(Clone)"), "the ad");
                s.Click("AdPopupPanel(Clone)/back/View/Grid/adpopItem(Clone)");
                s.Until(() => s.Shows("ShopPanel/grid1/1/name"), "the gem shop");
                Assert.Equal("[ab3e3e]经验丹X1[-]", s.Text("ShopPanel/grid1/1/name"));
            }
        }
    
        /// The bag's coupons lead to the activities hub on its coupon tab.
        static void OpenHubFromCoupons(GameSession s)
        {
            s.EnterCity();
            s.Click("BroadPanel(Clone)/Container/btnClose");
            s.Click("AdPopupPanel(Clone)/Container/btnClose");
            s.Click("MenuButton");
            s.Until(() => s.Shows("BagItem(Clone)/ItemName") && s.Text("BagItem(Clone)/ItemName") == "礼券", "the bag");
            s.Click("BagItem(Clone)/btn");
            // The coupon balance is empty until the hub has loaded, so the test waits for it to
            // fill.
            s.Until(() => s.Shows("liquan/Container/box/myMoney/moneyicon/value") && s.Text("liquan/Container/box/myMoney/moneyicon/value") != "", "the coupon exchange");
        }

        [Fact]
        public void ExchangesCouponsForSoulsAndIsStoppedWhenShort()
        {
            using (GameSession s = Veteran("couponer", st => st["items"] = new JsonObject { { "couponPk", 40 } }))
            {
                OpenHubFromCoupons(s);
                Assert.Equal("40", s.Text("liquan/Container/box/myMoney/moneyicon/value"));
                // Screen() returns the shown labels as "path: text" lines, which lets a test wait
                // for a row by its text.
                s.Until(() => UnityPlayer.Scene.Screen().Contains("back/cost/money: 30 礼券"), "the exchanges");
                UICamera.Click(Row("liquan_item(Clone)", "back/cost/money", "30 礼券").transform.Find("back/btn").gameObject);
                // Worked numbers: 40 coupons minus the 30-coupon exchange leaves 10, and 200
                // purple souls are credited.
                s.Until(() => s.Text("liquan/Container/box/myMoney/moneyicon/value") == "10", "the coupons spent");
                Assert.Equal(200, Convert.ToInt64(s.State["purpleSoulCount"]));
                Assert.Equal(10, Item(s.State, "couponPk"));
                UICamera.Click(Row("liquan_item(Clone)", "back/cost/money", "100 礼券").transform.Find("back/btn").gameObject);
                // With 10 coupons left, the 100-coupon exchange is refused with a message and
                // takes nothing.
                s.Until(() => UnityPlayer.Scene.Screen().Contains("MessageBox(Clone)/Text: 礼券不足，不能兑换"), "the refusal");
                Assert.Equal(10, Item(s.State, "couponPk"));
            }
        }

        [Fact]
        public void HubGivesTheFreeMealAndTheVipDailyGiftOnce()
        {
            using (GameSession s = Veteran("hubber", st => { st["vip"] = 1; st["food"] = 10; st["items"] = new JsonObject { { "couponPk", 1 } }; }))
            {
                OpenHubFromCoupons(s);
                s.Click("btns/btn10");
                // Tab btn10 is the VIP daily gift; after claiming it, the gold is 25000 and the
                // button reads as already taken.
                s.Until(() => UnityPlayer.Scene.Screen().Contains("Vip_Panel/bottom/list/grid/DropItem(Clone)/num: x20000"), "the VIP gift");
                s.Click("Vip_Panel/bottom/vipGet");
                s.Until(() => s.Text("Vip_Panel/bottom/vipGet/Label") == "已领取", "the gift taken");
                Assert.Equal(25000, Convert.ToInt64(s.State["gold"]));
                s.Click("btns/btn1");
                s.Until(() => s.Shows("bg/spts/sp1/kuaichi"), "the meal");
                s.Click("bg/spts/sp1/Sprite");
                // The free meal raises food from 10 to 60.
                s.Until(() => Convert.ToInt64(s.State["food"]) == 60, "the meal eaten");
            }
        }
    
        [Fact]
        public void BuysTheMonthlyCardAndTakesTodaysPrize()
        {
            using (GameSession s = Veteran("carder", st => { st["vip"] = 1; st["gem"] = 350; st["items"] = new JsonObject { { "couponPk", 1 } }; }))
            {
                OpenHubFromCoupons(s);
                s.Click("btns/btn5");
                s.Until(() => s.Shows("sp3/yueBtn/Label") && s.Text("sp3/yueBtn/Label") == "立即购买", "the card offer");
                // Before buying, the card shows 0 of 30 days left.
                Assert.Equal("0 / 30", s.Text("sp3/yuekaPanel/leftday/num"));
                s.Click("sp3/yueBtn");
                // Buying costs 300 of the 350 gems, leaving 50, and the button turns into a claim
                // for today.
                s.Until(() => s.Text("sp3/yueBtn/Label") == "领 取", "the card bought");
                Assert.Equal(50, Convert.ToInt64(s.State["gem"]));
                s.Click("sp3/yueBtn");
                s.Until(() => s.Text("sp3/yueBtn/Label") == "已领取", "the day's prize");
                // Today's prize adds 100 gems, 50 to 150, and the card has 29 days left.
                Assert.Equal(150, Convert.ToInt64(s.State["gem"]));
                Assert.Equal(29, Convert.ToInt64(((JsonObject)s.State["mcard"])["left"]));
            }
        }
    
        [Fact]
        public void TimedLevelMissionFromTheCouponHelpPaysTheReachedStage()
        {
            using (GameSession s = Veteran("climber", st => { st["level"] = 2; st["gem"] = 0; st["items"] = new JsonObject { { "couponPk", 1 } }; }))
            {
                OpenHubFromCoupons(s);
                // The mission is reached through the coupon help, not through a hub tab.
                s.Click("myMoney/howtogot");
                s.Click("bg2/time_mission");
                s.Until(() => s.Shows("jieduan/qiu1/cjLabel") && s.Text("jieduan/qiu1/cjLabel") == "[ffd338]已完成[-]", "the missions");
                // At level 2 stage 1 is complete; claiming it pays 20 gems, and stage 2 stays in
                // progress.
                s.Click("boxContainer/btn");
                s.Until(() => s.Text("jieduan/qiu1/cjLabel") == "[ffd338]已领取[-]", "the stage claimed");
                Assert.Equal(20, Convert.ToInt64(s.State["gem"]));
                Assert.Equal("[ffffff]进行中[-]", s.Text("jieduan/qiu2/cjLabel"));
            }
        }
    
        [Fact]
        public void CumulativeTopUpTabShowsWhatIsLeftPerTier()
        {
            using (GameSession s = Veteran("cumulative", st => { st["purMoney"] = 6; st["items"] = new JsonObject { { "couponPk", 1 } }; }))
            {
                OpenHubFromCoupons(s);
                s.Click("btns/btn0");
                // With purMoney 6, the tiers show what is left to pay: 24 more for a 30 tier and
                // 92 more for a 98 tier.
                s.Until(() => UnityPlayer.Scene.Screen().Contains("item_leiji(Clone)/label: [116787]再充[ab3e3e] 24 [-] 元即送"), "the tiers");
                Assert.Contains("item_leiji(Clone)/label: [116787]再充[ab3e3e] 92 [-] 元即送", UnityPlayer.Scene.Screen());
            }
        }

        [Fact]
        public void BuysTheGrowthFundAndTakesTheStepOfTheLevelReached()
        {
            using (GameSession s = Veteran("funder", st => { st["vip"] = 2; st["gem"] = 1200; st["level"] = 5; st["items"] = new JsonObject { { "couponPk", 1 } }; }))
            {
                OpenHubFromCoupons(s);
                s.Click("btns/btn3");
                s.Until(() => s.Shows("plan_Panel/grid/5/name_label"), "the fund steps");
                Assert.Equal("5级成长基金", s.Text("plan_Panel/grid/5/name_label"));
                // The fund costs 1000 of the 1200 gems, leaving 200, and its offer hides once it
                // is bought.
                Assert.Equal("1000", s.Text("plan_Panel/sp2/needNum/num"));
                s.Click("plan_Panel/sp2/btn2");
                s.Until(() => !s.Shows("plan_Panel/sp2"), "the fund bought");
                Assert.Equal(200, Convert.ToInt64(s.State["gem"]));
                s.Click("plan_Panel/grid/5/getBtn");
                // The level 5 step pays 500 gems, 200 to 700, while the level 10 step stays
                // disabled at level 5.
                s.Until(() => Convert.ToInt64(s.State["gem"]) == 700, "the step's gems");
                Assert.False(UnityPlayer.Scene.Find("plan_Panel/grid/10/getBtn").GetComponent<UIButton>().isEnabled);
            }
        }

        [Fact]
        public void LevelRewardsPayTheReachedLevelsOnce()
        {
            using (GameSession s = Veteran("leveller", st => { st["level"] = 3; st["gold"] = 0; st["items"] = new JsonObject { { "couponPk", 1 } }; }))
            {
                OpenHubFromCoupons(s);
                s.Click("btns/btn4");
                // At level 3 the level 2 row can be claimed; it pays 5000 gold and 2 genExpPk.
                s.Until(() => UnityPlayer.Scene.Screen().Contains("level_Panel/grid/2/PrizeGrid/DropItem(Clone)/num: x5000"), "the level rewards");
                s.Click("level_Panel/grid/2/btnGet");
                s.Until(() => Convert.ToInt64(s.State["gold"]) == 5000, "the level 2 reward");
                Assert.Equal(2, Item(s.State, "genExpPk"));
                // The claimed row's button disappears, and level 5's button stays disabled.
                s.Until(() => !s.Shows("level_Panel/grid/2/btnGet"), "the row taken");
                Assert.False(UnityPlayer.Scene.Find("level_Panel/grid/5/btnGet").GetComponent<UIButton>().isEnabled);
            }
        }

        [Fact]
        public void FetchPrizeServesMailAttachmentsAndRefusesUnboughtFundSteps()
        {
            using (GameSession s = Veteran("mailfund", st => { st["gem"] = 0; st["level"] = 10;
                st["mails"] = new JsonArray { new JsonObject { { "id", 7 }, { "title", "补偿" }, { "state", 0 }, { "prize", new JsonArray { new JsonObject { { "key", "gem" }, { "cnt", 50 } } } } } }; }))
            {
                s.EnterCity();
                PomeloResponse first = null, again = null, fund = null;
                // The second fetch is sent from inside the first one's callback, so the server has
                // already paid the first before it sees the repeat.
                Player.instance().FetchMailPrize(7, r => { first = r; Player.instance().FetchMailPrize(7, r2 => again = r2); });
                // Id 2005 is sent as a fund step to a player who has not bought the fund, so it is
                // refused.
                NetworkManager.request("player.msgHandler.fetchPrize", new JsonObject { { "id", 2005 } }, r => fund = r);
                s.Until(() => again != null && fund != null, "the answers");
                Assert.True(first.isOk());
                Assert.Equal("附件已领取", again.getErr());
                Assert.Equal("请先购买成长计划", fund.getErr());
                // Only the first mail fetch pays, so gems go from 0 to 50, not 100.
                Assert.Equal(50, Convert.ToInt64(s.State["gem"]));
            }
        }

        [Fact]
        public void SpendingRewardTabPaysTheTierTheGemsSpentReached()
        {
            using (GameSession s = Veteran("spender", st => { st["gemUsed"] = 150; st["gold"] = 0; st["items"] = new JsonObject { { "couponPk", 1 } }; }))
            {
                OpenHubFromCoupons(s);
                s.Click("btns/btn7");
                // With 150 spent, the 500 tier shows 150 / 500 and its claim is disabled.
                s.Until(() => UnityPlayer.Scene.Screen().Contains("leijiCost_item(Clone)/tip2: 150 / 500"), "the spending tiers");
                // The row is kept as a GameObject, so the same row's button can be checked after
                // the claim.
                GameObject tier = Row("leijiCost_item(Clone)", "tip1", "累积消费满100元宝,即可获得以下奖励");
                Assert.Equal("150 / 100", tier.transform.Find("tip2").GetComponent<UILabel>().text);
                Assert.False(Row("leijiCost_item(Clone)", "tip1", "累积消费满500元宝,即可获得以下奖励").transform.Find("btnGet").GetComponent<UIButton>().isEnabled);
                UICamera.Click(tier.transform.Find("btnGet").gameObject);
                // Claiming the 100 tier pays 20000 gold and then hides its button.
                s.Until(() => Convert.ToInt64(s.State["gold"]) == 20000, "the tier's gold");
                s.Until(() => !tier.transform.Find("btnGet").gameObject.activeSelf, "the tier taken");
            }
        }

        [Fact]
        public void LimitedRecruitTakesTheCostAndCountsTheSpending()
        {
            using (GameSession s = Veteran("lucky", st => { st["gem"] = 300; st["items"] = new JsonObject { { "couponPk", 1 } }; }))
            {
                OpenHubFromCoupons(s);
                s.Click("btns/btn8");
                // The cost of 288 has to show before buying, so the panel's data is loaded.
                s.Until(() => s.Shows("LuckTime_Panel/bottom/need/num") && s.Text("LuckTime_Panel/bottom/need/num") == "288", "the featured general");
                Assert.Equal("吕布", s.Text("LuckTime_Panel/titleBack/tips/country/name"));
                s.Click("LuckTime_Panel/bottom/BuyBtn");
                s.Until(() => s.Text("LuckTime_Panel/bottom/Label2").Contains("积分: [fff04c] 10[-]"), "the panel refreshed");
                // Worked numbers: 300 − 288 leaves 12 gems, the general list grows to 3, and
                // gemUsed records the 288.
                Assert.Equal(12, Convert.ToInt64(s.State["gem"]));
                Assert.Equal(3, ((JsonArray)s.State["generals"]).Count);
                Assert.Equal(288, Convert.ToInt64(s.State["gemUsed"]));
                // With 12 gems a second recruit is not made: the gem tip shows the 12 held and the
                // general count stays at 3.
                s.Click("LuckTime_Panel/bottom/BuyBtn");
                Assert.Equal("12", s.Text("GemTips(Clone)/Container/back_title/numBack/my/num"));
                Assert.Equal(3, ((JsonArray)s.State["generals"]).Count);
            }
        }

        [Fact]
        public void LotteryTabShowsTheTiersAndGivesTodaysNumber()
        {
            using (GameSession s = Veteran("gambler", st => st["items"] = new JsonObject { { "couponPk", 1 } }))
            {
                OpenHubFromCoupons(s);
                s.Click("btns/btn9");
                s.Until(() => UnityPlayer.Scene.Screen().Contains("item_caipiao(Clone)/index: 一等奖"), "the lottery tiers");
                Assert.Contains("item_caipiao(Clone)/num: 参与有奖", UnityPlayer.Scene.Screen());
                s.Click("sp9/caipiaoGetBtn");
                // The number shown on screen is the one stored in lotteryNum.
                s.Until(() => UnityPlayer.Scene.Screen().Contains("您的兑奖号是"), "the ticket");
                long number = Convert.ToInt64(((JsonObject)s.State["lotteryNum"])["number"]);
                Assert.Contains(number.ToString(), UnityPlayer.Scene.Screen());
            }
        }

        [Fact]
        public void GiftTabRedeemsACodeOnceAndTellsAWrongOne()
        {
            using (GameSession s = Veteran("coder", st => { st["gem"] = 0; st["items"] = new JsonObject { { "couponPk", 1 } }; }))
            {
                OpenHubFromCoupons(s);
                s.Click("btns/btn6");
                UnityPlayer.Scene.Type("libao_Panel/duihuan/Sprite/Input", "nosuch");
                s.Click("libao_Panel/duihuan/Sprite/Button");
                // An unknown code only shows a tip and gives no gems.
                s.Until(() => s.Shows("duihuan/Sprite/tips") && s.Text("duihuan/Sprite/tips") == "兑换码无效", "the wrong code told");
                UnityPlayer.Scene.Type("libao_Panel/duihuan/Sprite/Input", "taoyuan");
                s.Click("libao_Panel/duihuan/Sprite/Button");
                s.Until(() => s.Shows("GetLiBao(Clone)/Container/name"), "the pack");
                Assert.Equal("恭喜您获得桃园结义礼包", s.Text("GetLiBao(Clone)/Container/name"));
                Assert.Equal(100, Convert.ToInt64(s.State["gem"]));
                s.Click("GetLiBao(Clone)/Container/btnOk");
                // The button is clicked again without retyping the code, and the same code is
                // refused as already used, so gems stay at 100.
                s.Click("libao_Panel/duihuan/Sprite/Button");
                s.Until(() => s.Shows("duihuan/Sprite/tips") && s.Text("duihuan/Sprite/tips") == "该兑换码已使用", "the used code told");
                Assert.Equal(100, Convert.ToInt64(s.State["gem"]));
            }
        }
    }
}
