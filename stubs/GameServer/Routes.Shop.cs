// Stand-in of the game server's shop, recharge/VIP, secret shop and daily prize handlers
// (player.shopHandler.*, player.playerHandler.vipNote/postWeibo/dayPrizeList/fetchDayPrize/
// dayMoneyPrize/fetchDayMoneyPrize) and the activity hub's (growth fund, level rewards, spending rewards,
// limited recruit, lottery, gift codes; player.msgHandler.fetchPrize also takes mail attachments). The goods, products, VIP levels and prize tables are this
// file's own data (Catalog). Money only comes in through the billing notice (Billing.Notify),
// which stands for the payment platform telling the server that an order was paid.
// State keys used: shopBought {id: count bought today}, shopDay, purGem (gems bought so far,
// VIP exp), orders [{order_id, product_id, paid}], dayPur (yuan paid today), dayPurDay,
// weibo [types rewarded], mshop {at, list}, sign {days, last}, dayMoney {day, got:[idx]}, items,
// growBought, prizeGot [level/fund prize ids taken], mails [{id, title, content, add_time, prize, state}],
// gemUsed (gems spent, counted by the server on every action), usedGot [idx], tenlist {cnt, score}, lotteryNum {day, number},
// giftCodes [codes redeemed], bindState and acc17G (the 17G partner account: the bind and its gift).
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;

namespace GameServer
{
    static partial class Routes
    {
        static readonly Dictionary<string, Func<Ctx, JsonObject, object>> ShopRoutes = new Dictionary<string, Func<Ctx, JsonObject, object>>
        {
            { "player.shopHandler.shop", Shop },
            { "player.shopHandler.shopBuy", ShopBuy },
            { "player.shopHandler.purList", PurList },
            { "player.shopHandler.purchasePartner", PurchasePartner },
            { "player.playerHandler.postWeibo", PostWeibo },
            { "player.playerHandler.vipNote", VipNote },
            { "player.shopHandler.mshop", MShop },
            { "player.shopHandler.mshopRefresh", MShopRefresh },
            { "player.shopHandler.mshopExchange", MShopExchange },
            { "player.playerHandler.dayPrizeList", DayPrizeList },
            { "player.playerHandler.fetchDayPrize", FetchDayPrize },
            { "player.playerHandler.dayMoneyPrize", DayMoneyPrize },
            { "player.playerHandler.fetchDayMoneyPrize", FetchDayMoneyPrize },
            { "player.itemHandler.list", ItemList },
            { "player.itemHandler.use", ItemUse },
            { "player.playerHandler.couponPrize", CouponPrize },
            { "player.playerHandler.fetchCouponPrize", FetchCouponPrize },
            { "player.playerHandler.foodPage", FoodPage },
            { "player.playerHandler.eatFood", EatFood },
            { "player.playerHandler.vipDayPrizeList", VipDayPrizeList },
            { "player.playerHandler.vipDayPrize", VipDayPrize },
            { "player.shopHandler.vip", MonthCard },
            { "player.shopHandler.vipBuy", MonthCardBuy },
            { "player.shopHandler.vipFetch", MonthCardFetch },
            { "player.playerHandler.timeMission", TimeMission },
            { "player.playerHandler.timeMissionPrize", TimeMissionPrize },
            { "player.playerHandler.sumPurPrizeList", SumPurPrizeList },
            { "player.msgHandler.growPrize", GrowPrize },
            { "player.shopHandler.buyGrow", BuyGrow },
            { "player.msgHandler.levelPrize", LevelPrize },
            { "player.msgHandler.fetchPrize", FetchPrize },
            { "player.playerHandler.sumUsedMoneyPrize", SumUsedMoneyPrize },
            { "player.playerHandler.doUsedMoneyPrize", DoUsedMoneyPrize },
            { "player.generalHandler.timeIndex", TimeIndex },
            { "player.generalHandler.timeEnlist", TimeEnlist },
            { "player.msgHandler.lottery", Lottery },
            { "player.msgHandler.lotteryNum", LotteryNum },
            { "player.playerHandler.doGift", DoGift },
            { "player.playerHandler.bind17GAccount", Bind17GAccount },
            { "player.playerHandler.sync17g", Sync17G },
            { "player.playerHandler.fetch17GPrize", Fetch17GPrize },
        };

        static JsonObject catalog;

        /// <summary>The shop's data: gemShop goods, recharge products, VIP levels, secret-shop goods, sign-in days, daily top-up tiers.</summary>
        static JsonObject Catalog
        {
            get
            {
                if (catalog == null) catalog = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(CatalogText);
                return catalog;
            }
        }

        const string CatalogText = @"{
 ""gemShop"": [
  { ""id"": ""1"", ""name"": ""经验丹"", ""desc"": ""武将强化所需的经验丹"", ""cost"": { ""key"": ""gem"", ""cnt"": 10 }, ""get"": { ""key"": ""genExpPk"", ""cnt"": 1 } },
  { ""id"": ""2"", ""name"": ""招财符"", ""desc"": ""使用后获得1000金币"", ""cost"": { ""key"": ""gem"", ""cnt"": 20 }, ""get"": { ""key"": ""goldPk"", ""cnt"": 1 } },
  { ""id"": ""3"", ""name"": ""伐木令"", ""desc"": ""使用后获得1000木材"", ""cost"": { ""key"": ""gem"", ""cnt"": 20 }, ""get"": { ""key"": ""stockPk"", ""cnt"": 1 } },
  { ""id"": ""4"", ""name"": ""紫色武魂"", ""desc"": ""武将进阶所需的紫色武魂"", ""cost"": { ""key"": ""gem_blue"", ""cnt"": 30, ""key2"": ""gem"" }, ""get"": { ""key"": ""wuhunS"", ""cnt"": 1 } },
  { ""id"": ""5"", ""name"": ""强化石"", ""desc"": ""装备强化所需的强化石"", ""cost"": { ""key"": ""gem"", ""cnt"": 15 }, ""get"": { ""key"": ""eqStoneR"", ""cnt"": 1 } },
  { ""id"": ""6"", ""name"": ""刷新令"", ""desc"": ""免费刷新一次神秘商店"", ""cost"": { ""key"": ""gem"", ""cnt"": 20 }, ""get"": { ""key"": ""rfShop"", ""cnt"": 1 }, ""left"": 5 },
  { ""id"": ""7"", ""name"": ""VIP1礼包"", ""desc"": ""VIP1可购买的礼包"", ""cost"": { ""key"": ""gem"", ""cnt"": 100 }, ""get"": { ""key"": ""vip1Pk"", ""cnt"": 1 }, ""vip"": 1, ""left"": 1,
    ""vip_get"": [{ ""key"": ""gold"", ""cnt"": 20000 }, { ""key"": ""wuhunS"", ""cnt"": 5 }] }
 ],
 ""products"": [
  { ""id"": ""gem60"", ""gem_cnt"": 60, ""price"": 6, ""pic"": ""png/9994_1.png"" },
  { ""id"": ""gem300"", ""gem_cnt"": 300, ""free_cnt"": 30, ""price"": 30, ""pic"": ""png/9994_2.png"" },
  { ""id"": ""gem980"", ""gem_cnt"": 980, ""free_cnt"": 120, ""can_multi"": 1, ""price"": 98, ""pic"": ""png/9994_3.png"" }
 ],
 ""vip"": [
  { ""gem"": 0, ""note"": ""VIP0：每日可领取签到奖励"", ""prize"": [] },
  { ""gem"": 60, ""note"": ""VIP1：解锁VIP1礼包，神秘商店刷新次数+1"", ""prize"": [{ ""key"": ""gold"", ""cnt"": 20000 }, { ""key"": ""wuhunS"", ""cnt"": 5 }] },
  { ""gem"": 300, ""note"": ""VIP2：解锁扫荡，每日粮草购买次数+2"", ""prize"": [{ ""key"": ""gold"", ""cnt"": 50000 }, { ""key"": ""wuhunS"", ""cnt"": 10 }] },
  { ""gem"": 1000, ""note"": ""VIP3：招募消耗元宝减少10%"", ""prize"": [{ ""key"": ""gold"", ""cnt"": 100000 }, { ""key"": ""wuhunS"", ""cnt"": 20 }] },
  { ""gem"": 3000, ""note"": ""VIP4：所有特权，尊享客服"", ""prize"": [{ ""key"": ""gold"", ""cnt"": 200000 }, { ""key"": ""wuhunS"", ""cnt"": 40 }] }
 ],
 ""weibo"": { ""type"": ""pur"", ""prize"": [{ ""key"": ""gem"", ""cnt"": 10 }] },
 ""mshop"": {
  ""pic"": ""png/9995_1.png"", ""period"": 7200, ""rfGem"": 20, ""size"": 6,
  ""goods"": [
   { ""cost"": { ""key"": ""gem"", ""cnt"": 50 }, ""get"": [{ ""key"": ""wuhunS"", ""cnt"": 3 }] },
   { ""cost"": { ""key"": ""gem"", ""cnt"": 30 }, ""get"": [{ ""key"": ""wuhunR"", ""cnt"": 5 }] },
   { ""cost"": { ""key"": ""gem_blue"", ""cnt"": 40, ""key2"": ""gem"" }, ""get"": [{ ""key"": ""eqStoneR"", ""cnt"": 5 }] },
   { ""cost"": { ""key"": ""gem"", ""cnt"": 20 }, ""get"": [{ ""key"": ""genExpPk"", ""cnt"": 3 }] },
   { ""cost"": { ""key"": ""gem_blue"", ""cnt"": 60, ""key2"": ""gem"" }, ""get"": [{ ""key"": ""gold"", ""cnt"": 30000 }] },
   { ""cost"": { ""key"": ""gem"", ""cnt"": 80 }, ""get"": [{ ""key"": ""eqStoneS"", ""cnt"": 2 }] },
   { ""cost"": { ""key"": ""gem"", ""cnt"": 25 }, ""get"": [{ ""key"": ""stock"", ""cnt"": 20000 }] },
   { ""cost"": { ""key"": ""gem"", ""cnt"": 100 }, ""get"": [{ ""key"": ""wuhunS"", ""cnt"": 8 }] }
  ]
 },
 ""sign"": {
  ""gname"": ""关羽"",
  ""days"": [
   [{ ""key"": ""gold"", ""cnt"": 5000 }], [{ ""key"": ""gem"", ""cnt"": 20 }], [{ ""key"": ""wuhunR"", ""cnt"": 5 }],
   [{ ""key"": ""genExpPk"", ""cnt"": 3 }], [{ ""key"": ""stock"", ""cnt"": 10000 }], [{ ""key"": ""gem"", ""cnt"": 50 }],
   [{ ""key"": ""general"", ""cnt"": 1, ""gid"": 1003 }]
  ]
 },
 ""items"": {
  ""goldPk"": { ""name"": ""招财符"", ""note"": ""使用后获得1000金币"", ""add"": 1000, ""gives"": ""gold"" },
  ""stockPk"": { ""name"": ""伐木令"", ""note"": ""使用后获得1000木材"", ""add"": 1000, ""gives"": ""stock"" },
  ""foodPk"": { ""name"": ""粮草包"", ""note"": ""使用后获得20粮草"", ""add"": 20, ""gives"": ""food"" },
  ""genExpPk"": { ""name"": ""经验丹"", ""note"": ""武将强化所需的经验丹"" },
  ""eqStoneN"": { ""name"": ""初级强化石"", ""note"": ""装备强化所需的强化石"" },
  ""eqStoneR"": { ""name"": ""强化石"", ""note"": ""装备强化所需的强化石"" },
  ""eqStoneS"": { ""name"": ""高级强化石"", ""note"": ""装备强化所需的强化石"" },
  ""couponPk"": { ""name"": ""礼券"", ""note"": ""可在精彩活动中兑换奖励"" },
  ""rfShop"": { ""name"": ""刷新令"", ""note"": ""前往神秘商店，免费刷新一次"" },
  ""genSpRPk"": { ""name"": ""蓝将碎片宝箱"", ""note"": ""使用后获得蓝色武将碎片"", ""prize"": [{ ""key"": ""genSp"", ""gid"": 1020, ""name"": ""马超"", ""cnt"": 5 }] },
  ""genSpSPk"": { ""name"": ""紫将碎片宝箱"", ""note"": ""使用后获得紫色武将碎片"", ""prize"": [{ ""key"": ""genSp"", ""gid"": 1022, ""name"": ""吕布"", ""cnt"": 5 }] },
  ""lanBoxPk"": { ""name"": ""蓝色宝箱"", ""note"": ""发红包获得的宝箱"", ""prize"": [{ ""key"": ""wuhunR"", ""cnt"": 10 }, { ""key"": ""gold"", ""cnt"": 10000 }] },
  ""ziBoxPk"": { ""name"": ""紫色宝箱"", ""note"": ""发大量红包获得的宝箱"", ""prize"": [{ ""key"": ""wuhunS"", ""cnt"": 10 }, { ""key"": ""gem"", ""cnt"": 50 }] },
  ""chgName"": { ""name"": ""改名卡"", ""note"": ""可以修改玩家昵称"" },
  ""vip1Pk"": { ""name"": ""VIP1礼包"", ""note"": ""打开获得VIP1礼包内容"", ""vip"": 1 }
 },
 ""coupon"": {
  ""how"": [""time_mission"", ""pvp""],
  ""exch"": [
   { ""idx"": 1, ""cost"": 10, ""name"": ""元宝"", ""prize"": [{ ""key"": ""gem"", ""cnt"": 50 }] },
   { ""idx"": 2, ""cost"": 30, ""name"": ""紫色武魂"", ""prize"": [{ ""key"": ""wuhunS"", ""cnt"": 200 }] },
   { ""idx"": 3, ""cost"": 100, ""name"": ""强化石"", ""prize"": [{ ""key"": ""eqStoneR"", ""cnt"": 2000 }] }
  ]
 },
 ""eatFood"": 50,
 ""sumPur"": [
  { ""money"": 6, ""prize"": [{ ""key"": ""gold"", ""cnt"": 10000 }] },
  { ""money"": 30, ""prize"": [{ ""key"": ""wuhunS"", ""cnt"": 10 }] },
  { ""money"": 98, ""prize"": [{ ""key"": ""gem"", ""cnt"": 200 }] }
 ],
 ""timeMission"": [
  { ""level"": 2, ""prize"": [{ ""key"": ""gem"", ""cnt"": 20 }] }, { ""level"": 3, ""prize"": [{ ""key"": ""gold"", ""cnt"": 10000 }] },
  { ""level"": 4, ""prize"": [{ ""key"": ""gem"", ""cnt"": 50 }] }, { ""level"": 5, ""prize"": [{ ""key"": ""wuhunS"", ""cnt"": 5 }] },
  { ""level"": 6, ""prize"": [{ ""key"": ""gem"", ""cnt"": 100 }] }, { ""level"": 7, ""prize"": [{ ""key"": ""wuhunS"", ""cnt"": 10 }] }
 ],
 ""monthCard"": { ""need_vip"": 1, ""gem"": 300, ""day"": 30, ""prize"": [{ ""key"": ""gem"", ""cnt"": 100 }] },
 ""dayMoney"": [
  { ""money"": 6, ""prize"": [{ ""key"": ""gem"", ""cnt"": 30 }, { ""key"": ""gold"", ""cnt"": 10000 }] },
  { ""money"": 30, ""prize"": [{ ""key"": ""wuhunS"", ""cnt"": 5 }, { ""key"": ""eqStoneR"", ""cnt"": 5 }] }
 ]
}";

        static List<object> Cat(string key) { return (List<object>)Catalog[key]; }

        /// <summary>Today's number (days since 1970, UTC): the day the daily counts belong to.</summary>
        static long Today(Ctx c) { return c.Now / 86400; }

        /// <summary>A per-day state object, emptied when the day has changed.</summary>
        static JsonObject Daily(Ctx c, string key)
        {
            object v;
            if (!c.State.TryGetValue(key, out v) || !(v is JsonObject) || N((JsonObject)v, "day") != Today(c))
                c.State[key] = v = new JsonObject { { "day", Today(c) } };
            return (JsonObject)v;
        }

        static long Items(Ctx c, string key)
        {
            object items;
            return c.State.TryGetValue("items", out items) && items is JsonObject ? N((JsonObject)items, key) : 0;
        }

        /// <summary>Takes a price {key, cnt, key2?}: one currency, or with key2 the first currency then the rest from key2 (gem_blue then gem).</summary>
        static void PayCost(Ctx c, JsonObject cost, long times)
        {
            string key = FieldOf(S(cost, "key")), key2 = cost.ContainsKey("key2") ? FieldOf(S(cost, "key2")) : null;
            long cnt = N(cost, "cnt") * times;
            long have = c[key] + (key2 != null ? c[key2] : 0);
            if (have < cnt) throw new Refused(key == "gem" || key2 == "gem" ? "元宝不足" : "资源不足");
            long first = Math.Min(c[key], cnt);
            c[key] -= first;
            if (cnt > first) c[key2] -= cnt - first;
        }

        static string FieldOf(string key) { return key == "stock" ? "wood" : key; }

        /// <summary>Gives a prize list; a general prize {key:"general", gid} becomes a new general record (answered).</summary>
        static JsonObject GivePrizes(Ctx c, List<object> prizes, long times = 1)
        {
            JsonObject general = null;
            foreach (JsonObject p in prizes)
            {
                if (S(p, "key") == "general")
                {
                    List<object> gens = c.List("generals");
                    JsonObject g = NewGeneral(c, gens, N(p, "gid"));
                    gens.Add(g);
                    general = GeneralJson(c, g);
                }
                else AddPrize(c, new JsonObject { { "key", S(p, "key") + (S(p, "key") == "genSp" ? S(p, "gid") : "") }, { "cnt", N(p, "cnt") * times } });
            }
            return general;
        }

        // ---- gem shop ----

        /// <summary>A good as the client shows it: the catalog entry with type and left (buys left today, -1 = no limit).</summary>
        static JsonObject Good(Ctx c, JsonObject g)
        {
            JsonObject r = (JsonObject)Server.Copy(g);
            r["type"] = "gemShop";
            r["left"] = g.ContainsKey("left") ? N(g, "left") - N(Daily(c, "shopBought"), S(g, "id")) : -1;
            return r;
        }

        /// <summary>player.shopHandler.shop {type:"gemShop"|"eqShop", gkey?}: the goods; with gkey, the one good that gives that item.</summary>
        static object Shop(Ctx c, JsonObject body)
        {
            string type = S(body, "type");
            if (type != "gemShop" && type != "eqShop") throw new Refused("商店不存在");
            if (type == "eqShop" && !body.ContainsKey("gkey")) return EqShop(c);  // Routes.Generals.cs
            List<object> goods = type == "gemShop" ? Cat("gemShop") : new List<object>();
            if (body.ContainsKey("gkey"))
            {
                JsonObject g = goods.Cast<JsonObject>().FirstOrDefault(x => S((JsonObject)x["get"], "key") == S(body, "gkey"));
                if (g == null) throw new Refused("商店没有出售该物品");
                return Good(c, g);
            }
            JsonArray list = new JsonArray();
            foreach (JsonObject g in goods) list.Add(Good(c, g));
            return list;
        }

        /// <summary>player.shopHandler.shopBuy {type, id, cnt}: cnt of good id for its price times cnt, within its VIP level and daily limit.</summary>
        static object ShopBuy(Ctx c, JsonObject body)
        {
            if (S(body, "type") == "eqShop") return EqShopBuy(c, body);  // Routes.Generals.cs
            if (S(body, "type") != "gemShop") throw new Refused("商店不存在");
            JsonObject g = Cat("gemShop").Cast<JsonObject>().FirstOrDefault(x => S(x, "id") == S(body, "id"));
            if (g == null) throw new Refused("商品不存在");
            long cnt = N(body, "cnt", 1);
            if (cnt < 1) throw new Refused("购买数量错误");
            if (g.ContainsKey("vip") && c["vip"] < N(g, "vip")) throw new Refused("VIP等级不足");
            JsonObject bought = Daily(c, "shopBought");
            if (g.ContainsKey("left") && N(bought, S(g, "id")) + cnt > N(g, "left")) throw new Refused("今日购买次数已用完");
            PayCost(c, (JsonObject)g["cost"], cnt);
            bought[S(g, "id")] = N(bought, S(g, "id")) + cnt;
            JsonObject get = (JsonObject)g["get"];
            AddPrize(c, new JsonObject { { "key", S(get, "key") }, { "cnt", N(get, "cnt") * cnt } });
            return Good(c, g);
        }

        // ---- recharge and VIP ----

        /// <summary>The VIP level that purGem gems bought reach.</summary>
        static long VipOf(long purGem)
        {
            List<object> levels = Cat("vip");
            long v = 0;
            for (int i = 0; i < levels.Count; i++) if (purGem >= N((JsonObject)levels[i], "gem")) v = i;
            return v;
        }

        static JsonObject VipJson(Ctx c)
        {
            List<object> levels = Cat("vip");
            long vip = c["vip"], cur = c["purGem"];
            bool max = vip >= levels.Count - 1;
            return new JsonObject { { "cur_gem", cur }, { "cur_vip", vip }, { "is_max", max ? 1 : 0 },
                { "max_gem", N((JsonObject)levels[(int)(max ? vip : vip + 1)], "gem") } };
        }

        /// <summary>player.shopHandler.purList {pur_flag}: the recharge products and my VIP progress.</summary>
        static object PurList(Ctx c, JsonObject body)
        {
            return new JsonObject { { "list", Server.Copy(Cat("products")) }, { "vip", VipJson(c) } };
        }

        /// <summary>player.shopHandler.purchasePartner {product_id}: opens an unpaid order; answers the goods info the payment SDK takes.</summary>
        static object PurchasePartner(Ctx c, JsonObject body)
        {
            JsonObject p = Cat("products").Cast<JsonObject>().FirstOrDefault(x => S(x, "id") == S(body, "product_id"));
            if (p == null) throw new Refused("商品不存在");
            List<object> orders = c.List("orders");
            string id = c.Account.Pid + "-" + (orders.Count + 1);
            orders.Add(new JsonObject { { "order_id", id }, { "product_id", S(p, "id") }, { "paid", 0 } });
            return new JsonObject { { "order_id", id }, { "product_id", S(p, "id") }, { "name", N(p, "gem_cnt") + "元宝" },
                { "price", N(p, "price") }, { "gem_cnt", N(p, "gem_cnt") } };
        }

        /// <summary>Credits a paid order: its gems (and the bonus), VIP exp and level, today's top-up, the cumulative
        /// top-up tiers it reaches (given now, listed in the push); answers the onPurchase push.</summary>
        static JsonObject Credit(Ctx c, string orderId)
        {
            JsonObject order = c.List("orders").Cast<JsonObject>().FirstOrDefault(o => S(o, "order_id") == orderId);
            if (order == null) throw new Refused("订单不存在");
            if (N(order, "paid") != 0) throw new Refused("订单已支付");
            JsonObject p = Cat("products").Cast<JsonObject>().First(x => S(x, "id") == S(order, "product_id"));
            order["paid"] = 1;
            long gem = N(p, "gem_cnt") + N(p, "free_cnt");
            c["gem"] += gem;
            c["purGem"] += N(p, "gem_cnt");
            c["vip"] = Math.Max(c["vip"], VipOf(c["purGem"]));
            JsonObject day = Daily(c, "dayPur");
            day["money"] = N(day, "money") + N(p, "price");
            JsonArray tiers = new JsonArray();
            long paidBefore = c["purMoney"];
            c["purMoney"] += N(p, "price");
            foreach (JsonObject t in Cat("sumPur"))
                if (paidBefore < N(t, "money") && c["purMoney"] >= N(t, "money"))
                {
                    GivePrizes(c, (List<object>)t["prize"]);
                    tiers.Add(Server.Copy(t["prize"]));
                }
            JsonObject push = new JsonObject { { "route", "onPurchase" }, { "gem", gem }, { "amount", N(p, "price") },
                { "note", "充值" + N(p, "price") + "元，获得" + gem + "元宝" }, { "prize", tiers } };
            JsonObject wb = (JsonObject)Catalog["weibo"];
            if (!c.List("weibo").Any(t => t.ToString() == S(wb, "type"))) push["weibo"] = Server.Copy(wb);
            return push;
        }

        /// <summary>player.playerHandler.postWeibo {type}: the share reward of that type, once.</summary>
        static object PostWeibo(Ctx c, JsonObject body)
        {
            JsonObject wb = (JsonObject)Catalog["weibo"];
            if (S(body, "type") != S(wb, "type")) throw new Refused("分享类型错误");
            if (c.List("weibo").Any(t => t.ToString() == S(wb, "type"))) throw new Refused("已经领取过分享奖励");
            if (!c.List("orders").Cast<JsonObject>().Any(o => N(o, "paid") != 0)) throw new Refused("充值后才能分享");
            c.List("weibo").Add(S(wb, "type"));
            GivePrizes(c, (List<object>)wb["prize"]);
            return Server.Copy(wb["prize"]);
        }

        /// <summary>player.playerHandler.vipNote: per VIP level (index) its perks and gift.</summary>
        static object VipNote(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject v in Cat("vip")) list.Add(new JsonObject { { "note", S(v, "note") }, { "prize", Server.Copy(v["prize"]) } });
            return list;
        }

        // ---- secret shop ----

        /// <summary>The secret shop's current goods; a new draw when the period has passed since the last one.</summary>
        static JsonObject MShopState(Ctx c, bool redraw)
        {
            JsonObject cfg = (JsonObject)Catalog["mshop"];
            object v;
            c.State.TryGetValue("mshop", out v);
            JsonObject m = v as JsonObject;
            long period = N(cfg, "period");
            if (m == null || redraw || c.Now - N(m, "at") >= period)
            {
                long at = m == null || redraw ? c.Now : N(m, "at") + (c.Now - N(m, "at")) / period * period;
                List<object> goods = (List<object>)cfg["goods"];
                List<int> picks = Enumerable.Range(0, goods.Count).OrderBy(x => c.Server.Next(1000)).Take((int)N(cfg, "size")).ToList();
                JsonArray list = new JsonArray();
                for (int i = 0; i < picks.Count; i++)
                {
                    JsonObject g = (JsonObject)Server.Copy(goods[picks[i]]);
                    g["idx"] = i + 1;
                    g["state"] = 0;
                    list.Add(g);
                }
                c.State["mshop"] = m = new JsonObject { { "at", at }, { "list", list } };
            }
            return m;
        }

        /// <summary>player.shopHandler.mshop: {pic, rfTime (s to the next draw), rfShop (refresh tokens), rfGem, list}.</summary>
        static object MShop(Ctx c, JsonObject body)
        {
            JsonObject cfg = (JsonObject)Catalog["mshop"], m = MShopState(c, false);
            return new JsonObject { { "pic", S(cfg, "pic") }, { "rfTime", N(m, "at") + N(cfg, "period") - c.Now },
                { "rfShop", Items(c, "rfShop") }, { "rfGem", N(cfg, "rfGem") }, { "list", Server.Copy(m["list"]) } };
        }

        /// <summary>player.shopHandler.mshopRefresh: a new draw now, for a refresh token, else for rfGem gems.</summary>
        static object MShopRefresh(Ctx c, JsonObject body)
        {
            if (Items(c, "rfShop") > 0) AddPrize(c, new JsonObject { { "key", "rfShop" }, { "cnt", -1 } });
            else c.Pay(0, 0, N((JsonObject)Catalog["mshop"], "rfGem"));
            MShopState(c, true);
            return MShop(c, body);
        }

        /// <summary>player.shopHandler.mshopExchange {idx}: buys that good of the current draw, once.</summary>
        static object MShopExchange(Ctx c, JsonObject body)
        {
            JsonObject g = ((List<object>)MShopState(c, false)["list"]).Cast<JsonObject>().FirstOrDefault(x => N(x, "idx") == N(body, "idx"));
            if (g == null) throw new Refused("商品已刷新");
            if (N(g, "state") != 0) throw new Refused("已经兑换过了");
            PayCost(c, (JsonObject)g["cost"], 1);
            g["state"] = 1;
            GivePrizes(c, (List<object>)g["get"]);
            return Server.Copy(g["get"]);
        }

        // ---- daily sign-in and daily top-up ----

        /// <summary>Sign-in progress: days claimed, and whether today's is claimed.</summary>
        static JsonObject Sign(Ctx c)
        {
            object v;
            if (!c.State.TryGetValue("sign", out v) || !(v is JsonObject)) c.State["sign"] = v = new JsonObject { { "days", 0 }, { "last", -1 } };
            return (JsonObject)v;
        }

        static void SetUnread(Ctx c, string key, long n)
        {
            object u;
            if (!c.State.TryGetValue("unread", out u) || !(u is JsonObject)) c.State["unread"] = u = new JsonObject();
            ((JsonObject)u)[key] = n;
        }

        /// <summary>player.playerHandler.dayPrizeList: {list:[{state 0 not yet/1 claimable/2 claimed, prize}], left (days to go), gname, total (today's day)}.</summary>
        static object DayPrizeList(Ctx c, JsonObject body)
        {
            JsonObject sign = Sign(c), cfg = (JsonObject)Catalog["sign"];
            List<object> days = (List<object>)cfg["days"];
            long got = N(sign, "days");
            bool today = N(sign, "last") == Today(c) || got >= days.Count;
            JsonArray list = new JsonArray();
            for (int i = 1; i <= days.Count; i++)
                list.Add(new JsonObject { { "state", i <= got ? 2 : (i == got + 1 && !today ? 1 : 0) }, { "prize", Server.Copy(days[i - 1]) } });
            return new JsonObject { { "list", list }, { "left", days.Count - got }, { "gname", S(cfg, "gname") }, { "total", today ? got : got + 1 } };
        }

        /// <summary>player.playerHandler.fetchDayPrize: today's sign-in prize; answers the general when the day gives one.</summary>
        static object FetchDayPrize(Ctx c, JsonObject body)
        {
            JsonObject sign = Sign(c);
            List<object> days = (List<object>)((JsonObject)Catalog["sign"])["days"];
            long got = N(sign, "days");
            if (got >= days.Count) throw new Refused("签到奖励已全部领取");
            if (N(sign, "last") == Today(c)) throw new Refused("今天已经签到过了");
            sign["days"] = got + 1;
            sign["last"] = Today(c);
            SetUnread(c, "sign", 0);
            return GivePrizes(c, (List<object>)days[(int)got]);
        }

        /// <summary>player.playerHandler.dayMoneyPrize: {list:[{idx, money, state 0 top up more/1 claimable/2 claimed, prize}], less_money (yuan to the next tier)}.</summary>
        static object DayMoneyPrize(Ctx c, JsonObject body)
        {
            long paid = N(Daily(c, "dayPur"), "money");
            List<object> got = (List<object>)(Daily(c, "dayMoney").ContainsKey("got") ? Daily(c, "dayMoney")["got"] : new JsonArray());
            JsonArray list = new JsonArray();
            long less = 0;
            List<object> tiers = Cat("dayMoney");
            for (int i = 0; i < tiers.Count; i++)
            {
                JsonObject t = (JsonObject)tiers[i];
                long state = got.Any(x => Convert.ToInt64(x) == i + 1) ? 2 : paid >= N(t, "money") ? 1 : 0;
                if (state == 0 && less == 0) less = N(t, "money") - paid;
                list.Add(new JsonObject { { "idx", i + 1 }, { "money", N(t, "money") }, { "state", state }, { "prize", Server.Copy(t["prize"]) } });
            }
            return new JsonObject { { "list", list }, { "less_money", less } };
        }

        /// <summary>player.playerHandler.fetchDayMoneyPrize {idx}: the prize of a daily top-up tier reached today, once a day.</summary>
        static object FetchDayMoneyPrize(Ctx c, JsonObject body)
        {
            long idx = N(body, "idx");
            List<object> tiers = Cat("dayMoney");
            if (idx < 1 || idx > tiers.Count) throw new Refused("奖励不存在");
            JsonObject t = (JsonObject)tiers[(int)idx - 1], day = Daily(c, "dayMoney");
            if (!day.ContainsKey("got")) day["got"] = new JsonArray();
            List<object> got = (List<object>)day["got"];
            if (got.Any(x => Convert.ToInt64(x) == idx)) throw new Refused("今日已领取");
            if (N(Daily(c, "dayPur"), "money") < N(t, "money")) throw new Refused("今日充值金额不足");
            got.Add(idx);
            GivePrizes(c, (List<object>)t["prize"]);
            return Server.Copy(t["prize"]);
        }
    }

    /// <summary>The payment platform's notice that an order was paid (what the billing SDK's server sends
    /// the game server). Only a test that set the SDK stand-in paid calls it; no route reaches it.</summary>
    public static class Billing
    {
        /// <summary>Credits the account's order and sends the pushes: onChange (gem, vip) then onPurchase.</summary>
        public static void Notify(Server server, string account, string orderId)
        {
            List<JsonObject> pushes;
            lock (server.Sync)
            {
                Account a = server.Accounts.First(x => x.Name == account);
                Ctx c = new Ctx(server, a);
                JsonObject before = Routes.Fields(c);
                JsonObject purchase = Routes.CreditOrder(c, orderId);
                pushes = Routes.Changes(before, Routes.Fields(c));
                pushes.Add(purchase);
            }
            foreach (JsonObject p in pushes) server.Push(account, (string)p["route"], p);
        }
    }

    static partial class Routes
    {
        internal static JsonObject CreditOrder(Ctx c, string orderId) { return Credit(c, orderId); }
    
        // ---- the bag's items ----

        /// <summary>player.itemHandler.list: the items held (state items {key: count}) but pieces (the generals' and equipment's listSp list them), with their names, notes and pack amounts.</summary>
        static object ItemList(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            object items;
            if (!c.State.TryGetValue("items", out items) || !(items is JsonObject)) return list;
            JsonObject defs = (JsonObject)Catalog["items"];
            foreach (var kv in (JsonObject)items)
            {
                if (Convert.ToInt64(kv.Value) <= 0 || IsPiece(kv.Key, "genSp") || IsPiece(kv.Key, "eqSp")) continue;
                object d;
                JsonObject def = defs.TryGetValue(kv.Key, out d) ? (JsonObject)d : new JsonObject { { "name", kv.Key } };
                JsonObject row = new JsonObject { { "item_id", kv.Key }, { "cnt", Convert.ToInt64(kv.Value) }, { "name", S(def, "name") }, { "type", 0 } };
                if (def.ContainsKey("note")) row["note"] = S(def, "note");
                if (def.ContainsKey("add")) row["add"] = N(def, "add");
                if (def.ContainsKey("vip"))
                    row["vip_get"] = Server.Copy(((JsonObject)Cat("vip")[(int)N(def, "vip")])["prize"]);
                list.Add(row);
            }
            return list;
        }

        /// <summary>player.itemHandler.use {item_id, cnt}: opens cnt packs: a resource pack adds its amount each; a box gives its
        /// prize, a VIP pack its level's gift (answered as the drop list). Other items are not used from the bag.</summary>
        static object ItemUse(Ctx c, JsonObject body)
        {
            string key = S(body, "item_id");
            long cnt = N(body, "cnt", 1);
            object d;
            JsonObject def = ((JsonObject)Catalog["items"]).TryGetValue(key, out d) ? (JsonObject)d : null;
            if (def == null || (!def.ContainsKey("gives") && !def.ContainsKey("vip") && !def.ContainsKey("prize"))) throw new Refused("该物品不能使用");
            if (cnt < 1 || Items(c, key) < cnt) throw new Refused("物品数量不足");
            AddPrize(c, new JsonObject { { "key", key }, { "cnt", -cnt } });
            if (def.ContainsKey("gives"))
            {
                AddPrize(c, new JsonObject { { "key", S(def, "gives") }, { "cnt", N(def, "add") * cnt } });
                return null;
            }
            List<object> prize = (List<object>)(def.ContainsKey("prize") ? def["prize"] : ((JsonObject)Cat("vip")[(int)N(def, "vip")])["prize"]);
            GivePrizes(c, prize, cnt);
            JsonArray drops = new JsonArray();
            foreach (JsonObject p in prize) { JsonObject drop = (JsonObject)Server.Copy(p); drop["cnt"] = N(p, "cnt") * cnt; drops.Add(drop); }
            return drops;
        }
    
        // ---- activities: coupons, free food, VIP daily gift ----

        /// <summary>player.playerHandler.couponPrize: {exch:[{idx, cost (coupons), name, prize}], couponPk (my coupons as a bag item), how}.</summary>
        static object CouponPrize(Ctx c, JsonObject body)
        {
            JsonObject cfg = (JsonObject)Catalog["coupon"];
            return new JsonObject { { "exch", Server.Copy(cfg["exch"]) }, { "how", Server.Copy(cfg["how"]) },
                { "couponPk", new JsonObject { { "item_id", "couponPk" }, { "cnt", Items(c, "couponPk") }, { "name", "礼券" } } } };
        }

        /// <summary>player.playerHandler.fetchCouponPrize {idx}: that exchange's prize for its coupons.</summary>
        static object FetchCouponPrize(Ctx c, JsonObject body)
        {
            JsonObject e = ((List<object>)((JsonObject)Catalog["coupon"])["exch"]).Cast<JsonObject>().FirstOrDefault(x => N(x, "idx") == N(body, "idx"));
            if (e == null) throw new Refused("兑换项不存在");
            if (Items(c, "couponPk") < N(e, "cost")) throw new Refused("礼券不足，不能兑换");
            AddPrize(c, new JsonObject { { "key", "couponPk" }, { "cnt", -N(e, "cost") } });
            GivePrizes(c, (List<object>)e["prize"]);
            return Server.Copy(e["prize"]);
        }

        /// <summary>player.playerHandler.foodPage: today's free meal {state 1 ready / 2 eaten, food}.</summary>
        static object FoodPage(Ctx c, JsonObject body)
        {
            return new JsonObject { { "state", N(Daily(c, "meal"), "eaten") > 0 ? 2 : 1 }, { "food", N(Catalog, "eatFood") } };
        }

        /// <summary>player.playerHandler.eatFood: the free meal's food, once a day.</summary>
        static object EatFood(Ctx c, JsonObject body)
        {
            JsonObject meal = Daily(c, "meal");
            if (N(meal, "eaten") > 0) throw new Refused("今天已经吃过包子了");
            meal["eaten"] = 1;
            c["food"] += N(Catalog, "eatFood");
            return new JsonObject { { "food", N(Catalog, "eatFood") } };
        }

        /// <summary>player.playerHandler.vipDayPrizeList: {state 0 claimable / 1 claimed today, prize} (my VIP level's gift).</summary>
        static object VipDayPrizeList(Ctx c, JsonObject body)
        {
            return new JsonObject { { "state", N(Daily(c, "vipDay"), "got") > 0 ? 1 : 0 },
                { "prize", Server.Copy(((JsonObject)Cat("vip")[(int)Math.Min(c["vip"], Cat("vip").Count - 1)])["prize"]) } };
        }

        /// <summary>player.playerHandler.vipDayPrize: today's VIP gift (VIP 1 and up), once a day.</summary>
        static object VipDayPrize(Ctx c, JsonObject body)
        {
            if (c["vip"] < 1) throw new Refused("VIP等级不足");
            JsonObject day = Daily(c, "vipDay");
            if (N(day, "got") > 0) throw new Refused("今日已领取");
            day["got"] = 1;
            List<object> prize = (List<object>)((JsonObject)Cat("vip")[(int)Math.Min(c["vip"], Cat("vip").Count - 1)])["prize"];
            GivePrizes(c, prize);
            return Server.Copy(prize);
        }
    
        // ---- monthly card: bought for gems, then one prize a day for its days ----

        static JsonObject Card(Ctx c)
        {
            object v;
            if (!c.State.TryGetValue("mcard", out v) || !(v is JsonObject)) c.State["mcard"] = v = new JsonObject { { "left", 0 }, { "last", -1 } };
            return (JsonObject)v;
        }

        /// <summary>0 not bought (or used up), 1 today's prize waiting, 2 taken today.</summary>
        static long CardState(Ctx c)
        {
            JsonObject card = Card(c);
            if (N(card, "last") == Today(c)) return 2;
            return N(card, "left") > 0 ? 1 : 0;
        }

        /// <summary>player.shopHandler.vip: {need_vip, gem (price), left (days left), day (days a card lasts), state, prize}.</summary>
        static object MonthCard(Ctx c, JsonObject body)
        {
            JsonObject cfg = (JsonObject)Catalog["monthCard"];
            return new JsonObject { { "need_vip", N(cfg, "need_vip") }, { "gem", N(cfg, "gem") }, { "left", N(Card(c), "left") },
                { "day", N(cfg, "day") }, { "state", CardState(c) }, { "prize", Server.Copy(cfg["prize"]) } };
        }

        /// <summary>player.shopHandler.vipBuy: a card for its gems (VIP need_vip and up), when none is running.</summary>
        static object MonthCardBuy(Ctx c, JsonObject body)
        {
            JsonObject cfg = (JsonObject)Catalog["monthCard"], card = Card(c);
            if (c["vip"] < N(cfg, "need_vip")) throw new Refused("VIP等级不足");
            if (N(card, "left") > 0) throw new Refused("月卡尚未到期");
            c.Pay(0, 0, N(cfg, "gem"));
            card["left"] = N(cfg, "day");
            return MonthCard(c, body);
        }

        /// <summary>player.shopHandler.vipFetch: today's card prize; one day fewer left.</summary>
        static object MonthCardFetch(Ctx c, JsonObject body)
        {
            long state = CardState(c);
            if (state == 0) throw new Refused("请先购买月卡");
            if (state == 2) throw new Refused("今日已领取");
            JsonObject card = Card(c);
            card["left"] = N(card, "left") - 1;
            card["last"] = Today(c);
            GivePrizes(c, (List<object>)((JsonObject)Catalog["monthCard"])["prize"]);
            return MonthCard(c, body);
        }
    
        // ---- timed level-up missions: six stages in turn, each done at its level ----

        /// <summary>player.playerHandler.timeMission: {list:[{idx, name, state 0 not open/1 running/2 done/3 claimed, wait, left, desc, prize}], perfect}.</summary>
        static object TimeMission(Ctx c, JsonObject body)
        {
            long claimed = N(c.State.ContainsKey("tmission") ? (JsonObject)c.State["tmission"] : new JsonObject(), "claimed");
            List<object> stages = Cat("timeMission");
            JsonArray list = new JsonArray();
            for (int i = 1; i <= stages.Count; i++)
            {
                JsonObject st = (JsonObject)stages[i - 1];
                long state = i <= claimed ? 3 : i == claimed + 1 ? (c["level"] >= N(st, "level") ? 2 : 1) : 0;
                list.Add(new JsonObject { { "idx", i }, { "name", "第" + i + "阶段" }, { "state", state }, { "wait", 0 }, { "left", 0 },
                    { "desc", "国力达到" + N(st, "level") + "级" }, { "prize", Server.Copy(st["prize"]) } });
            }
            return new JsonObject { { "list", list }, { "perfect", 0 } };
        }

        /// <summary>player.playerHandler.timeMissionPrize {idx}: the prize of the next stage, when its level is reached ({prize}).</summary>
        static object TimeMissionPrize(Ctx c, JsonObject body)
        {
            long idx = N(body, "idx");
            if (idx == 0) throw new Refused("没有完美完成的任务");
            object v;
            if (!c.State.TryGetValue("tmission", out v) || !(v is JsonObject)) c.State["tmission"] = v = new JsonObject { { "claimed", 0 } };
            JsonObject tm = (JsonObject)v;
            List<object> stages = Cat("timeMission");
            if (idx <= N(tm, "claimed")) throw new Refused("奖励已领取");
            if (idx != N(tm, "claimed") + 1 || idx > stages.Count) throw new Refused("任务尚未开启");
            JsonObject st = (JsonObject)stages[(int)idx - 1];
            if (c["level"] < N(st, "level")) throw new Refused("任务尚未完成");
            tm["claimed"] = idx;
            GivePrizes(c, (List<object>)st["prize"]);
            return new JsonObject { { "prize", Server.Copy(st["prize"]) } };
        }
    
        /// <summary>player.playerHandler.sumPurPrizeList: {note, list:[{left (yuan to go), state 0 not yet/1 given, pic, prize}]} of the cumulative top-up tiers.</summary>
        static object SumPurPrizeList(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject t in Cat("sumPur"))
                list.Add(new JsonObject { { "left", Math.Max(0, N(t, "money") - c["purMoney"]) }, { "state", c["purMoney"] >= N(t, "money") ? 1 : 0 },
                    { "pic", "4000_2" }, { "prize", Server.Copy(t["prize"]) } });
            return new JsonObject { { "note", "累计充值" + c["purMoney"] + "元，达到档位即自动发放奖励" }, { "list", list } };
        }
    }

    static partial class Routes
    {
        // ---- growth fund, level rewards, spending rewards, limited recruit, lottery ----

        const string Catalog2Text = @"{
 ""grow"": { ""buyGem"": 1000, ""need_vip"": 2, ""levels"": [
   { ""level"": 5, ""prize"": [{ ""key"": ""gem"", ""cnt"": 500 }] }, { ""level"": 10, ""prize"": [{ ""key"": ""gem"", ""cnt"": 800 }] },
   { ""level"": 15, ""prize"": [{ ""key"": ""gem"", ""cnt"": 1088 }] }, { ""level"": 20, ""prize"": [{ ""key"": ""gem"", ""cnt"": 2500 }] } ] },
 ""levelPrize"": [
   { ""level"": 2, ""prize"": [{ ""key"": ""gold"", ""cnt"": 5000 }, { ""key"": ""genExpPk"", ""cnt"": 2 }] },
   { ""level"": 3, ""prize"": [{ ""key"": ""gem"", ""cnt"": 30 }] },
   { ""level"": 5, ""prize"": [{ ""key"": ""stock"", ""cnt"": 10000 }, { ""key"": ""wuhunR"", ""cnt"": 5 }] },
   { ""level"": 8, ""prize"": [{ ""key"": ""gem"", ""cnt"": 80 }, { ""key"": ""wuhunS"", ""cnt"": 5 }] } ],
 ""usedMoney"": [
   { ""money"": 100, ""prize"": [{ ""key"": ""gold"", ""cnt"": 20000 }] },
   { ""money"": 500, ""prize"": [{ ""key"": ""wuhunS"", ""cnt"": 10 }, { ""key"": ""eqStoneR"", ""cnt"": 5 }] },
   { ""money"": 2000, ""prize"": [{ ""key"": ""gem"", ""cnt"": 300 }] } ],
 ""timeEnlist"": { ""gid"": 1022, ""cost"": 288, ""sure"": 10, ""score"": 10, ""prize_pic"": ""png/9995_1.png"",
   ""note"": ""活动期间招募可获得积分，积分排名前三可获得吕布"", ""prize_note"": ""积分第一名：吕布 x1"" },
 ""prize17G"": [{ ""key"": ""gem"", ""cnt"": 288 }],
 ""giftCodes"": [
   { ""code"": ""TAOYUAN"", ""name"": ""桃园结义礼包"", ""prize"": [{ ""key"": ""gem"", ""cnt"": 100 }, { ""key"": ""gold"", ""cnt"": 10000 }] },
   { ""code"": ""WUHUN8"", ""name"": ""武魂礼包"", ""prize"": [{ ""key"": ""wuhunS"", ""cnt"": 8 }] } ],
 ""lottery"": { ""open_time"": 21, ""prize"": [
   { ""name"": ""一等奖"", ""num"": 1, ""prize"": [{ ""key"": ""gem"", ""cnt"": 1000 }] },
   { ""name"": ""二等奖"", ""num"": 10, ""prize"": [{ ""key"": ""gem"", ""cnt"": 200 }] },
   { ""name"": ""参与奖"", ""num"": 0, ""prize"": [{ ""key"": ""gold"", ""cnt"": 5000 }] } ] }
}";

        static JsonObject catalog2;

        /// <summary>The activities' own data: growth fund, level rewards, spending tiers, the limited recruit, the lottery.</summary>
        static JsonObject Catalog2
        {
            get
            {
                if (catalog2 == null) catalog2 = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(Catalog2Text);
                return catalog2;
            }
        }

        /// <summary>Prize ids of player.msgHandler.fetchPrize: 1000+level a level reward, 2000+level a growth fund step, below 1000 a mail.</summary>
        const long LevelPrizeId = 1000, GrowPrizeId = 2000;

        static bool PrizeGot(Ctx c, long id) { return c.List("prizeGot").Any(x => Convert.ToInt64(x) == id); }

        /// <summary>0 claimable, -1 not yet (level not reached, or fund not bought), 1 taken.</summary>
        static long PrizeState(Ctx c, long id, long level, bool open)
        {
            return PrizeGot(c, id) ? 1 : open && c["level"] >= level ? 0 : -1;
        }

        /// <summary>player.msgHandler.growPrize: {buyGem, need_vip, state 0 not bought/1 bought, list:[{id, level, state, prize}]}.</summary>
        static object GrowPrize(Ctx c, JsonObject body)
        {
            JsonObject g = (JsonObject)Catalog2["grow"];
            bool bought = c["growBought"] > 0;
            JsonArray list = new JsonArray();
            foreach (JsonObject l in (List<object>)g["levels"])
                list.Add(new JsonObject { { "id", GrowPrizeId + N(l, "level") }, { "level", N(l, "level") },
                    { "state", PrizeState(c, GrowPrizeId + N(l, "level"), N(l, "level"), bought) }, { "prize", Server.Copy(l["prize"]) } });
            return new JsonObject { { "buyGem", N(g, "buyGem") }, { "need_vip", N(g, "need_vip") }, { "state", bought ? 1 : 0 }, { "list", list } };
        }

        /// <summary>player.shopHandler.buyGrow: the growth fund for its gems (VIP need_vip and up), once.</summary>
        static object BuyGrow(Ctx c, JsonObject body)
        {
            JsonObject g = (JsonObject)Catalog2["grow"];
            if (c["growBought"] > 0) throw new Refused("已购买成长计划");
            if (c["vip"] < N(g, "need_vip")) throw new Refused("VIP等级不足");
            c.Pay(0, 0, N(g, "buyGem"));
            c["growBought"] = 1;
            return null;
        }

        /// <summary>player.msgHandler.levelPrize: {total, list:[{level, state, id, prize}]}.</summary>
        static object LevelPrize(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject l in Catalog2["levelPrize"] as List<object>)
                list.Add(new JsonObject { { "level", N(l, "level") }, { "state", PrizeState(c, LevelPrizeId + N(l, "level"), N(l, "level"), true) },
                    { "id", LevelPrizeId + N(l, "level") }, { "prize", Server.Copy(l["prize"]) } });
            return new JsonObject { { "total", list.Count }, { "list", list } };
        }

        /// <summary>player.msgHandler.fetchPrize {id}: a level reward, a growth fund step or a mail's attachment, by id space; answers the prize.</summary>
        static object FetchPrize(Ctx c, JsonObject body)
        {
            long id = N(body, "id");
            if (id < LevelPrizeId)
            {
                JsonObject mail = c.List("mails").Cast<JsonObject>().FirstOrDefault(m => N(m, "id") == id);
                if (mail == null || !(mail.ContainsKey("prize") && mail["prize"] is List<object>)) throw new Refused("邮件没有附件");
                if (N(mail, "state") != 0) throw new Refused("附件已领取");
                mail["state"] = 1;
                GivePrizes(c, (List<object>)mail["prize"]);
                MailUnread(c);
                return Server.Copy(mail["prize"]);
            }
            bool grow = id >= GrowPrizeId;
            JsonObject row = (grow ? (List<object>)((JsonObject)Catalog2["grow"])["levels"] : (List<object>)Catalog2["levelPrize"])
                .Cast<JsonObject>().FirstOrDefault(l => N(l, "level") == id - (grow ? GrowPrizeId : LevelPrizeId));
            if (row == null) throw new Refused("奖励不存在");
            if (PrizeGot(c, id)) throw new Refused("奖励已领取");
            if (grow && c["growBought"] == 0) throw new Refused("请先购买成长计划");
            if (c["level"] < N(row, "level")) throw new Refused("等级不足");
            c.List("prizeGot").Add(id);
            GivePrizes(c, (List<object>)row["prize"]);
            return Server.Copy(row["prize"]);
        }

        /// <summary>player.playerHandler.sumUsedMoneyPrize: {myUsed (gems spent), note, pic, list:[{money, state 0 not yet/1 claimable/2 taken, idx, prize}]}.</summary>
        static object SumUsedMoneyPrize(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            List<object> tiers = (List<object>)Catalog2["usedMoney"];
            for (int i = 0; i < tiers.Count; i++)
            {
                JsonObject t = (JsonObject)tiers[i];
                long state = c.List("usedGot").Any(x => Convert.ToInt64(x) == i + 1) ? 2 : c["gemUsed"] >= N(t, "money") ? 1 : 0;
                list.Add(new JsonObject { { "money", N(t, "money") }, { "state", state }, { "idx", i + 1 }, { "prize", Server.Copy(t["prize"]) } });
            }
            return new JsonObject { { "myUsed", c["gemUsed"] }, { "note", "活动期间累计消费元宝即可领取" }, { "pic", "4000_2" }, { "list", list } };
        }

        /// <summary>player.playerHandler.doUsedMoneyPrize {idx}: the prize of a spending tier reached, once.</summary>
        static object DoUsedMoneyPrize(Ctx c, JsonObject body)
        {
            long idx = N(body, "idx");
            List<object> tiers = (List<object>)Catalog2["usedMoney"];
            if (idx < 1 || idx > tiers.Count) throw new Refused("奖励不存在");
            JsonObject t = (JsonObject)tiers[(int)idx - 1];
            if (c.List("usedGot").Any(x => Convert.ToInt64(x) == idx)) throw new Refused("奖励已领取");
            if (c["gemUsed"] < N(t, "money")) throw new Refused("累计消费不足");
            c.List("usedGot").Add(idx);
            GivePrizes(c, (List<object>)t["prize"]);
            return Server.Copy(t["prize"]);
        }

        static JsonObject TimeEnlistState(Ctx c)
        {
            object v;
            if (!c.State.TryGetValue("tenlist", out v) || !(v is JsonObject)) c.State["tenlist"] = v = new JsonObject { { "cnt", 0 }, { "score", 0 } };
            return (JsonObject)v;
        }

        /// <summary>player.generalHandler.timeIndex: the featured general (its stats and top power), the activity texts,
        /// recruits left to the sure purple, my rank and score among all accounts, my gems, the cost, the top three.</summary>
        static object TimeIndex(Ctx c, JsonObject body)
        {
            JsonObject cfg = (JsonObject)Catalog2["timeEnlist"], te = TimeEnlistState(c);
            JsonObject g = ((List<object>)Story(c, null)).Cast<JsonObject>().First(x => N(x, "gid") == N(cfg, "gid"));
            var ranked = c.Server.Accounts.Select(a => new { a.Name, Nick = Server.Str(a.State, "name"), Score = Server.Num(a.State.ContainsKey("tenlist") ? (JsonObject)a.State["tenlist"] : new JsonObject(), "score") })
                .Where(x => x.Score > 0).OrderByDescending(x => x.Score).ToList();
            int mine = ranked.FindIndex(x => x.Name == c.Account.Name);
            JsonArray rank = new JsonArray();
            foreach (var r in ranked.Take(3)) rank.Add(new JsonObject { { "name", r.Nick }, { "score", r.Score } });
            long day = 86400;
            return new JsonObject { { "wuli", N(g, "wuli") }, { "zhili", N(g, "zhili") }, { "tipo", N(g, "tipo") }, { "max_power", N(g, "max_power") },
                { "name", S(g, "name") }, { "country", N(g, "country") }, { "pic", S(g, "pic") }, { "prize_pic", S(cfg, "prize_pic") },
                { "note", S(cfg, "note") }, { "left_time", day - c.Now % day }, { "prize_note", S(cfg, "prize_note") },
                { "left_cnt", N(cfg, "sure") - 1 - N(te, "cnt") % N(cfg, "sure") }, { "my_rank", mine + 1 }, { "score", N(te, "score") },
                { "gem", c["gem"] }, { "cost", N(cfg, "cost") }, { "rank", rank } };
        }

        /// <summary>player.generalHandler.timeEnlist: one recruit for the cost: every sure-th is the featured general, the others
        /// from the R pool; adds score. Roster full answers code 2150.</summary>
        static object TimeEnlist(Ctx c, JsonObject body)
        {
            JsonObject cfg = (JsonObject)Catalog2["timeEnlist"], te = TimeEnlistState(c);
            RosterRoom(c, 1);
            c.Pay(0, 0, N(cfg, "cost"));
            te["cnt"] = N(te, "cnt") + 1;
            te["score"] = N(te, "score") + N(cfg, "score");
            long gid;
            if (N(te, "cnt") % N(cfg, "sure") == 0) gid = N(cfg, "gid");
            else { List<long> pool = Pool(c, "R"); gid = pool[c.Server.Next(pool.Count)]; }
            JsonObject g = NewGeneral(c, c.List("generals"), gid);
            c.List("generals").Add(g);
            return GeneralJson(c, g);
        }

        /// <summary>player.playerHandler.doGift {code}: a gift code's pack, once per account: {name, prize}.</summary>
        static object DoGift(Ctx c, JsonObject body)
        {
            string code = (S(body, "code") ?? "").Trim().ToUpperInvariant();
            JsonObject g = ((List<object>)Catalog2["giftCodes"]).Cast<JsonObject>().FirstOrDefault(x => S(x, "code") == code);
            if (g == null) throw new Refused("兑换码无效");
            if (c.List("giftCodes").Any(x => x.ToString() == code)) throw new Refused("该兑换码已使用");
            c.List("giftCodes").Add(code);
            GivePrizes(c, (List<object>)g["prize"]);
            return new JsonObject { { "name", S(g, "name") }, { "prize", Server.Copy(g["prize"]) } };
        }

        /// <summary>player.msgHandler.lottery: {open_time (hour of the draw), prize:[{name, prize, num (winners, 0 = everyone)}]}.</summary>
        static object Lottery(Ctx c, JsonObject body)
        {
            return Server.Copy(Catalog2["lottery"]);
        }

        /// <summary>player.msgHandler.lotteryNum: today's ticket number; the first ask of a day draws it, later asks answer the same.</summary>
        static object LotteryNum(Ctx c, JsonObject body)
        {
            object v;
            if (!c.State.TryGetValue("lotteryNum", out v) || !(v is JsonObject) || N((JsonObject)v, "day") != Today(c))
                c.State["lotteryNum"] = v = new JsonObject { { "day", Today(c) }, { "number", 100000 + c.Server.Next(900000) } };
            return new JsonObject { { "number", N((JsonObject)v, "number") } };
        }

        // ---- the 17G partner account: bindState 100/199/200 not bound (200 binds through the SDK), 111 bound with the gift
        // taken (download), 101/201/211 bound with a gift to fetch, 0 done ----

        /// <summary>player.playerHandler.bind17GAccount {acc, pwd}: registers the 17G account and binds it; 100 had its gift (111),
        /// 199 and 200 have it to fetch (211).</summary>
        static object Bind17GAccount(Ctx c, JsonObject body)
        {
            string acc = S(body, "acc").Trim();
            if (c["bindState"] != 100 && c["bindState"] != 199 && c["bindState"] != 200) throw new Refused("已绑定17G账号");
            if (acc == "" || S(body, "pwd") == "") throw new Refused("请输入账号和密码");
            if (c.Server.Accounts.Any(a => a != c.Account && S(a.State, "acc17G") == acc)) throw new Refused("该账号已被注册");
            c.State["acc17G"] = acc;
            c["bindState"] = c["bindState"] == 100 ? 111 : 211;
            return null;
        }

        /// <summary>player.playerHandler.sync17g: after the SDK bound the signed-in account (state 200), its gift waits (211).</summary>
        static object Sync17G(Ctx c, JsonObject body)
        {
            if (c["bindState"] != 200) throw new Refused("没有待同步的17G账号");
            c.State["acc17G"] = c.Account.Name;
            c["bindState"] = 211;
            return null;
        }

        /// <summary>player.playerHandler.fetch17GPrize: the bound account's gift (prize17G); 101 goes on to 111, 201 to 211, 211 to 0.</summary>
        static object Fetch17GPrize(Ctx c, JsonObject body)
        {
            long state = c["bindState"];
            if (state != 101 && state != 201 && state != 211) throw new Refused("没有可领取的17G礼包");
            GivePrizes(c, (List<object>)Catalog2["prize17G"]);
            c["bindState"] = state == 101 ? 111 : state == 201 ? 211 : 0;
            return Server.Copy(Catalog2["prize17G"]);
        }
    }
}
