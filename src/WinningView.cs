/*
 * WinModel parses one arena ranking row. WinningView requests the type-1 arena2 ranking and lists
 * the rows with the winnerItem prefab. Before the base list is drawn, it writes the local player's
 * rank into its parent's lbSpPaim/num label.
 */
using System;
using SimpleJson;
using UnityEngine;

public class WinModel : Model
{
    public string name;
    public int power;//战斗力
    public int level;
    public int winRank;//名词
    public int winCnt;
    public string shenglv;
    public string boderName;
    public string pic;
    public string star;
    public string pid;
    /// <summary>
    /// Stays -1 only when the parameterless constructor is used; the json constructor takes it from
    /// "evo".
    /// </summary>
    public int index = -1;
    public WinModel()
    {
    }
	public WinModel(JsonObject info): base(info)
	{
        name = GetString("pname");
        power = GetInt("power");
        winRank = GetInt("rank");
        winCnt = GetInt("cnt");
        level = GetInt("level");
        pic = GetString("gpic");
        pid = GetString("pid");
		int wincount = GetInt("win");
		int fightcount = GetInt("total");
        index = GetInt("evo");       
		if (fightcount != 0) {
			// The win rate is a percentage rounded to two places: 7 wins out of 9 gives 77.78.
			// With a total of zero, shenglv stays null.
			double win = wincount * 100.0 / fightcount;
			shenglv = Math.Round(win, 2).ToString ();
		}
        // The same row json also yields the border and star sprites through GeneralModel.
        GeneralModel general = new GeneralModel(info);
        boderName = general.border;
        star = general.starSpriteName;
	}
}

public class WinningView : ListView<WinModel, winningItem>
{
    protected override string prefab_item_path
    {
        get
        {
            return "prefab2/fight/winnerItem";
        }
    }

	void Start() {
		contentPanel = this.GetComponent<UIPanel> ();
        // contentPanel is assigned before the base Start coroutine runs.
        StartCoroutine(base.Start());   
	}

	/*列表刷新*/
	protected override PomeloRequest Query()
	{
		 JsonObject json = new JsonObject(); 
		 json.Add("type",1);
		 return NetworkManager.instance.Request("player.arena2Handler.rank", json);
	}


    protected override string empty_tips_path
    {
        get
        {
            return ("empty");
        }
    }

	private string ServerPid{
		get{
			// Rows identify players as "serverId:pid", so the local id is built in the same form
			// for matching.
			return string.Format("{0}:{1}",  Player.instance().serId, Player.instance().pid  );
		}
	}

	public override void ShowList()
	{
		string serverpid = ServerPid;
		int ranl = -1;
		foreach (WinModel item in models)
		{
			if (item.pid==serverpid) {
				ranl = item.winRank;
				break;
			}
		}
		// ranl stays -1 when the player is not among the rows, so any non-positive rank shows the
		// not-in-top-50 text.
		if (ranl > 0) {
			this.transform.parent.FindChild ("lbSpPaim/num").GetComponent<UILabel> ().text = ranl.ToString ();
		} else {
			this.transform.parent.FindChild ("lbSpPaim/num").GetComponent<UILabel> ().text = "未进入前50";
		}
		base.ShowList();
	}
}
