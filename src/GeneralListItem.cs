/*
 * A row in the team-change general list. Start finds the labels and head widget, wires the up
 * button and fills them from model through UpdateContent. Pressing up, or calling UpGeneral, hands
 * the row to the nearest parent GeneralListView, which records the choice and closes.
 */
using UnityEngine;
using SimpleJson;

public class GeneralListItem : ListItem<GeneralModel>
{
    private GeneralHead head;
    private UILabel lbLevel;
    private UILabel lbName;
    private UILabel lbWuli;
    private UILabel lbZhili;
    private UILabel lbTipo;
    private UILabel lbPower;
    private UILabel lbGrow;

    void Start()
    {
        Transform tran = this.transform;
        head = Util.Find<GeneralHead>(tran, "GeneralHead");
        lbLevel = Util.Find<UILabel>(tran, "level_label/level_number");
        lbName = Util.Find<UILabel>(tran, "name_label");
        lbWuli = Util.Find<UILabel>(tran, "wuli/num");
        lbZhili = Util.Find<UILabel>(tran, "zhili/num");
        lbTipo = Util.Find<UILabel>(tran, "tipo/num");
        lbPower = Util.Find<UILabel>(tran, "shuxing1_sprite/wood_number");
        lbGrow = Util.Find<UILabel>(tran, "grow/num");
        EventDelegate.Add(Util.Find<UIButton>(tran,"up_button").onClick,btnClick);
        UpdateContent();
    }

    /// <summary>
    /// Needs Start to have found the widgets first. Each stat is written as plain text.
    /// </summary>
    public override void UpdateContent()
    {
        head.general = model;
        lbLevel.text = string.Format("{0}", model.level);
        lbName.text = string.Format("{0}", model.colorName);
        lbWuli.text = string.Format("{0}", model.wuli);
        lbZhili.text = string.Format("{0}", model.zhili);
        lbTipo.text = string.Format("{0}", model.tipo);
        lbPower.text = string.Format("{0}",model.power);
        lbGrow.text = string.Format("{0}",model.grow);
    }

    void btnClick()
    {
        // Does nothing if the row has no GeneralListView above it.
        GeneralListView list = NGUITools.FindInParents<GeneralListView>(this.transform);
        if (list != null)
        {
            list.UpGeneralItem(this);
        }
    }

    public void UpGeneral()
    {
        btnClick();
    }
}
