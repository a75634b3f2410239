// Stand-in of the game server's clan-war handlers (player.cwarHandler.*). The war is shared by the
// clans that sign up: Server.Shared["cwar"] = {signed:[clan_id in sign-up order], opened:{first
// clan_id of a group: unix time it opened}, scores:{clan_id: n}, bosses:{first clan_id: {idx (of
// ClanWarBosses), cur_hp}}, hurt:{first clan_id: {pid: {hurt, multi, clan}}}, log:{clan_id: [ended
// wars, newest first: {idx, info}]}, wars:n}. Signed clans are matched three by three in sign-up order;
// a clan's war opens once its group of three is full and ends after ClanWarSeconds or when the last
// boss falls (push onFightEnd). Every hit reported (cwUpdate) takes the boss's hp, gives the clan a
// point a 10 damage and goes to the three clans' players as onClanWarCmd [1, boss idx, hp, hurt, name];
// a fallen boss makes way for the next ([2, boss]). Each fighter's own record, Own(c, "cwar_own"):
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
        const int ClanWarMinMembers = 5, ClanWarSeconds = 3600, ClanWarMultiCost = 10, ClanWarReliveCost = 20, ClanWarReliveSeconds = 60;

        static readonly string[][] ClanWarBosses = { new[] { "华雄", "1031_0", "200000" }, new[] { "吕布", "1022_0", "300000" }, new[] { "董卓", "1040_0", "500000" } };

        static readonly Dictionary<string, Func<Ctx, JsonObject, object>> ClanWarRoutes = new Dictionary<string, Func<Ctx, JsonObject, object>>
        {
            { "player.cwarHandler.index", ClanWarIndex },
            { "player.cwarHandler.sign", ClanWarSign },
            { "player.cwarHandler.relive", ClanWarRelive },
            { "player.cwarHandler.multi", ClanWarMulti },
            { "player.cwarHandler.cwStart", ClanWarStart },
            { "player.cwarHandler.cwUpdate", ClanWarUpdate },
            { "player.cwarHandler.cwEnd", ClanWarEnd },
            { "player.cwarHandler.clog", ClanWarLog },
            { "player.cwarHandler.info", ClanWarInfo },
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

        /// <summary>player.cwarHandler.index: state 0 not signed, 1 signed and waiting for rivals, 2 open; prize: the seed's reward tiers.</summary>
        static object ClanWarIndex(Ctx c, JsonObject body)
        {
            List<long> group = LiveGroup(c);
            if (group == null || group.Count < 3) return new JsonObject { { "state", group == null ? 0 : 1 }, { "prize", Server.Copy(c.Server.Seed["cwarPrize"]) } };
            JsonObject war = ClanWar(c), own = Fighter(c);
            string key = group[0].ToString();
            JsonObject opened = Sub(war, "opened"), boss = Boss(c, group);
            if (!opened.ContainsKey(key)) opened[key] = c.Now;
            return new JsonObject { { "state", 2 }, { "info", WarInfo(c, group, false) }, { "boss", BossJson(N(boss, "idx"), N(boss, "cur_hp")) }, { "multi", N(own, "multi") },
                { "multi_cost", new JsonObject { { "cnt", ClanWarMultiCost }, { "key", "gem" }, { "key2", "gem_blue" } } }, { "multi_free", N(own, "free") },
                { "relive_time", Math.Max(0, N(own, "relive_at") - c.Now) }, { "relive_cost", new JsonObject { { "cnt", ClanWarReliveCost }, { "key", "gem" } } },
                { "left_time", Math.Max(0, N(opened, key) + ClanWarSeconds - c.Now) }, { "prize", Server.Copy(c.Server.Seed["cwarPrize"]) } };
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
        static List<long> OpenWar(Ctx c)
        {
            List<long> group = LiveGroup(c);
            if (group == null || group.Count < 3) throw new Refused("军团战还未开始");
            return group;
        }

        /// <summary>My clan's group; a war whose time is up ends first (then null).</summary>
        static List<long> LiveGroup(Ctx c)
        {
            List<long> group = WarGroup(c, N(MyClan(c), "id"));
            JsonObject opened = Sub(ClanWar(c), "opened");
            string key = group == null ? "" : group[0].ToString();
            if (opened.ContainsKey(key) && N(opened, key) + ClanWarSeconds <= c.Now) { EndWar(c, group); return null; }
            return group;
        }

        static JsonObject Boss(Ctx c, List<long> group)
        {
            JsonObject bosses = Sub(ClanWar(c), "bosses");
            string key = group[0].ToString();
            if (!bosses.ContainsKey(key)) bosses[key] = new JsonObject { { "idx", 0 }, { "cur_hp", long.Parse(ClanWarBosses[0][2]) } };
            return (JsonObject)bosses[key];
        }

        /// <summary>A boss as BattleFightEnemy reads it: an important enemy (effect 1) that the battle's DefeatBoss waits for.</summary>
        static JsonObject BossJson(long idx, long hp)
        {
            string[] b = ClanWarBosses[idx];
            return new JsonObject { { "idx", idx }, { "name", b[0] }, { "pic", b[1] }, { "mHp", long.Parse(b[2]) }, { "cur_hp", hp }, { "atk", 2000 }, { "bra", 500 },
                { "type", 3 }, { "speed", 1 }, { "effect", 1 }, { "appearNumber", 1 }, { "x", 0 }, { "y", 1 } };
        }

        /// <summary>The three clans of a war by score (ClanInfo is a ranking) (and, with rows, each clan's fighters).</summary>
        static JsonArray WarInfo(Ctx c, List<long> group, bool rows)
        {
            JsonObject scores = Sub(ClanWar(c), "scores");
            JsonArray info = new JsonArray();
            foreach (long id in group.OrderByDescending(id => N(scores, id.ToString())))
            {
                JsonObject clan = new JsonObject { { "ckey", id.ToString() }, { "name", S(FindClan(c, id), "name") }, { "score", N(scores, id.ToString()) } };
                if (rows) clan["list"] = HurtRows(c, group, id);
                info.Add(clan);
            }
            return info;
        }

        /// <summary>A clan's fighters of the war, most damage first: the player as GeneralModel reads him, with hurt and multi.</summary>
        static JsonArray HurtRows(Ctx c, List<long> group, long clanId)
        {
            JsonArray list = new JsonArray();
            foreach (KeyValuePair<string, object> h in Sub(Sub(ClanWar(c), "hurt"), group[0].ToString()).OrderByDescending(h => N((JsonObject)h.Value, "hurt")))
            {
                JsonObject r = (JsonObject)h.Value;
                if (N(r, "clan") != clanId) continue;
                JsonObject row = PlayerJson(c, ByPid(c, long.Parse(h.Key)));
                row["hurt"] = N(r, "hurt");
                row["multi"] = N(r, "multi");
                list.Add(row);
            }
            return list;
        }

        /// <summary>The online players of the war's three clans get a push.</summary>
        static void PushWar(Ctx c, List<long> group, string route, JsonObject body)
        {
            foreach (long pid in group.SelectMany(id => Pids(FindClan(c, id), "members")).Distinct())
                c.Server.Push(ByPid(c, pid).Name, route, body);
        }

        /// <summary>The war ends: each clan's log keeps it (scores and fighters), its clans may sign up again, its fighters start afresh.</summary>
        static void EndWar(Ctx c, List<long> group)
        {
            JsonObject war = ClanWar(c);
            string key = group[0].ToString();
            war["wars"] = N(war, "wars") + 1;
            JsonArray info = WarInfo(c, group, true);
            foreach (long id in group)
            {
                JsonArray log = Sub(war, "log").ContainsKey(id.ToString()) ? (JsonArray)Sub(war, "log")[id.ToString()] : new JsonArray();
                log.Insert(0, new JsonObject { { "idx", N(war, "wars") }, { "info", Server.Copy(info) } });
                Sub(war, "log")[id.ToString()] = log;
                Sub(war, "scores").Remove(id.ToString());
                foreach (long pid in Pids(FindClan(c, id), "members")) Sub(c.Server.Shared, "cwar_own").Remove(pid.ToString());
            }
            foreach (string area in new[] { "opened", "bosses", "hurt" }) Sub(war, area).Remove(key);
            SetPids(war, "signed", Pids(war, "signed").Where(id => !group.Contains(id)));
            PushWar(c, group, "onFightEnd", new JsonObject());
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

        /// <summary>player.cwarHandler.cwStart {clan_id}: a fighter who is not down attacks the war's boss (the battle runs on the client).</summary>
        static object ClanWarStart(Ctx c, JsonObject body)
        {
            List<long> group = OpenWar(c);
            if (N(body, "clan_id") != c["clan_id"]) throw new Refused("不是本军团");
            JsonObject own = Fighter(c), boss = Boss(c, group);
            if (N(own, "relive_at") > c.Now) throw new Refused("阵亡中,请等待复活");
            JsonArray bosses = new JsonArray(), general = new JsonArray(), team = new JsonArray();
            for (int i = 0; i < ClanWarBosses.Length; i++) bosses.Add(BossJson(i, long.Parse(ClanWarBosses[i][2])));
            for (int i = 0; i < 9; i++) general.Add(new JsonObject { { "x", (i % 3 - 1) * 1.5 }, { "z", -5 - i / 3 } });
            foreach (JsonObject t in c.List("team")) team.Add(Fighter(GeneralJson(c, FindGeneral(c, N(t, "id")))));
            long wid = NewWar(c, "cwar", N(boss, "idx"));
            return new JsonObject { { "wid", wid }, { "time", 180 }, { "map", 1 }, { "team", team }, { "win_star", new JsonArray() }, { "boss", bosses },
                { "cur_boss", new JsonObject { { "idx", N(boss, "idx") }, { "mHp", N(boss, "cur_hp") } } }, { "my_multi", N(own, "multi") },
                { "node", new JsonArray { new JsonObject { { "appear", new JsonArray() }, { "win", 1 }, { "condition", "击败" + ClanWarBosses[N(boss, "idx")][0] },
                    { "general", general }, { "camera", new JsonObject { { "x", 0 }, { "y", 12 }, { "z", -14 } } } } } } };
        }

        /// <summary>player.cwarHandler.cwUpdate {hurt, sign: md5("pid|hurt|wid")}: damage done to the boss since the last report.</summary>
        static object ClanWarUpdate(Ctx c, JsonObject body)
        {
            JsonObject cur = c.State.ContainsKey("war") ? c.State["war"] as JsonObject : null;
            if (cur == null || S(cur, "kind") != "cwar") throw new Refused("战斗不存在");
            long hurt = N(body, "hurt");
            string sign = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(c.Account.Pid + "|" + hurt + "|" + N(cur, "wid")))).ToLowerInvariant();
            if (hurt <= 0 || S(body, "sign") != sign) throw new Refused("数据异常");
            List<long> group = OpenWar(c);
            JsonObject boss = Boss(c, group), war = ClanWar(c);
            long idx = N(boss, "idx"), hp = Math.Max(0, N(boss, "cur_hp") - hurt);
            if (idx != N(cur, "fbid")) return null;
            boss["cur_hp"] = hp;
            cur["hurt"] = N(cur, "hurt") + hurt;
            JsonObject mine = Sub(Sub(war, "hurt"), group[0].ToString()), rec = Sub(mine, c.Account.Pid.ToString());
            long total = N(rec, "hurt") + hurt;
            Sub(war, "scores")[c["clan_id"].ToString()] = N(Sub(war, "scores"), c["clan_id"].ToString()) + total / 10 - N(rec, "hurt") / 10;
            rec["hurt"] = total;
            rec["multi"] = N(Fighter(c), "multi");
            rec["clan"] = c["clan_id"];
            PushWar(c, group, "onClanWarCmd", new JsonObject { { "cmd", new JsonArray { 1, idx, hp, hurt, S(c.State, "name") } } });
            if (hp > 0) return null;
            if (idx + 1 == ClanWarBosses.Length) { EndWar(c, group); return null; }
            boss["idx"] = idx + 1;
            boss["cur_hp"] = long.Parse(ClanWarBosses[idx + 1][2]);
            PushWar(c, group, "onClanWarCmd", new JsonObject { { "cmd", new JsonArray { 2, BossJson(idx + 1, N(boss, "cur_hp")) } } });
            return null;
        }

        /// <summary>player.cwarHandler.cwEnd {wid, win}: the battle is over; a beaten fighter is down for ClanWarReliveSeconds.</summary>
        static object ClanWarEnd(Ctx c, JsonObject body)
        {
            JsonObject cur = CurrentWar(c, body);
            c.State.Remove("war");
            if (N(body, "win") != 1 && c["clan_id"] != 0 && WarGroup(c, c["clan_id"]) != null) Fighter(c)["relive_at"] = c.Now + ClanWarReliveSeconds;
            return new JsonObject { { "hurt", N(cur, "hurt") }, { "score", N(cur, "hurt") / 10 } };
        }

        /// <summary>player.cwarHandler.clog {clan_id, turn}: one of the clan's ended wars, turn 1 the newest.</summary>
        static object ClanWarLog(Ctx c, JsonObject body)
        {
            object v;
            List<object> log = Sub(ClanWar(c), "log").TryGetValue(N(body, "clan_id").ToString(), out v) ? (List<object>)v : new List<object>();
            long turn = Math.Max(1, Math.Min(log.Count, N(body, "turn")));
            if (log.Count == 0) return new JsonObject { { "cnt", 0 }, { "turn", 1 }, { "idx", 0 } };
            JsonObject w = (JsonObject)log[(int)turn - 1];
            return new JsonObject { { "cnt", log.Count }, { "turn", turn }, { "idx", N(w, "idx") }, { "info", Server.Copy(w["info"]) } };
        }

        /// <summary>player.cwarHandler.info {cKey}: the fighters of one clan of my war.</summary>
        static object ClanWarInfo(Ctx c, JsonObject body)
        {
            List<long> group = OpenWar(c);
            long id;
            if (!long.TryParse(S(body, "cKey"), out id) || !group.Contains(id)) throw new Refused("军团不在本场战斗");
            return new JsonObject { { "list", HurtRows(c, group, id) } };
        }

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
