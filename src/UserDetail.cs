/*
 * Displays another player's profile in a popup. Start looks up the widgets, hands the player model
 * to the head widget, then requests details by pid and yields each frame until the reply arrives.
 * On success it fills the labels and, only for non-friends, wires and shows an add-friend button
 * whose coroutine sends an invite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;

public class UserDetail : PopupView
{
    GeneralHead head;
    UILabel lbName, lbLevel, lbDesc, lbPower;
    UIButton btnMakeFriend;
    /// <summary>
    /// Must be set before Start, which reads pid from it.
    /// </summary>
    public BasePlayerModel player;
    public PlayerDetailModel model;
    protected override string btn_close_path
    {
        get
        {
            return "btnClose";
        }
    }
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
        PomeloRequest req = nm.Request("player.playerHandler.show", new JsonObject() { { "pid", player.pid }, { "type", 3 } }, null);
        while (!req.IsDone) yield return null;

        PomeloResponse resp = req.Response;
        // On a failed request the labels keep their prefab text and the friend button is never
        // wired.
        if (!resp.IsOk) yield break;
        model = new PlayerDetailModel(resp.getData());
        UpdateContent();
        if (model.friend_state == PlayerDetailModel.FriendState.NotFriend)
        {
            EventDelegate.Add(btnMakeFriend.onClick, MakeFriend);
            btnMakeFriend.gameObject.SetActive(true);
        }
    }

    private void UpdateContent()
    {
        if (model == null) return;
        lbName.text = model.name;
        lbLevel.text = string.Format("Lv.{0}", model.level);
        lbDesc.text = model.note;
        lbPower.text = string.Format("{0}", model.power);
    }

    void MakeFriend()
    {
        StartCoroutine(doMakeFriend());
    }

    IEnumerator doMakeFriend()
    {
        // Hidden before sending so it cannot be pressed twice; it stays hidden even if the invite
        // fails.
        btnMakeFriend.gameObject.SetActive(false);
        NetworkManager nm = NetworkManager.instance;
        PomeloRequest req = nm.Request("player.friendHandler.invite", new JsonObject() { { "fid", model.pid }}, null);
        while (!req.IsDone) yield return null;

        PomeloResponse resp = req.Response;
        if (!resp.IsOk)
        {
            MessageBox.alert(resp.getErr(), 1f, null);
            yield break;
        }
        MessageBox.alert("申请已发出！", 0.5f, null);
    }
}
