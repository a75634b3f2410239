// Stand-in of the game server's handlers: route -> handler(account, request body) -> answer data.
// Each action changes the account's state as its name says; a refused one throws Refused(reason),
// answered {code:500, err:reason}. A route missing from the table answers "route not served".
// After an action, the player fields that changed go to the client as pushes (onChange, onUnread,
// onUnlock), after the answer, as Player dispatches them.
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;

namespace GameServer
{
    /// <summary>One request's context: the account, its state, the seed, the time.</summary>
    class Ctx
    {
        public readonly Server Server;
        public readonly Account Account;
        public readonly JsonObject State;
        public readonly long Now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public Ctx(Server server, Account account)
        {
            Server = server;
            Account = account;
            State = account.State;
        }

        public JsonObject Seed(string key) { return (JsonObject)Server.Seed[key]; }

        public List<object> List(string key)
        {
            object v;
            if (!State.TryGetValue(key, out v) || !(v is List<object>)) State[key] = v = new JsonArray();
            return (List<object>)v;
        }

        public long this[string key]
        {
            get { return Server.Num(State, key); }
            set { State[key] = value; }
        }

        /// <summary>Takes a cost from the account, or refuses the action with nothing taken.</summary>
        public void Pay(long gold, long wood, long gem)
        {
            if (this["gold"] < gold) throw new Refused("金币不足");
            if (this["wood"] < wood) throw new Refused("木材不足");
            if (this["gem"] < gem) throw new Refused("元宝不足");
            this["gold"] -= gold;
            this["wood"] -= wood;
            this["gem"] -= gem;
        }
    }

    static partial class Routes
    {
        /// <summary>Each job area adds its routes in its own file as a static field named *Routes of the table's type.</summary>
        static Routes()
        {
            foreach (System.Reflection.FieldInfo f in typeof(Routes).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
                if (f.Name.EndsWith("Routes") && f.FieldType == Table.GetType())
                    foreach (KeyValuePair<string, Func<Ctx, JsonObject, object>> r in (Dictionary<string, Func<Ctx, JsonObject, object>>)f.GetValue(null))
                        Table[r.Key] = r.Value;
        }

        public static readonly Dictionary<string, Func<Ctx, JsonObject, object>> Table = new Dictionary<string, Func<Ctx, JsonObject, object>>
        {
            { "connector.entryHandler.entry", Entry },
            { "player.playerHandler.randName", RandName },
            { "player.playerHandler.setNickName", SetNickName },
            { "player.playerHandler.guideStep", (c, b) => { c["guideStep"] = N(b, "step"); return null; } },
            { "player.playerHandler.setNote", (c, b) => { c.State["note"] = S(b, "note"); return null; } },
            { "player.playerHandler.pushSwitch", (c, b) => { c["pushEnabled"] = N(b, "on") != 0 ? 1 : 0; return null; } },
            { "player.playerHandler.missionPrize", MissionPrize },
            { "player.msgHandler.getHomeNotify", (c, b) => Server.Copy(c.Seed("homeNotify")) },
            { "player.generalHandler.ginfo", GInfo },
            { "player.generalHandler.initGen", InitGen },
            { "player.generalHandler.list", GeneralList },
            { "player.generalHandler.team", TeamList },
            { "player.generalHandler.saveTeam", SaveTeam },
            { "player.warHandler.start", WarStart },
            { "player.buildHandler.build", Build },
            { "player.buildHandler.buildKeep", BuildKeep },
            { "player.buildHandler.upgrade", Upgrade },
            { "player.buildHandler.cancel", Cancel },
            { "player.buildHandler.finish", (c, b) => Finish(c, b, false) },
            { "player.buildHandler.finishByGem", (c, b) => Finish(c, b, true) },
            { "player.buildHandler.upgradeByGem", UpgradeByGem },
            { "player.buildHandler.reap", Reap },
            { "player.buildHandler.keep", Keep },
            { "player.buildHandler.buyFarmer", BuyFarmer },
        };

        static long N(JsonObject o, string k, long def = 0) { return Server.Num(o, k, def); }
        static string S(JsonObject o, string k) { return Server.Str(o, k); }

        /// <summary>State keys that are the server's own; the other keys are the player's data as entry.md names them.</summary>
        static readonly HashSet<string> Private = new HashSet<string> { "generals", "team", "war", "lastWid", "battle", "initGen", "mission", "foodAt", "items",
            "shopBought", "purGem", "orders", "dayPur", "weibo", "mshop", "sign", "dayMoney", "equips", "enlist", "meal", "vipDay", "mcard", "tmission", "purMoney",
            "growBought", "prizeGot", "mails", "gemUsed", "usedGot", "tenlist", "lotteryNum", "giftCodes" };

        /// <summary>A new account: its first generals (seed gids; those with a pos are the team, in order) become general records.</summary>
        public static void InitAccount(Ctx c)
        {
            JsonArray gens = new JsonArray(), team = new JsonArray();
            foreach (JsonObject f in c.List("generals"))
            {
                JsonObject g = NewGeneral(c, gens, N(f, "gid"));
                gens.Add(g);
                if (f.ContainsKey("pos")) team.Add(new JsonObject { { "id", N(g, "id") }, { "pos", N(f, "pos") } });
            }
            c.State["generals"] = gens;
            c.State["team"] = team;
            foreach (JsonObject b in c.List("builds")) b["since"] = c.Now;
            foreach (JsonObject m in c.List("mails")) m["add_time"] = c.Now;
            UpdatePower(c);
        }

        // ---- pushes ----

        /// <summary>The player fields that pushes report: the public state keys (not builds) and the derived ones.</summary>
        public static JsonObject Fields(Ctx c)
        {
            JsonObject f = new JsonObject();
            foreach (var kv in c.State) if (!Private.Contains(kv.Key) && kv.Key != "builds") f[kv.Key] = kv.Value;
            JsonObject main = MainGeneral(c);
            f["mainGeneralPicId"] = main == null ? "" : S(main, "gid");
            f["isMainGeneralMaxLevel"] = main != null && N(main, "level") >= N(main, "maxLevel", 20) ? 1 : 0;
            JsonObject mission = MissionJson(c);
            if (mission != null) f["mainMission"] = mission;
            return (JsonObject)Server.Copy(f);
        }

        /// <summary>The pushes for what changed between two Fields: onChange (new absolute values),
        /// onUnread (changed red-dot counts), onUnlock (one a newly unlocked feature).</summary>
        public static List<JsonObject> Changes(JsonObject before, JsonObject after)
        {
            List<JsonObject> pushes = new List<JsonObject>();
            JsonObject change = new JsonObject { { "route", "onChange" } };
            foreach (var kv in after)
            {
                object old;
                if (before.TryGetValue(kv.Key, out old) && Same(old, kv.Value)) continue;
                if (kv.Key == "unread")
                {
                    JsonObject oldU = old as JsonObject ?? new JsonObject(), unread = new JsonObject();
                    foreach (var u in (JsonObject)kv.Value)
                        if (!oldU.ContainsKey(u.Key) || !Same(oldU[u.Key], u.Value)) unread[u.Key] = u.Value;
                    pushes.Add(new JsonObject { { "route", "onUnread" }, { "unread", unread } });
                }
                else if (kv.Key == "unlock")
                {
                    List<object> oldL = old as List<object> ?? new List<object>();
                    foreach (object t in (List<object>)kv.Value)
                        if (!oldL.Any(o => Same(o, t))) pushes.Add(new JsonObject { { "route", "onUnlock" }, { "type", t } });
                }
                else change[kv.Key] = kv.Value;
            }
            if (change.Count > 1) pushes.Insert(0, change);
            return pushes;
        }

        static bool Same(object a, object b)
        {
            return SimpleJson.SimpleJson.SerializeObject(a) == SimpleJson.SimpleJson.SerializeObject(b);
        }

        // ---- login ----

        /// <summary>connector.entryHandler.entry: the player's data (entry.md), InReview and the cfg that ServerCfg reads.</summary>
        static object Entry(Ctx c, JsonObject body)
        {
            RefillFood(c);
            JsonObject data = new JsonObject();
            string serId = S(c.Seed("server"), "id");
            data["pid"] = c.Account.Pid;
            data["serId"] = serId;
            foreach (var kv in Fields(c)) data[kv.Key] = kv.Value;
            data["reFoodRestTime"] = c["food"] >= c["maxFood"] ? 0 : c["foodAt"] + c["foodCd"] - c.Now;
            data["pushAliasId"] = serId + "_" + c.Account.Pid;
            JsonArray builds = new JsonArray();
            foreach (JsonObject b in c.List("builds")) builds.Add(BuildJson(c, b));
            data["builds"] = builds;
            data["InReview"] = 0;
            JsonObject cfg = (JsonObject)Server.Copy(c.Server.Seed["cfg"]);
            cfg["picUrl"] = "http://127.0.0.1:" + c.Server.GatePort + "/pic/";
            data["cfg"] = cfg;
            return data;
        }

        /// <summary>Food comes back one point every foodCd seconds up to maxFood (foodAt: when the last point came).</summary>
        static void RefillFood(Ctx c)
        {
            long food = c["food"], max = c["maxFood"], cd = c["foodCd"], at = N(c.State, "foodAt", c.Now);
            if (cd > 0 && food < max)
            {
                long n = Math.Min(max - food, (c.Now - at) / cd);
                c["food"] = food + n;
                at += n * cd;
            }
            c["foodAt"] = c["food"] >= max ? c.Now : at;
        }

        // ---- player ----

        static object RandName(Ctx c, JsonObject body)
        {
            List<object> family = (List<object>)c.Seed("names")["family"], given = (List<object>)c.Seed("names")["given"];
            string name = null;
            for (int i = 0; i < 100 && (name == null || NameTaken(c, name)); i++)
                name = family[c.Server.Next(family.Count)] + "" + given[c.Server.Next(given.Count)];
            while (NameTaken(c, name)) name += c.Server.Next(10);
            return new JsonObject { { "username", name } };
        }

        static bool NameTaken(Ctx c, string name)
        {
            return c.Server.Accounts.Any(a => a != c.Account && S(a.State, "name") == name);
        }

        /// <summary>player.playerHandler.setNickName {name}: the free naming of the guide (a rename later takes a card).</summary>
        static object SetNickName(Ctx c, JsonObject body)
        {
            string name = S(body, "name").Trim();
            int len = name.Sum(ch => ch < 128 ? 1 : 2);  // as the client's Util.GetLength counts
            if (S(c.State, "name").Length > 0 && c["guideStep"] >= 200) throw new Refused("请使用改名卡改名");
            if (len < 4 || len > 20) throw new Refused("名称长度不符合要求");
            if (NameTaken(c, name)) throw new Refused("该名称已被使用");
            c.State["name"] = name;
            return null;
        }

        /// <summary>The current main mission of the seed's chain (state "mission" = its index), state 1 when done.</summary>
        static JsonObject MissionJson(Ctx c)
        {
            List<object> chain = (List<object>)c.Server.Seed["missions"];
            long i = c["mission"];
            if (i >= chain.Count) return null;
            JsonObject m = (JsonObject)Server.Copy(chain[(int)i]);
            JsonObject ext = (JsonObject)m["ext"];
            long type = N(m, "type");
            bool done = false;
            foreach (JsonObject b in c.List("builds"))
            {
                if (N(b, "kind") != N(ext, "kind") || N(b, "state") == 1) continue;
                if (type == 1 || (type == 2 && N(b, "level") >= N(ext, "level"))) done = true;
            }
            if (type == 3) done = Chapters(c).Any(ch => N(ch, "cid") == N(ext, "cid") && Stages(ch).All(s => Star(c, N(s, "id")) > 0));
            m["state"] = done ? 1 : 0;
            return m;
        }

        /// <summary>player.playerHandler.missionPrize: the prize of the done main mission; answers the next one.</summary>
        static object MissionPrize(Ctx c, JsonObject body)
        {
            JsonObject m = MissionJson(c);
            if (m == null || N(m, "state") != 1) throw new Refused("任务尚未完成");
            foreach (JsonObject p in (List<object>)m["prize"]) AddPrize(c, p);
            c["mission"] += 1;
            return new JsonObject { { "mainMission", MissionJson(c) } };
        }

        /// <summary>Gives one prize item {key|type, cnt|num}: a player field, else a count in the bag (items).</summary>
        static void AddPrize(Ctx c, JsonObject p)
        {
            string key = p.ContainsKey("key") ? S(p, "key") : S(p, "type");
            long cnt = p.ContainsKey("cnt") ? N(p, "cnt") : N(p, "num");
            switch (key)
            {
                case "stock": key = "wood"; break;
                case "wuhunN": key = "greenSoulCount"; break;
                case "wuhunR": key = "blueSoulCount"; break;
                case "wuhunS": key = "purpleSoulCount"; break;
            }
            if (new[] { "gold", "wood", "gem", "gem_blue", "gem_zi", "food", "fp", "exp", "clan_score", "greenSoulCount", "blueSoulCount", "purpleSoulCount" }.Contains(key))
                c[key] += cnt;
            else
            {
                object items;
                if (!c.State.TryGetValue("items", out items)) c.State["items"] = items = new JsonObject();
                ((JsonObject)items)[key] = N((JsonObject)items, key) + cnt;
            }
            if (key == "exp") RaiseLevel(c);
        }

        /// <summary>Raises the level while exp reaches the level's nEXp (the seed's levels, as the client's UserLevel
        /// holds them; the last is the highest). Each new level's plots (space: plot locations) join the builds
        /// empty, and its mapId and teamSize apply; the new plots go out as "spaces" beside the level in the
        /// onChange push, as Player.OnLevelChanged reads them.</summary>
        static void RaiseLevel(Ctx c)
        {
            List<object> levels = (List<object>)c.Server.Seed["levels"];
            JsonArray spaces = new JsonArray();
            while (c["level"] < levels.Count && c["exp"] >= N((JsonObject)levels[(int)c["level"] - 1], "nEXp"))
            {
                JsonObject lv = (JsonObject)levels[(int)c["level"]];
                c["level"] += 1;
                foreach (object at in (List<object>)lv["space"])
                {
                    JsonObject plot = new JsonObject { { "id", c.List("builds").Cast<JsonObject>().Max(b => N(b, "id")) + 1 }, { "kind", 0 },
                        { "level", 1 }, { "location", Convert.ToInt64(at) }, { "state", 0 } };
                    c.List("builds").Add(plot);
                    spaces.Add(BuildJson(c, plot));
                }
                c.State["mapId"] = S(lv, "mapId");
                if (lv.ContainsKey("teamSize")) c["teamSize"] = N(lv, "teamSize");
            }
            if (spaces.Count > 0) c.State["spaces"] = spaces;
        }

        // ---- generals ----

        /// <summary>A general record: the seed's definition of gid with a new id.</summary>
        static JsonObject NewGeneral(Ctx c, List<object> gens, long gid)
        {
            long id = 1;
            foreach (JsonObject o in gens) id = Math.Max(id, N(o, "id") + 1);
            JsonObject r = new JsonObject { { "id", id } };
            foreach (var kv in GeneralDef(c, gid)) r[kv.Key] = kv.Value;
            return r;
        }

        /// <summary>The seed's definition of a general (GenJSON at level 1).</summary>
        static JsonObject GeneralDef(Ctx c, long gid)
        {
            object d;
            if (!c.Seed("generals").TryGetValue(gid.ToString(), out d)) throw new Refused("武将不存在");
            JsonObject g = new JsonObject { { "gid", gid } };
            foreach (var kv in (JsonObject)Server.Copy(d)) g[kv.Key] = kv.Value;
            if (!g.ContainsKey("pic")) g["pic"] = gid + "_0";
            if (!g.ContainsKey("level")) g["level"] = 1;
            if (!g.ContainsKey("exp")) g["exp"] = 0;
            if (!g.ContainsKey("evo")) g["evo"] = 0;
            return g;
        }

        static JsonObject FindGeneral(Ctx c, long id)
        {
            foreach (JsonObject g in c.List("generals")) if (N(g, "id") == id) return g;
            throw new Refused("武将不存在");
        }

        /// <summary>A general as the client reads it: the record, with its formation position when in the team.</summary>
        static JsonObject GeneralJson(Ctx c, JsonObject g)
        {
            JsonObject r = (JsonObject)Server.Copy(g);
            foreach (JsonObject t in c.List("team")) if (N(t, "id") == N(g, "id")) r["pos"] = N(t, "pos");
            GeneralExtra(c, g, r);
            return r;
        }

        /// <summary>The avatar: the general in the first team slot.</summary>
        static JsonObject MainGeneral(Ctx c)
        {
            List<object> team = c.List("team");
            if (team.Count == 0) return null;
            long id = N((JsonObject)team[0], "id");
            return c.List("generals").Cast<JsonObject>().FirstOrDefault(g => N(g, "id") == id);
        }

        /// <summary>Power: the team's attack + hp + known (at their level and rank) and their equipment's.</summary>
        static void UpdatePower(Ctx c)
        {
            long power = 0;
            foreach (JsonObject t in c.List("team")) { JsonObject g = GeneralJson(c, FindGeneral(c, N(t, "id"))), add = (JsonObject)g["equipAdd"]; power += N(g, "attack") + N(g, "hp") + N(g, "known") + N(add, "atk") + N(add, "hp") + N(add, "bra"); }
            c["power"] = power;
        }

        /// <summary>player.generalHandler.ginfo {gid:"a,b,c"}: the definitions of those generals, in that order.</summary>
        static object GInfo(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (string id in S(body, "gid").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                list.Add(GeneralDef(c, long.Parse(id.Trim())));
            return list;
        }

        /// <summary>player.generalHandler.initGen {gid}: the guide's one free general, one of the seed's guideGenerals.</summary>
        static object InitGen(Ctx c, JsonObject body)
        {
            long gid = N(body, "gid");
            if (c["initGen"] > 0) throw new Refused("已经选择过武将");
            if (!((List<object>)c.Server.Seed["guideGenerals"]).Any(x => Convert.ToInt64(x) == gid)) throw new Refused("不能选择该武将");
            List<object> gens = c.List("generals");
            JsonObject g = NewGeneral(c, gens, gid);
            gens.Add(g);
            c["initGen"] = gid;
            return GeneralJson(c, g);
        }

        static object GeneralList(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject g in c.List("generals")) list.Add(GeneralJson(c, g));
            return new JsonObject { { "list", list } };
        }

        /// <summary>player.generalHandler.team: the team in slot order.</summary>
        static object TeamList(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject t in c.List("team")) list.Add(GeneralJson(c, FindGeneral(c, N(t, "id"))));
            return new JsonObject { { "list", list } };
        }

        /// <summary>player.generalHandler.saveTeam {gid:"id1,id2"}: the new team in slot order; members
        /// keep their formation position (0..8), a new one takes the lowest free. Answers {id: pos}.</summary>
        static object SaveTeam(Ctx c, JsonObject body)
        {
            List<long> ids = S(body, "gid").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => long.Parse(x.Trim())).ToList();
            if (ids.Count == 0) throw new Refused("至少需要一名武将上阵");
            if (ids.Count > c["teamSize"]) throw new Refused("上阵武将数量超出上限");
            if (ids.Distinct().Count() != ids.Count) throw new Refused("武将重复上阵");
            JsonObject old = new JsonObject();
            foreach (JsonObject t in c.List("team")) old[N(t, "id").ToString()] = N(t, "pos");
            List<long> free = Enumerable.Range(0, 9).Select(x => (long)x).Where(p => !ids.Any(id => old.ContainsKey(id.ToString()) && N(old, id.ToString()) == p)).ToList();
            JsonArray team = new JsonArray();
            JsonObject answer = new JsonObject();
            foreach (long id in ids)
            {
                FindGeneral(c, id);
                long pos;
                if (old.ContainsKey(id.ToString())) pos = N(old, id.ToString());
                else { pos = free[0]; free.RemoveAt(0); }
                team.Add(new JsonObject { { "id", id }, { "pos", pos } });
                answer[id.ToString()] = pos;
            }
            c.State["team"] = team;
            UpdatePower(c);
            return answer;
        }

        // ---- war ----

        /// <summary>player.warHandler.start {fbid}: a dungeon stage answers its battle (Routes.Battle.cs); the guide's
        /// scripted battles open a war and get its id (wid).</summary>
        static object WarStart(Ctx c, JsonObject body)
        {
            long fbid = N(body, "fbid");
            if (fbid <= 0) throw new Refused("关卡不存在");
            JsonObject chapter, stage = FindStage(c, fbid, out chapter);
            if (stage != null) return FbStart(c, stage);
            c["lastWid"] += 1;
            c.State["war"] = new JsonObject { { "wid", c["lastWid"] }, { "fbid", fbid }, { "start", c.Now } };
            return new JsonObject { { "wid", c["lastWid"] }, { "fbid", fbid } };
        }

        // ---- buildings ----
        // A building record in the state: {id, kind, level, location, state 0 normal/1 building/2
        // upgrading, end (unix seconds, while building or upgrading), since (production start),
        // fromKeep (1 while a stored building is being put back)}.
        // An empty plot is kind 0. Costs and times of a level L are the seed's base values times L.

        static JsonObject Def(Ctx c, long kind)
        {
            object d;
            if (!c.Seed("buildings").TryGetValue(kind.ToString(), out d)) throw new Refused("不能建造该建筑");
            return (JsonObject)d;
        }

        static JsonObject Prop(Ctx c, long kind)
        {
            object p;
            return Def(c, kind).TryGetValue("property", out p) ? p as JsonObject : null;
        }

        static JsonObject FindBuild(Ctx c, JsonObject body)
        {
            long bid = N(body, "bid");
            foreach (JsonObject b in c.List("builds")) if (N(b, "id") == bid) return b;
            throw new Refused("建筑不存在");
        }

        static JsonObject Normal(Ctx c, JsonObject body)
        {
            JsonObject b = FindBuild(c, body);
            if (N(b, "kind") == 0) throw new Refused("建筑不存在");
            if (N(b, "state") != 0) throw new Refused("建筑正在建造或升级中");
            return b;
        }

        static void NeedFarmer(Ctx c)
        {
            int busy = c.List("builds").Cast<JsonObject>().Count(b => N(b, "state") != 0);
            if (busy >= c["farmer"]) throw new Refused("农民不足");
        }

        /// <summary>Production of a gold/wood building so far: speed per hour, up to its store, both times the level.</summary>
        static long Producted(Ctx c, JsonObject b)
        {
            if (N(b, "kind") == 0 || N(b, "state") == 1) return 0;
            JsonObject prop = Prop(c, N(b, "kind"));
            long max = Math.Max(N(prop, "max_gold"), N(prop, "max_wood")) * N(b, "level");
            long speed = N(prop, "product_speed") * N(b, "level");
            return Math.Min(max, speed * Math.Max(0, c.Now - N(b, "since", c.Now)) / 3600);
        }

        /// <summary>A building as Building reads it (its JSON constructor, build, setUpgrading, setFinish).</summary>
        static JsonObject BuildJson(Ctx c, JsonObject b)
        {
            long kind = N(b, "kind"), level = N(b, "level"), state = N(b, "state");
            JsonObject r = new JsonObject();
            foreach (string k in new[] { "id", "kind", "level", "location", "state" }) r[k] = N(b, k);
            if (state != 0) r["rest_time"] = Math.Max(0, N(b, "end") - c.Now);
            if (kind == 0) return r;
            JsonObject d = Def(c, kind), prop = Prop(c, kind);
            if (kind == 99) r["expireTime"] = Math.Max(0, N(b, "expire") - c.Now);
            r["pic"] = 1 + (level - 1) / 10;
            r["offset"] = N(d, "offset");
            r["time"] = N(d, "time") * level;
            if (level < N(d, "max_level"))
                r["next"] = new JsonObject {
                    { "pic", 1 + level / 10 }, { "gold", N(d, "gold") * (level + 1) }, { "wood", N(d, "wood") * (level + 1) },
                    { "gem", GemForTime(N(d, "time") * (level + 1)) }, { "time", N(d, "time") * (level + 1) } };
            if (N(prop, "max_gold") > 0 || N(prop, "max_wood") > 0) r["producted"] = Producted(c, b);
            return r;
        }

        /// <summary>Gems for a time, as the client prices it (FastUpgrade): (floor(seconds/1800)+1)*10.</summary>
        static long GemForTime(long seconds) { return seconds <= 0 ? 0 : (seconds / 1800 + 1) * 10; }

        /// <summary>player.buildHandler.build {bid, kind}: builds kind on the empty plot bid, for its cost.
        /// The level's building list (seed levels, a kind repeated n times = n allowed) limits the count.</summary>
        static object Build(Ctx c, JsonObject body)
        {
            JsonObject plot = FindBuild(c, body);
            long kind = N(body, "kind");
            if (N(plot, "kind") != 0) throw new Refused("这里已有建筑");
            JsonObject d = Def(c, kind);
            List<object> levels = (List<object>)c.Server.Seed["levels"];
            JsonObject lv = (JsonObject)levels[(int)Math.Min(levels.Count, Math.Max(1, c["level"])) - 1];
            int allowed = ((List<object>)lv["buildings"]).Count(k => Convert.ToInt64(k) == kind);
            if (allowed == 0) throw new Refused("等级不足，不能建造该建筑");
            int count = c.List("builds").Cast<JsonObject>().Count(b => N(b, "kind") == kind);
            count += c.List("keep_build").Cast<JsonObject>().Count(b => N(b, "kind") == kind);
            if (count >= allowed) throw new Refused("该建筑已达到数量上限");
            NeedFarmer(c);
            c.Pay(N(d, "gold"), N(d, "wood"), 0);
            plot["kind"] = kind;
            plot["level"] = 1;
            plot["state"] = 1;
            plot["end"] = c.Now + N(d, "time");
            return BuildJson(c, plot);
        }

        /// <summary>player.buildHandler.buildKeep {bid, idx}: puts stored building idx back on the empty plot bid.</summary>
        static object BuildKeep(Ctx c, JsonObject body)
        {
            JsonObject plot = FindBuild(c, body);
            if (N(plot, "kind") != 0) throw new Refused("这里已有建筑");
            List<object> keep = c.List("keep_build");
            long idx = N(body, "idx");
            if (idx < 0 || idx >= keep.Count) throw new Refused("仓库中没有该建筑");
            NeedFarmer(c);
            JsonObject k = (JsonObject)keep[(int)idx];
            keep.RemoveAt((int)idx);
            plot["kind"] = N(k, "kind");
            plot["level"] = N(k, "level", 1);
            plot["state"] = 1;
            plot["end"] = c.Now + N(k, "time");
            plot["fromKeep"] = 1;
            return BuildJson(c, plot);
        }

        /// <summary>player.buildHandler.keep {bid}: stores a building (not the main city); its plot becomes empty.</summary>
        static object Keep(Ctx c, JsonObject body)
        {
            JsonObject b = Normal(c, body);
            if (N(b, "kind") == 1) throw new Refused("主城不能移除");
            JsonObject json = BuildJson(c, b);
            c.List("keep_build").Add(new JsonObject { { "kind", N(b, "kind") }, { "level", N(b, "level") }, { "pic", N(json, "pic") }, { "time", N(json, "time") } });
            b["kind"] = 0;
            b["level"] = 1;
            b.Remove("since");
            return new JsonObject { { "keep_build", Server.Copy(c.List("keep_build")) } };
        }

        /// <summary>player.buildHandler.upgrade {bid}: starts the next level, for its cost (not above the main city's level).</summary>
        static object Upgrade(Ctx c, JsonObject body)
        {
            JsonObject b = NextLevel(c, body);
            long level = N(b, "level");
            JsonObject d = Def(c, N(b, "kind"));
            NeedFarmer(c);
            c.Pay(N(d, "gold") * (level + 1), N(d, "wood") * (level + 1), 0);
            b["state"] = 2;
            b["end"] = c.Now + N(d, "time") * (level + 1);
            return BuildJson(c, b);
        }

        /// <summary>player.buildHandler.upgradeByGem {bid}: the next level at once, for its cost and the gems of its time.</summary>
        static object UpgradeByGem(Ctx c, JsonObject body)
        {
            JsonObject b = NextLevel(c, body);
            long level = N(b, "level");
            JsonObject d = Def(c, N(b, "kind"));
            c.Pay(N(d, "gold") * (level + 1), N(d, "wood") * (level + 1), GemForTime(N(d, "time") * (level + 1)));
            b["level"] = level + 1;
            return BuildJson(c, b);
        }

        static JsonObject NextLevel(Ctx c, JsonObject body)
        {
            JsonObject b = Normal(c, body);
            long kind = N(b, "kind"), level = N(b, "level");
            if (level >= N(Def(c, kind), "max_level")) throw new Refused("已达到最高等级");
            JsonObject home = c.List("builds").Cast<JsonObject>().FirstOrDefault(x => N(x, "kind") == 1);
            if (kind != 1 && home != null && level + 1 > N(home, "level")) throw new Refused("请先升级主城");
            return b;
        }

        /// <summary>player.buildHandler.finish / finishByGem {bid}: completes a build or upgrade that
        /// has run its time, or at once for the gems of the time left.</summary>
        static object Finish(Ctx c, JsonObject body, bool byGem)
        {
            JsonObject b = FindBuild(c, body);
            long state = N(b, "state"), rest = N(b, "end") - c.Now;
            if (state == 0) throw new Refused("没有需要完成的建筑");
            if (!byGem && rest > 0) throw new Refused("建造尚未完成");
            if (byGem) c.Pay(0, 0, GemForTime(rest));
            if (state == 1) b["since"] = c.Now;
            else b["level"] = N(b, "level") + 1;
            b["state"] = 0;
            b.Remove("end");
            b.Remove("fromKeep");
            return BuildJson(c, b);
        }

        /// <summary>player.buildHandler.cancel {bid}: stops a running build (the plot is empty again) or
        /// upgrade (the level stays), and gives its gold and wood back.</summary>
        static object Cancel(Ctx c, JsonObject body)
        {
            JsonObject b = FindBuild(c, body);
            long state = N(b, "state"), level = N(b, "level");
            if (state == 0) throw new Refused("建筑没有在建造或升级");
            JsonObject d = Def(c, N(b, "kind"));
            if (N(b, "fromKeep") > 0)
                c.List("keep_build").Add(new JsonObject { { "kind", N(b, "kind") }, { "level", level }, { "pic", 1 + (level - 1) / 10 }, { "time", N(d, "time") * level } });
            else
            {
                long times = state == 1 ? 1 : level + 1;
                c["gold"] += N(d, "gold") * times;
                c["wood"] += N(d, "wood") * times;
            }
            if (state == 1) { b["kind"] = 0; b["level"] = 1; }
            b["state"] = 0;
            b.Remove("end");
            b.Remove("fromKeep");
            return null;
        }

        /// <summary>player.buildHandler.reap {bid}: collects a shop's gold or a sawmill's wood made so far.</summary>
        static object Reap(Ctx c, JsonObject body)
        {
            JsonObject b = FindBuild(c, body);
            JsonObject prop = N(b, "kind") == 0 ? null : Prop(c, N(b, "kind"));
            string res = N(prop, "max_gold") > 0 ? "gold" : N(prop, "max_wood") > 0 ? "wood" : null;
            if (res == null) throw new Refused("该建筑没有产出");
            long n = Producted(c, b);
            c[res] += n;
            b["since"] = c.Now;
            return new JsonObject { { res, n } };
        }

        /// <summary>player.buildHandler.buyFarmer: one more farmer (at most 5) for the seed's gem price of the current count.</summary>
        static object BuyFarmer(Ctx c, JsonObject body)
        {
            List<object> prices = (List<object>)c.Server.Seed["farmerPrice"];
            if (c["farmer"] >= prices.Count) throw new Refused("农民数量已达上限");
            c.Pay(0, 0, Convert.ToInt64(prices[(int)c["farmer"]]));
            c["farmer"] += 1;
            return new JsonObject { { "farmer", c["farmer"] } };
        }
    }
}
