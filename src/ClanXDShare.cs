/*
 * A popup that shares the general given by gid with brothers and takes shared generals back.
 * LoadContent fetches that general and the brother rows, fills the BrotherGeneralShareList, and
 * then fills the header. Share and Recycle take a row item and run coroutines that call the
 * server; on success they update the row model in place and redraw the row. Sharing to a row that
 * already holds a general first shows a ClanXDTihuan confirmation and goes on only if its OK
 * button was pressed. Open builds and shows the popup for an id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;

public class ClanXDShare : PopupView {

    /// <summary>
    /// Must be set before Start runs LoadContent, as Open does.
    /// </summary>
    public int gid;
    private BrotherGeneralShareList shareList;
    private GeneralModel general;
    
    private void Start()
    {
        base.Start();
        shareList = Util.Find<BrotherGeneralShareList>(cacheTran, "Container/Scroll View");
        StartCoroutine(LoadContent());
    }

    IEnumerator LoadContent()
    {
        PomeloRequest req = NetworkManager.instance.Request(
            "player.brotherHandler.shareList",
            new SimpleJson.JsonObject() {{"gid", gid}}
        );
        // Polls once per frame until the request completes.
        while (!req.IsDone)
            yield return null;
        PomeloResponse resp = req.Response;
        // On error the alert is shown, and neither the list nor the header is filled.
        if (!resp.IsOk)
        {
            MessageBox.alert(resp.getErr(), 1);
            yield break;
        }
        JsonObject data = (JsonObject)resp.getData();
        this.general = new GeneralModel(data["gen"] as JsonObject);
        this.shareList.CreateModels(Util.JsonArrayToList(data["list"]));
        shareList.enabled = true;

        this.UpdateGeneralInfo();
    }

    private void UpdateGeneralInfo()
    {
        Transform node = transform.FindChild("Container/back_title");
        Util.Find<GeneralHead>(node, "GeneralHead").general = general;
        Util.Find<UILabel>(node, "tipo/num").text = string.Format("{0}", general.tipo);
        Util.Find<UILabel>(node, "zhili/num").text = string.Format("{0}", general.zhili);
        Util.Find<UILabel>(node, "wuli/num").text = string.Format("{0}", general.wuli);
        Util.Find<UILabel>(node, "shuxing1_sprite/wood_number").text = string.Format("{0}", general.power);
        Util.Find<UILabel>(node, "SpecialTips/share/num").text = string.Format("{0}/{1}", 1, 3);
    }

    public void Share(BrotherGeneralShareItem item)
    {
        StartCoroutine(doShare(item));
    }

    public void Recycle(BrotherGeneralShareItem item)
    {
        StartCoroutine(doRecycle(item));
    }

    IEnumerator doRecycle(BrotherGeneralShareItem item)
    {
        BrotherGeneralShareModel model = item.model;
        PomeloRequest req = NetworkManager.instance.Request(
            "player.brotherHandler.takeBack",
            new SimpleJson.JsonObject() {
                { "tid", model.brotherId},
                { "gid", model.sharedGeneral.id },
            }
        );
        while (!req.IsDone)
            yield return null;
        PomeloResponse resp = req.Response;
        if (!resp.IsOk)
        {
            MessageBox.alert(resp.getErr(), 1);
            yield break;
        }
        // Clearing the local model and calling UpdateContent keeps the row in step without
        // reloading the whole list.
        model.shared = false;
        model.sharedGeneral = null;
        item.UpdateContent();
        MessageBox.alert("recycle success", 0.5f);
    }

    IEnumerator doShare(BrotherGeneralShareItem item)
    {
        BrotherGeneralShareModel model = item.model;
        // Only a row that already holds a shared general needs the replace confirmation.
        if (model.sharedGeneral != null)
        {
            bool IsReplaceConfirmDone = false;
            ClanXDTihuan th = Util.CreateView<ClanXDTihuan>("");
            th.generalFrom = model.sharedGeneral;
            th.generalTo = this.general;
            // The close callback fires on both OK and cancel, so isOkClicked decides whether the
            // share goes on.
            th.onClosed += delegate(bool isCancel)
            {
                IsReplaceConfirmDone = true;
            };
            th.Show(View.AnimatorType.None, null, null, 0.2f, 0);
            // Waits frame by frame until the confirmation popup closes.
            while (!IsReplaceConfirmDone)
                yield return null;
            // Closing without pressing OK ends the share without sending any request.
            if (!th.isOkClicked)
                yield break;
        }
        PomeloRequest req = NetworkManager.instance.Request(
            "player.brotherHandler.share",
            new SimpleJson.JsonObject() {
                { "tid", item.model.brotherId},
                { "gid", this.general.id},
            }
        );
        while (!req.IsDone)
            yield return null;
        PomeloResponse resp = req.Response;
        if (!resp.IsOk)
        {
            MessageBox.alert(resp.getErr(), 1);
            yield break;
        }
        // As in doRecycle, the row model is updated locally and the row redrawn after a successful share.
        model.shared = true;
        model.sharedGeneral = this.general;
        item.UpdateContent();
        MessageBox.alert("share success", 0.5f);
    }
    
    public void tempOpenTihuan(GameObject obj)
    {
        Debug.LogError("tempOpenTihuan");
        ClanXDTihuan Tihuan = Util.CreateListView<ClanXDTihuan>();
    }
    
    /// <summary>
    /// Creates the popup, sets gid before its Start runs, then shows it with no animation.
    /// </summary>
    public static void Open(int id)
    {
        ClanXDShare newWin = Util.CreateView<ClanXDShare>("");
        newWin.gid = id;
        newWin.Show(View.AnimatorType.None, null, null, 0.2f, 0);
    }
}
