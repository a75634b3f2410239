// Stand-in of the game server's home handlers: rename with a card (ChangeName) and the next
// cumulative top-up reward that the gem-shortage tip (GemTip) offers.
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
        };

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
    }
}
