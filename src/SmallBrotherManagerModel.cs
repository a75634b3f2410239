/*
 * Parses a roommate overview: two harvest totals, a harvested flag, the gem cost and one entry per
 * listed roommate. Harvest and SmallBrother both map the server's "stock" key onto their wood
 * field.
 */
using System.Collections.Generic;
using SimpleJson;

public class SmallBrotherManagerModel : Model
{
    public class Harvest : Model
    {
        public int fp;

        public int gold;
        public int wood;

        public Harvest(JsonObject obj) : base(obj)
        {
            fp = GetInt("fp");
            gold = GetInt("gold");
            wood = GetInt("stock");
        }

        /// <summary>
        /// True when the three amounts sum above zero; for example fp 0, gold 0, wood 5 gives true.
        /// </summary>
        public bool hasHarvest
        {
            get
            {
                return (fp + gold + wood) > 0;
            }
        }
    }

    /// <summary>
    /// 宿友信息
    /// </summary>
    public class SmallBrother : BasePlayerModel
    {
        public int fp;

        public int gold;

        public int wood;

        public int brotherId;

        public SmallBrother()
        { }

        public SmallBrother(JsonObject obj) : base(obj)
        {
            fp = GetInt("fp");
            gold = GetInt("gold");
            wood = GetInt("stock");
            brotherId = GetInt("brother");
        }
    }

    public Harvest harvest;
    public Harvest gemHarvest;
    public int harvestGem;

    public bool harvested;

    public List<SmallBrother> brothers = new List<SmallBrother>();

    public SmallBrotherManagerModel()
    { }

    public SmallBrotherManagerModel(JsonObject obj) : base(obj)
    {
        // "gem_total" and "total" are indexed directly, so both must be present; missing "list"
        // only leaves brothers empty.
        gemHarvest = new Harvest(obj["gem_total"] as JsonObject);
        harvest = new Harvest(obj["total"] as JsonObject);
        harvested = GetBool("harvest");
        if(obj.ContainsKey("list"))
        {
            var list = Util.JsonArrayToList(obj["list"]);
            // Entries are added in server order.
            list.ForEach((SimpleJson.JsonObject b) =>
            {
                brothers.Add(new SmallBrother(b));
            });
        }
        harvestGem = GetInt("need_gem");
    }
}
