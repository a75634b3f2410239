// Stand-in of the game server's clan-war handlers (player.cwarHandler.*). The war is shared by the
// clans that sign up: Server.Shared["cwar"] = {signed:[clan_id in sign-up order], opened:{first
// clan_id of a group: unix time it opened}, scores:{clan_id: n}, bosses:{first clan_id: {name, pic,
// mHp, cur_hp, atk}}}. Signed clans are matched three by three in sign-up order; a clan's war opens
// once its group of three is full and lasts ClanWarSeconds. Each fighter's own record, Own(c, "cwar_own"):
// {multi (damage multiplier, from 1), free (1 while the free card draw is unused), relive_at (unix time
// a fallen fighter may attack again)}.
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;

namespace GameServer
{
    static partial class Routes
    {
        const int ClanWarMinMembers = 5, ClanWarSeconds = 3600, ClanWarMultiCost = 10, ClanWarReliveCost = 20;

        static readonly Dictionary<string, Func<Ctx, JsonObject, object>> ClanWarRoutes = new Dictionary<string, Func<Ctx, JsonObject, object>>
        {
            { "player.cwarHandler.index", ClanWarIndex },
            { "player.cwarHandler.sign", ClanWarSign },
            { "player.cwarHandler.relive", ClanWarRelive },
            { "player.cwarHandler.multi", ClanWarMulti },
        };

        static JsonObject ClanWar(Ctx c)
        {
            object v;
            if (!c.Server.Shared.TryGetValue("cwar", out v)) c.Server.Shared["cwar"] = v = new JsonObject { { "signed", new JsonArray() } };
            return (JsonObject)v;
        }

        /// <summary>The group of three clans (sign-up order) a signed clan fights in, or null when not signed.</summary>
        static List<long> WarGroup(Ctx c, long clanId)
        {
            List<long> signed = Pids(ClanWar(c), "signed");
            int i = signed.IndexOf(clanId);
            if (i < 0) return null;
            return signed.Skip(i / 3 * 3).Take(3).ToList();
        }

        /// <summary>player.cwarHandler.index: state 0 not signed, 1 signed and waiting for rivals, 2 open.</summary>
        static object ClanWarIndex(Ctx c, JsonObject body)
        {
            JsonObject clan = MyClan(c);
            List<long> group = WarGroup(c, N(clan, "id"));
            if (group == null || group.Count < 3) return new JsonObject { { "state", group == null ? 0 : 1 } };
            JsonObject war = ClanWar(c), own = Fighter(c);
            string key = group[0].ToString();
            JsonObject opened = Sub(war, "opened"), scores = Sub(war, "scores"), bosses = Sub(war, "bosses");
            if (!opened.ContainsKey(key)) opened[key] = c.Now;
            if (!bosses.ContainsKey(key)) bosses[key] = new JsonObject { { "name", "华雄" }, { "pic", "huaxiong" }, { "mHp", 100000 }, { "cur_hp", 100000 }, { "atk", 300 } };
            JsonArray info = new JsonArray();
            foreach (long id in group)
                info.Add(new JsonObject { { "ckey", id.ToString() }, { "name", S(FindClan(c, id), "name") }, { "score", N(scores, id.ToString()) } });
            return new JsonObject { { "state", 2 }, { "info", info }, { "boss", Server.Copy(bosses[key]) }, { "multi", N(own, "multi") },
                { "multi_cost", new JsonObject { { "cnt", ClanWarMultiCost }, { "key", "gem" }, { "key2", "gem_blue" } } }, { "multi_free", N(own, "free") },
                { "relive_time", Math.Max(0, N(own, "relive_at") - c.Now) }, { "relive_cost", new JsonObject { { "cnt", ClanWarReliveCost }, { "key", "gem" } } },
                { "left_time", Math.Max(0, N(opened, key) + ClanWarSeconds - c.Now) } };
        }

        static JsonObject Sub(JsonObject o, string key)
        {
            if (!(o.ContainsKey(key) && o[key] is JsonObject)) o[key] = new JsonObject();
            return (JsonObject)o[key];
        }

        static JsonObject Fighter(Ctx c)
        {
            JsonObject own = Own(c, "cwar_own");
            if (!own.ContainsKey("multi")) { own["multi"] = 1; own["free"] = 1; own["relive_at"] = 0; }
            return own;
        }

        /// <summary>The open war of my clan, or a refusal.</summary>
        static void OpenWar(Ctx c)
        {
            List<long> group = WarGroup(c, N(MyClan(c), "id"));
            if (group == null || group.Count < 3) throw new Refused("军团战还未开始");
            JsonObject opened = Sub(ClanWar(c), "opened");
            if (opened.ContainsKey(group[0].ToString()) && N(opened, group[0].ToString()) + ClanWarSeconds <= c.Now) throw new Refused("军团战已结束");
        }

        /// <summary>player.cwarHandler.relive: a fallen fighter pays gems to attack again at once.</summary>
        static object ClanWarRelive(Ctx c, JsonObject body)
        {
            OpenWar(c);
            JsonObject own = Fighter(c);
            if (N(own, "relive_at") <= c.Now) throw new Refused("无需复活");
            c.Pay(0, 0, ClanWarReliveCost);
            own["relive_at"] = 0;
            return null;
        }

        /// <summary>player.cwarHandler.multi: one card draw (free once, then ClanWarMultiCost 礼金 first, gems for the rest);
        /// state 0 hits and raises the damage multiplier by one, 1 misses.</summary>
        static object ClanWarMulti(Ctx c, JsonObject body)
        {
            OpenWar(c);
            JsonObject own = Fighter(c);
            if (N(own, "free") == 1) own["free"] = 0;
            else
            {
                if (c["gem_blue"] + c["gem"] < ClanWarMultiCost) throw new Refused("元宝不足");
                long blue = Math.Min(c["gem_blue"], ClanWarMultiCost);
                c["gem_blue"] -= blue;
                c["gem"] -= ClanWarMultiCost - blue;
            }
            int state = CardRandom.Next(2);
            if (state == 0) own["multi"] = N(own, "multi") + 1;
            return new JsonObject { { "state", state }, { "multi", N(own, "multi") } };
        }

        static readonly Random CardRandom = new Random();

        /// <summary>player.cwarHandler.sign {clan_id}: the leader or a vice signs a clan of at least five up.</summary>
        static object ClanWarSign(Ctx c, JsonObject body)
        {
            JsonObject clan = AdminClan(c, body);
            if (Pids(clan, "members").Count < ClanWarMinMembers) throw new Refused("人数不够");
            List<long> signed = Pids(ClanWar(c), "signed");
            if (signed.Contains(N(clan, "id"))) throw new Refused("已经报名了");
            signed.Add(N(clan, "id"));
            SetPids(ClanWar(c), "signed", signed);
            return null;
        }
    }
}
