/*
 * Renders one member row and decides which of a rank badge, an admin button and a kick button to
 * show, and where. The choice depends on the viewer's clan role and the member's rank.
 * UpdateContent is public so the admin menu can redraw the row after changing is_vice. The kick
 * button hands off to the enclosing ClanMembersList, which confirms and sends the kick; the admin
 * button opens a ClanMemberAdminMenu bound to this row and its model.
 */
using UnityEngine;

public class ClanMemberItem : ListItem<ClanModel.MemberModel>
{

    /// <summary>
    /// Slot positions in the row. A single widget sits centred at y 0; when a badge and the admin
    /// button share the row, the badge moves up to y 32 and the button down to y -28.
    /// </summary>
    static readonly Vector3 pos_center = new Vector3(192, 0);
    static readonly Vector3 pos_above = new Vector3(192, 32);
    static readonly Vector3 pos_below = new Vector3(192, -28);

    private UILabel power;
    private UILabel name;
    private UILabel guoli;

    private UILabel tip;
    private UIButton btnKick;
    private GeneralHead head;
    private GameObject goAdminSprite;
    private GameObject goBtnKick;
    private GameObject goAdmin;
    private UIButton btnAdmin;
    void Start()
    {
        var cacheTran = this.transform;
        power = Util.Find<UILabel>(cacheTran, "powerSprite/num");
        name = Util.Find<UILabel>(cacheTran, "name");
        guoli = Util.Find<UILabel>(cacheTran, "guoli_label/num");
        tip = Util.Find<UILabel>(cacheTran, "talk_back/Label");
        head = Util.Find<GeneralHead>(cacheTran, "GeneralHead");
        goAdminSprite = cacheTran.FindChild("spAdmin").gameObject;
        btnKick = Util.Find<UIButton>(cacheTran, "btnKick");
        goBtnKick = btnKick.gameObject;
        goAdmin = cacheTran.FindChild("btnAdmin").gameObject;
        btnAdmin = goAdmin.GetComponent<UIButton>();

        UpdateContent();

        // The kick handler is hooked only if the first UpdateContent left the kick button visible.
        if (goBtnKick.activeSelf)
        {
            EventDelegate.Add(btnKick.onClick, OnKickClick);
        }
    }

    public void UpdateContent()
    {
        var player = Player.instance();

        name.text = model.name;

        guoli.text = model.level.ToString();
        tip.text = model.note;
        power.text = model.power.ToString();

        head.playerModel = model;

        var showAddFriend = !player.isClanAdmin && (model.intFriend == 0 || model.intFriend == 2);
        var showBtnKick = false;
        var showAdminSprite = false;
        var showBtnAdmin = false;

        var tranAdminSprite = goAdminSprite.transform;
        var tranAdmin = goAdmin.transform;
        var tranBtnKick = goBtnKick.transform;

        // Three viewer cases are checked in order: isClanAdmin, then ClanAdmin equal to 2, then
        // everyone else. In each case the president gets a centred badge.
        if (player.isClanAdmin)
        {
            if (model.is_president)
            {
                showAdminSprite = true;
                tranAdminSprite.localPosition = pos_center;
            }
            else if (model.is_vice)
            {
                // A vice gets the vice badge sprite. In the admin view the badge shares the row
                // with the admin button, so the two are split above and below.
                goAdminSprite.GetComponent<UISprite>().spriteName = "wz_fuhuizhang";
                tranAdminSprite.localPosition = pos_above;
                tranAdmin.localPosition = pos_below;
                showAdminSprite = true;
                showBtnAdmin = true;
            }
            else
            {
                // In the admin view, ordinary members get only the centred admin button.
                tranAdmin.localPosition = pos_center;
                showBtnAdmin = true;
            }
        }
        else if (player.ClanAdmin == 2)
        {
            if (model.is_president)
            {
                showAdminSprite = true;
                tranAdminSprite.localPosition = pos_center;
            }
            else if (model.is_vice)
            {
                goAdminSprite.GetComponent<UISprite>().spriteName = "wz_fuhuizhang";
                showAdminSprite = true;
                if (showAddFriend)
                {
                    tranAdminSprite.localPosition = pos_center;
                }
                else
                {
                    tranAdminSprite.localPosition = pos_center;
                }
            }
            else
            {
                // In the ClanAdmin 2 view only ordinary members get a kick button; president and
                // vice rows show just their badge.
                showBtnKick = true;

                if (showAddFriend)
                {
                    tranBtnKick.localPosition = pos_center;
                }
                else
                {
                    tranBtnKick.localPosition = pos_center;
                }
            }
        }
        else
        {
            // Other viewers see badges for president and vice, and no buttons at all.
            if (model.is_president)
            {
                showAdminSprite = true;
                if (showAddFriend)
                {
                    tranAdminSprite.localPosition = pos_center;
                }
                else
                {
                    tranAdminSprite.localPosition = pos_center;
                }
            }
            else if (model.is_vice)
            {
                goAdminSprite.GetComponent<UISprite>().spriteName = "wz_fuhuizhang";
                showAdminSprite = true;
                if (showAddFriend)
                {
                    tranAdminSprite.localPosition = pos_center;
                }
                else
                {
                    tranAdminSprite.localPosition = pos_center;
                }
            }
        }



        goBtnKick.SetActive(showBtnKick);
        goAdmin.SetActive(showBtnAdmin);
        goAdminSprite.SetActive(showAdminSprite);

        // Removing before adding keeps repeated UpdateContent calls from stacking a second
        // OnAdminClick on the same button.
        EventDelegate.Remove(btnAdmin.onClick, OnAdminClick);

        if (goAdmin.activeSelf)
        {
            EventDelegate.Add(goAdmin.GetComponent<UIButton>().onClick, OnAdminClick);
        }
    }

    void OnAdminClick()
    {
        // The menu reads member and memberItem in its Start, so both are set straight after
        // creation.
        var dlg = Util.CreateView<ClanMemberAdminMenu>(string.Empty);
        dlg.member = model;
        dlg.memberItem = this;
    }

    public void OnKickClick()
    {
        // Searches from this row's transform rather than the caller's, so the call from the admin
        // menu still reaches the row's list. With no list above, nothing happens.
        var list = NGUITools.FindInParents<ClanMembersList>(transform);
        if (list != null)
        {
            list.KickMember(this);
        }
    }
}
