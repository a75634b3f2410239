// Stand-in of the game's server: the accounts and their state in memory, seeded from one data file,
// with the gate (Gate.cs) and the connector (Connector.cs) on 127.0.0.1. Every action of Routes.cs
// runs under one lock, so the state is changed by one request at a time.
using System;
using System.Collections.Generic;
using System.IO;
using SimpleJson;

namespace GameServer
{
    /// <summary>One account: the name it logs in with (thuid), its session token and its state.</summary>
    class Account
    {
        public string Name;
        public string Token;
        public int Pid;
        public JsonObject State;
        internal Session Session;
    }

    /// <summary>A refused action: answered {code, err:reason}.</summary>
    class Refused : Exception
    {
        public readonly int Code;
        public Refused(string reason, int code = 500) : base(reason) { Code = code; }
    }

    public class Server
    {
        internal readonly object Sync = new object();
        internal readonly JsonObject Seed;
        /// <summary>State that several accounts share (clans, chat, friendships), by area; under Sync like the accounts.</summary>
        internal readonly JsonObject Shared = new JsonObject();
        readonly Dictionary<string, Account> byName = new Dictionary<string, Account>();
        readonly Dictionary<string, Account> byToken = new Dictionary<string, Account>();
        readonly Random random = new Random();
        int nextPid = 10001;
        Gate gate;
        Connector connector;

        public int GatePort { get; private set; }
        public int Port { get; private set; }

        /// <summary>seedFile: the data file; null means seed.json beside the program.</summary>
        public Server(string seedFile = null)
        {
            if (seedFile == null) seedFile = Path.Combine(AppContext.BaseDirectory, "seed.json");
            Seed = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(File.ReadAllText(seedFile));
        }

        /// <summary>Listens on 127.0.0.1; a port of 0 takes a free one (read GatePort/Port after).</summary>
        public void Start(int gatePort, int port)
        {
            connector = new Connector(this, port);
            Port = connector.Port;
            gate = new Gate(this, gatePort);
            GatePort = gate.Port;
        }

        public void Stop()
        {
            if (gate != null) gate.Stop();
            if (connector != null) connector.Stop();
            gate = null;
            connector = null;
        }

        /// <summary>A copy of the account's state, as JSON reads back (numbers are long); null when there is no such account.</summary>
        public JsonObject State(string account)
        {
            lock (Sync)
            {
                Account a;
                return byName.TryGetValue(account, out a) ? (JsonObject)SimpleJson.SimpleJson.DeserializeObject(SimpleJson.SimpleJson.SerializeObject(a.State)) : null;
            }
        }

        /// <summary>Changes an account's state in place under the server's lock, making the account if it is new (a test's set-up).</summary>
        public void Edit(string account, Action<JsonObject> edit)
        {
            lock (Sync)
            {
                Account a;
                edit((byName.TryGetValue(account, out a) ? a : NewAccount(account)).State);
            }
        }

        /// <summary>A copy of the state several accounts share (Shared: clans, chats, friendships), as JSON reads back.</summary>
        public JsonObject SharedState()
        {
            lock (Sync) return (JsonObject)SimpleJson.SimpleJson.DeserializeObject(SimpleJson.SimpleJson.SerializeObject(Shared));
        }

        /// <summary>Changes the shared state in place under the server's lock (a test's set-up).</summary>
        public void EditShared(Action<JsonObject> edit)
        {
            lock (Sync) edit(Shared);
        }

        /// <summary>Sends a push {route, ...body} to the account's connection, if it is connected.</summary>
        public void Push(string account, string route, JsonObject body)
        {
            Session s;
            lock (Sync)
            {
                Account a;
                if (!byName.TryGetValue(account, out a) || a.Session == null) return;
                s = a.Session;
            }
            s.Push(route, body);
        }

        /// <summary>Kicks the account's connection: {type:"kick"} then close.</summary>
        public void Kick(string account)
        {
            Session s;
            lock (Sync)
            {
                Account a;
                if (!byName.TryGetValue(account, out a) || a.Session == null) return;
                s = a.Session;
                a.Session = null;
            }
            s.Kick();
        }

        /// <summary>Drops the account's connection as a network failure does: closed without a word.</summary>
        public void Drop(string account)
        {
            Session s;
            lock (Sync)
            {
                Account a;
                if (!byName.TryGetValue(account, out a) || a.Session == null) return;
                s = a.Session;
            }
            s.Close();
        }

        // ---- gate ----

        internal JsonObject ServerInfo()
        {
            JsonObject s = (JsonObject)Copy(Seed["server"]);
            s["url"] = "http://127.0.0.1:" + GatePort + "/";
            return s;
        }

        /// <summary>game.check: the one server, under join when the token names a known account.</summary>
        internal JsonObject Check(Dictionary<string, string> query)
        {
            string token;
            query.TryGetValue("token", out token);
            bool joined;
            lock (Sync) joined = token != null && byName.ContainsKey(token);
            JsonObject res = new JsonObject();
            res["code"] = 200;
            res["join"] = joined ? new JsonArray { ServerInfo() } : new JsonArray();
            res["left"] = joined ? new JsonArray() : new JsonArray { ServerInfo() };
            string notice = Str(Seed, "notice");
            if (notice.Length > 0) res["notice"] = notice;
            return res;
        }

        /// <summary>game.login: finds the account by session token, or finds/makes it by thuid. The sign is not checked.</summary>
        internal JsonObject Login(Dictionary<string, string> form)
        {
            string token, thuid, area;
            form.TryGetValue("token", out token);
            form.TryGetValue("thuid", out thuid);
            form.TryGetValue("area_id", out area);
            JsonObject res = new JsonObject();
            if (area != null && area != Str((JsonObject)Seed["server"], "id"))
                return Error(res, 1002, "服务器不存在");
            Account a;
            bool isNew = false;
            lock (Sync)
            {
                if (!string.IsNullOrEmpty(token))
                {
                    if (!byToken.TryGetValue(token, out a)) return Error(res, 1003, "登录已失效，请重新登录");
                }
                else if (!string.IsNullOrEmpty(thuid))
                {
                    if (!byName.TryGetValue(thuid, out a))
                    {
                        a = NewAccount(thuid);
                        isNew = true;
                    }
                }
                else return Error(res, 1001, "缺少帐号");
            }
            res["code"] = 200;
            res["host"] = "127.0.0.1";
            res["port"] = Port;
            res["token"] = a.Token;
            res["isNew"] = isNew ? 1 : 0;
            return res;
        }

        static JsonObject Error(JsonObject res, int code, string error)
        {
            res["code"] = code;
            res["error"] = error;
            return res;
        }

        Account NewAccount(string name)
        {
            Account a = new Account();
            a.Name = name;
            a.Pid = nextPid++;
            a.Token = Guid.NewGuid().ToString("N");
            a.State = (JsonObject)Copy(Seed["newPlayer"]);
            a.State["pid"] = a.Pid;
            Routes.InitAccount(new Ctx(this, a));
            byName[name] = a;
            byToken[a.Token] = a;
            return a;
        }

        // ---- connector ----

        /// <summary>Answers one request of a connection: the entry binds it to the token's account,
        /// the other routes go to the table in Routes.cs. The pushes of the fields an action changed
        /// go out after its answer. A refused action has changed nothing (handlers check before they change).</summary>
        internal JsonObject Handle(Session session, string route, JsonObject body, List<Action> after)
        {
            lock (Sync)
            {
                Account a;
                if (route == "connector.entryHandler.entry")
                {
                    if (!byToken.TryGetValue(Str(body, "token"), out a)) return Fail(500, "无效的登录凭证");
                    Session old = a.Session;
                    if (old != null && old != session) after.Add(old.Kick);
                    a.Session = session;
                    session.Account = a;
                }
                else if (session.Account == null) return Fail(500, "not entered: " + route);
                a = session.Account;
                Func<Ctx, JsonObject, object> handler;
                if (!Routes.Table.TryGetValue(route, out handler)) return Fail(500, "route not served: " + route);
                Ctx ctx = new Ctx(this, a);
                JsonObject before = Routes.Fields(ctx);
                try
                {
                    JsonObject res = new JsonObject();
                    res["code"] = 200;
                    res["data"] = handler(ctx, body ?? new JsonObject());
                    if (Num(before, "gem") > ctx["gem"]) ctx["gemUsed"] += Num(before, "gem") - ctx["gem"];   // gems spent (spending rewards)
                    if (route != "connector.entryHandler.entry")
                        foreach (JsonObject push in Routes.Changes(before, Routes.Fields(ctx)))
                        {
                            JsonObject p = push;
                            after.Add(() => session.Push((string)p["route"], p));
                        }
                    return res;
                }
                catch (Refused e)
                {
                    return Fail(e.Code, e.Message);
                }
            }
        }

        internal void Closed(Session session)
        {
            lock (Sync)
            {
                if (session.Account != null && session.Account.Session == session) session.Account.Session = null;
            }
        }

        internal static JsonObject Fail(int code, string err)
        {
            JsonObject res = new JsonObject();
            res["code"] = code;
            res["err"] = err;
            return res;
        }

        internal IEnumerable<Account> Accounts { get { return byName.Values; } }
        internal int Next(int max) { return random.Next(max); }

        // ---- JSON helpers ----

        internal static object Copy(object v)
        {
            JsonObject o = v as JsonObject;
            if (o != null)
            {
                JsonObject c = new JsonObject();
                foreach (var kv in o) c[kv.Key] = Copy(kv.Value);
                return c;
            }
            List<object> l = v as List<object>;
            if (l != null)
            {
                JsonArray c = new JsonArray();
                foreach (object x in l) c.Add(Copy(x));
                return c;
            }
            return v;
        }

        internal static long Num(JsonObject o, string key, long def = 0)
        {
            object v;
            if (o == null || !o.TryGetValue(key, out v) || v == null) return def;
            return Convert.ToInt64(v, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static string Str(JsonObject o, string key)
        {
            object v;
            if (o == null || !o.TryGetValue(key, out v) || v == null) return string.Empty;
            return Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
