/*
 * List view of opposing clan players built on ListView, with ClanFightPlayerItem rows; it reads
 * the fight state from the enclosing ClanFightPanel and shows a remaining-over-maximum counter.
 */
using UnityEngine;
using SimpleJson;

public class ClanFightOpponentList : ListView<ClanFightPlayerModel, ClanFightPlayerItem> 
{
	// Use this for initialization
	public int clanFightState
	{
		get
		{
			// Without an enclosing panel, the state reads as 0.
			if (clanFightPanel == null)
			{
				return 0;
			}
			return clanFightPanel.fightState;
		}
	}

	public int CountLeft;
	public int CountMax;

    override public bool QueryNeed
    {
        get { return false; }
    }

    override protected string content_panel_path
    {
        get { return "ContentPanel"; }
    }

    override protected string prefab_item_path
    {
        get { return "prefab2/Clan/ClanFightPlayerItem"; }
    }

    private ClanFightPanel clanFightPanel;
	private UILabel lbCount;

	void Start () 
	{
		clanFightPanel = NGUITools.FindInParents<ClanFightPanel>(cacheTran);
        lbCount = Util.Find<UILabel>(cacheTran, "countLabel/count");
        StartCoroutine(base.Start());
        // CountLeft and CountMax must be set before Start, because the counter is drawn once here
        // and not redrawn when they change.
        UpdateCount();
    }

	void UpdateCount()
	{
        // For example, CountLeft 2 and CountMax 5 give "2 / 5".
        lbCount.text = string.Format("{0} / {1}", CountLeft, CountMax);
    }
}
