// Stand-in of the game server's red-packet handlers (player.redHandler.*). A player's own packets
// sit in Own(c, "red")["bag"]: {type 1 (to send, known by pur_id: pur_id, cnt, dayMax, dayLeft, pur_note, total,
// red_val, per_add, content) | 2 (to open, known by id: id, cnt, red_val, content)}. Packets sent to a clan are shared:
// Server.Shared["clan_gifts"] {id, clan_id, pid, content, cnt, left, red_val, send_at, got:[pid]}; those
// deposited wait in Server.Shared["clan_hb_store"] {id, clan_id, pid, cnt, red_val, content} until an
// admin releases them. Opening a packet gives its red_val in 礼金 (gem_blue); a paid open costs gems
// and gives RedMulti times as much. A packet keeps RedKeep seconds from when it was got (expire_at;
// one without expire_at keeps until used).
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;

namespace GameServer
{
    static partial class Routes
    {
        const int RedBatch = 10, RedCost = 20, RedMulti = 3, RedKeep = 7 * 86400;

        static readonly Dictionary<string, Func<Ctx, JsonObject, object>> RedPacketRoutes = new Dictionary<string, Func<Ctx, JsonObject, object>>
        {
            { "player.redHandler.clanGiftList", ClanGiftList },
            { "player.redHandler.clanGiftGet", ClanGiftGet },
            { "player.redHandler.myGiftInfo", MyGiftInfo },
            { "player.redHandler.openMyGift", (c, b) => OpenMyGift(c, b, false) },
            { "player.redHandler.moneyOpen", (c, b) => OpenMyGift(c, b, true) },
            { "player.redHandler.myGiftList", MyGiftList },
            { "player.redHandler.putToClan", PutToClan },
            { "player.redHandler.clanGift", ClanGiftStore },
            { "player.redHandler.openClanGift", OpenClanGift },
            { "player.redHandler.putTotalList", (c, b) => RedTotals(c, "put") },
            { "player.redHandler.getTotalList", (c, b) => RedTotals(c, "got") },
            { "player.redHandler.clanGiftLog", ClanGiftLog },
        };

        /// <summary>player.redHandler.clanGiftLog: the newest red-packet news of every clan.</summary>
        static object ClanGiftLog(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (object o in Shared(c, "gift_log").Cast<object>().Reverse().Take(20)) list.Add(Server.Copy(o));
            return list;
        }

        static List<object> RedBag(Ctx c)
        {
            JsonObject own = Own(c, "red");
            if (!(own.ContainsKey("bag") && own["bag"] is List<object>)) own["bag"] = new JsonArray();
            List<object> bag = (List<object>)own["bag"];
            bag.RemoveAll(x => ((JsonObject)x).ContainsKey("expire_at") && N((JsonObject)x, "expire_at") <= c.Now);
            return bag;
        }

        static JsonObject BagItem(Ctx c, long id, long type)
        {
            JsonObject r = RedBag(c).Cast<JsonObject>().FirstOrDefault(x => N(x, type == 1 ? "pur_id" : "id") == id && N(x, "type") == type);
            if (r == null || N(r, "cnt") <= 0) throw new Refused("红包不存在");
            return r;
        }

        static void AddRedTotal(Ctx c, Account a, string key, long n)
        {
            JsonObject own = Own(new Ctx(c.Server, a), "red");
            own[key] = N(own, key) + n;
        }

        /// <summary>player.redHandler.clanGiftList: my clan's packets, newest first; state 0 not yet sent, 1 grabbable, 2 empty, 3 got.</summary>
        static object ClanGiftList(Ctx c, JsonObject body)
        {
            JsonObject clan = MyClan(c);
            JsonArray list = new JsonArray();
            foreach (JsonObject g in Shared(c, "clan_gifts").Cast<JsonObject>().Where(x => N(x, "clan_id") == N(clan, "id")).Reverse())
            {
                JsonObject r = PlayerJson(c, ByPid(c, N(g, "pid")));
                bool got = Pids(g, "got").Contains(c.Account.Pid);
                r["id"] = N(g, "id");
                r["state"] = got ? 3 : N(g, "left") == 0 ? 2 : N(g, "send_at") > c.Now ? 0 : 1;
                r["content"] = S(g, "content");
                r["content2"] = "$sendTime后发放";
                r["cnt"] = N(g, "cnt");
                r["left"] = N(g, "left");
                r["is_my"] = N(g, "pid") == c.Account.Pid;
                r["left_time"] = Math.Max(0, N(g, "send_at") - c.Now);
                list.Add(r);
            }
            return new JsonObject { { "list", list } };
        }

        /// <summary>player.redHandler.clanGiftGet {id}: one share of a clan packet becomes a packet to open in my bag.</summary>
        static object ClanGiftGet(Ctx c, JsonObject body)
        {
            JsonObject clan = MyClan(c);
            JsonObject g = Shared(c, "clan_gifts").Cast<JsonObject>().FirstOrDefault(x => N(x, "id") == N(body, "id") && N(x, "clan_id") == N(clan, "id"));
            if (g == null) throw new Refused("红包不存在");
            if (N(g, "pid") == c.Account.Pid) throw new Refused("不能抢自己的红包");
            if (N(g, "send_at") > c.Now) throw new Refused("红包还未发放");
            List<long> got = Pids(g, "got");
            if (got.Contains(c.Account.Pid)) throw new Refused("您已经抢过这个红包了");
            if (N(g, "left") <= 0) throw new Refused("红包已被抢光");
            g["left"] = N(g, "left") - 1;
            got.Add(c.Account.Pid);
            SetPids(g, "got", got);
            JsonObject hb = new JsonObject { { "id", NextId(c, "redbag") }, { "type", 2 }, { "cnt", 1 }, { "content", S(g, "content") }, { "red_val", N(g, "red_val") }, { "expire_at", c.Now + RedKeep } };
            RedBag(c).Add(hb);
            AddRedTotal(c, c.Account, "got", N(g, "red_val"));
            return new JsonObject { { "info", Server.Copy(hb) } };
        }

        /// <summary>player.redHandler.myGiftInfo {gift_id}: a packet to open, with the paid open's cost and multiplier.</summary>
        static object MyGiftInfo(Ctx c, JsonObject body)
        {
            JsonObject r = (JsonObject)Server.Copy(BagItem(c, N(body, "gift_id"), 2));
            r["cost"] = RedCost;
            r["multi"] = RedMulti;
            return r;
        }

        /// <summary>player.redHandler.openMyGift / moneyOpen {gift_id}: opens one packet for its 礼金 (paid: RedCost gems, RedMulti times).</summary>
        static object OpenMyGift(Ctx c, JsonObject body, bool paid)
        {
            JsonObject r = BagItem(c, N(body, "gift_id"), 2);
            if (paid) c.Pay(0, 0, RedCost);
            long cnt = N(r, "red_val") * (paid ? RedMulti : 1);
            c["gem_blue"] += cnt;
            r["cnt"] = N(r, "cnt") - 1;
            if (N(r, "cnt") <= 0) RedBag(c).Remove(r);
            return new JsonObject { { "prize", new JsonObject { { "key", "gem_blue" }, { "cnt", cnt } } } };
        }

        /// <summary>player.redHandler.myGiftList: my bag; clan: what a deposit of a batch earns, send: what a sent batch is worth.</summary>
        static object MyGiftList(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray(), clan = new JsonArray(), send = new JsonArray();
            foreach (JsonObject r in RedBag(c))
            {
                JsonObject o = (JsonObject)Server.Copy(r);
                o["left_time"] = r.ContainsKey("expire_at") ? N(r, "expire_at") - c.Now : RedKeep;
                list.Add(o);
            }
            JsonObject first = RedBag(c).Cast<JsonObject>().FirstOrDefault(x => N(x, "type") == 1);
            if (first != null)
            {
                clan.Add(new JsonObject { { "key", "clan_score" }, { "cnt", N(first, "per_add") * RedBatch } });
                send.Add(new JsonObject { { "key", "gem_blue" }, { "cnt", N(first, "red_val") * RedBatch } });
            }
            return new JsonObject { { "list", list }, { "clan", clan }, { "send", send } };
        }

        /// <summary>Puts a batch of packets into my clan as a packet to grab (at send_at).</summary>
        static void SendGift(Ctx c, JsonObject clan, long pid, long cnt, long val, long at)
        {
            string name = S(ByPid(c, pid).State, "name");
            Shared(c, "clan_gifts").Add(new JsonObject { { "id", NextId(c, "clan_gift") }, { "clan_id", N(clan, "id") }, { "pid", pid },
                { "content", name + "的红包" }, { "cnt", cnt }, { "left", cnt }, { "red_val", val }, { "send_at", at }, { "got", new JsonArray() } });
            BroadcastGift(c, clan, (JsonObject)Shared(c, "clan_gifts").Last());
            if (at <= c.Now) Post(c, new JsonObject { { "id", NextId(c, "chat") }, { "type", 3 }, { "sender", pid }, { "clan_id", N(clan, "id") }, { "flag", 21 },
                { "pg_id", N((JsonObject)Shared(c, "clan_gifts").Last(), "id") }, { "red_val", val }, { "content", name + "的红包" }, { "add_time", c.Now } });
            Shared(c, "gift_log").Add(new JsonObject { { "clan_id", N(clan, "id") }, { "content", S(clan, "name") + "军团的" + name + "发放了" + cnt + "个红包" } });
            foreach (long m in Pids(clan, "members"))
                if (m != c.Account.Pid) AddUnread(c, ByPid(c, m), "clan_red", 1);
        }

        static long SendTime(Ctx c, JsonObject body)
        {
            long t = N(body, "time");
            if (t == 0) return c.Now;
            if (t < c.Now) throw new Refused("发放时间已过");
            return t;
        }

        /// <summary>player.redHandler.putToClan {pur_id, type[, time]} sends a batch of my packets to the clan (now or at time);
        /// {pur_id, cnt} deposits cnt into the clan store for contribution (clan_score).</summary>
        static object PutToClan(Ctx c, JsonObject body)
        {
            JsonObject clan = MyClan(c);
            JsonObject r = BagItem(c, N(body, "pur_id"), 1);
            long n = Math.Min(N(r, "cnt"), body.ContainsKey("cnt") ? N(body, "cnt") : RedBatch);
            if (n <= 0) throw new Refused("数量不对");
            if (body.ContainsKey("cnt"))
            {
                Shared(c, "clan_hb_store").Add(new JsonObject { { "id", NextId(c, "hb_store") }, { "clan_id", N(clan, "id") }, { "pid", c.Account.Pid },
                    { "cnt", n }, { "red_val", N(r, "red_val") }, { "content", S(r, "content") } });
                c["clan_score"] += N(r, "per_add") * n;
                foreach (long a in Pids(clan, "members").Where(p => p == N(clan, "leader") || Pids(clan, "vices").Contains(p)))
                    if (a != c.Account.Pid) AddUnread(c, ByPid(c, a), "red_inClan", 1);
            }
            else SendGift(c, clan, c.Account.Pid, n, N(r, "red_val"), SendTime(c, body));
            AddRedTotal(c, c.Account, "put", N(r, "red_val") * n);
            r["cnt"] = N(r, "cnt") - n;
            r["dayLeft"] = Math.Max(0, N(r, "dayLeft") - n);
            if (N(r, "cnt") <= 0) RedBag(c).Remove(r);
            return null;
        }

        /// <summary>player.redHandler.clanGift {clan_id} (admin): my packets to send, then the clan store's packets.</summary>
        static object ClanGiftStore(Ctx c, JsonObject body)
        {
            JsonObject clan = AdminClan(c, body);
            JsonArray list = new JsonArray(), send = new JsonArray();
            foreach (JsonObject r in RedBag(c).Cast<JsonObject>().Where(x => N(x, "type") == 1)) list.Add(Server.Copy(r));
            foreach (JsonObject s in Shared(c, "clan_hb_store").Cast<JsonObject>().Where(x => N(x, "clan_id") == N(clan, "id")))
                list.Add(new JsonObject { { "id", N(s, "id") }, { "type", 3 }, { "cnt", N(s, "cnt") }, { "red_val", N(s, "red_val") },
                    { "title", S(ByPid(c, N(s, "pid")).State, "name") + "存入的红包" }, { "content", S(s, "content") } });
            long total = Shared(c, "clan_hb_store").Cast<JsonObject>().Where(x => N(x, "clan_id") == N(clan, "id")).Sum(x => N(x, "red_val") * Math.Min(RedBatch, N(x, "cnt")));
            if (list.Count > 0) send.Add(new JsonObject { { "key", "gem_blue" }, { "cnt", total } });
            return new JsonObject { { "send", send }, { "list", list } };
        }

        /// <summary>player.redHandler.openClanGift {id[, time]} (admin): a batch of the clan store becomes a packet to grab.</summary>
        static object OpenClanGift(Ctx c, JsonObject body)
        {
            JsonObject clan = AdminClan(c, body);
            JsonObject s = Shared(c, "clan_hb_store").Cast<JsonObject>().FirstOrDefault(x => N(x, "id") == N(body, "id") && N(x, "clan_id") == N(clan, "id"));
            if (s == null) throw new Refused("红包不存在");
            long n = Math.Min(RedBatch, N(s, "cnt"));
            SendGift(c, clan, c.Account.Pid, n, N(s, "red_val"), SendTime(c, body));
            s["cnt"] = N(s, "cnt") - n;
            if (N(s, "cnt") <= 0) Shared(c, "clan_hb_store").Remove(s);
            return null;
        }

        /// <summary>put/getTotalList: my clan's members by 礼金 deposited or sent / grabbed.</summary>
        static object RedTotals(Ctx c, string key)
        {
            JsonObject clan = MyClan(c);
            JsonArray list = new JsonArray();
            int idx = 0;
            foreach (Account a in Pids(clan, "members").Select(p => ByPid(c, p)).OrderByDescending(a => N(Own(new Ctx(c.Server, a), "red"), key)).ThenBy(a => a.Pid))
            {
                long total = N(Own(new Ctx(c.Server, a), "red"), key);
                if (total > 0) list.Add(new JsonObject { { "idx", ++idx }, { "pname", S(a.State, "name") }, { "total", total } });
            }
            return list;
        }
    }
}
