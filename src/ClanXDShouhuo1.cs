/*
 * A popup that loads the harvest list from the server and puts the brothers into the
 * SmallBrotherManagerList on the same object. It shows the gold, wood and fp harvest values and
 * sets the harvest button's text and enabled state from the model. Clicking the button at
 * Container/back_title/btn opens a ClanXDShouhuo popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClanXDShouhuo1 : PopupView {
    private SmallBrotherManagerList list;
    private UIButton btnHarvest;
    SmallBrotherManagerModel model;
    
    private void Start()
    {
        base.Start();

        // The same button is also kept as btnHarvest, and UpdateHarvestBtn sets its state.
        EventDelegate.Add(Find<UIButton>("Container/back_title/btn").onClick, openShouhuo);

        this.list = GetComponent<SmallBrotherManagerList>();
        this.btnHarvest = Util.Find<UIButton>(this.cacheTran, "Container/back_title/btn");

        StartCoroutine(Query());
    }

    IEnumerator Query()
    {
        PomeloRequest req = NetworkManager.instance.Request("player.brotherHandler.harvestList");
        while (!req.IsDone)
            yield return null;
        PomeloResponse resp = req.Response;
        // On error the coroutine stops silently, with no alert and no content shown.
        if (!resp.IsOk)
            yield break;
        this.model = new SmallBrotherManagerModel(resp.getData());
        this.UpdateContent();
    }

    void UpdateContent()
    {
        list.models.AddRange(this.model.brothers);
        this.list.enabled = true;

        Transform node = cacheTran.FindChild("Container/back_title");
        Util.Find<UILabel>(node, "gold/value").text = string.Format("{0}", model.harvest.gold);
        Util.Find<UILabel>(node, "wood/value").text = string.Format("{0}", model.harvest.wood);
        Util.Find<UILabel>(node, "sw/value").text = string.Format("{0}", model.harvest.fp);

        this.UpdateHarvestBtn();
    }

    void UpdateHarvestBtn()
    {
        UILabel lbLabel = Util.Find<UILabel>(this.btnHarvest.transform, "Label");
        // There are three cases: already harvested disables the button with zero spacing,
        // something to harvest enables it, and nothing to harvest disables it but keeps spacing at
        // 10.
        if (this.model.harvested)
        {
            lbLabel.text = "已收获";
            this.btnHarvest.isEnabled = false;
            lbLabel.spacingX = 0;
        }
        else if (this.model.harvest.hasHarvest)
        {
            lbLabel.text = "收获";
            this.btnHarvest.isEnabled = true;
            lbLabel.spacingX = 10;
        }
        else
        {
            lbLabel.text = "收获";
            lbLabel.spacingX = 10;
            this.btnHarvest.isEnabled = false;
        }
    }

    void openShouhuo()
    {
        ClanXDShouhuo shouhuo = Util.CreateListView<ClanXDShouhuo>();
    }

    public void tempOpenYaoqing(GameObject obj)
    {
        ClanXDInvition invite = Util.CreateListView<ClanXDInvition>();
    }
}
