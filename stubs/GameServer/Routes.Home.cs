// Stand-in of the game server's home handlers: rename with a card (ChangeName), the next
// cumulative top-up reward that the gem-shortage tip (GemTip) offers, the city wall, and the broadcast banner's push.
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;

namespace GameServer
{
    static partial class Routes
    {
        static readonly Dictionary<string, Func<Ctx, JsonObject, object>> HomeRoutes = new Dictionary<string, Func<Ctx, JsonObject, object>>
        {
            { "player.playerHandler.changeName", ChangeName },
            { "player.playerHandler.nextMoneyPrize", NextMoneyPrize },
            { "player.buildHandler.shield", Shield },
        };

        /// <summary>player.buildHandler.shield: the city wall (kind 99) for its gem price, for shield_time seconds; not while it holds.</summary>
        static object Shield(Ctx c, JsonObject body)
        {
            JsonObject wall = c.List("builds").Cast<JsonObject>().FirstOrDefault(b => N(b, "kind") == 99);
            if (wall == null) throw new Refused("没有城墙");
            if (N(wall, "expire") > c.Now) throw new Refused("城墙仍在生效");
            JsonObject d = Def(c, 99);
            c.Pay(0, 0, N(d, "shield_gem"));
            wall["expire"] = c.Now + N(d, "shield_time");
            return new JsonObject { { "expireTime", N(d, "shield_time") } };
        }

        /// <summary>player.playerHandler.changeName {name}: a new name (4..20 as the client counts, not taken) for one rename card (chgName).</summary>
        static object ChangeName(Ctx c, JsonObject body)
        {
            string name = S(body, "name").Trim();
            int len = name.Sum(ch => ch < 128 ? 1 : 2);
            if (Items(c, "chgName") < 1) throw new Refused("没有改名卡");
            if (name == S(c.State, "name")) throw new Refused("新名称与原名称相同");
            if (len < 4 || len > 20) throw new Refused("名称长度不符合要求");
            if (NameTaken(c, name)) throw new Refused("该名称已被使用");
            AddPrize(c, new JsonObject { { "key", "chgName" }, { "cnt", -1 } });
            c.State["name"] = name;
            return null;
        }

        /// <summary>player.playerHandler.nextMoneyPrize: the first cumulative top-up tier not reached yet: the yuan still
        /// to pay (money) and its prize.</summary>
        static object NextMoneyPrize(Ctx c, JsonObject body)
        {
            JsonObject tier = Cat("sumPur").Cast<JsonObject>().FirstOrDefault(t => N(t, "money") > c["purMoney"]);
            if (tier == null) throw new Refused("已领取全部累计充值奖励");
            return new JsonObject { { "money", N(tier, "money") - c["purMoney"] }, { "prize", Server.Copy(tier["prize"]) } };
        }

        /// <summary>The onBroadcast push (BroadcastTopModel: flag 21 a clan red packet) to every player online, when a clan packet is sent now.</summary>
        static void BroadcastGift(Ctx c, JsonObject clan, JsonObject gift)
        {
            if (N(gift, "send_at") > c.Now) return;
            JsonObject b = new JsonObject { { "flag", 21 }, { "id", N(gift, "id") }, { "pg_id", N(gift, "id") }, { "sender", N(gift, "pid") },
                { "clan_id", N(clan, "id") }, { "pname", S(ByPid(c, N(gift, "pid")).State, "name") }, { "cname", S(clan, "name") }, { "red_val", N(gift, "red_val") } };
            foreach (Account a in c.Server.Accounts.ToList()) c.Server.Push(a.Name, "onBroadcast", b);
        }
    }
}
