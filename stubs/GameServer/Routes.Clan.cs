// Stand-in of the game server's clan handlers (player.clanHandler.*, the clan shop and the player
// search that clan invitations and friends use). The clans are shared by their members, so they live
// in Server.Shared["clans"]: each {id, name, desc, leader:pid, vices:[pid], members:[pid] (leader
// included), asks:[{id, pid, desc}], invites:[{id, pid}], add_time}. A member's own state keeps
// clan_id and ClanAdmin (1 leader, 2 vice, 0 member); a change to another account's clan fields
// reaches it as an onChange push.
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;

namespace GameServer
{
    static partial class Routes
    {
        const int ClanMaxMembers = 30;

        static readonly Dictionary<string, Func<Ctx, JsonObject, object>> ClanRoutes = new Dictionary<string, Func<Ctx, JsonObject, object>>
        {
            { "player.clanHandler.list", ClanList },
            { "player.clanHandler.info", (c, b) => ClanJson(c, MyClan(c)) },
            { "player.clanHandler.rank", ClanRank },
            { "player.clanHandler.create", ClanCreate },
            { "player.clanHandler.ask", ClanAsk },
            { "player.clanHandler.askList", ClanAskList },
            { "player.clanHandler.askAgree", (c, b) => ClanAnswerAsk(c, b, true) },
            { "player.clanHandler.askReject", (c, b) => ClanAnswerAsk(c, b, false) },
            { "player.clanHandler.member", ClanMembers },
            { "player.clanHandler.kick", ClanKick },
            { "player.clanHandler.vice", ClanVice },
            { "player.clanHandler.edit", ClanEdit },
            { "player.clanHandler.quit", ClanQuit },
            { "player.clanHandler.destroy", ClanDestroy },
            { "player.clanHandler.invite", ClanInvite },
            { "player.clanHandler.inviteList", ClanInviteList },
            { "player.clanHandler.inviteAgree", (c, b) => ClanAnswerInvite(c, b, true) },
            { "player.clanHandler.inviteReject", (c, b) => ClanAnswerInvite(c, b, false) },
            { "player.playerHandler.search", PlayerSearch },
            { "player.playerHandler.clanExchList", ClanExchList },
            { "player.playerHandler.clanExch", ClanExch },
        };

        // ---- shared records ----

        /// <summary>A shared list of Server.Shared, made on first use.</summary>
        static List<object> Shared(Ctx c, string key)
        {
            object v;
            if (!c.Server.Shared.TryGetValue(key, out v)) c.Server.Shared[key] = v = new JsonArray();
            return (List<object>)v;
        }

        /// <summary>A new id for a shared record kind (clan, ask, invite, chat, friend...).</summary>
        static long NextId(Ctx c, string kind)
        {
            long id = N(c.Server.Shared, "next_" + kind, 1);
            c.Server.Shared["next_" + kind] = id + 1;
            return id;
        }

        /// <summary>The account's own record of an area kept beside the shared ones (not part of its player fields).</summary>
        static JsonObject Own(Ctx c, string area)
        {
            object all, mine;
            if (!c.Server.Shared.TryGetValue(area, out all)) c.Server.Shared[area] = all = new JsonObject();
            if (!((JsonObject)all).TryGetValue(c.Account.Pid.ToString(), out mine)) ((JsonObject)all)[c.Account.Pid.ToString()] = mine = new JsonObject();
            return (JsonObject)mine;
        }

        static IEnumerable<JsonObject> Clans(Ctx c) { return Shared(c, "clans").Cast<JsonObject>(); }

        static JsonObject FindClan(Ctx c, long id)
        {
            JsonObject clan = Clans(c).FirstOrDefault(x => N(x, "id") == id);
            if (clan == null) throw new Refused("军团不存在");
            return clan;
        }

        static JsonObject MyClan(Ctx c)
        {
            if (c["clan_id"] == 0) throw new Refused("您还没有加入军团");
            return FindClan(c, c["clan_id"]);
        }

        static Account ByPid(Ctx c, long pid)
        {
            Account a = c.Server.Accounts.FirstOrDefault(x => x.Pid == pid);
            if (a == null) throw new Refused("玩家不存在");
            return a;
        }

        static List<long> Pids(JsonObject o, string key)
        {
            object v;
            if (!o.TryGetValue(key, out v) || !(v is List<object>)) o[key] = v = new JsonArray();
            return ((List<object>)v).Select(x => Convert.ToInt64(x)).ToList();
        }

        static void SetPids(JsonObject o, string key, IEnumerable<long> pids)
        {
            JsonArray a = new JsonArray();
            foreach (long p in pids) a.Add(p);
            o[key] = a;
        }

        /// <summary>A player as the client's BasePlayerModel reads it.</summary>
        static JsonObject PlayerJson(Ctx c, Account a)
        {
            Ctx o = new Ctx(c.Server, a);
            JsonObject f = Fields(o);
            JsonObject main = MainGeneral(o);
            JsonObject p = new JsonObject {
                { "pid", a.Pid }, { "name", S(a.State, "name") }, { "level", N(a.State, "level", 1) }, { "note", S(a.State, "note") },
                { "power", N(a.State, "power") }, { "vip", N(a.State, "vip") }, { "clan_id", N(a.State, "clan_id") },
                { "gpic", S(f, "mainGeneralPicId") }, { "kind", main == null ? "N" : S(main, "kind") },
                { "evo", N(main, "evo") }, { "grow", N(main, "grow") } };
            return p;
        }

        /// <summary>Sets another account's clan fields and tells it by an onChange push (the acting account's own change goes out with its answer).</summary>
        static void SetClanOf(Ctx c, Account a, long clanId, long admin)
        {
            a.State["clan_id"] = clanId;
            a.State["ClanAdmin"] = admin;
            if (a != c.Account)
                c.Server.Push(a.Name, "onChange", new JsonObject { { "clan_id", clanId }, { "ClanAdmin", admin } });
        }

        /// <summary>Adds n to another account's red-dot count key (unread), with its onUnread push.</summary>
        static void AddUnread(Ctx c, Account a, string key, long n)
        {
            object u;
            if (!a.State.TryGetValue("unread", out u) || !(u is JsonObject)) a.State["unread"] = u = new JsonObject();
            long v = Math.Max(0, N((JsonObject)u, key) + n);
            ((JsonObject)u)[key] = v;
            if (a != c.Account)
                c.Server.Push(a.Name, "onUnread", new JsonObject { { "unread", new JsonObject { { key, v } } } });
        }

        static long ClanPower(Ctx c, JsonObject clan)
        {
            return Pids(clan, "members").Sum(p => N(ByPid(c, p).State, "power"));
        }

        /// <summary>The clans by total power, strongest first (their rank is their place here).</summary>
        static List<JsonObject> RankedClans(Ctx c)
        {
            return Clans(c).OrderByDescending(x => ClanPower(c, x)).ThenBy(x => N(x, "id")).ToList();
        }

        /// <summary>A clan as ClanModel reads it: the clan's fields and its leader's player fields (pname).</summary>
        static JsonObject ClanJson(Ctx c, JsonObject clan)
        {
            JsonObject r = PlayerJson(c, ByPid(c, N(clan, "leader")));
            r["pname"] = r["name"];
            r["id"] = N(clan, "id");
            r["name"] = S(clan, "name");
            r["desc"] = S(clan, "desc");
            r["mem_cnt"] = Pids(clan, "members").Count;
            r["max_mem"] = ClanMaxMembers;
            r["has_cnt"] = 0;
            r["not_cnt"] = 0;
            r["total"] = ClanPower(c, clan);
            r["idx"] = RankedClans(c).IndexOf(clan) + 1;
            r["add_time"] = N(clan, "add_time");
            r["is_vice"] = false;
            if (Pids(clan, "members").Contains(c.Account.Pid)) r["state"] = 2;
            else if (((List<object>)clan["asks"]).Cast<JsonObject>().Any(x => N(x, "pid") == c.Account.Pid)) r["state"] = 1;
            return r;
        }

        static JsonObject AdminClan(Ctx c, JsonObject body)
        {
            JsonObject clan = MyClan(c);
            if (body.ContainsKey("clan_id") && N(body, "clan_id") != N(clan, "id")) throw new Refused("不是本军团");
            if (c["ClanAdmin"] == 0) throw new Refused("只有团长和副团长可以操作");
            return clan;
        }

        // ---- routes ----

        /// <summary>player.clanHandler.list {key}: the clans whose name holds key, by rank.</summary>
        static object ClanList(Ctx c, JsonObject body)
        {
            string key = S(body, "key").Trim();
            JsonArray list = new JsonArray();
            foreach (JsonObject clan in RankedClans(c))
                if (key.Length == 0 || S(clan, "name").Contains(key)) list.Add(ClanJson(c, clan));
            return new JsonObject { { "list", list } };
        }

        static object ClanRank(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject clan in RankedClans(c)) list.Add(ClanJson(c, clan));
            return list;
        }

        /// <summary>player.clanHandler.create {name}: a new clan led by the player, for the cfg's clan_create cost.</summary>
        static object ClanCreate(Ctx c, JsonObject body)
        {
            string name = S(body, "name").Trim();
            int len = name.Sum(ch => ch < 128 ? 1 : 2);
            if (c["clan_id"] != 0) throw new Refused("您已经加入了军团");
            if (len < 4 || len > 12) throw new Refused("军团名称长度为2-6个汉字");
            if (Clans(c).Any(x => S(x, "name") == name)) throw new Refused("该军团名称已被使用");
            JsonObject cost = (JsonObject)((JsonObject)c.Server.Seed["cfg"])["clan_create"];
            string key = cost.ContainsKey("key") ? S(cost, "key") : S(cost, "key2");
            long cnt = N(cost, "cnt");
            if (c[key] < cnt) throw new Refused(key == "gem" ? "元宝不足" : "礼金不足");
            c[key] -= cnt;
            long id = NextId(c, "clan");
            JsonObject clan = new JsonObject {
                { "id", id }, { "name", name }, { "desc", "" }, { "leader", c.Account.Pid }, { "vices", new JsonArray() },
                { "members", new JsonArray { c.Account.Pid } }, { "asks", new JsonArray() }, { "invites", new JsonArray() }, { "add_time", c.Now } };
            Shared(c, "clans").Add(clan);
            foreach (JsonObject other in Clans(c)) DropAsksOf(other, c.Account.Pid);
            SetClanOf(c, c.Account, id, 1);
            return new JsonObject { { "clan_id", id } };
        }

        static void DropAsksOf(JsonObject clan, long pid)
        {
            List<object> asks = (List<object>)clan["asks"], invites = (List<object>)clan["invites"];
            asks.RemoveAll(x => N((JsonObject)x, "pid") == pid);
            invites.RemoveAll(x => N((JsonObject)x, "pid") == pid);
        }

        static IEnumerable<Account> Admins(Ctx c, JsonObject clan)
        {
            foreach (long p in new[] { N(clan, "leader") }.Concat(Pids(clan, "vices"))) yield return ByPid(c, p);
        }

        /// <summary>player.clanHandler.ask {clan_id}: applies to join; the leader and vices see it (clan_ask).</summary>
        static object ClanAsk(Ctx c, JsonObject body)
        {
            JsonObject clan = FindClan(c, N(body, "clan_id"));
            if (c["clan_id"] != 0) throw new Refused("您已经加入了军团");
            List<object> asks = (List<object>)clan["asks"];
            if (asks.Cast<JsonObject>().Any(x => N(x, "pid") == c.Account.Pid)) throw new Refused("已经申请过该军团");
            if (Pids(clan, "members").Count >= ClanMaxMembers) throw new Refused("该军团人数已满");
            asks.Add(new JsonObject { { "id", NextId(c, "ask") }, { "pid", c.Account.Pid }, { "desc", "申请加入军团" } });
            foreach (Account a in Admins(c, clan)) AddUnread(c, a, "clan_ask", 1);
            return null;
        }

        /// <summary>player.clanHandler.askList {clan_id}: the applications (admins only), as a list.</summary>
        static object ClanAskList(Ctx c, JsonObject body)
        {
            JsonObject clan = AdminClan(c, body);
            JsonArray list = new JsonArray();
            foreach (JsonObject ask in ((List<object>)clan["asks"]).Cast<JsonObject>())
            {
                JsonObject r = PlayerJson(c, ByPid(c, N(ask, "pid")));
                r["id"] = N(ask, "id");
                r["desc"] = S(ask, "desc");
                r["clan_id"] = N(clan, "id");
                list.Add(r);
            }
            return list;
        }

        /// <summary>askAgree / askReject {clan_id, msg_id}: the applicant joins (if still free and there is room) or is refused.</summary>
        static object ClanAnswerAsk(Ctx c, JsonObject body, bool pass)
        {
            JsonObject clan = AdminClan(c, body);
            List<object> asks = (List<object>)clan["asks"];
            JsonObject ask = asks.Cast<JsonObject>().FirstOrDefault(x => N(x, "id") == N(body, "msg_id"));
            if (ask == null) throw new Refused("申请不存在");
            Account a = ByPid(c, N(ask, "pid"));
            if (pass)
            {
                if (N(a.State, "clan_id") != 0) { asks.Remove(ask); throw new Refused("该玩家已加入其他军团"); }
                if (Pids(clan, "members").Count >= ClanMaxMembers) throw new Refused("军团人数已满");
            }
            asks.Remove(ask);
            foreach (Account admin in Admins(c, clan)) if (admin != c.Account) AddUnread(c, admin, "clan_ask", -1);
            if (!pass) return null;
            SetPids(clan, "members", Pids(clan, "members").Concat(new[] { (long)a.Pid }));
            foreach (JsonObject other in Clans(c)) DropAsksOf(other, a.Pid);
            SetClanOf(c, a, N(clan, "id"), 0);
            return null;
        }

        /// <summary>player.clanHandler.member {clan_id}: the members, leader first.</summary>
        static object ClanMembers(Ctx c, JsonObject body)
        {
            JsonObject clan = FindClan(c, body.ContainsKey("clan_id") ? N(body, "clan_id") : c["clan_id"]);
            List<long> vices = Pids(clan, "vices");
            JsonArray list = new JsonArray();
            foreach (long p in Pids(clan, "members").OrderBy(p => p == N(clan, "leader") ? 0 : vices.Contains(p) ? 1 : 2))
            {
                JsonObject r = PlayerJson(c, ByPid(c, p));
                r["is_vice"] = vices.Contains(p);
                r["friend"] = IsFriend(c, c.Account.Pid, p) ? 1 : 0;
                list.Add(r);
            }
            return new JsonObject { { "list", list } };
        }

        /// <summary>player.clanHandler.kick {clan_id, tid}: the leader kicks anyone else, a vice kicks plain members.</summary>
        static object ClanKick(Ctx c, JsonObject body)
        {
            JsonObject clan = AdminClan(c, body);
            long tid = N(body, "tid");
            if (tid == c.Account.Pid) throw new Refused("不能踢出自己");
            if (!Pids(clan, "members").Contains(tid)) throw new Refused("该玩家不在军团中");
            if (tid == N(clan, "leader") || (c["ClanAdmin"] != 1 && Pids(clan, "vices").Contains(tid))) throw new Refused("权限不足");
            RemoveMember(c, clan, tid);
            return null;
        }

        static void RemoveMember(Ctx c, JsonObject clan, long pid)
        {
            SetPids(clan, "members", Pids(clan, "members").Where(p => p != pid));
            SetPids(clan, "vices", Pids(clan, "vices").Where(p => p != pid));
            SetClanOf(c, ByPid(c, pid), 0, 0);
        }

        /// <summary>player.clanHandler.vice {clan_id, tid, type 1 appoint / 0 revoke}: the leader's choice of vices (at most 2).</summary>
        static object ClanVice(Ctx c, JsonObject body)
        {
            JsonObject clan = AdminClan(c, body);
            if (c["ClanAdmin"] != 1) throw new Refused("只有团长可以任命副团长");
            long tid = N(body, "tid");
            if (!Pids(clan, "members").Contains(tid) || tid == c.Account.Pid) throw new Refused("该玩家不在军团中");
            List<long> vices = Pids(clan, "vices");
            if (N(body, "type") == 1)
            {
                if (vices.Contains(tid)) throw new Refused("已经是副团长");
                if (vices.Count >= 2) throw new Refused("副团长人数已满");
                vices.Add(tid);
            }
            else if (!vices.Remove(tid)) throw new Refused("不是副团长");
            SetPids(clan, "vices", vices);
            SetClanOf(c, ByPid(c, tid), N(clan, "id"), vices.Contains(tid) ? 2 : 0);
            return null;
        }

        /// <summary>player.clanHandler.edit {clan_id, desc}: the clan notice.</summary>
        static object ClanEdit(Ctx c, JsonObject body)
        {
            JsonObject clan = AdminClan(c, body);
            string desc = S(body, "desc").Trim();
            if (desc.Length > 60) throw new Refused("公告太长");
            clan["desc"] = desc;
            return null;
        }

        /// <summary>player.clanHandler.quit: leaves the clan (the leader disbands it instead).</summary>
        static object ClanQuit(Ctx c, JsonObject body)
        {
            JsonObject clan = MyClan(c);
            if (N(clan, "leader") == c.Account.Pid) throw new Refused("团长不能退出军团，请解散军团");
            RemoveMember(c, clan, c.Account.Pid);
            return new JsonObject { { "clan_id", 0 } };
        }

        /// <summary>player.clanHandler.destroy {clan_id}: the leader disbands the clan; every member is free again.</summary>
        static object ClanDestroy(Ctx c, JsonObject body)
        {
            JsonObject clan = AdminClan(c, body);
            if (N(clan, "leader") != c.Account.Pid) throw new Refused("只有团长可以解散军团");
            foreach (long p in Pids(clan, "members")) SetClanOf(c, ByPid(c, p), 0, 0);
            Shared(c, "clans").Remove(clan);
            return new JsonObject { { "clan_id", 0 } };
        }

        /// <summary>player.clanHandler.invite {clan_id, tid}: invites a player without a clan (clan_invite red dot).</summary>
        static object ClanInvite(Ctx c, JsonObject body)
        {
            JsonObject clan = AdminClan(c, body);
            Account a = ByPid(c, N(body, "tid"));
            if (N(a.State, "clan_id") != 0) throw new Refused("该玩家已有军团");
            List<object> invites = (List<object>)clan["invites"];
            if (invites.Cast<JsonObject>().Any(x => N(x, "pid") == a.Pid)) throw new Refused("已经邀请过该玩家");
            invites.Add(new JsonObject { { "id", NextId(c, "invite") }, { "pid", a.Pid } });
            AddUnread(c, a, "clan_invite", 1);
            return null;
        }

        static IEnumerable<KeyValuePair<JsonObject, JsonObject>> InvitesOf(Ctx c)
        {
            foreach (JsonObject clan in Clans(c).ToList())
                foreach (JsonObject inv in ((List<object>)clan["invites"]).Cast<JsonObject>().ToList())
                    if (N(inv, "pid") == c.Account.Pid) yield return new KeyValuePair<JsonObject, JsonObject>(clan, inv);
        }

        /// <summary>player.clanHandler.inviteList: the clans that invited me (id = the invitation).</summary>
        static object ClanInviteList(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (var kv in InvitesOf(c))
            {
                JsonObject r = ClanJson(c, kv.Key);
                r["clan_id"] = r["id"];
                r["id"] = N(kv.Value, "id");
                r["red_gift"] = 0;
                list.Add(r);
            }
            return list;
        }

        /// <summary>inviteAgree / inviteReject {msg_id}: joins that clan, or drops the invitation.</summary>
        static object ClanAnswerInvite(Ctx c, JsonObject body, bool agree)
        {
            var found = InvitesOf(c).FirstOrDefault(kv => N(kv.Value, "id") == N(body, "msg_id"));
            if (found.Key == null) throw new Refused("邀请不存在");
            JsonObject clan = found.Key;
            if (agree)
            {
                if (c["clan_id"] != 0) throw new Refused("您已经加入了军团");
                if (Pids(clan, "members").Count >= ClanMaxMembers) throw new Refused("该军团人数已满");
            }
            ((List<object>)clan["invites"]).Remove(found.Value);
            AddUnread(c, c.Account, "clan_invite", agree ? -1 - InvitesOf(c).Count() : -1);
            if (!agree) return null;
            SetPids(clan, "members", Pids(clan, "members").Concat(new[] { (long)c.Account.Pid }));
            foreach (JsonObject other in Clans(c)) DropAsksOf(other, c.Account.Pid);
            SetClanOf(c, c.Account, N(clan, "id"), 0);
            return new JsonObject { { "clan_id", N(clan, "id") } };
        }

        /// <summary>player.playerHandler.search: other named players. {name} filters by name; {level:"a-b"} by
        /// level range; from "clan_invite" keeps players without a clan, ordered by order ("vip", "power"
        /// or a level range "a-b"). Friends' search also answers my request counts (invite/wait).</summary>
        static object PlayerSearch(Ctx c, JsonObject body)
        {
            string name = S(body, "name").Trim(), level = S(body, "level"), order = S(body, "order");
            bool forClan = S(body, "from") == "clan_invite";
            if (forClan && order.Contains("-")) level = order;
            IEnumerable<Account> found = c.Server.Accounts.Where(a => a != c.Account && S(a.State, "name").Length > 0);
            if (name.Length > 0) found = found.Where(a => S(a.State, "name").Contains(name));
            if (level.Contains("-"))
            {
                string[] r = level.Split('-');
                long lo, hi;
                if (long.TryParse(r[0], out lo) && long.TryParse(r[1], out hi))
                    found = found.Where(a => N(a.State, "level", 1) >= lo && N(a.State, "level", 1) <= hi);
            }
            if (forClan) found = found.Where(a => N(a.State, "clan_id") == 0);
            found = order == "vip" ? found.OrderByDescending(a => N(a.State, "vip")) : found.OrderByDescending(a => N(a.State, "power"));
            JsonArray list = new JsonArray();
            foreach (Account a in found.Take(20))
            {
                JsonObject r = PlayerJson(c, a);
                r["id"] = a.Pid;
                r["friend"] = FriendState(c, a.Pid);
                list.Add(r);
            }
            JsonObject res = new JsonObject { { "list", list } };
            if (!forClan) FriendCounts(c, res);
            return res;
        }

        // ---- clan shop ----

        /// <summary>player.playerHandler.clanExchList: the seed's clanShop, with what each player has left today.</summary>
        static object ClanExchList(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            List<object> shop = (List<object>)c.Server.Seed["clanShop"];
            for (int i = 0; i < shop.Count; i++)
            {
                JsonObject r = (JsonObject)Server.Copy(shop[i]);
                r["idx"] = i;
                r["left_cnt"] = ClanExchLeft(c, i);
                r["left_time"] = 86400 - c.Now % 86400;
                list.Add(r);
            }
            return list;
        }

        static long ClanExchLeft(Ctx c, int idx)
        {
            JsonObject item = (JsonObject)((List<object>)c.Server.Seed["clanShop"])[idx];
            if (N(item, "max_cnt") < 0) return -1;
            JsonObject done = Own(c, "clanExch");
            if (N(done, "day") != c.Now / 86400) return N(item, "max_cnt");
            return N(item, "max_cnt") - N((JsonObject)done, idx.ToString());
        }

        /// <summary>player.playerHandler.clanExch {idx}: one item of the clan shop for its contribution (clan_score).</summary>
        static object ClanExch(Ctx c, JsonObject body)
        {
            List<object> shop = (List<object>)c.Server.Seed["clanShop"];
            long idx = N(body, "idx", -1);
            if (idx < 0 || idx >= shop.Count) throw new Refused("商品不存在");
            JsonObject item = (JsonObject)shop[(int)idx];
            if (c["clan_id"] == 0) throw new Refused("您还没有加入军团");
            if (c["level"] < N(item, "plevel")) throw new Refused("等级不足");
            if (ClanExchLeft(c, (int)idx) == 0) throw new Refused("今日兑换次数已用完");
            if (c["clan_score"] < N(item, "score_cl")) throw new Refused("军团贡献不足");
            c["clan_score"] -= N(item, "score_cl");
            JsonObject done = Own(c, "clanExch");
            if (N(done, "day") != c.Now / 86400) { done.Clear(); done["day"] = c.Now / 86400; }
            done[idx.ToString()] = N(done, idx.ToString()) + 1;
            AddPrize(c, (JsonObject)item["prize"]);
            return null;
        }
    }
}
