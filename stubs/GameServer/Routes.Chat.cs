// Stand-in of the game server's chat handlers (player.clanHandler chat routes, the player lookups
// of the chat and friend screens) and friend handlers (player.friendHandler.*). Messages and
// friendships are shared, so they live in Server.Shared: "chats" [{id, type 1 clan/2 private/3 world,
// sender, tid (private), clan_id, content, add_time, flag (1 when absent), pg_id, red_val}], "friends" [{id, a (asker), b, state 0 asked /
// 1 friends}]. A message goes to the players who may read it as an onChat push {list:[ChatJSON]}.
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;

namespace GameServer
{
    static partial class Routes
    {
        const int ChatKept = 100, MaxFriends = 50;

        static readonly Dictionary<string, Func<Ctx, JsonObject, object>> ChatRoutes = new Dictionary<string, Func<Ctx, JsonObject, object>>
        {
            { "player.clanHandler.chatList", ChatList },
            { "player.clanHandler.worldSay", (c, b) => Say(c, b, 3) },
            { "player.clanHandler.chatSay", (c, b) => Say(c, b, 1) },
            { "player.clanHandler.personSay", (c, b) => Say(c, b, 2) },
            { "player.clanHandler.chatQuick", ChatQuick },
            { "player.playerHandler.getByName", GetByName },
            { "player.playerHandler.show", PlayerShow },
            { "player.friendHandler.list", FriendList },
            { "player.friendHandler.invite", FriendInvite },
            { "player.friendHandler.response", FriendResponse },
            { "player.friendHandler.del", FriendDel },
        };

        // ---- chat ----

        /// <summary>A message as ChatModel reads it: the sender's player fields and the message's.</summary>
        static JsonObject ChatJson(Ctx c, JsonObject m)
        {
            Account sender = ByPid(c, N(m, "sender"));
            JsonObject r = PlayerJson(c, sender);
            r["id"] = N(m, "id");
            r["pname"] = r["name"];
            r["content"] = S(m, "content");
            r["type"] = N(m, "type");
            r["flag"] = N(m, "flag", 1);
            r["pg_id"] = N(m, "pg_id");
            r["red_val"] = N(m, "red_val");
            r["sender"] = N(m, "sender");
            r["clan_id"] = N(m, "clan_id");
            JsonObject clan = Clans(c).FirstOrDefault(x => N(x, "id") == N(m, "clan_id"));
            r["cname"] = clan == null ? "" : S(clan, "name");
            r["add_time"] = N(m, "add_time");
            if (N(m, "type") == 2) r["tid"] = N(m, "tid");
            return r;
        }

        /// <summary>Whether the account may read the message: world to all, clan to its members, private to the two.</summary>
        static bool Reads(Account a, JsonObject m)
        {
            switch (N(m, "type"))
            {
                case 1: return N(a.State, "clan_id") != 0 && N(a.State, "clan_id") == N(m, "clan_id");
                case 2: return a.Pid == N(m, "sender") || a.Pid == N(m, "tid");
                default: return true;
            }
        }

        /// <summary>player.clanHandler.chatList {type?}: the messages I may read, newest first; type 1 clan,
        /// 2 private, else every channel. Also my recent private partners (person) and quick phrases (quick).</summary>
        static object ChatList(Ctx c, JsonObject body)
        {
            long type = N(body, "type");
            JsonArray list = new JsonArray();
            foreach (JsonObject m in Shared(c, "chats").Cast<JsonObject>().Reverse())
                if (Reads(c.Account, m) && (type == 0 || N(m, "type") == type)) list.Add(ChatJson(c, m));
            JsonArray person = new JsonArray();
            foreach (long p in Shared(c, "chats").Cast<JsonObject>().Reverse().Where(m => N(m, "type") == 2 && Reads(c.Account, m))
                .Select(m => N(m, "sender") == c.Account.Pid ? N(m, "tid") : N(m, "sender")).Distinct())
                person.Add(PlayerJson(c, ByPid(c, p)));
            JsonObject res = new JsonObject { { "list", list }, { "person", person } };
            object quick;
            res["quick"] = Own(c, "chat").TryGetValue("quick", out quick) ? Server.Copy(quick) : new JsonArray();
            return res;
        }

        /// <summary>worldSay / chatSay / personSay {note[, tid]}: keeps the message and pushes it to every connected reader.</summary>
        static object Say(Ctx c, JsonObject body, long type)
        {
            string note = S(body, "note").Trim();
            if (note.Length == 0) throw new Refused("发送聊天内容不能为空");
            if (note.Length > 100) throw new Refused("聊天内容太长");
            JsonObject m = new JsonObject { { "id", NextId(c, "chat") }, { "type", type }, { "sender", c.Account.Pid }, { "content", note }, { "add_time", c.Now } };
            if (type == 1)
            {
                if (c["clan_id"] == 0) throw new Refused("您还没有加入军团");
                m["clan_id"] = c["clan_id"];
            }
            if (type == 2)
            {
                if (!body.ContainsKey("tid")) throw new Refused("请选择私聊对象");
                Account to = ByPid(c, N(body, "tid"));
                if (to == c.Account) throw new Refused("不能和自己私聊");
                m["tid"] = to.Pid;
            }
            Post(c, m);
            return null;
        }

        /// <summary>Keeps a message (a player's, or a system row: flag 21 a clan red packet with its pg_id and red_val,
        /// 31 a fight) and pushes it to every connected reader.</summary>
        static void Post(Ctx c, JsonObject m)
        {
            List<object> chats = Shared(c, "chats");
            chats.Add(m);
            if (chats.Count > ChatKept) chats.RemoveAt(0);
            JsonObject json = ChatJson(c, m);
            foreach (Account a in c.Server.Accounts.ToList())
                if (Reads(a, m)) c.Server.Push(a.Name, "onChat", new JsonObject { { "list", new JsonArray { Server.Copy(json) } } });
        }

        /// <summary>player.clanHandler.chatQuick {quick:[str]}: my quick phrases (at most 10).</summary>
        static object ChatQuick(Ctx c, JsonObject body)
        {
            List<object> quick = body.ContainsKey("quick") ? body["quick"] as List<object> : null;
            if (quick == null) throw new Refused("快捷语格式错误");
            if (quick.Count > 10) throw new Refused("快捷语最多10条");
            JsonArray q = new JsonArray();
            foreach (object s in quick) q.Add(Convert.ToString(s));
            Own(c, "chat")["quick"] = q;
            return null;
        }

        /// <summary>player.playerHandler.getByName {name}: the players of exactly that name (a list).</summary>
        static object GetByName(Ctx c, JsonObject body)
        {
            string name = S(body, "name").Trim();
            JsonArray list = new JsonArray();
            foreach (Account a in c.Server.Accounts.Where(a => a != c.Account && name.Length > 0 && S(a.State, "name") == name))
                list.Add(PlayerJson(c, a));
            return list;
        }

        /// <summary>player.playerHandler.show {pid, type}: a player's profile, friend state and record.</summary>
        static object PlayerShow(Ctx c, JsonObject body)
        {
            Account a = ByPid(c, N(body, "pid"));
            JsonObject r = PlayerJson(c, a);
            r["friend"] = FriendState(c, a.Pid);
            r["war_win"] = 0;
            r["war_cnt"] = 0;
            r["friend_cnt"] = Friendships(c).Count(f => N(f, "state") == 1 && (N(f, "a") == a.Pid || N(f, "b") == a.Pid));
            r["max_fri"] = MaxFriends;
            return r;
        }

        // ---- friends ----

        static IEnumerable<JsonObject> Friendships(Ctx c) { return Shared(c, "friends").Cast<JsonObject>(); }

        static JsonObject Friendship(Ctx c, long a, long b)
        {
            return Friendships(c).FirstOrDefault(f => (N(f, "a") == a && N(f, "b") == b) || (N(f, "a") == b && N(f, "b") == a));
        }

        static bool IsFriend(Ctx c, long a, long b)
        {
            JsonObject f = Friendship(c, a, b);
            return f != null && N(f, "state") == 1;
        }

        /// <summary>PlayerDetailModel.FriendState: 0 not friends, 1 friends, 2 asked (either way).</summary>
        static long FriendState(Ctx c, long pid)
        {
            JsonObject f = Friendship(c, c.Account.Pid, pid);
            return f == null ? 0 : N(f, "state") == 1 ? 1 : 2;
        }

        /// <summary>The counts of my sent (invite) and received (wait) requests.</summary>
        static void FriendCounts(Ctx c, JsonObject res)
        {
            res["invite"] = Friendships(c).Count(f => N(f, "state") == 0 && N(f, "a") == c.Account.Pid);
            res["wait"] = Friendships(c).Count(f => N(f, "state") == 0 && N(f, "b") == c.Account.Pid);
        }

        /// <summary>player.friendHandler.list {type: friend | invite (sent) | wait (to me)}: rows of the other
        /// player (id = the friendship), with the request counts.</summary>
        static object FriendList(Ctx c, JsonObject body)
        {
            string type = S(body, "type");
            long me = c.Account.Pid;
            JsonArray list = new JsonArray();
            foreach (JsonObject f in Friendships(c))
            {
                bool show = type == "invite" ? N(f, "state") == 0 && N(f, "a") == me
                    : type == "wait" ? N(f, "state") == 0 && N(f, "b") == me
                    : N(f, "state") == 1 && (N(f, "a") == me || N(f, "b") == me);
                if (!show) continue;
                JsonObject r = PlayerJson(c, ByPid(c, N(f, "a") == me ? N(f, "b") : N(f, "a")));
                r["id"] = N(f, "id");
                r["friend"] = N(f, "state") == 1 ? 1 : 2;
                list.Add(r);
            }
            JsonObject res = new JsonObject { { "list", list } };
            FriendCounts(c, res);
            return res;
        }

        /// <summary>player.friendHandler.invite {fid}: asks a player to be friends (friend red dot on his side).</summary>
        static object FriendInvite(Ctx c, JsonObject body)
        {
            Account a = ByPid(c, N(body, "fid"));
            if (a == c.Account) throw new Refused("不能添加自己为好友");
            JsonObject f = Friendship(c, c.Account.Pid, a.Pid);
            if (f != null) throw new Refused(N(f, "state") == 1 ? "已经是好友了" : "已经申请过了");
            if (Friendships(c).Count(x => N(x, "state") == 1 && (N(x, "a") == c.Account.Pid || N(x, "b") == c.Account.Pid)) >= MaxFriends)
                throw new Refused("好友数量已达上限");
            Shared(c, "friends").Add(new JsonObject { { "id", NextId(c, "friend") }, { "a", c.Account.Pid }, { "b", a.Pid }, { "state", 0 } });
            AddUnread(c, a, "friend", 1);
            return null;
        }

        /// <summary>player.friendHandler.response {id, rsp accept|reject}: answers a request to me.
        /// Refusals the client tells apart: 2100 no such request, 2101 my list is full, 2102 his list is full.</summary>
        static object FriendResponse(Ctx c, JsonObject body)
        {
            JsonObject f = Friendships(c).FirstOrDefault(x => N(x, "id") == N(body, "id") && N(x, "state") == 0 && N(x, "b") == c.Account.Pid);
            if (f == null) throw new Refused("申请不存在", 2100);
            if (S(body, "rsp") == "accept")
            {
                Func<long, int> count = p => Friendships(c).Count(x => N(x, "state") == 1 && (N(x, "a") == p || N(x, "b") == p));
                if (count(c.Account.Pid) >= MaxFriends) throw new Refused("您的好友数量已达上限", 2101);
                if (count(N(f, "a")) >= MaxFriends) throw new Refused("对方的好友数量已达上限", 2102);
                f["state"] = 1;
            }
            else Shared(c, "friends").Remove(f);
            AddUnread(c, c.Account, "friend", -1);
            return null;
        }

        /// <summary>player.friendHandler.del {id}: ends a friendship or withdraws my request.</summary>
        static object FriendDel(Ctx c, JsonObject body)
        {
            long me = c.Account.Pid;
            JsonObject f = Friendships(c).FirstOrDefault(x => N(x, "id") == N(body, "id") && (N(x, "a") == me || N(x, "b") == me));
            if (f == null) throw new Refused("好友不存在");
            if (N(f, "state") == 0 && N(f, "a") != me) throw new Refused("好友不存在");
            Shared(c, "friends").Remove(f);
            if (N(f, "state") == 0) AddUnread(c, ByPid(c, N(f, "b")), "friend", -1);
            return null;
        }
    }
}
