/*
 * Clan hub popup for a player outside a clan, with tabs for the clan list, creating a clan and
 * received invites. The first click on a tab button instantiates its content prefab under panels
 * and caches it by button name. Each click shows only that tab's content and disables the chosen
 * button. The panel also follows Player events: unread invites light the invite tab, and a
 * positive clan value closes the hub and opens MyClan. Both subscriptions are dropped in
 * OnDestroy.
 */
using SimpleJson;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClanPanel : PopupView
{
    /// <summary>
    /// Index of the button child selected at Start; the buttons under Container/btns must be
    /// ordered List, Create, Invite to match.
    /// </summary>
    public static TabId tab_on_start = TabId.List;

    public enum TabId
    {
        List,
        Create,
        Invite
    }

    Transform btns;
    Transform panels;
    GameObject searchBtn;
    UIInput input;
    string inputStr;

    Dictionary<string, GameObject> contents = new Dictionary<string, GameObject>();

    Transform tranBtnInvite;

    GameObject getPrefab(string name)
    {
        string strPath = string.Empty;
        // An unknown button name gives an empty path and a null prefab.
        switch (name)
        {
            case "Button0":
                strPath = "ClanList";
                break;
            case "Button1":
                strPath = "ClanCreat";
                break;
            case "Button2":
                strPath = "ClanInviteReceive";
                break;
        }
        if (!string.IsNullOrEmpty(strPath))
        {
            return Resources.Load<GameObject>("prefab2/Clan/" + strPath);
        }
        return null;
    }

    // Use this for initialization
    void Start()
    {
        base.Start();
        panels = Find ("Container/panels");
        btns = Find ("Container/btns");
        foreach (Transform child in btns) {
            UIEventListener.Get (child.gameObject).onClick = ChangeTable;
        }

        if (Defines.InReview) {
            Find("Container/bg/backright").gameObject.SetActive(false);
			Find ("Container/bg/backpic").gameObject.SetActive(false);
		} else {
			Find ("Container/bg/backright").gameObject.SetActive(true);
			Find ("Container/bg/backpic").gameObject.SetActive(true);
		}

        // Set before UpdateUnread and the event subscriptions, which all use it.
        player = Player.instance();
        tranBtnInvite = cacheTran.FindChild("Container/btns/Button2");
        ChangeTable(btns.GetChild((int)tab_on_start).gameObject);

        UpdateUnread();

        player.onChange += ChangeTip;
        player.onUnreadChange += OnUnreadChange;
    }

    void OnUnreadChange(Player.UnreadMsgType type, int count)
    {
        if (type == Player.UnreadMsgType.ClanInvite)
        {
            Util.SetLight(tranBtnInvite, count > 0);
        }
    }

    void ChangeTip(string key, object value)
    {
        if (key != "clan")
        {
            return;
        }
        // A clan value above zero closes the hub; zero or less is ignored.
        if (Convert.ToInt32(value) > 0)
        {
            Close();

            // The invitation list may have opened the clan view already.
            if (myclan == null && MyClan.instance == null)
            {
                myclan = Util.CreateView<MyClan>(string.Empty);
            }
        }
    }

    void UpdateUnread()
    {
        Util.SetLight(tranBtnInvite, player.GetUnread(Player.UnreadMsgType.ClanInvite) > 0);
    }

    public void OpenFuli()
    {
        Find("Container/HaochuTkuang").gameObject.SetActive(true);
    }

    public void CloseFuli()
    {
        Find("Container/HaochuTkuang").gameObject.SetActive(false);

    }




    Player player;
    MyClan myclan;

    void ChangeTable(GameObject s)
    {
        string name = s.name;
        GameObject child = null;
        if (!contents.ContainsKey(name))
        {
            var prefab = getPrefab(name);
            // A button without a mapped prefab leaves the current tab unchanged.
            if (prefab == null)
            {
                return;
            }

            child = NGUITools.AddChild(panels.gameObject, prefab);
            // New contents start hidden, so the loop below and the final SetActive decide what
            // shows.
            child.SetActive(false);
            contents.Add(name, child);
        }
        else
        {
            child = contents[name];
        }


        // On the first call there is no previous tab, and every content created so far is
        // inactive, so nothing needs hiding.
        if (currentBtnEnabled != null)
        {
            currentBtnEnabled.isEnabled = true;

            foreach (var item in contents.Values)
            {
                if (item != null && item.activeSelf)
                {
                    item.SetActive(false);
                }
            }
        }
        currentBtnEnabled = s.GetComponent<UIButton>();
        currentBtnEnabled.isEnabled = false;
        child.SetActive(true);
    }

    UIButton currentBtnEnabled;

    void InputChange()
    {
        inputStr = input.value;
    }

    void SearchClan(GameObject s)
    {
    }



    void OnDestroy()
    {
        base.OnDestroy();
        // player stays null if Start never ran, in which case nothing was subscribed.
        if (player != null)
        {
            player.onUnreadChange -= OnUnreadChange;
            player.onChange -= ChangeTip;
        }
    }
}
