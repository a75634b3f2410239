/*
 * Clan member popup and its list. ClanMembers shows a disband button to a player whose ClanAdmin
 * is 1 and a quit button to everyone else. When either request succeeds, it swaps the open MyClan
 * view for a fresh ClanPanel and closes. ClanMembersList fetches the members of its clan, attaches
 * that clan to each model and shows the count against the limit. A kick is confirmed, sent through
 * Player, counted in the static idx and followed by a reload. Pressing close passes the
 * accumulated idx to MyClan so it can adjust its member count.
 */
using System;
using UnityEngine;

public class ClanMembers : PopupView
{

    void Awake()
    {
        base.Awake();

        // Adds the list component to this object if the prefab doesn't already carry one.
        NGUITools.AddMissingComponent<ClanMembersList>(gameObject);

        if (Player.instance().ClanAdmin == 1)
        {
            transform.FindChild("Container/exitClan").gameObject.SetActive(true);
            transform.FindChild("Container/exitBtn").gameObject.SetActive(false);
        }
        else
        {
            transform.FindChild("Container/exitClan").gameObject.SetActive(false);
            transform.FindChild("Container/exitBtn").gameObject.SetActive(true);
        }


        EventDelegate.Add(transform.FindChild("Container/btnClose").GetComponent<UIButton>().onClick, ClosePanel);
        EventDelegate.Add(transform.FindChild("Container/exitClan").GetComponent<UIButton>().onClick, DissClan);
        EventDelegate.Add(transform.FindChild("Container/exitBtn").GetComponent<UIButton>().onClick, ShowExitPanel);

    }


    /// <summary>
    /// Net change in members since the last close; each successful kick subtracts one.
    /// </summary>
    public static int idx = 0;
    void ClosePanel()
    {
        // Example: two kicks leave idx at -2, so MyClan gets -2 and idx returns to 0. With no
        // MyClan open the value stays and carries over to the next close.
        if (idx != 0)
        {
            if (MyClan.instance != null)
            {
                MyClan.instance.ChangeMemberLength(idx);
                idx = 0;
            }
        }
    }


    public void ShowExitPanel()
    {
        MessageBox.confirm("[78523a]是否退出军团?[-]", BtnExit);
    }

    #region 退出军团
    void BtnExit(bool isExit)
    {
        if (isExit)
        {
            NetworkManager.request("player.clanHandler.quit", (obj) =>
            {
                // Unity's overloaded null test: if this view was destroyed while the request was
                // pending, the response is ignored.
                if (this == null)
                {
                    return;
                }

                if (obj.isOk())
                {
                    var UIRoot = NGUITools.FindInParents<UIRoot>(gameObject).gameObject;

                    // Requires a MyClan view somewhere under the same UIRoot.
                    var MyClanPanel = UIRoot.transform.GetComponentInChildren<MyClan>().gameObject;

                    var p = Util.CreateView<ClanPanel>("");

                    Destroy(MyClanPanel);

                    Close();

                }
                else
                {
                    MessageBox.alert("异常");
                }
            });
        }
    }
    #endregion

    #region 盟主解散军团 
    public void DissClan()
    {
        MessageBox.confirm("[78523a]是否解散军团?[-]", DissClanTrue);
    }

    void DissClanTrue(bool isTrue)
    {
        if (isTrue == true)
        {
            // Sends the player's own clan_id; a failed reply shows no message.
            NetworkManager.request("player.clanHandler.destroy", new SimpleJson.JsonObject(){
            {"clan_id",  Player.instance ().clan_id}
            }, (cb) =>
            {
                if (this == null)
                {
                    return;
                }
                if (cb.isOk())
                {
                    MessageBox.alert("军团已解散");
                    var UIRoot = NGUITools.FindInParents<UIRoot>(gameObject).gameObject;

                    var MyClanPanel = UIRoot.transform.GetComponentInChildren<MyClan>().gameObject;

                    var p = Util.CreateView<ClanPanel>("");
                    Destroy(MyClanPanel);

                    Close();

                }
            });


        }
    }
    #endregion
}

public class ClanMembersList : ListView<ClanModel.MemberModel, ClanMemberItem>
{

    UILabel lbCount;
    public ClanModel clan
    {
        get;
        set;
    }

    protected override string prefab_item_path
    {
        get
        {
            return "prefab2/Clan/ClanMemberItem";
        }
    }


    // Use this for initialization
    protected override System.Collections.IEnumerator Start()
    {
        // Found before the base Start, so it is ready for UpdateMemberCount.
        lbCount = Util.Find<UILabel>(cacheTran, "Container/LabelCount/value");
        yield return StartCoroutine(base.Start());

        // Puts the scrolling content one depth above this panel so it draws on top.
        contentPanel.depth = panel.depth + 1;

    }

    protected override PomeloRequest Query()
    {
        // Needs clan to be assigned before the query runs.
        return NetworkManager.instance.Request("player.clanHandler.member", new SimpleJson.JsonObject()
        {
            {"clan_id",clan.id },
        });
    }

    protected override ClanModel.MemberModel CreateModel(SimpleJson.JsonObject obj)
    {
        var model = base.CreateModel(obj);
        // Kick and vice requests read the clan id from each member's clan, so it is attached here.
        model.clan = clan;
        return model;
    }

    protected override System.Collections.Generic.List<SimpleJson.JsonObject> ParseData(PomeloResponse resp)
    {
        // The response data must carry a list array. Each entry is cast to JsonObject, and an
        // entry of another type becomes null.
        var list = resp.getData()["list"] as System.Collections.Generic.List<object>;
        var jsonList = new System.Collections.Generic.List<SimpleJson.JsonObject>();
        list.ForEach(obj =>
        {
            jsonList.Add(obj as SimpleJson.JsonObject);
        });
        return jsonList;
    }

    public void KickMember(ClanMemberItem item)
    {
        MessageBox.confirm(string.Format("[78523a]确定要将会员【{0}】踢出军团吗？[-]", item.model.name), onKick =>
        {
            if (onKick)
            {
                StartCoroutine(doKickMember(item));
            }
        });
    }

    System.Collections.IEnumerator doKickMember(ClanMemberItem item)
    {
        var member = item.model;
        var req = Player.instance().ClanKick(member.clan.id, member.pid);
        while (!req.IsDone)
        {
            yield return null;
        }
        var resp = req.Response;
        if (!resp.IsOk)
        {
            MessageBox.alert(resp.getErr(), 2f, null);
            yield break;
        }

        MessageBox.alert("已踢出" + item.model.name);
        // Counts the removal for MyClan, which learns of it when the panel's close button is
        // pressed.
        ClanMembers.idx--;
        Reload();
    }

    public override void ShowList()
    {
        base.ShowList();
        UpdateMemberCount();
    }

    void UpdateMemberCount()
    {
        // Counts the loaded models; for example, 18 members with a limit of 30 shows 18 / 30.
        lbCount.text = string.Format("{0} / {1}", models.Count, clan.member_limit);
    }
}
