using UnityEngine;

/// <summary>
/// One row per opponent, with hp shown as a bar and as thirds.
/// </summary>
public class ClanFightPlayerItem<T> : ListItem<T> where T : ClanFightPlayerModel
{
    private UILabel name;
    private UILabel level;
    private GeneralHead head;
    private UIProgressBar bar;
    private UILabel pgLabel;
    private UIButton fightBtn;
    private UIButton searchBtn;

    // Use this for initialization
    protected void Start()
    {
        Transform t = transform;
        name = Util.Find<UILabel>(t, "name");
        level = Util.Find<UILabel>(t, "guoli_label/num");
        head = Util.Find<GeneralHead>(t, "GeneralHead");
        bar = Util.Find<UIProgressBar>(t, "hp/Sprite");
        pgLabel = Util.Find<UILabel>(t, "hp/Sprite/Label");
        fightBtn = Util.Find<UIButton>(t, "FightBtn");
        searchBtn = Util.Find<UIButton>(t, "SearchBtn");
    }

    public override void UpdateContent()
    {
        name.text = model.name;
        level.text = model.level.ToString();
        head.playerModel = model;
        // A maxHp of 0 gives a non-finite bar value.
        bar.value = (model.hp * 1.0f) / (model.maxHp * 1.0f);
        pgLabel.text = values_pg(bar.value);
    }

    /// <summary>
    /// Rounds up to whole thirds. For example, 0.5 becomes ceil(1.5) = 2, giving "2/3", and any hp
    /// above zero shows at least "1/3".
    /// </summary>
    private string values_pg(float val)
    {
        string value = string.Empty;
        value = Mathf.Ceil(val * 3) + "/3";
        return value;
    }
}
