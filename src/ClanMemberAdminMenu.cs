/*
 * Popup of admin actions for one clan member, opened from a ClanMemberItem that sets member and
 * memberItem before Start runs. Start wires the vice and kick buttons, labels the vice button by
 * the member's current rank and lays the buttons out. The vice action asks the server first and
 * changes the local model, label and owning row only after success. Kick closes the menu and
 * leaves the rest to the row.
 */
using SimpleJson;
using System.Collections;
using UnityEngine;

public class ClanMemberAdminMenu : PopupView
{
    public ClanModel.MemberModel member;
    public ClanMemberItem memberItem;

    GameObject goVice;
    UIButton btnVice;
    UIButton btnKick;
    UIGrid gridBtns;

    void Start()
    {
        base.Start();
        var cacheTran = this.cacheTran;
        var tranBtns = cacheTran.FindChild("Container/btns");
        btnVice = Util.Find<UIButton>(tranBtns, "btnVice");
        btnKick = Util.Find<UIButton>(tranBtns, "btnKick");
        goVice = btnVice.gameObject;
        UpdateViceBtn();

        EventDelegate.Add(btnVice.onClick, DoVice);
        EventDelegate.Add(btnKick.onClick, Kick);

        gridBtns = tranBtns.GetComponent<UIGrid>();
        gridBtns.Reposition();
    }

    void UpdateViceBtn()
    {
        var tran = goVice.transform;
        var label = Util.Find<UILabel>(tran, "Label");
        if (member.is_vice)
        {
            label.text = "取消副团长";
        }
        else
        {
            label.text = "任命副团长";
        }
    }

    void Kick()
    {
        Close(AnimatorType.None, null, true);
        memberItem.OnKickClick();
    }

    void DoVice()
    {
        // The request asks for the opposite of the current rank: type 1 appoints, 0 revokes.
        var flag = !member.is_vice;
        StartCoroutine(doVice(flag));
    }

    IEnumerator doVice(bool vice)
    {

        var req = NetworkManager.instance.Request("player.clanHandler.vice", new JsonObject()
        {
            {"clan_id",member.clan.id},
            {"tid",member.pid},
            {"type",vice?1:0},
        });

        // Polls once per frame until the request finishes.
        while (!req.IsDone)
        {
            yield return null;
        }

        var ret = req.Response;
        if (!ret.IsOk)
        {
            MessageBox.alert(ret.getErr());
            yield break;
        }

        // Local state changes only after the server accepts, so a failed request leaves the label
        // and the row untouched.
        member.is_vice = vice;

        UpdateViceBtn();

        if (memberItem != null)
        {
            memberItem.UpdateContent();
        }
    }

    #region 不要了
    void AddFriend()
    {
        this.StartCoroutine(doAddFriend());
    }

    IEnumerator doAddFriend()
    {

        var msg = new JsonObject();
        msg["fid"] = member.pid;

        var req = NetworkManager.instance.Request("player.friendHandler.invite", msg);

        while (!req.IsDone)
        {
            yield return null;
        }

        var ret = req.Response;

        if (!ret.IsOk)
        {
            MessageBox.alert("申请盟友失败，请重试！", 2f, null);
            yield break;
        }

        // A value of 2 is one of the two intFriend values that ClanMemberItem counts toward its
        // add-friend flag.
        member.intFriend = 2;

        MessageBox.alert("已申请 ");
        gridBtns.Reposition();
    }
    #endregion

}
