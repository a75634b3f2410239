/*
 * List view of clan envelopes fetched from clanGiftList, with show-more enabled. ShowList reorders
 * models so grabable ones come first, keeping the relative order within each group. Grabbing posts
 * clanGiftGet with the item's id; on success, if the reply carries info, it opens a HongBaoOpener
 * marked as grabbed with a model built from that info, then reloads the list. The static
 * RefreshList reloads the most recently awakened instance, if any, and a toggle stores a player
 * preference.
 */
using SimpleJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class QiangHbList : ListView<HongBaoModel, QiangHbItem>
{
    /// <summary>
    /// Set in Awake. After the object is destroyed, Unity's overloaded null comparison makes
    /// RefreshList skip it.
    /// </summary>
    private static QiangHbList mInstance;
    private UIToggle uTg;
    private UIButton btnStore;
    private Player player;
    private bool tgValue;

    public static void RefreshList()
    {
        if (mInstance != null)
        {
            mInstance.Reload();
        }
    }

    private void Awake()
    {
        QiangHbList.mInstance = this;
        base.Awake();
    }

    protected override string prefab_item_path
    {
        get
        {
            return "prefab2/HongBao/QiangHbItem";
        }
    }

    protected override PomeloRequest Query()
    {
        return NetworkManager.instance.Request("player.redHandler.clanGiftList", null);
    }

    protected override List<JsonObject> ParseData(PomeloResponse resp)
    {
        JsonObject data = resp.getData();
        return Util.JsonArrayToList(data["list"] as List<object>);
    }

    protected override bool Enable_Show_More
    {
        get
        {
            return true;
        }
    }


    protected override IEnumerator Start()
    {
        this.uTg = this.transform.FindChild("Container/tips/Toggle").GetComponent<UIToggle>();
        EventDelegate.Add(this.uTg.onChange, this.ChangeToggle);
        // Hooks the toggle first, then runs the base start coroutine and waits for it to finish.
        yield return base.StartCoroutine(base.Start());
        yield break;
    }

    private void ChangeToggle()
    {
        // Stores "1" or "0" under OpenQiangHbPanel through the Player indexer.
        this.tgValue = this.uTg.value;
        if (this.tgValue)
        {
            Player.instance()[Defines.PlayerPrefType.OpenQiangHbPanel] = "1";
        }
        else
        {
            Player.instance()[Defines.PlayerPrefType.OpenQiangHbPanel] = "0";
        }
    }

    public override void ShowList()
    {
        List<HongBaoModel> listLeft = new List<HongBaoModel>();
        List<HongBaoModel> listV = new List<HongBaoModel>();
        // Stable partition: models [A(no), B(yes), C(no), D(yes)] become [B, D, A, C].
        for (int i = 0; i < base.models.Count; i++)
        {
            if (base.models[i].grabable)
            {
                listLeft.Add(base.models[i]);
            }
            else
            {
                listV.Add(base.models[i]);
            }
        }
        listLeft.AddRange(listV);
        base.models = listLeft;
        base.ShowList();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }


    public void GrabItem(QiangHbItem item)
    {
        base.StartCoroutine(doGrab(item));
    }

    private IEnumerator doGrab(QiangHbItem item)
    {
        PomeloRequest req = NetworkManager.instance.Request("player.redHandler.clanGiftGet", new JsonObject
        {
            { "id", item.model.id }
        }, null);
        while (!req.IsDone)
        {
            yield return null;
        }
        PomeloResponse resp = req.Response;
        if (resp.IsOk)
        {
            JsonObject data = resp.getData();
            if ((data != null) && data.ContainsKey("info"))
            {
                // A malformed info object is logged instead of ending the coroutine, and the list
                // still reloads.
                try
                {
                    MyHongBaoModel model = new MyHongBaoModel(data["info"] as JsonObject);
                    HongBaoOpener opener = Util.CreateView<HongBaoOpener>(string.Empty);
                    opener.is_grab = true;
                    opener.model = model;
                }
                catch (Exception exception)
                {
                    Util.LogException(exception);
                }
            }
            // Runs after every successful reply, with or without info.
            this.Reload();
        }
        else
        {
            MessageBox.alert(resp.getErr(), 1f, null);
        }
    }
}
