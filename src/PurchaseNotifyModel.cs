/*
 * Parses a purchase notification from the server into plain fields. Scalar fields are read only
 * when their key is present and otherwise keep their defaults. The "prize" array is a list of
 * groups, each turned into its own list of DropItemModel; the "weibo" object supplies a type
 * string and a reward list; and a "red" object becomes a MyHongBaoModel.
 */
using System.Collections.Generic;
using SimpleJson;

public class PurchaseNotifyModel : Model
{
    /// <summary>
    /// Reads its three counters from fixed keys; the enclosing constructor does not create one.
    /// </summary>
    public class HongBao : Model
    {
        public int count;
        public int val;
        public int clan_count;

        public HongBao(JsonObject obj) : base(obj)
        {
            count = GetInt("red_cnt");
            val = GetInt("red_val");
            clan_count = GetInt("clan_red");
        }
    }

    public MyHongBaoModel hong_bao;

    public int gem;

    public int amount;

    public string note;

    /// <summary>
    /// One inner list per group in the server's "prize" array, in the same order; for example [[a,
    /// b], [c]] gives two lists of sizes 2 and 1.
    /// </summary>
    public List<List<DropItemModel>> prizes = new List<List<DropItemModel>>();

    public List<DropItemModel> weibo = new List<DropItemModel>();
    /// <summary>
    /// Stays empty when "weibo" has no "type" key.
    /// </summary>
    public string wbType = string.Empty;

    public PurchaseNotifyModel(JsonObject obj) : base(obj)
    {
        if(obj.ContainsKey("gem"))
        {
            gem = GetInt("gem");
        }

        if(obj.ContainsKey("amount"))
        {
            amount = GetInt("amount");
        }

        if(obj.ContainsKey("note"))
        {
            note = GetString("note");
        }

        if(obj.ContainsKey("prize"))
        {
            List<object> arr = (List<object>)obj["prize"];
            arr.ForEach(delegate(object item) 
            { 
                List<DropItemModel> prize = new List<DropItemModel>();
                // Each group is cast directly, so a group that is not a JSON array throws
                // InvalidCastException.
                List<object> tmp = (List<object>)item;
                tmp.ForEach(delegate(object d) 
                {
                    prize.Add(new DropItemModel(d as JsonObject));
                });
                prizes.Add(prize);
            });
        }

        if(obj.ContainsKey("weibo"))
        {
            JsonObject reward = (JsonObject)obj["weibo"];
            if (reward.ContainsKey("type"))
            {
                wbType = reward["type"].ToString();
            }
            if (reward.ContainsKey("prize"))
            {
                List<object> reward_arr = (List<object>)reward["prize"];
                // An empty array leaves weibo empty, the same result as skipping the loop.
                if (reward_arr.Count!= 0)
                {
                    reward_arr.ForEach(delegate (object arr)
                    {
                        JsonObject reward_item = (JsonObject)arr;
                        weibo.Add(new DropItemModel(reward_item));
                    });
                }
            }
          
        }

        if(obj.ContainsKey("red"))
        {
            // Taken with "as", so a non-object value passes null to the MyHongBaoModel
            // constructor.
            hong_bao = new MyHongBaoModel(obj["red"] as JsonObject);
        }
    }
}
