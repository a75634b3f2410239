/*
 * Generic list row that fills name, level, grade, icon and base stat rows from the ListItem model.
 * The level label and the icon are optional in the prefab.
 */
using UnityEngine;

public class EquipmentItem<T> : ListItem<T> where T: EquipmentModel {

    UILabel lbName;
    UILabel lbLevel;
    UILabel lbGrow;
    EquipmentIcon icon;
    protected void Start() {

        Transform tran = transform;
        lbName = tran.Find<UILabel>("name");
        lbLevel = tran.Find<UILabel>("level");
        lbGrow = tran.Find<UILabel>("grow");

        icon = tran.Find<EquipmentIcon>("EquipmentIcon");

        UpdateContent();
        

    }

    public override void UpdateContent() {

        lbName.text = model.NameColor;
        if (lbLevel != null) {
            lbLevel.text = string.Format("Lv. {0}", model.level);
        }
        lbGrow.text = string.Format("品质 {0}", model.grow);
        if(icon != null) {
            // The icon is given its model before it is activated, since EquipmentIcon reads equip
            // when it starts.
            icon.equip = model;
            icon.gameObject.SetActive(true);
        }

        UpdateEquipValue(transform.FindChild("values"), model.hp, model.bra, model.atk); ;

    }
    
    protected void UpdateEquipValue(Transform container, int hp, int bra, int atk) {
        UpdateEquipValue(container.FindChild("hp"), hp);
        UpdateEquipValue(container.FindChild("bra"), bra);
        UpdateEquipValue(container.FindChild("atk"), atk);
        container.GetComponent<UIGrid>().Reposition();
    }

    /// <summary>
    /// A zero or negative value hides the row and a positive one shows it, so the row follows the
    /// current model in both directions.
    /// </summary>
    protected void UpdateEquipValue(Transform tran, int val) {

        UILabel lb = tran.Find<UILabel>("Label");
        if (val > 0) {
            lb.text = string.Format("+{0}", val);
            tran.gameObject.SetActive(true);
        }
        else {
            tran.gameObject.SetActive(false);
        }
    }

}
