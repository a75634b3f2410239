// Stand-in of the game server's war handlers: dungeon chapters and stages (warHandler), activity
// stages (wzHandler) and the arena (arena2Handler, exchange). The battle itself runs on the client;
// start answers its setup from the seed's stage (enemies, stars, drops) and end takes the outcome
// (stars, kills, drops) into the account. The account's progress lives in state "battle":
// {fb:{stageId:{star, star_get}}, story:[ids seen], prize:[cids claimed]}.
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;

namespace GameServer
{
    static partial class Routes
    {
        static readonly Dictionary<string, Func<Ctx, JsonObject, object>> BattleRoutes = new Dictionary<string, Func<Ctx, JsonObject, object>>
        {
            { "player.warHandler.fbList", FbList },
            { "player.warHandler.fbInfo", FbInfo },
            { "player.warHandler.showedStory", ShowedStory },
            { "player.warHandler.fbStory", FbStory },
            { "player.warHandler.end", WarEnd },
            { "player.warHandler.continue", WarContinue },
            { "player.warHandler.sweep", Sweep },
            { "player.warHandler.fbPrize", FbPrize },
            { "player.wzHandler.list", WzList },
            { "player.wzHandler.start", WzStart },
            { "player.wzHandler.end", WarEnd },
            { "player.arena2Handler.random", ArenaRandom },
            { "player.arena2Handler.start", ArenaStart },
            { "player.arena2Handler.end", ArenaEnd },
            { "player.arena2Handler.my", ArenaMy },
            { "player.arena2Handler.rank", ArenaRank },
            { "player.playerHandler.exchangeList", ExchangeList },
            { "player.playerHandler.exchange", Exchange },
        };

        static JsonObject Progress(Ctx c, string key)
        {
            object b;
            if (!c.State.TryGetValue("battle", out b) || !(b is JsonObject)) c.State["battle"] = b = new JsonObject();
            object v;
            if (!((JsonObject)b).TryGetValue(key, out v) || !(v is JsonObject)) ((JsonObject)b)[key] = v = new JsonObject();
            return (JsonObject)v;
        }

        static List<JsonObject> Chapters(Ctx c) { return ((List<object>)c.Server.Seed["fb"]).Cast<JsonObject>().ToList(); }

        static List<JsonObject> Stages(JsonObject chapter) { return ((List<object>)chapter["stages"]).Cast<JsonObject>().ToList(); }

        static long Star(Ctx c, long id) { return N(Progress(c, "fb"), id.ToString()) ; }

        /// <summary>A stage is open when it is the first, or the stage before it has a star.</summary>
        static bool Open(Ctx c, JsonObject stage)
        {
            List<JsonObject> all = Chapters(c).SelectMany(Stages).ToList();
            int i = all.IndexOf(stage);
            return i == 0 || (i > 0 && Star(c, N(all[i - 1], "id")) > 0);
        }

        static JsonObject FindStage(Ctx c, long id, out JsonObject chapter)
        {
            foreach (JsonObject ch in Chapters(c))
                foreach (JsonObject s in Stages(ch))
                    if (N(s, "id") == id) { chapter = ch; return s; }
            chapter = null;
            return null;
        }

        /// <summary>player.warHandler.fbList: the chapters whose first stage is open.</summary>
        static object FbList(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject ch in Chapters(c))
            {
                List<JsonObject> st = Stages(ch);
                if (!Open(c, st[0])) break;
                list.Add(new JsonObject { { "cid", N(ch, "cid") }, { "name", S(ch, "name") }, { "clear", st.All(s => Star(c, N(s, "id")) > 0) ? 1 : 0 } });
            }
            return list;
        }

        static bool Seen(Ctx c, long story) { return Progress(c, "story").ContainsKey(story.ToString()); }

        /// <summary>player.warHandler.fbInfo {cid}: the chapter's open stages, stars and star chest.</summary>
        static object FbInfo(Ctx c, JsonObject body)
        {
            JsonObject ch = Chapters(c).FirstOrDefault(x => N(x, "cid") == N(body, "cid"));
            if (ch == null || !Open(c, Stages(ch)[0])) throw new Refused("章节未开启");
            List<JsonObject> st = Stages(ch);
            JsonArray list = new JsonArray();
            long cur = 0;
            foreach (JsonObject s in st)
            {
                if (!Open(c, s)) break;
                JsonObject p = Progress(c, "fb");
                long star = Star(c, N(s, "id"));
                cur += star;
                JsonObject r = new JsonObject();
                foreach (string k in new[] { "id", "name", "food", "win", "win_star", "stat", "drop", "main" })
                    if (s.ContainsKey(k)) r[k] = Server.Copy(s[k]);
                r["star"] = star;
                object got;
                if (Progress(c, "starGet").TryGetValue(N(s, "id").ToString(), out got)) r["star_get"] = got;
                list.Add(r);
            }
            long max = st.Count * 3;
            return new JsonObject {
                { "cid", N(ch, "cid") }, { "bgId", S(ch, "bgId") },
                { "start", N(ch, "start") }, { "showedS", Seen(c, N(ch, "start")) ? 1 : 0 },
                { "end", N(ch, "end") }, { "showedE", Seen(c, N(ch, "end")) ? 1 : 0 },
                { "endId", N(st[st.Count - 1], "id") }, { "maxStar", max }, { "curStar", cur },
                { "prize_state", Progress(c, "prize").ContainsKey(N(ch, "cid").ToString()) ? 2 : cur >= max ? 1 : 0 },
                { "prize", Server.Copy(ch["prize"]) }, { "list", list } };
        }

        /// <summary>player.warHandler.showedStory {fbid, type 1 intro / 2 end}: the chapter's story counts as seen.</summary>
        static object ShowedStory(Ctx c, JsonObject body)
        {
            JsonObject ch;
            if (FindStage(c, N(body, "fbid"), out ch) == null) throw new Refused("关卡不存在");
            Progress(c, "story")[N(ch, N(body, "type") == 2 ? "end" : "start").ToString()] = 1;
            return null;
        }

        /// <summary>player.warHandler.fbStory {sid}: the story's lines {name, text, pic?}.</summary>
        static object FbStory(Ctx c, JsonObject body)
        {
            object lines;
            if (!c.Seed("stories").TryGetValue(N(body, "sid").ToString(), out lines)) throw new Refused("剧情不存在");
            return new JsonObject { { "list", Server.Copy(lines) } };
        }

        /// <summary>A battle's setup as BattleFightData reads it: the team, one node of the stage's enemies, stars and drops.</summary>
        static JsonObject BattleJson(Ctx c, JsonObject stage, long wid)
        {
            JsonArray appear = new JsonArray(), general = new JsonArray(), team = new JsonArray(), drops = new JsonArray();
            int n = 0;
            foreach (JsonObject e in (List<object>)stage["enemies"])
            {
                JsonObject a = (JsonObject)Server.Copy(e);
                a["appearNumber"] = ++n;
                a["appear"] = 9;
                appear.Add(a);
            }
            for (int i = 0; i < 9; i++) general.Add(new JsonObject { { "x", (i % 3 - 1) * 1.5 }, { "z", -5 - i / 3 } });
            foreach (JsonObject t in c.List("team")) team.Add(Fighter(GeneralJson(c, FindGeneral(c, N(t, "id")))));
            foreach (JsonObject d in (List<object>)stage["drop"])
            {
                JsonObject b = (JsonObject)Server.Copy(d);
                b["type"] = S(d, "key");
                drops.Add(b);
            }
            return new JsonObject {
                { "wid", wid }, { "fbid", N(stage, "id") }, { "time", N(stage, "time", 180) }, { "map", 1 },
                { "win_star", Server.Copy(stage["win_star"]) }, { "team", team }, { "drop_bak", drops }, { "drop_per", N(stage, "drop_per") },
                { "node", new JsonArray { new JsonObject { { "appear", appear }, { "win", 3 }, { "condition", S(stage, "win") },
                    { "general", general }, { "camera", new JsonObject { { "x", 0 }, { "y", 12 }, { "z", -14 } } } } } } };
        }

        /// <summary>A general as the battle moves it: real_spd, the field's pace, from the listed speed (50 = 1).</summary>
        static JsonObject Fighter(JsonObject g)
        {
            g["real_spd"] = N(g, "speed", 50) / 50.0;
            return g;
        }

        static long NewWar(Ctx c, string kind, long id, long extra = 0)
        {
            c["lastWid"] += 1;
            c.State["war"] = new JsonObject { { "wid", c["lastWid"] }, { "kind", kind }, { "fbid", id }, { "extra", extra }, { "start", c.Now } };
            return c["lastWid"];
        }

        /// <summary>player.warHandler.start {fbid, ext} of a dungeon stage (WarStart): its battle, for its food.</summary>
        static object FbStart(Ctx c, JsonObject stage)
        {
            if (!Open(c, stage)) throw new Refused("关卡未开启");
            RefillFood(c);
            if (c["food"] < N(stage, "food")) throw new Refused("粮草不足");
            c["food"] -= N(stage, "food");
            return BattleJson(c, stage, NewWar(c, "fb", N(stage, "id")));
        }

        static JsonObject CurrentWar(Ctx c, JsonObject body)
        {
            JsonObject war = c.State.ContainsKey("war") ? c.State["war"] as JsonObject : null;
            if (war == null || N(war, "wid") != N(body, "wid")) throw new Refused("战斗不存在");
            return war;
        }

        /// <summary>The gold and exp of the killed enemies (appearNumber csv), to the player and each team general.</summary>
        static long[] Loot(Ctx c, JsonObject stage, IEnumerable<long> killed)
        {
            List<object> enemies = (List<object>)stage["enemies"];
            long gold = 0, exp = 0;
            foreach (long k in killed)
                if (k >= 1 && k <= enemies.Count) { gold += N((JsonObject)enemies[(int)k - 1], "money"); exp += N((JsonObject)enemies[(int)k - 1], "exp"); }
            c["gold"] += gold;
            c["exp"] += exp;
            RaiseLevel(c);
            foreach (JsonObject t in c.List("team")) AddExp(c, FindGeneral(c, N(t, "id")), exp);
            return new[] { gold, exp };
        }

        static IEnumerable<long> Csv(JsonObject body, string key)
        {
            return S(body, key).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => long.Parse(x.Trim()));
        }

        /// <summary>player.warHandler.end {wid, win, kill, clean_time, star, star_get, drop}: a won stage
        /// keeps its best stars, gives the killed enemies' gold and exp and the drops got (drop_bak indexes).</summary>
        static object WarEnd(Ctx c, JsonObject body)
        {
            JsonObject war = CurrentWar(c, body);
            c.State.Remove("war");
            JsonObject ch = null, stage = S(war, "kind") == "fb" ? FindStage(c, N(war, "fbid"), out ch) : S(war, "kind") == "wz" ? WzStage(c, N(war, "extra"), N(war, "fbid"), out ch) : null;
            if (S(war, "kind") == "arena") return ArenaResult(c, war, N(body, "win") == 1);
            if (stage == null || N(body, "win") != 1) return null;
            if (S(war, "kind") == "wz") return WzLoot(c, ch, stage, Csv(body, "kill"));
            string id = N(stage, "id").ToString();
            if (Star(c, N(stage, "id")) == 0) UnlockAt(c, Chapters(c).SelectMany(Stages).ToList().IndexOf(stage) + 1);
            long star = Math.Min(3, Math.Max(1, N(body, "star")));
            if (star >= Star(c, N(stage, "id")))
            {
                Progress(c, "fb")[id] = star;
                Progress(c, "starGet")[id] = S(body, "star_get");
            }
            long[] loot = Loot(c, stage, Csv(body, "kill"));
            List<object> drop = (List<object>)stage["drop"];
            foreach (long i in Csv(body, "drop").Distinct())
                if (i >= 0 && i < drop.Count) AddPrize(c, (JsonObject)drop[(int)i]);
            return new JsonObject { { "gold", loot[0] }, { "exp", loot[1] } };
        }

        /// <summary>The features that the n-th stage (1-based) opens when first cleared (Defines.LockClickedTips);
        /// the changed "unlock" list goes out as the onUnlock push.</summary>
        static readonly Dictionary<int, string> StageUnlocks = new Dictionary<int, string> {
            { 7, "GeneralMerge" }, { 15, "Acitvity_Normal" }, { 29, "Fight_PvP" }, { 35, "Activity_Resource" }, { 47, "Activity_Exp" }, { 61, "Activity_Merge_Material" } };

        static void UnlockAt(Ctx c, int n)
        {
            string type;
            if (StageUnlocks.TryGetValue(n, out type) && !c.List("unlock").Any(u => Convert.ToString(u) == type)) c.List("unlock").Add(type);
        }

        /// <summary>player.warHandler.continue: revives a lost battle for 50 gems.</summary>
        static object WarContinue(Ctx c, JsonObject body)
        {
            JsonObject war = c.State.ContainsKey("war") ? c.State["war"] as JsonObject : null;
            if (war == null) throw new Refused("战斗不存在");
            c.Pay(0, 0, 50);
            return null;
        }

        /// <summary>player.warHandler.sweep {fbid}: a three-star stage won at once for its food: all its
        /// enemies' gold and exp and its first drop.</summary>
        static object Sweep(Ctx c, JsonObject body)
        {
            JsonObject ch, stage = FindStage(c, N(body, "fbid"), out ch);
            if (stage == null) throw new Refused("关卡不存在");
            JsonObject open = (JsonObject)c.Seed("cfg")["sweep_open"];
            if (c["level"] < N(open, "plevel") && c["vip"] < N(open, "vip_level")) throw new Refused("扫荡功能未开放");
            if (Star(c, N(stage, "id")) < 3) throw new Refused("需要三星通过本关");
            RefillFood(c);
            if (c["food"] < N(stage, "food")) throw new Refused("粮草不足");
            c["food"] -= N(stage, "food");
            long[] loot = Loot(c, stage, Enumerable.Range(1, ((List<object>)stage["enemies"]).Count).Select(x => (long)x));
            JsonArray team = new JsonArray();
            foreach (JsonObject t in c.List("team")) team.Add(GeneralJson(c, FindGeneral(c, N(t, "id"))));
            JsonObject r = new JsonObject { { "gold", loot[0] }, { "exp", loot[1] }, { "team", team } };
            List<object> drop = (List<object>)stage["drop"];
            if (drop.Count > 0) { AddPrize(c, (JsonObject)drop[0]); r["drop"] = Server.Copy(drop[0]); }
            return r;
        }

        /// <summary>player.warHandler.fbPrize {cid}: the chapter's star chest, once all its stars are got.</summary>
        static object FbPrize(Ctx c, JsonObject body)
        {
            JsonObject info = (JsonObject)FbInfo(c, body);
            if (N(info, "prize_state") == 2) throw new Refused("奖励已领取");
            if (N(info, "prize_state") != 1) throw new Refused("星数不足");
            foreach (JsonObject p in (List<object>)info["prize"]) AddPrize(c, p);
            Progress(c, "prize")[N(body, "cid").ToString()] = 1;
            return null;
        }

        /// <summary>shopHandler.gemBuy {product_id:"food"} (BuyFood): cnt food for its gems, up to the granary's
        /// size. Answers {food: added}.</summary>
        static object FoodBuy(Ctx c, JsonObject p)
        {
            RefillFood(c);
            if (c["food"] >= c["maxFood"]) throw new Refused("粮草已满");
            c.Pay(0, 0, N(p, "cost"));
            long add = Math.Min(N(p, "cnt"), c["maxFood"] - c["food"]);
            c["food"] += add;
            return new JsonObject { { "food", add } };
        }

        // ---- activity stages (wz): stages of the seed's events, fought for food; a win gives the
        // killed enemies' money as the event's resource (resType) and their exp ----

        static JsonObject WzStage(Ctx c, long wzid, long id, out JsonObject ev)
        {
            ev = ((List<object>)c.Server.Seed["wz"]).Cast<JsonObject>().FirstOrDefault(w => N(w, "wzid") == wzid);
            if (ev == null) return null;
            return ((List<object>)ev["story"]).Cast<JsonObject>().FirstOrDefault(x => N(x, "id") == id);
        }

        /// <summary>player.wzHandler.list: the events with their stages.</summary>
        static object WzList(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject ev in (List<object>)c.Server.Seed["wz"])
            {
                JsonObject r = new JsonObject { { "start", 0 }, { "showedS", 1 }, { "end", 0 }, { "showedE", 0 } };
                foreach (string k in new[] { "wzid", "name", "head", "title", "text", "type", "bgid", "gid" })
                    if (ev.ContainsKey(k)) r[k] = ev[k];
                JsonArray story = new JsonArray();
                foreach (JsonObject st in (List<object>)ev["story"])
                {
                    JsonObject x = new JsonObject();
                    foreach (string k in new[] { "id", "name", "pic", "food", "stat", "win_star", "drop", "main" })
                        if (st.ContainsKey(k)) x[k] = Server.Copy(st[k]);
                    story.Add(x);
                }
                r["story"] = story;
                list.Add(r);
            }
            return new JsonObject { { "list", list } };
        }

        /// <summary>player.wzHandler.start {wzid, fbid, ext}: the activity stage's battle, for its food (the event must be unlocked).</summary>
        static object WzStart(Ctx c, JsonObject body)
        {
            JsonObject ev, stage = WzStage(c, N(body, "wzid"), N(body, "fbid"), out ev);
            if (stage == null) throw new Refused("关卡不存在");
            string type = ev.ContainsKey("type") ? S(ev, "type") : "Acitvity_Normal";
            if (!c.List("unlock").Any(u => Convert.ToString(u) == type)) throw new Refused("活动尚未开启");
            RefillFood(c);
            if (c["food"] < N(stage, "food")) throw new Refused("粮草不足");
            c["food"] -= N(stage, "food");
            JsonObject r = BattleJson(c, stage, NewWar(c, "wz", N(stage, "id"), N(ev, "wzid")));
            r["resType"] = S(ev, "resType");
            return r;
        }

        static object WzLoot(Ctx c, JsonObject ev, JsonObject stage, IEnumerable<long> killed)
        {
            long gold0 = c["gold"];
            long[] loot = Loot(c, stage, killed);
            string res = S(ev, "resType");
            if (res != "gold")
            {
                c["gold"] = gold0;
                AddPrize(c, new JsonObject { { "key", res }, { "cnt", loot[0] } });
            }
            return new JsonObject { { res, loot[0] }, { "exp", loot[1] } };
        }

        // ---- the arena (arena2): the seed's rival cities and the other players' on a 20-slot map; a won
        // attack takes the city's gold, wood and prestige (fp) and the lottery's drawn card (cards, drop),
        // and the city turns mine; each attack is logged for the attacker and a player defender ----

        static JsonObject Arena(Ctx c) { return c.Seed("arena"); }

        static List<object> ArenaLog(Ctx c)
        {
            Progress(c, "fb");
            JsonObject b = (JsonObject)c.State["battle"];
            object v;
            if (!b.TryGetValue("log", out v) || !(v is List<object>)) b["log"] = v = new JsonArray();
            return (List<object>)v;
        }

        static bool InArena(JsonObject st)
        {
            object u, t;
            return st.TryGetValue("unlock", out u) && u is List<object> && ((List<object>)u).Contains("Fight_PvP")
                && st.TryGetValue("team", out t) && t is List<object> && ((List<object>)t).Count > 0;
        }

        static Account Owner(Ctx c, long pid) { return c.Server.Accounts.FirstOrDefault(a => a.Pid == pid); }

        /// <summary>The seed's rival cities, then the other players' with the arena open, in the free slots:
        /// a tenth of their gold and wood and 10 prestige at stake.</summary>
        static List<JsonObject> Rivals(Ctx c)
        {
            List<JsonObject> list = ((List<object>)Arena(c)["rivals"]).Cast<JsonObject>().ToList();
            Queue<int> free = new Queue<int>(Enumerable.Range(0, 20).Where(i => list.All(r => N(r, "idx") != i)));
            foreach (Account a in c.Server.Accounts.Where(a => a != c.Account && InArena(a.State)).OrderBy(a => a.Pid))
                if (free.Count > 0)
                    list.Add(new JsonObject { { "pid", a.Pid }, { "name", S(a.State, "name") }, { "level", N(a.State, "level") },
                        { "gold", N(a.State, "gold") / 10 }, { "stock", N(a.State, "wood") / 10 }, { "fp", 10 }, { "idx", free.Dequeue() } });
            return list;
        }

        static JsonObject Rival(Ctx c, string tpid)
        {
            JsonObject r = Rivals(c).FirstOrDefault(x => "1:" + N(x, "pid") == tpid);
            if (r == null) throw new Refused("对手不存在");
            return r;
        }

        static JsonArray RivalTeam(Ctx c, JsonObject r)
        {
            JsonArray team = new JsonArray();
            int i = 0;
            Account a = Owner(c, N(r, "pid"));
            Ctx ac = a == null ? null : new Ctx(c.Server, a);
            foreach (JsonObject d in a == null ? ((List<object>)r["gens"]).Select(gid => GeneralDef(c, Convert.ToInt64(gid)))
                : ac.List("team").Cast<JsonObject>().Select(t => GeneralJson(ac, FindGeneral(ac, N(t, "id")))))
            {
                JsonObject g = Fighter(d);
                g["id"] = ++i;
                g["pos"] = i - 1;
                team.Add(g);
            }
            return team;
        }

        /// <summary>player.arena2Handler.random: the prizes, the exchange preview, the rival cities and mine.</summary>
        static object ArenaRandom(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray(), exch = new JsonArray();
            JsonObject taken = Progress(c, "arena");
            List<JsonObject> rivals = Rivals(c);
            // the first city, once taken, is the player's own: the base that the arena's first-visit guide has him take
            if (rivals.Count > 0 && taken.ContainsKey(N(rivals[0], "pid").ToString()))
                rivals[0] = new JsonObject { { "pid", c.Account.Pid }, { "name", S(c.State, "name") }, { "level", c["level"] }, { "gold", c["gold"] / 10 }, { "stock", c["wood"] / 10 }, { "idx", N(rivals[0], "idx") } };
            foreach (JsonObject r in rivals)
            {
                JsonArray team = RivalTeam(c, r);
                JsonObject lead = (JsonObject)team[0];
                bool mine = N(r, "pid") == c.Account.Pid || taken.ContainsKey(N(r, "pid").ToString());
                list.Add(new JsonObject {
                    { "pid", N(r, "pid") }, { "name", S(r, "name") }, { "level", N(r, "level") }, { "power", team.Cast<JsonObject>().Sum(g => N(g, "attack") + N(g, "hp") + N(g, "known")) },
                    { "gpic", S(lead, "pic") }, { "kind", S(lead, "kind") }, { "evo", 0 }, { "grow", N(lead, "grow") }, { "serId", "1" },
                    { "gold", N(r, "gold") }, { "stock", N(r, "stock") }, { "idx", N(r, "idx") }, { "tpid", "1:" + N(r, "pid") }, { "occupy", mine ? 1 : 0 },
                    { "team_gen", team }, { "prize", new JsonArray { new JsonObject { { "key", "gold" }, { "cnt", N(r, "gold") } }, new JsonObject { { "key", "stock" }, { "cnt", N(r, "stock") } } } } });
            }
            foreach (JsonObject e in (List<object>)Arena(c)["exchange"]) exch.Add(new JsonObject { { "prize", Server.Copy(e["prize"]) } });
            return new JsonObject { { "prize", Server.Copy(Arena(c)["prize"]) }, { "exch", exch }, { "list", list }, { "left_time", 86400 - c.Now % 86400 },
                { "my", new JsonObject { { "food", N(Arena(c), "food") }, { "rank", taken.Count + 1 }, { "fp", c["fp"] } } } };
        }

        /// <summary>player.arena2Handler.start {tpid[, id]}: the PvP battle against a rival city, for the arena's food;
        /// with id, the revenge of that log row's lost defence.</summary>
        static object ArenaStart(Ctx c, JsonObject body)
        {
            JsonObject r = Rival(c, S(body, "tpid"));
            if (body.ContainsKey("id"))
            {
                JsonObject row = ArenaLog(c).Cast<JsonObject>().FirstOrDefault(l => N(l, "id") == N(body, "id") && S(l, "pid") == S(body, "tpid"));
                if (row == null) throw new Refused("战报不存在");
                if (N(row, "result") == 1 || N(row, "war_back") == 1) throw new Refused("已复仇");
            }
            else if (Progress(c, "arena").ContainsKey(N(r, "pid").ToString())) throw new Refused("该城池已被占领");
            RefillFood(c);
            if (c["food"] < N(Arena(c), "food")) throw new Refused("粮草不足");
            c["food"] -= N(Arena(c), "food");
            JsonArray team = new JsonArray(), enemy = RivalTeam(c, r);
            int i = 0;
            foreach (JsonObject t in c.List("team")) { JsonObject g = Fighter(GeneralJson(c, FindGeneral(c, N(t, "id")))); g["x"] = (i++ % 3 - 1) * 1.5; g["z"] = -5; team.Add(g); }
            i = 0;
            foreach (JsonObject g in enemy) { g["x"] = (i++ % 3 - 1) * 1.5; g["z"] = 3; }
            JsonObject me = new JsonObject { { "name", S(c.State, "name") }, { "level", c["level"] }, { "war_cnt", ArenaLog(c).Count }, { "war_win", 0 } };
            JsonObject ta = new JsonObject { { "name", S(r, "name") }, { "level", N(r, "level") }, { "war_cnt", 0 }, { "war_win", 0 } };
            long wid = NewWar(c, "arena", N(r, "pid"), N(body, "id"));
            JsonArray cards = new JsonArray();
            foreach (JsonObject d in (List<object>)Arena(c)["cards"]) { JsonObject b = (JsonObject)Server.Copy(d); b["type"] = S(d, "key"); cards.Add(b); }
            return new JsonObject { { "wid", wid }, { "time", 180 }, { "map", 1 }, { "team", team }, { "enemy", enemy }, { "enemyPropertyAdd", 1 },
                { "tname", S(r, "name") }, { "drop", cards }, { "camera", new JsonObject { { "x", 0 }, { "y", 12 }, { "z", -14 } } },
                { "cfg", new JsonObject { { "gold", N(r, "gold") }, { "stock", N(r, "stock") }, { "fp", N(r, "fp") }, { "ocnt", Progress(c, "arena").Count },
                    { "myIdx", 0 }, { "tpIdx", N(r, "idx") }, { "myInfo", me }, { "taInfo", ta } } } };
        }

        /// <summary>A PvP battle's end: a win takes the city's stake (from a player defender too) and settles a
        /// revenge; the attack goes into my log and, as a defence (result from his side), into a player defender's.</summary>
        static object ArenaResult(Ctx c, JsonObject war, bool win)
        {
            JsonObject r = Rival(c, "1:" + N(war, "fbid"));
            Account def = Owner(c, N(r, "pid"));
            JsonArray got = new JsonArray();
            if (win)
            {
                c["gold"] += N(r, "gold");
                c["wood"] += N(r, "stock");
                c["fp"] += N(r, "fp");
                Progress(c, "arena")[N(r, "pid").ToString()] = 1;
                got.Add(new JsonObject { { "key", "gold" }, { "cnt", N(r, "gold") } });
                got.Add(new JsonObject { { "key", "stock" }, { "cnt", N(r, "stock") } });
                AddPrize(c, ((List<object>)Arena(c)["cards"]).Cast<JsonObject>().First(d => d.ContainsKey("drop")));
                if (def != null) { def.State["gold"] = N(def.State, "gold") - N(r, "gold"); def.State["wood"] = N(def.State, "wood") - N(r, "stock"); }
                foreach (JsonObject row in ArenaLog(c)) if (N(row, "id") == N(war, "extra")) row["war_back"] = 1;
                Post(c, new JsonObject { { "id", NextId(c, "chat") }, { "type", 3 }, { "sender", c.Account.Pid }, { "flag", 31 },
                    { "content", S(c.State, "name") + "攻下了" + S(r, "name") + "的城池" }, { "add_time", c.Now } });
            }
            List<object> log = ArenaLog(c);
            JsonObject lead = (JsonObject)RivalTeam(c, r)[0];
            log.Insert(0, new JsonObject { { "id", log.Count + 1 }, { "name", S(r, "name") }, { "place", "1服" }, { "level", N(r, "level") }, { "pass", "刚刚" },
                { "pid", c.Account.Pid }, { "tpid", "1:" + N(r, "pid") }, { "result", win ? 1 : 0 }, { "war_back", 0 },
                { "gpic", S(lead, "pic") }, { "grow", N(lead, "grow") }, { "kind", S(lead, "kind") }, { "evo", 0 }, { "data", got } });
            if (def != null)
            {
                List<object> dlog = ArenaLog(new Ctx(c.Server, def));
                JsonObject me = MainGeneral(c) ?? new JsonObject();
                dlog.Insert(0, new JsonObject { { "id", dlog.Count + 1 }, { "name", S(c.State, "name") }, { "place", "1服" }, { "level", c["level"] }, { "pass", "刚刚" },
                    { "pid", "1:" + c.Account.Pid }, { "tpid", "1:" + def.Pid }, { "result", win ? 0 : 1 }, { "war_back", 0 },
                    { "gpic", S(me, "pic") }, { "grow", N(me, "grow", 1) }, { "kind", me.ContainsKey("kind") ? S(me, "kind") : "N" }, { "evo", 0 }, { "data", Server.Copy(got) } });
                AddUnread(c, def, "war", 1);
                c.Server.Push(def.Name, "onChange", new JsonObject { { "gold", N(def.State, "gold") }, { "wood", N(def.State, "wood") } });
                c.Server.Push(def.Name, "onPvp", new JsonObject());
            }
            return null;
        }

        /// <summary>player.arena2Handler.end: Player.battleEnd of a PvP battle (WarEnd takes it to ArenaResult).</summary>
        static object ArenaEnd(Ctx c, JsonObject body) { return WarEnd(c, body); }

        /// <summary>player.arena2Handler.my: my attacks and the defences against me, newest first; data is the list of
        /// {key, cnt} taken (RankZhanji's form); a defence's pid is the attacker's "1:pid". Reading clears the "war" red dot.</summary>
        static object ArenaMy(Ctx c, JsonObject body)
        {
            object u;
            if (c.State.TryGetValue("unread", out u)) AddUnread(c, c.Account, "war", -N(u as JsonObject, "war"));
            return Server.Copy(ArenaLog(c));
        }

        /// <summary>player.arena2Handler.rank {type}: the rivals and me, by power (type 0) or by cities taken (type 1).</summary>
        static object ArenaRank(Ctx c, JsonObject body)
        {
            List<JsonObject> rows = ((JsonArray)((JsonObject)ArenaRandom(c, body))["list"]).Cast<JsonObject>()
                .Select(x => new JsonObject { { "pname", S(x, "name") }, { "power", N(x, "power") }, { "level", N(x, "level") }, { "gpic", S(x, "gpic") },
                    { "kind", S(x, "kind") }, { "evo", 0 }, { "grow", N(x, "grow") }, { "pid", "1:" + N(x, "pid") }, { "cnt", 0 }, { "win", 0 }, { "total", 0 } }).ToList();
            JsonObject main = MainGeneral(c);
            long wins = ArenaLog(c).Cast<JsonObject>().Count(l => N(l, "result") == 1);
            rows.Add(new JsonObject { { "pname", S(c.State, "name") }, { "power", c["power"] }, { "level", c["level"] }, { "gpic", main == null ? "" : S(main, "pic") },
                { "kind", main == null ? "N" : S(main, "kind") }, { "evo", 0 }, { "grow", main == null ? 1 : N(main, "grow") }, { "pid", "1:" + c.Account.Pid },
                { "cnt", Progress(c, "arena").Count }, { "win", wins }, { "total", ArenaLog(c).Count } });
            rows = (N(body, "type") == 1 ? rows.OrderByDescending(x => N(x, "cnt")) : rows.OrderByDescending(x => N(x, "power"))).ToList();
            JsonArray list = new JsonArray();
            for (int i = 0; i < rows.Count; i++) { rows[i]["rank"] = i + 1; list.Add(rows[i]); }
            return list;
        }

        /// <summary>player.playerHandler.exchangeList: the prestige exchange, with what is left today.</summary>
        static object ExchangeList(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            List<object> ex = (List<object>)Arena(c)["exchange"];
            for (int i = 0; i < ex.Count; i++)
            {
                JsonObject e = (JsonObject)ex[i];
                list.Add(new JsonObject { { "idx", i }, { "left_cnt", N(e, "max_cnt") - N(Progress(c, "exchanged"), i.ToString()) }, { "max_cnt", N(e, "max_cnt") },
                    { "plevel", N(e, "plevel") }, { "left_time", 86400 - c.Now % 86400 }, { "fp", N(e, "fp") }, { "prize", Server.Copy(e["prize"]) } });
            }
            return list;
        }

        /// <summary>player.playerHandler.exchange {idx}: one exchange for its prestige, while some are left today.</summary>
        static object Exchange(Ctx c, JsonObject body)
        {
            List<object> ex = (List<object>)Arena(c)["exchange"];
            long idx = N(body, "idx", -1);
            if (idx < 0 || idx >= ex.Count) throw new Refused("兑换项不存在");
            JsonObject e = (JsonObject)ex[(int)idx];
            if (N(Progress(c, "exchanged"), idx.ToString()) >= N(e, "max_cnt")) throw new Refused("今日兑换次数已用完");
            if (c["level"] < N(e, "plevel")) throw new Refused("国力等级不足");
            if (c["fp"] < N(e, "fp")) throw new Refused("声望不足");
            c["fp"] -= N(e, "fp");
            Progress(c, "exchanged")[idx.ToString()] = N(Progress(c, "exchanged"), idx.ToString()) + 1;
            AddPrize(c, (JsonObject)e["prize"]);
            return null;
        }
    }
}
