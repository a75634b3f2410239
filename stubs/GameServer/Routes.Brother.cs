// Stand-in of the game server's brother handlers (player.brotherHandler.*): inside a clan, a big brother
// (大哥) takes small brothers (小弟) of the same clan and shares his generals with them. Each player's
// record is Server.Shared["brother"][pid] = {isBig, big:pid, ask:gid asked for, gen:gid shared with
// him, invites:[big brothers' pids]}; a link holds only while both are in the same clan.
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;

namespace GameServer
{
    static partial class Routes
    {
        const int BigBrotherLevel = 10, MaxSmallBrothers = 10, MaxShare = 3;

        static readonly Dictionary<string, Func<Ctx, JsonObject, object>> BrotherRoutes = new Dictionary<string, Func<Ctx, JsonObject, object>>
        {
            { "player.brotherHandler.index", BrotherIndexOfSmall },
            { "player.brotherHandler.join", BrotherJoin },
            { "player.brotherHandler.askGen", BrotherAskGen },
            { "player.brotherHandler.quit", BrotherQuit },
            { "player.brotherHandler.brotherIndex", BrotherIndexOfBig },
            { "player.brotherHandler.toBe", BrotherToBe },
            { "player.brotherHandler.shareList", BrotherShareList },
            { "player.brotherHandler.share", (c, b) => BrotherShare(c, b, true) },
            { "player.brotherHandler.takeBack", (c, b) => BrotherShare(c, b, false) },
            { "player.brotherHandler.harvestList", BrotherHarvestList },
            { "player.brotherHandler.kick", BrotherKick },
            { "player.brotherHandler.inviteList", BrotherInviteList },
            { "player.brotherHandler.invite", BrotherInvite },
        };

        static JsonObject Bro(Ctx c, long pid)
        {
            object all, mine;
            if (!c.Server.Shared.TryGetValue("brother", out all)) c.Server.Shared["brother"] = all = new JsonObject();
            if (!((JsonObject)all).TryGetValue(pid.ToString(), out mine)) ((JsonObject)all)[pid.ToString()] = mine = new JsonObject();
            return (JsonObject)mine;
        }

        static long ClanOf(Ctx c, long pid) { return N(ByPid(c, pid).State, "clan_id"); }
        static bool IsBig(Ctx c, long pid) { return N(Bro(c, pid), "isBig") == 1 && ClanOf(c, pid) != 0; }

        static long BigOf(Ctx c, long pid)
        {
            long big = N(Bro(c, pid), "big");
            return big != 0 && IsBig(c, big) && ClanOf(c, big) == ClanOf(c, pid) ? big : 0;
        }

        static List<Account> Smalls(Ctx c, long big) { return c.Server.Accounts.Where(a => BigOf(c, a.Pid) == big).ToList(); }

        /// <summary>A big brother's generals as BrotherGeneralModel reads them (cnt: shared with how many; invite: asked for by me, or by any small brother).</summary>
        static JsonArray BrotherGenerals(Ctx c, long big, Func<long, bool> asked)
        {
            Ctx o = new Ctx(c.Server, ByPid(c, big));
            List<Account> smalls = Smalls(c, big);
            JsonArray list = new JsonArray();
            foreach (JsonObject g in o.List("generals"))
            {
                JsonObject r = GeneralJson(o, g);
                r["cnt"] = smalls.Count(a => N(Bro(c, a.Pid), "gen") == N(g, "id"));
                r["max_share"] = MaxShare;
                r["invite"] = asked(N(g, "id"));
                list.Add(r);
            }
            return list;
        }

        static long MyBig(Ctx c)
        {
            long big = BigOf(c, c.Account.Pid);
            if (big == 0) throw new Refused("您还没有大哥");
            return big;
        }

        static void NeedBig(Ctx c) { if (!IsBig(c, c.Account.Pid)) throw new Refused("您还不是大哥"); }

        static JsonObject MySmall(Ctx c, JsonObject body)
        {
            NeedBig(c);
            if (BigOf(c, N(body, "tid")) != c.Account.Pid) throw new Refused("该玩家不是您的小弟");
            return Bro(c, N(body, "tid"));
        }

        /// <summary>index: with a big brother (type 2) his generals; otherwise (type 1) the big brothers of my clan.</summary>
        static object BrotherIndexOfSmall(Ctx c, JsonObject body)
        {
            long me = c.Account.Pid, big = BigOf(c, me);
            if (big != 0)
                return new JsonObject { { "type", 2 }, { "list", BrotherGenerals(c, big, id => N(Bro(c, me), "ask") == id) } };
            JsonArray list = new JsonArray();
            if (c["clan_id"] != 0 && !IsBig(c, me))
                foreach (Account a in c.Server.Accounts.Where(a => a.Pid != me && IsBig(c, a.Pid) && ClanOf(c, a.Pid) == c["clan_id"]))
                {
                    JsonObject r = PlayerJson(c, a);
                    r["pname"] = r["name"];
                    r["cnt"] = Smalls(c, a.Pid).Count;
                    r["max_men"] = MaxSmallBrothers;
                    r["invite"] = Pids(Bro(c, me), "invites").Contains(a.Pid);
                    list.Add(r);
                }
            return new JsonObject { { "type", 1 }, { "list", list } };
        }

        /// <summary>join {tid}: follows a big brother of my clan who has room.</summary>
        static object BrotherJoin(Ctx c, JsonObject body)
        {
            long tid = N(body, "tid");
            if (BigOf(c, c.Account.Pid) != 0) throw new Refused("您已经有大哥了");
            if (IsBig(c, c.Account.Pid)) throw new Refused("大哥不能再拜大哥");
            if (!IsBig(c, tid) || ClanOf(c, tid) != c["clan_id"]) throw new Refused("对方不是本军团的大哥");
            if (Smalls(c, tid).Count >= MaxSmallBrothers) throw new Refused("对方的小弟已满");
            JsonObject me = Bro(c, c.Account.Pid);
            me["big"] = tid;
            me["ask"] = 0;
            me["gen"] = 0;
            SetPids(me, "invites", Pids(me, "invites").Where(p => p != tid));
            return null;
        }

        /// <summary>askGen {gid}: asks my big brother for one of his generals (replacing an earlier ask).</summary>
        static object BrotherAskGen(Ctx c, JsonObject body)
        {
            long big = MyBig(c);
            FindGeneral(new Ctx(c.Server, ByPid(c, big)), N(body, "gid"));
            Bro(c, c.Account.Pid)["ask"] = N(body, "gid");
            return null;
        }

        /// <summary>quit: leaves my big brother; his shared general goes back.</summary>
        static object BrotherQuit(Ctx c, JsonObject body)
        {
            MyBig(c);
            JsonObject me = Bro(c, c.Account.Pid);
            me["big"] = 0;
            me["ask"] = 0;
            me["gen"] = 0;
            return null;
        }

        /// <summary>brotherIndex: a big brother (type 2) sees his generals; others (type 1) whether they may become one.</summary>
        static object BrotherIndexOfBig(Ctx c, JsonObject body)
        {
            long me = c.Account.Pid;
            if (IsBig(c, me))
                return new JsonObject { { "type", 2 }, { "list", BrotherGenerals(c, me, id => Smalls(c, me).Any(a => N(Bro(c, a.Pid), "ask") == id)) } };
            bool can = c["clan_id"] != 0 && c["level"] >= BigBrotherLevel && BigOf(c, me) == 0;
            return new JsonObject { { "type", 1 }, { "can", can ? 1 : 0 }, { "term", "加入军团，主公等级达到" + BigBrotherLevel + "级，且没有大哥" } };
        }

        static object BrotherToBe(Ctx c, JsonObject body)
        {
            if (IsBig(c, c.Account.Pid)) throw new Refused("您已经是大哥了");
            if (c["clan_id"] == 0) throw new Refused("您还没有加入军团");
            if (c["level"] < BigBrotherLevel) throw new Refused("等级不足" + BigBrotherLevel + "级");
            if (BigOf(c, c.Account.Pid) != 0) throw new Refused("您已经有大哥了");
            Bro(c, c.Account.Pid)["isBig"] = 1;
            return null;
        }

        /// <summary>shareList {gid}: my general and my small brothers (shared: holds this general; tips: asked for it).</summary>
        static object BrotherShareList(Ctx c, JsonObject body)
        {
            NeedBig(c);
            long gid = N(body, "gid");
            JsonObject gen = GeneralJson(c, FindGeneral(c, gid));
            JsonArray list = new JsonArray();
            foreach (Account a in Smalls(c, c.Account.Pid))
            {
                JsonObject b = Bro(c, a.Pid), r = PlayerJson(c, a);
                r["brother"] = a.Pid;
                r["shared"] = N(b, "gen") == gid;
                if (N(b, "gen") != 0) r["shareGen"] = GeneralJson(c, FindGeneral(c, N(b, "gen")));
                r["tips"] = N(b, "ask") == gid ? "申请使用" : "";
                list.Add(r);
            }
            return new JsonObject { { "gen", gen }, { "list", list } };
        }

        /// <summary>share / takeBack {tid, gid}: a small brother holds one shared general; each general goes to at most MaxShare.</summary>
        static object BrotherShare(Ctx c, JsonObject body, bool share)
        {
            JsonObject b = MySmall(c, body);
            long gid = N(body, "gid");
            FindGeneral(c, gid);
            if (!share)
            {
                if (N(b, "gen") != gid) throw new Refused("没有分享该武将");
                b["gen"] = 0;
                return null;
            }
            if (N(b, "gen") == gid) throw new Refused("已经分享给该玩家");
            if (Smalls(c, c.Account.Pid).Count(a => N(Bro(c, a.Pid), "gen") == gid) >= MaxShare) throw new Refused("该武将分享次数已满");
            b["gen"] = gid;
            if (N(b, "ask") == gid) b["ask"] = 0;
            return null;
        }

        /// <summary>harvestList: what each small brother yields (by his level) and the totals; with gems twice as much.
        /// No request harvests (ClanXDShouhuo1's button opens the empty ClanXDShouhuo), so harvest stays false.</summary>
        static object BrotherHarvestList(Ctx c, JsonObject body)
        {
            NeedBig(c);
            JsonArray list = new JsonArray();
            long gold = 0, stock = 0, fp = 0;
            foreach (Account a in Smalls(c, c.Account.Pid))
            {
                long lv = N(a.State, "level", 1);
                JsonObject r = PlayerJson(c, a);
                r["brother"] = a.Pid;
                r["gold"] = lv * 50;
                r["stock"] = lv * 50;
                r["fp"] = lv * 5;
                gold += lv * 50; stock += lv * 50; fp += lv * 5;
                list.Add(r);
            }
            return new JsonObject {
                { "total", new JsonObject { { "gold", gold }, { "stock", stock }, { "fp", fp } } },
                { "gem_total", new JsonObject { { "gold", gold * 2 }, { "stock", stock * 2 }, { "fp", fp * 2 } } },
                { "harvest", false }, { "list", list }, { "need_gem", list.Count * 10 } };
        }

        /// <summary>kick {tid}: drops a small brother; the general he held comes back.</summary>
        static object BrotherKick(Ctx c, JsonObject body)
        {
            JsonObject b = MySmall(c, body);
            b["big"] = 0;
            b["ask"] = 0;
            b["gen"] = 0;
            return null;
        }

        static bool Invitable(Ctx c, Account a)
        {
            return a != c.Account && N(a.State, "clan_id") == c["clan_id"] && BigOf(c, a.Pid) == 0 && !IsBig(c, a.Pid);
        }

        /// <summary>inviteList: members of my clan who are free to become my small brothers and not yet invited.</summary>
        static object BrotherInviteList(Ctx c, JsonObject body)
        {
            NeedBig(c);
            JsonArray list = new JsonArray();
            foreach (Account a in c.Server.Accounts.Where(a => Invitable(c, a) && !Pids(Bro(c, a.Pid), "invites").Contains(c.Account.Pid)))
                list.Add(PlayerJson(c, a));
            return list;
        }

        /// <summary>invite {tid}: marks me as inviting him (his index shows the mark).</summary>
        static object BrotherInvite(Ctx c, JsonObject body)
        {
            NeedBig(c);
            Account a = ByPid(c, N(body, "tid"));
            if (!Invitable(c, a)) throw new Refused("该玩家不能成为您的小弟");
            JsonObject b = Bro(c, a.Pid);
            if (Pids(b, "invites").Contains(c.Account.Pid)) throw new Refused("已经邀请过该玩家");
            if (Smalls(c, c.Account.Pid).Count >= MaxSmallBrothers) throw new Refused("小弟已满");
            SetPids(b, "invites", Pids(b, "invites").Concat(new[] { (long)c.Account.Pid }));
            return null;
        }
    }
}
