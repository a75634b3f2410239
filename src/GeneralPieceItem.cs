/*
 * A row for one stack of general fragments. It shows collected over needed, fills the progress bar
 * and enables the assemble button only when model.Count is at least 1. Clicking asks the parent
 * GeneralPieceList to merge.
 */
using SimpleJson;
using UnityEngine;

public class GeneralPieceItem : GeneralItem<GeneralPieceModel>
{
    UIButton btn;

    void Start()
    {
        Transform tran = this.transform;
        btn = Util.Find<UIButton>(tran, "button1");
        base.Start();
        EventDelegate.Add(btn.onClick, AssembleGeneral);
    }

    public override void UpdateContent()
    {
        base.UpdateContent();
        head.baseGeneral = model;
        Transform tran = this.transform;
        float merge = model.Count;

        // At a Count of 1 or more the bar is full; below that the fraction shows, so 0.6 fills 60
        // percent.
        Util.Find<UIProgressBar>(tran, "shuxing1_sprite/exp").value = merge >= 1 ? 1 : merge % 1;
        Util.Find<UILabel>(tran, "shuxing1_sprite/exp/Label").text = string.Format("{0}/{1}", model.cnt, model.mline);

        btn.isEnabled = merge >= 1;
    }

    private void AssembleGeneral()
    {
        GeneralPieceList list = NGUITools.FindInParents<GeneralPieceList>(this.transform);
        if (list != null)
        {
            list.AssembleGeneral(this);
        }
    }
}
