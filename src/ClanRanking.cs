/*
 * Clan ranking popup. Awake attaches a list that requests the ranking and builds one
 * ClanRankingItem per clan. Each item shows rank, name, president, member count against the limit,
 * and power.
 */
using UnityEngine;

public class ClanRanking : PopupView
{


    void Awake()
    {
        base.Awake();
        NGUITools.AddMissingComponent<ClanRankingList>(gameObject);
    }
}

public class ClanRankingList : ListView<ClanModel, ClanRankingItem>
{

    protected override string prefab_item_path
    {
        get
        {
            return "prefab2/Clan/ClanRankingItem";
        }
    }

    /// <summary>
    /// Sends the route alone, with no parameter object.
    /// </summary>
    protected override PomeloRequest Query()
    {
        return NetworkManager.instance.Request("player.clanHandler.rank");
    }
}

public class ClanRankingItem : ListItem<ClanModel>
{
    public enum ApplyState
    {
        None, CanApply, Applying, Applyed
    }

    UILabel lbRanking;
    UILabel lbName;
    UILabel lbPsdName;
    UILabel lbMemeberCount;
    UILabel lbPower;
    // Use this for initialization
    void Start()
    {
        var cacheTran = this.transform;
        lbRanking = Util.Find<UILabel>(cacheTran, "lbRanking");
        lbName = Util.Find<UILabel>(cacheTran, "name");
        lbPsdName = Util.Find<UILabel>(cacheTran, "row1/value");
        lbMemeberCount = Util.Find<UILabel>(cacheTran, "row2/value");
        lbPower = Util.Find<UILabel>(cacheTran, "LabelPower");
       
        // Runs after the lookups, since it writes through these label fields.
        UpdateContent();
      
    }
    void OnApplyClick()
    {
        var list = NGUITools.FindInParents<ClanList>(transform);
    }
    void UpdateContent()
    {
        lbRanking.text = model.ranking.ToString();
        lbName.text = model.name;
        lbPsdName.text = model.president.name;
 

        lbMemeberCount.text = string.Format("{0} / {1}", model.member_count, model.member_limit);
        lbPower.text = model.power.ToString();

    }

}
