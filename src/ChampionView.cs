/*
 * Arena ranking list requested with type 0. Before the base draws the rows, ShowList finds the
 * player's own entry by matching a server-prefixed pid and writes its rank to the sibling
 * lbPaim/num label.
 */
using UnityEngine;

public class ChampionView : ListView<WinModel, championItem>
{
	protected override string prefab_item_path {
		get {
			return "prefab2/fight/champItem";
		}
	}
		
	void Start()
    {
        contentPanel = GetComponent<UIPanel>();
        StartCoroutine(base.Start());
    }

    protected override PomeloRequest Query ()
	{
        return NetworkManager.instance.Request ("player.arena2Handler.rank", new SimpleJson.JsonObject()
        {
            {"type", 0}
        }, null);
	}

	protected override string empty_tips_path {
		get {
			return "empty";
		}
	}

    string ServerPid {
        get {
            // Builds "serverId:pid". For example, server 3 and pid 1001 give "3:1001", the form
            // compared against WinModel.pid.
            return string.Format("{0}:{1}", Player.instance().serId, Player.instance().pid);
        }
    }

    public override void ShowList()
    {
        string pid = ServerPid;
        int winRak = -1;
        
        foreach(WinModel model in models)
        {
            if(model.pid == pid)
            {
                winRak = model.winRank;
                break;
            }
        }

        // No match leaves -1, and a rank of 0 also falls to the else branch, so both cases show
        // the not-in-top-50 text.
        if(winRak > 0)
            transform.parent.FindChild("lbPaim/num").GetComponent<UILabel>().text = winRak.ToString();
        else
            transform.parent.FindChild("lbPaim/num").GetComponent<UILabel>().text = "未进入前50";

        base.ShowList();
    }
    
}
