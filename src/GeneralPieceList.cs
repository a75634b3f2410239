/*
 * Lists general fragments from listSp, with the stacks closest to completion first. Assembling
 * sends mergeSp for one item and waits for the reply. It then removes one full set from the count,
 * redraws the row and shows the new general. Finally it flags the sibling general list to reload
 * and takes it out of decompose mode.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJson;

public class GeneralPieceList : ListView<GeneralPieceModel, GeneralPieceItem>
{

    protected override string prefab_item_path
    {
        get { return "prefab2/General/GeneralPieceItem"; }
    }

    protected override string content_panel_path
    {
        get { return "ListViewPanel"; }
    }

    protected override bool Enable_Show_More
    {
        get
        {
            return true;
        }
    }

    protected override string empty_tips_path
    {
        get { return "empty"; }
    }

    protected override PomeloRequest Query()
    {
        return NetworkManager.instance.Request("player.generalHandler.listSp");
    }

    public void AssembleGeneral(GeneralPieceItem item)
    {
        StartCoroutine(doAssembleGeneral(item));
    }
    IEnumerator doAssembleGeneral(GeneralPieceItem item)
    {
        GeneralPieceModel model = item.model;
        PomeloRequest req = NetworkManager.instance.Request("player.generalHandler.mergeSp", new JsonObject()
        {
            {"item_id",model.item_id }
        });
        while (!req.IsDone)
        {
            yield return null;
        }
        PomeloResponse resp = req.Response;
        if (!resp.IsOk)
        {
            MessageBox.alert(resp.getErr(),1);
            yield break;
        }
        GeneralModel gen = new GeneralModel(resp.getData());
        // One merge uses mline fragments; for example, 25 held with mline 10 leaves 15.
        model.cnt -= model.mline;
        item.UpdateContent();
        GeneralAssembleResult rst = Util.CreateView<GeneralAssembleResult>();
        rst.model = gen;
        rst.Show(View.AnimatorType.Scale);

        // 如果武将列表打开，则刷新
        Transform tran_genlist=this.cacheTran.parent.FindChild("Generals");
        // Only acts if a sibling named "Generals" exists. The sprite name set below must match the
        // one GeneralList checks to tell that decompose mode is off.
        if (tran_genlist != null)
        {
            tran_genlist.GetComponent<GeneralList>().ReloadNow = true;
            tran_genlist.FindChild("fenjie").gameObject.SetActive(false);
            tran_genlist.FindChild("bottom").gameObject.SetActive(true);
            tran_genlist.FindChild("btns/sell_button").GetComponent<UIButton>().normalSprite = "icon_explode";
        }
    }

    protected override bool OnDataLoaded(List<GeneralPieceModel> model_list)
    {
        
        model_list = model_list.OrderByDescending(m =>
        {
            // The fill ratio times 1000 outweighs grow, so grow mostly orders near ties. For
            // example, 8/10 scores 800 plus grow and comes before 5/10 at 500 plus grow.
            return (float)m.cnt / (float)m.mline * 1000 + m.grow; 
        }).ToList<GeneralPieceModel>();
        return base.OnDataLoaded(model_list);
    }
}
