/*
 * Profile popup opened from chat. Start fills the head from player, then requests
 * playerHandler.show with the player's pid and type 3, waiting one frame at a time. On success it
 * builds model, fills the name, level, note and power labels, and wires and reveals the
 * make-friend button. If the request fails, the coroutine stops there, with the labels untouched
 * and no click handler on the button.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using SimpleJson;

public class UserDetailChat : PopupView
{

    GeneralHead head;

    UILabel lbName;
    UILabel lbLevel;
    UILabel lbDesc;

    UILabel lbPower;
    UIButton btnMakeFriend;

    public BasePlayerModel player;

    public PlayerDetailModel model;

    public ChatPanel chatPanel;

    /// <summary>
    /// Tells PopupView which child acts as the close button.
    /// </summary>
    protected override string btn_close_path
    {
        get { return "btnClose"; }
    }
    // Use this for initialization
    IEnumerator Start()
    {
        base.Start();

        lbName = Util.Find<UILabel>(cacheTran, "contentSprite/content/nickname");
        lbLevel = Util.Find<UILabel>(cacheTran, "contentSprite/content/level");
        lbDesc = Util.Find<UILabel>(cacheTran, "contentSprite/content/desc/Label");
        lbPower = Util.Find<UILabel>(cacheTran, "contentSprite/content/power/Value");

        head = Util.Find<GeneralHead>(cacheTran, "GeneralHead");
        btnMakeFriend = Util.Find<UIButton>(cacheTran, "btnAdd");

        head.playerModel = player;

        NetworkManager nm = NetworkManager.instance;
        string route = "player.playerHandler.show";
        JsonObject msg = new JsonObject();
        msg.Add("pid", player.pid);
        msg.Add("type", 3);

        PomeloRequest req = nm.Request(route, msg);

        while(!req.IsDone)
        {
            yield return null;
        }

        PomeloResponse resp = req.Response;

        if(!resp.IsOk)
        {
            yield break;
        }
        model = new PlayerDetailModel(resp.getData());

        UpdateContent();

        EventDelegate.Add(btnMakeFriend.onClick, MakeFriend);

        btnMakeFriend.gameObject.SetActive(true);

    }

    void UpdateContent()
    {
        if (model == null)
        {
            return;
        }

        lbName.text = model.name;
        lbLevel.text = string.Format("Lv.{0}", model.level);
        lbDesc.text = model.note;
        lbPower.text = string.Format("{0}", model.power);
    }

    void MakeFriend()
    {
        // Without a chatPanel the click does nothing and the popup stays open.
        if(chatPanel != null)
        {
            chatPanel.SetPrivateTarget();
            Close();
        }
    }
}
