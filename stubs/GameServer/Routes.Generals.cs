// Stand-in of the game server's general, recruiting and equipment handlers (player.generalHandler.*
// beyond list/team/saveTeam/ginfo/initGen, player.equipHandler.*). A general record
// {id, gid, level, exp, evo, souls, protect} takes its base values from the seed's definition;
// its stats grow with level and rank. An equipment record {id, eid, level, gen (wearer id, 0 = bag)}
// takes its base from this file's equipment table (EquipDefs). Pieces are bag items
// (items {"genSp<gid>": n, "eqSp<eid>": n}); pills, stones and recruit tokens are bag items too.
// Also the gem purchases of shopHandler.gemBuy (GemProducts: max_gen) and the equipment shop's goods
// (EqShopGoods, which the shop's routes send eqShop to).
// State keys used: generals, team, equips, items, enlist {nAt, rAt, sAt, nDay, nUsed, sCount}, maxGen.
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;

namespace GameServer
{
    static partial class Routes
    {
        static readonly Dictionary<string, Func<Ctx, JsonObject, object>> GeneralsRoutes = new Dictionary<string, Func<Ctx, JsonObject, object>>
        {
            { "player.generalHandler.info", GenInfo },
            { "player.generalHandler.stronger", Stronger },
            { "player.generalHandler.advance", Advance },
            { "player.generalHandler.resolve", Resolve },
            { "player.generalHandler.protect", Protect },
            { "player.generalHandler.upExt", UpExt },
            { "player.generalHandler.listSp", GenListSp },
            { "player.generalHandler.mergeSp", GenMergeSp },
            { "player.generalHandler.story", Story },
            { "player.generalHandler.enlistIndex", EnlistIndex },
            { "player.generalHandler.enlistPreview", EnlistPreview },
            { "player.generalHandler.enlist", Enlist },
            { "player.equipHandler.list", EquipList },
            { "player.equipHandler.freeEquips", FreeEquips },
            { "player.equipHandler.changeOne", ChangeOne },
            { "player.equipHandler.changeAll", ChangeAll },
            { "player.equipHandler.unload", Unload },
            { "player.equipHandler.detail", EquipDetail },
            { "player.equipHandler.info", EquipInfo },
            { "player.equipHandler.advance", EquipAdvance },
            { "player.equipHandler.resolve", EquipResolve },
            { "player.equipHandler.listSp", EquipListSp },
            { "player.equipHandler.mergeSp", EquipMergeSp },
            { "player.shopHandler.gemBuyInfo", GemBuyInfo },
            { "player.shopHandler.gemBuy", GemBuy },
            { "player.equipHandler.buySp", EquipBuySp },
        };

        // ---- rules ----

        const long ExpPerPill = 80, MaxEvo = 4, SpNeeded = 10;  // a pill's exp as its description in Defines says
        const long FreeNCd = 600, FreeNPerDay = 5, FreeRCd = 86400, FreeSCd = 172800;
        const long CostR = 288, CostR10 = 2500, CostS = 288, CostS10 = 2500, SureS = 10;  // as Defines.EnlistCost shows them

        /// <summary>The equipment table: eid -> {name, kind (wq/hj/tk/hw), grow (quality), atk, hp, bra, pic}.</summary>
        static readonly JsonObject EquipDefs = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(@"{
 ""1"": { ""name"": ""铁剑"",   ""kind"": ""wq"", ""grow"": 5,  ""atk"": 20, ""hp"": 0,  ""bra"": 0,  ""pic"": ""1"" },
 ""2"": { ""name"": ""皮甲"",   ""kind"": ""hj"", ""grow"": 5,  ""atk"": 0,  ""hp"": 60, ""bra"": 0,  ""pic"": ""2"" },
 ""3"": { ""name"": ""铁盔"",   ""kind"": ""tk"", ""grow"": 5,  ""atk"": 0,  ""hp"": 30, ""bra"": 10, ""pic"": ""3"" },
 ""4"": { ""name"": ""护腕"",   ""kind"": ""hw"", ""grow"": 5,  ""atk"": 10, ""hp"": 0,  ""bra"": 10, ""pic"": ""4"" },
 ""11"": { ""name"": ""青釭剑"", ""kind"": ""wq"", ""grow"": 12, ""atk"": 60, ""hp"": 0,  ""bra"": 0,  ""pic"": ""11"" },
 ""12"": { ""name"": ""锁子甲"", ""kind"": ""hj"", ""grow"": 12, ""atk"": 0,  ""hp"": 180, ""bra"": 0, ""pic"": ""12"" },
 ""21"": { ""name"": ""方天画戟"", ""kind"": ""wq"", ""grow"": 16, ""atk"": 120, ""hp"": 0, ""bra"": 0, ""pic"": ""21"" }
}");

        /// <summary>Max level: N 20, R 40, S 60, +10 a rank, within the levels levelCfg knows.</summary>
        static long MaxLevelOf(Ctx c, JsonObject g)
        {
            string kind = KindOf(c, g);
            long m = (kind == "S" ? 60 : kind == "R" ? 40 : 20) + 10 * N(g, "evo");
            return Math.Min(m, LevelCfg(c).Count + 1);
        }

        static List<long> LevelCfg(Ctx c)
        {
            return ((List<object>)((JsonObject)c.Server.Seed["cfg"])["levelCfg"]).Select(x => Convert.ToInt64(x)).ToList();
        }

        /// <summary>Cumulative exp a level needs (level 1: 0; level L: levelCfg[L-2]).</summary>
        static long LevelExp(Ctx c, long level) { return level <= 1 ? 0 : LevelCfg(c)[(int)level - 2]; }

        /// <summary>Stat growth: +10% a level above 1, +25% a rank.</summary>
        static long Grown(long v, JsonObject g) { return v * (10 + N(g, "level", 1) - 1) / 10 + v * N(g, "evo") / 4; }

        /// <summary>A general's field: the record's, else its definition's.</summary>
        static object DefField(Ctx c, JsonObject g, string k) { return g.ContainsKey(k) ? g[k] : GeneralDef(c, N(g, "gid"))[k]; }
        static string KindOf(Ctx c, JsonObject g) { return Convert.ToString(DefField(c, g, "kind")); }

        static long SoulType(Ctx c, JsonObject g) { string k = KindOf(c, g); return k == "S" ? 3 : k == "R" ? 2 : 1; }
        static string SoulKey(long t) { return t == 3 ? "purpleSoulCount" : t == 2 ? "blueSoulCount" : "greenSoulCount"; }
        static string SoulItem(long t) { return t == 3 ? "wuhunS" : t == 2 ? "wuhunR" : "wuhunN"; }
        static long EvoGold(JsonObject g) { return 1000 * (N(g, "evo") + 1); }
        static long EvoSouls(JsonObject g) { return 10 * (N(g, "evo") + 1); }

        static JsonObject Bag(Ctx c)
        {
            object items;
            if (!c.State.TryGetValue("items", out items) || !(items is JsonObject)) c.State["items"] = items = new JsonObject();
            return (JsonObject)items;
        }

        static long Item(Ctx c, string key) { return N(Bag(c), key); }
        static void AddItem(Ctx c, string key, long n) { Bag(c)[key] = Item(c, key) + n; }

        /// <summary>The general as the client reads it (base mode): the definition's fields the record lacks, level-grown base stats, its
        /// equipment and their sum (equipAdd), rank/soul progress, pills owned.</summary>
        static void GeneralExtra(Ctx c, JsonObject g, JsonObject r)
        {
            JsonObject def = GeneralDef(c, N(g, "gid"));
            foreach (var kv in def) if (!r.ContainsKey(kv.Key)) r[kv.Key] = kv.Value;
            foreach (string k in new[] { "attack", "hp", "known" }) r[k] = Grown(N(def, k), g);
            r["maxLevel"] = MaxLevelOf(c, g);
            r["genExpPk"] = Item(c, "genExpPk");
            r["nextType"] = N(g, "evo") >= MaxEvo ? 0 : SoulType(c, g);
            r["curCnt"] = N(g, "evo") >= MaxEvo ? 0 : Math.Min(c[SoulKey(SoulType(c, g))], EvoSouls(g));
            r["nextCnt"] = N(g, "evo") >= MaxEvo ? 0 : EvoSouls(g);
            r.Remove("souls");
            long atk = 0, hp = 0, bra = 0, cnt = 0;
            foreach (JsonObject e in c.List("equips"))
            {
                if (N(e, "gen") != N(g, "id")) continue;
                JsonObject ej = EquipJson(c, e);
                r[KindKey(S(ej, "kind"))] = ej;
                atk += N(ej, "atk"); hp += N(ej, "hp"); bra += N(ej, "bra"); cnt++;
            }
            r["equipAdd"] = new JsonObject { { "atk", atk }, { "hp", hp }, { "bra", bra }, { "cnt", cnt } };
        }

        static string KindKey(string kind) { return kind == "wp" ? "wq" : kind; }

        static bool InTeam(Ctx c, long id) { return c.List("team").Cast<JsonObject>().Any(t => N(t, "id") == id); }

        // ---- generals ----

        /// <summary>player.generalHandler.info {gid (record id)}: the general with its next rank (next_info),
        /// the rank's cost (nextCfg) and the player level it needs (plevel).</summary>
        static object GenInfo(Ctx c, JsonObject body)
        {
            JsonObject g = FindGeneral(c, N(body, "gid"));
            JsonObject r = GeneralJson(c, g);
            r["plevel"] = 1;
            if (N(g, "evo") < MaxEvo)
            {
                JsonObject next = (JsonObject)Server.Copy(g);
                next["evo"] = N(g, "evo") + 1;
                JsonObject nr = (JsonObject)Server.Copy(next);
                GeneralExtra(c, next, nr);
                nr.Remove("equipAdd");
                r["next_info"] = nr;
                r["nextCfg"] = new JsonArray {
                    new JsonObject { { "key", "gold" }, { "cnt", EvoGold(g) } },
                    new JsonObject { { "key", SoulItem(SoulType(c, g)) }, { "cnt", EvoSouls(g) } } };
            }
            else r["next_info"] = Server.Copy(r);
            return r;
        }

        /// <summary>player.generalHandler.stronger {gid, cnt?}: feeds cnt (default 1) exp pills; the
        /// level follows the exp, up to the general's max level. Answers {ginfo}.</summary>
        static object Stronger(Ctx c, JsonObject body)
        {
            JsonObject g = FindGeneral(c, N(body, "gid"));
            long cnt = N(body, "cnt", 1), max = MaxLevelOf(c, g);
            if (cnt < 1) throw new Refused("数量错误");
            if (N(g, "level", 1) >= max) throw new Refused("武将已达到最高等级");
            if (Item(c, "genExpPk") < cnt) throw new Refused("经验丹不足");
            AddItem(c, "genExpPk", -cnt);
            AddExp(c, g, cnt * ExpPerPill);
            return new JsonObject { { "ginfo", GeneralJson(c, g) } };
        }

        /// <summary>A general's exp (pills, battles), up to its max level's: the level follows it.</summary>
        static void AddExp(Ctx c, JsonObject g, long add)
        {
            long max = MaxLevelOf(c, g), exp = Math.Min(N(g, "exp") + add, LevelExp(c, max));
            long level = N(g, "level", 1);
            while (level < max && exp >= LevelExp(c, level + 1)) level++;
            g["exp"] = exp;
            g["level"] = level;
            UpdatePower(c);
        }

        /// <summary>player.generalHandler.advance {gid}: raises the rank for its gold and souls. Answers {ginfo, upgrade:1}.</summary>
        static object Advance(Ctx c, JsonObject body)
        {
            JsonObject g = FindGeneral(c, N(body, "gid"));
            if (N(g, "evo") >= MaxEvo) throw new Refused("武将已进阶到最高");
            string soul = SoulKey(SoulType(c, g));
            if (c[soul] < EvoSouls(g) || c["gold"] < EvoGold(g)) throw new Refused("进阶素材不够");
            c[soul] -= EvoSouls(g);
            c["gold"] -= EvoGold(g);
            g["evo"] = N(g, "evo") + 1;
            UpdatePower(c);
            return new JsonObject { { "ginfo", GeneralJson(c, g) }, { "upgrade", 1 } };
        }

        /// <summary>player.generalHandler.resolve {gid:"id1,id2"}: breaks generals (not in the team,
        /// not protected) into souls of their kind, grow of each; their gear goes back to the bag.
        /// Answers {itemCode: count}.</summary>
        static object Resolve(Ctx c, JsonObject body)
        {
            List<long> ids = S(body, "gid").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => long.Parse(x.Trim())).ToList();
            if (ids.Count == 0) throw new Refused("请选择要分解的武将");
            List<JsonObject> gens = ids.Select(id => FindGeneral(c, id)).ToList();
            if (gens.Any(g => InTeam(c, N(g, "id")))) throw new Refused("上阵武将不能分解");
            if (gens.Any(g => N(g, "protect") != 0)) throw new Refused("受保护的武将不能分解");
            JsonObject got = new JsonObject();
            foreach (JsonObject g in gens)
            {
                long t = SoulType(c, g), n = Math.Max(1, Convert.ToInt64(DefField(c, g, "grow"))) * (1 + N(g, "evo"));
                c[SoulKey(t)] += n;
                got[SoulItem(t)] = N(got, SoulItem(t)) + n;
                foreach (JsonObject e in c.List("equips")) if (N(e, "gen") == N(g, "id")) e["gen"] = 0;
                c.List("generals").Remove(g);
            }
            return got;
        }

        /// <summary>player.generalHandler.protect {gid, protect:1|0}.</summary>
        static object Protect(Ctx c, JsonObject body)
        {
            JsonObject g = FindGeneral(c, N(body, "gid"));
            g["protect"] = N(body, "protect") != 0 ? 1 : 0;
            return null;
        }

        /// <summary>player.generalHandler.upExt {pos:{"id": 0..8}}: the team's formation positions (distinct).</summary>
        static object UpExt(Ctx c, JsonObject body)
        {
            JsonObject pos = body.ContainsKey("pos") ? body["pos"] as JsonObject : null;
            if (pos == null) throw new Refused("阵型错误");
            Dictionary<long, long> want = new Dictionary<long, long>();
            foreach (JsonObject t in c.List("team")) want[N(t, "id")] = N(t, "pos");
            foreach (var kv in pos)
            {
                long id = long.Parse(kv.Key), p = Convert.ToInt64(kv.Value);
                if (!want.ContainsKey(id)) throw new Refused("武将不在阵容中");
                if (p < 0 || p > 8) throw new Refused("阵型错误");
                want[id] = p;
            }
            if (want.Values.Distinct().Count() != want.Count) throw new Refused("阵型位置重复");
            foreach (JsonObject t in c.List("team")) t["pos"] = want[N(t, "id")];
            return null;
        }

        /// <summary>A piece's key: the prefix, then the general's or equipment's id (genSp1019, not the box genSpRPk).</summary>
        static bool IsPiece(string key, string prefix) { long id; return key.StartsWith(prefix) && long.TryParse(key.Substring(prefix.Length), out id); }

        static IEnumerable<KeyValuePair<string, long>> Pieces(Ctx c, string prefix)
        {
            foreach (var kv in Bag(c).ToList())
                if (IsPiece(kv.Key, prefix) && Convert.ToInt64(kv.Value) > 0)
                    yield return new KeyValuePair<string, long>(kv.Key, Convert.ToInt64(kv.Value));
        }

        /// <summary>player.generalHandler.listSp: my general pieces [{item_id, cnt, mline} + the general's definition].</summary>
        static object GenListSp(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (var p in Pieces(c, "genSp"))
            {
                JsonObject r = GeneralDef(c, long.Parse(p.Key.Substring(5)));
                r["item_id"] = p.Key; r["cnt"] = p.Value; r["mline"] = SpNeeded;
                list.Add(r);
            }
            return list;
        }

        static void RosterRoom(Ctx c, int n)
        {
            if (c.List("generals").Count + n > c["maxGen"]) throw new Refused("武将数量已达上限", 2150);
        }

        /// <summary>player.generalHandler.mergeSp {item_id}: mline pieces become the general. Answers it.</summary>
        static object GenMergeSp(Ctx c, JsonObject body)
        {
            string key = S(body, "item_id");
            if (!key.StartsWith("genSp")) throw new Refused("碎片不存在");
            if (Item(c, key) < SpNeeded) throw new Refused("碎片数量不足");
            RosterRoom(c, 1);
            JsonObject g = NewGeneral(c, c.List("generals"), long.Parse(key.Substring(5)));
            AddItem(c, key, -SpNeeded);
            c.List("generals").Add(g);
            return GeneralJson(c, g);
        }

        /// <summary>player.generalHandler.story: every general of the seed, at its top (max_power) and whether I have one.</summary>
        static object Story(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (var kv in c.Seed("generals"))
            {
                JsonObject r = GeneralDef(c, long.Parse(kv.Key));
                JsonObject top = new JsonObject { { "kind", S(r, "kind") }, { "evo", MaxEvo } };
                top["level"] = MaxLevelOf(c, top);
                r["max_power"] = Grown(N(r, "attack"), top) + Grown(N(r, "known"), top) + Grown(N(r, "hp"), top) / 2;
                r["has_get"] = c.List("generals").Cast<JsonObject>().Any(g => N(g, "gid") == N(r, "gid")) ? 1 : 0;
                list.Add(r);
            }
            return list;
        }

        /// <summary>What a gem purchase (shopHandler.gemBuy) buys: product_id -> {cost (gems), cnt (added), max (cap)}; food: FoodBuy.</summary>
        static readonly JsonObject GemProducts = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(@"{
 ""max_gen"": { ""cost"": 100, ""cnt"": 5, ""max"": 100 },
 ""food"": { ""cost"": 20, ""cnt"": 50 }
}");

        static JsonObject GemProduct(JsonObject body)
        {
            object p;
            if (!GemProducts.TryGetValue(S(body, "product_id"), out p)) throw new Refused("商品不存在");
            return (JsonObject)p;
        }

        /// <summary>player.shopHandler.gemBuyInfo {product_id}: its price and what it adds {cost, cnt}.</summary>
        static object GemBuyInfo(Ctx c, JsonObject body)
        {
            JsonObject p = GemProduct(body);
            return new JsonObject { { "cost", N(p, "cost") }, { "cnt", N(p, "cnt") } };
        }

        /// <summary>player.shopHandler.gemBuy {product_id:"max_gen"}: cnt more roster slots for its gems, up to
        /// its cap. Answers {extend_num, max_gen}.</summary>
        static object GemBuy(Ctx c, JsonObject body)
        {
            JsonObject p = GemProduct(body);
            if (S(body, "product_id") == "food") return FoodBuy(c, p);
            if (c["maxGen"] >= N(p, "max")) throw new Refused("武将上限已达到最大");
            c.Pay(0, 0, N(p, "cost"));
            long add = Math.Min(N(p, "cnt"), N(p, "max") - c["maxGen"]);
            c["maxGen"] += add;
            return new JsonObject { { "extend_num", add }, { "max_gen", c["maxGen"] } };
        }

        // ---- recruiting ----

        static JsonObject EnlistState(Ctx c)
        {
            object v;
            if (!c.State.TryGetValue("enlist", out v) || !(v is JsonObject)) c.State["enlist"] = v = new JsonObject();
            JsonObject e = (JsonObject)v;
            if (N(e, "nDay") != c.Now / 86400) { e["nDay"] = c.Now / 86400; e["nUsed"] = 0; }
            return e;
        }

        /// <summary>player.generalHandler.enlistIndex: free timers (seconds, -1 none left), costs, tokens, generals owned.</summary>
        static object EnlistIndex(Ctx c, JsonObject body)
        {
            JsonObject e = EnlistState(c);
            long left = FreeNPerDay - N(e, "nUsed");
            return new JsonObject {
                { "cnt", c.List("generals").Count },
                { "enlistPk", new JsonObject { { "item_id", "enlistPk" }, { "cnt", Item(c, "enlistPk") }, { "name", "招募令" }, { "note", "普通招募一次" }, { "type", 0 } } },
                { "freeN", left > 0 ? Math.Max(0, N(e, "nAt") - c.Now) : -1 }, { "freeNCnt", left },
                { "freeR", Math.Max(0, N(e, "rAt") - c.Now) }, { "freeS", Math.Max(0, N(e, "sAt") - c.Now) },
                { "gemB", CostR }, { "gemB10", CostR10 }, { "gem", CostS }, { "gem10", CostS10 },
                { "leftS", SureS - N(e, "sCount") } };
        }

        /// <summary>The pool of a recruit type: N all N generals; R the N and R ones; S the R and S ones.</summary>
        static List<long> Pool(Ctx c, string type)
        {
            return c.Seed("generals").Where(kv => {
                string k = S((JsonObject)kv.Value, "kind");
                return type == "N" ? k == "N" : type == "R" ? k != "S" : k != "N";
            }).Select(kv => long.Parse(kv.Key)).ToList();
        }

        /// <summary>player.generalHandler.enlistPreview {type: N|R|S or NPng|RPng|SPng}: the pool's generals.</summary>
        static object EnlistPreview(Ctx c, JsonObject body)
        {
            string type = S(body, "type").Replace("Png", "");
            if (type != "N" && type != "R" && type != "S") throw new Refused("招募类型错误");
            JsonArray list = new JsonArray();
            foreach (long gid in Pool(c, type)) list.Add(GeneralDef(c, gid));
            return list;
        }

        /// <summary>player.generalHandler.enlist {type: 0 N, 1 S, 2 S×10, 3 R, 4 R×10}: free when its timer
        /// allows (single draws), else a token (N), gift money (R) or gems (S). Every SureS-th S draw is an S
        /// general. Answers the general, or the list of ten.</summary>
        static object Enlist(Ctx c, JsonObject body)
        {
            long type = N(body, "type", -1);
            if (type < 0 || type > 4) throw new Refused("招募类型错误");
            int n = type == 2 || type == 4 ? 10 : 1;
            RosterRoom(c, n);
            JsonObject e = EnlistState(c);
            string pool = type == 0 ? "N" : type == 3 || type == 4 ? "R" : "S";
            if (type == 0)
            {
                if (N(e, "nUsed") < FreeNPerDay && N(e, "nAt") <= c.Now) { e["nUsed"] = N(e, "nUsed") + 1; e["nAt"] = c.Now + FreeNCd; }
                else if (Item(c, "enlistPk") > 0) AddItem(c, "enlistPk", -1);
                else throw new Refused("招募令不足");
            }
            else if (type == 3 && N(e, "rAt") <= c.Now) e["rAt"] = c.Now + FreeRCd;
            else if (type == 1 && N(e, "sAt") <= c.Now) e["sAt"] = c.Now + FreeSCd;
            else if (type == 3 || type == 4)
            {
                long cost = type == 3 ? CostR : CostR10;
                if (c["gem_blue"] < cost) throw new Refused("礼金不足");
                c["gem_blue"] -= cost;
            }
            else c.Pay(0, 0, type == 1 ? CostS : CostS10);
            List<long> gids = Pool(c, pool);
            JsonArray got = new JsonArray();
            for (int i = 0; i < n; i++)
            {
                long gid = gids[c.Server.Next(gids.Count)];
                if (pool == "S")
                {
                    e["sCount"] = N(e, "sCount") + 1;
                    List<long> best = gids.Where(x => S(c.Seed("generals")[x.ToString()] as JsonObject, "kind") == "S").ToList();
                    if (N(e, "sCount") >= SureS && best.Count > 0) { gid = best[c.Server.Next(best.Count)]; e["sCount"] = 0; }
                    else if (S(c.Seed("generals")[gid.ToString()] as JsonObject, "kind") == "S") e["sCount"] = 0;
                }
                JsonObject g = NewGeneral(c, c.List("generals"), gid);
                c.List("generals").Add(g);
                got.Add(GeneralJson(c, g));
            }
            return n == 1 ? got[0] : got;
        }

        // ---- equipment ----

        static JsonObject EquipDef(long eid)
        {
            object d;
            if (!EquipDefs.TryGetValue(eid.ToString(), out d)) throw new Refused("装备不存在");
            return (JsonObject)d;
        }

        static JsonObject FindEquip(Ctx c, long id)
        {
            foreach (JsonObject e in c.List("equips")) if (N(e, "id") == id) return e;
            throw new Refused("装备不存在");
        }

        static long EquipGold(JsonObject e) { return 200 * N(e, "level", 1); }
        static long EquipStones(JsonObject e) { return N(e, "level", 1); }
        static long EquipMax(JsonObject def) { return N(def, "grow") >= 16 ? 30 : N(def, "grow") >= 11 ? 20 : 10; }

        /// <summary>An item as the client reads it: values at its level (+10% a level), next-level gains
        /// (*_add), wearer's name, upgrade costs (cost_ary with what I own) and whether it can go up.</summary>
        static JsonObject EquipJson(Ctx c, JsonObject e)
        {
            JsonObject def = EquipDef(N(e, "eid"));
            JsonObject r = (JsonObject)Server.Copy(def);
            long level = N(e, "level", 1);
            r["id"] = N(e, "id"); r["eid"] = N(e, "eid"); r["level"] = level;
            foreach (string k in new[] { "atk", "hp", "bra" })
            {
                r[k] = N(def, k) * (9 + level) / 10;
                r[k + "_add"] = N(def, k) * (10 + level) / 10 - N(def, k) * (9 + level) / 10;
            }
            JsonObject wearer = N(e, "gen") == 0 ? null : c.List("generals").Cast<JsonObject>().FirstOrDefault(g => N(g, "id") == N(e, "gen"));
            r["gname"] = wearer == null ? "" : S(wearer, "name");
            r["gen"] = N(e, "gen");
            bool max = level >= EquipMax(def);
            r["is_max"] = max ? 1 : 0;
            r["cost_ary"] = new JsonArray {
                new JsonObject { { "key", "gold" }, { "cnt", EquipGold(e) }, { "cur", c["gold"] } },
                new JsonObject { { "key", "eqStoneR" }, { "cnt", EquipStones(e) }, { "cur", Item(c, "eqStoneR") } } };
            r["can_up"] = !max && c["gold"] >= EquipGold(e) && Item(c, "eqStoneR") >= EquipStones(e) ? 1 : 0;
            return r;
        }

        /// <summary>player.equipHandler.list: every item I own {list}.</summary>
        static object EquipList(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject e in c.List("equips")) list.Add(EquipJson(c, e));
            return new JsonObject { { "list", list } };
        }

        /// <summary>player.equipHandler.freeEquips: the items nobody wears, best quality first.</summary>
        static object FreeEquips(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject e in c.List("equips").Cast<JsonObject>().Where(e => N(e, "gen") == 0).OrderByDescending(e => N(EquipDef(N(e, "eid")), "grow")))
                list.Add(EquipJson(c, e));
            return list;
        }

        static JsonObject MemberAt(Ctx c, JsonObject body)
        {
            long loc = N(body, "loc", -1);
            List<object> team = c.List("team");
            if (loc < 0 || loc >= team.Count) throw new Refused("该位置没有武将");
            return FindGeneral(c, N((JsonObject)team[(int)loc], "id"));
        }

        /// <summary>Puts an item on a general; the one of that kind he wore goes back to the bag.</summary>
        static void Wear(Ctx c, JsonObject g, JsonObject e)
        {
            string kind = KindKey(S(EquipDef(N(e, "eid")), "kind"));
            foreach (JsonObject o in c.List("equips"))
                if (N(o, "gen") == N(g, "id") && KindKey(S(EquipDef(N(o, "eid")), "kind")) == kind) o["gen"] = 0;
            e["gen"] = N(g, "id");
        }

        /// <summary>player.equipHandler.changeOne {loc (team slot), eid (item id)}: the member of that slot wears it.</summary>
        static object ChangeOne(Ctx c, JsonObject body)
        {
            JsonObject g = MemberAt(c, body);
            Wear(c, g, FindEquip(c, N(body, "eid")));
            UpdatePower(c);
            return GeneralJson(c, g);
        }

        /// <summary>player.equipHandler.changeAll {loc}: the slot's member wears, for each kind, the best free item
        /// when better than his own. Answers the items put on.</summary>
        static object ChangeAll(Ctx c, JsonObject body)
        {
            JsonObject g = MemberAt(c, body);
            JsonArray put = new JsonArray();
            foreach (string kind in new[] { "wq", "hj", "tk", "hw" })
            {
                Func<JsonObject, long> score = e => N(EquipDef(N(e, "eid")), "grow") * 1000 + N(e, "level", 1);
                List<JsonObject> all = c.List("equips").Cast<JsonObject>().Where(e => KindKey(S(EquipDef(N(e, "eid")), "kind")) == kind).ToList();
                JsonObject mine = all.FirstOrDefault(e => N(e, "gen") == N(g, "id"));
                JsonObject best = all.Where(e => N(e, "gen") == 0).OrderByDescending(score).FirstOrDefault();
                if (best == null || (mine != null && score(mine) >= score(best))) continue;
                Wear(c, g, best);
                put.Add(EquipJson(c, best));
            }
            UpdatePower(c);
            return put;
        }

        /// <summary>player.equipHandler.unload {eid}: the item goes back to the bag.</summary>
        static object Unload(Ctx c, JsonObject body)
        {
            JsonObject e = FindEquip(c, N(body, "eid"));
            if (N(e, "gen") == 0) throw new Refused("装备未穿戴");
            e["gen"] = 0;
            UpdatePower(c);
            return null;
        }

        /// <summary>player.equipHandler.detail {eid, type: 0 my item id | 1 table id}: the item (a table item at level 1)
        /// with its suit (none: every item here is single).</summary>
        static object EquipDetail(Ctx c, JsonObject body)
        {
            JsonObject r = N(body, "type") == 1
                ? EquipJson(c, new JsonObject { { "id", 0 }, { "eid", N(body, "eid") }, { "level", 1 }, { "gen", 0 } })
                : EquipJson(c, FindEquip(c, N(body, "eid")));
            return r;
        }

        /// <summary>player.equipHandler.info {eid}: the item with its upgrade costs.</summary>
        static object EquipInfo(Ctx c, JsonObject body) { return EquipJson(c, FindEquip(c, N(body, "eid"))); }

        /// <summary>player.equipHandler.advance {eid, type?}: one level up for gold and stones (type 1: as many as
        /// the costs allow). Answers the item ({level}).</summary>
        static object EquipAdvance(Ctx c, JsonObject body)
        {
            JsonObject e = FindEquip(c, N(body, "eid"));
            JsonObject def = EquipDef(N(e, "eid"));
            int times = 0;
            do
            {
                if (N(e, "level", 1) >= EquipMax(def)) { if (times == 0) throw new Refused("装备已达到最高等级"); break; }
                if (c["gold"] < EquipGold(e)) { if (times == 0) throw new Refused("金币不足"); break; }
                if (Item(c, "eqStoneR") < EquipStones(e)) { if (times == 0) throw new Refused("强化石不足"); break; }
                c["gold"] -= EquipGold(e);
                AddItem(c, "eqStoneR", -EquipStones(e));
                e["level"] = N(e, "level", 1) + 1;
                times++;
            } while (N(body, "type") == 1);
            UpdatePower(c);
            return EquipJson(c, e);
        }

        /// <summary>player.equipHandler.resolve {eid:"id1,id2"}: breaks unworn items into stones (their level
        /// plus quality). Answers {itemCode: count}.</summary>
        static object EquipResolve(Ctx c, JsonObject body)
        {
            List<JsonObject> eqs = S(body, "eid").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => FindEquip(c, long.Parse(x.Trim()))).ToList();
            if (eqs.Count == 0) throw new Refused("请选择要分解的装备");
            if (eqs.Any(e => N(e, "gen") != 0)) throw new Refused("穿戴中的装备不能分解");
            long stones = 0;
            foreach (JsonObject e in eqs)
            {
                stones += N(e, "level", 1) + N(EquipDef(N(e, "eid")), "grow") / 5;
                c.List("equips").Remove(e);
            }
            AddItem(c, "eqStoneR", stones);
            return new JsonObject { { "eqStoneR", stones } };
        }

        /// <summary>player.equipHandler.listSp: my equipment pieces [{item_id, cnt, mline} + the table item].</summary>
        static object EquipListSp(Ctx c, JsonObject body)
        {
            JsonArray list = new JsonArray();
            foreach (var p in Pieces(c, "eqSp"))
            {
                JsonObject r = EquipJson(c, new JsonObject { { "id", 0 }, { "eid", long.Parse(p.Key.Substring(4)) }, { "level", 1 }, { "gen", 0 } });
                r["item_id"] = p.Key; r["cnt"] = p.Value; r["mline"] = SpNeeded;
                r["per_sp"] = SpPrice(r);
                list.Add(r);
            }
            return list;
        }

        /// <summary>A piece's price: 2 a quality point, in gift money, then gems (key2).</summary>
        static JsonObject SpPrice(JsonObject eq) { return new JsonObject { { "key", "gem_blue" }, { "cnt", 2 * N(eq, "grow") }, { "key2", "gem" } }; }

        /// <summary>player.equipHandler.buySp {item_id, cnt}: buys pieces at their price. Answers {cnt (pieces now)}.</summary>
        static object EquipBuySp(Ctx c, JsonObject body)
        {
            string key = S(body, "item_id");
            long cnt = N(body, "cnt");
            if (!key.StartsWith("eqSp")) throw new Refused("碎片不存在");
            if (cnt < 1) throw new Refused("购买数量错误");
            PayCost(c, SpPrice(EquipDef(long.Parse(key.Substring(4)))), cnt);
            AddItem(c, key, cnt);
            return new JsonObject { { "cnt", Item(c, key) } };
        }

        /// <summary>The equipment shop's goods: id -> {eid, cost}; each good is one item of the equipment table.</summary>
        static readonly JsonObject EqShopGoods = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(@"{
 ""eq1"": { ""eid"": 1,  ""cost"": { ""key"": ""gem"", ""cnt"": 20 } },
 ""eq2"": { ""eid"": 2,  ""cost"": { ""key"": ""gem"", ""cnt"": 20 } },
 ""eq11"": { ""eid"": 11, ""cost"": { ""key"": ""gem"", ""cnt"": 120, ""key2"": ""gem_blue"" } },
 ""eq12"": { ""eid"": 12, ""cost"": { ""key"": ""gem"", ""cnt"": 120, ""key2"": ""gem_blue"" } }
}");

        /// <summary>player.shopHandler.shop {type:"eqShop"} (sent on by the shop's route): the goods as the gem shop's rows,
        /// get = the table item at level 1.</summary>
        static object EqShop(Ctx c)
        {
            JsonArray list = new JsonArray();
            foreach (var kv in EqShopGoods)
            {
                JsonObject g = (JsonObject)kv.Value;
                JsonObject get = EquipJson(c, new JsonObject { { "id", 0 }, { "eid", N(g, "eid") }, { "level", 1 }, { "gen", 0 } });
                get["key"] = "equip"; get["cnt"] = 1;
                list.Add(new JsonObject { { "id", kv.Key }, { "name", S(get, "name") }, { "desc", "品质" + N(get, "grow") + "的装备" },
                    { "type", "eqShop" }, { "left", -1 }, { "cost", Server.Copy(g["cost"]) }, { "get", get } });
            }
            return list;
        }

        /// <summary>player.shopHandler.shopBuy {type:"eqShop", id} (sent on by the shop's route): one item for its price, into the bag.</summary>
        static object EqShopBuy(Ctx c, JsonObject body)
        {
            object g;
            if (!EqShopGoods.TryGetValue(S(body, "id"), out g)) throw new Refused("商品不存在");
            PayCost(c, (JsonObject)((JsonObject)g)["cost"], 1);
            return EquipJson(c, NewEquip(c, N((JsonObject)g, "eid")));
        }

        static JsonObject NewEquip(Ctx c, long eid)
        {
            EquipDef(eid);
            long id = 1;
            foreach (JsonObject o in c.List("equips")) id = Math.Max(id, N(o, "id") + 1);
            JsonObject e = new JsonObject { { "id", id }, { "eid", eid }, { "level", 1 }, { "gen", 0 } };
            c.List("equips").Add(e);
            return e;
        }

        /// <summary>player.equipHandler.mergeSp {item_id}: mline pieces become the item. Answers it.</summary>
        static object EquipMergeSp(Ctx c, JsonObject body)
        {
            string key = S(body, "item_id");
            if (!key.StartsWith("eqSp")) throw new Refused("碎片不存在");
            if (Item(c, key) < SpNeeded) throw new Refused("碎片数量不足");
            AddItem(c, key, -SpNeeded);
            return EquipJson(c, NewEquip(c, long.Parse(key.Substring(4))));
        }
    }
}
