/*
 * Fills the suit section of the equipment detail popup: one text line per suit bonus, highlighted
 * once enough pieces are owned, and one icon row per suit member built from a prefab loaded from
 * Resources. suitModel must be assigned before this object starts, since Start reads it straight
 * away.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EquipmentDetailSuit : MonoBehaviour{
    
    public EquipmentSuitModel suitModel;
    
    IEnumerator Start() {

        var tlist = GetComponent<UITextList>();
        var has_count = suitModel.Count;
        // Thresholds start at two pieces and rise by one per effect by list position, so with
        // Count 3 the first two effects show as earned and the third does not.
        var i = 2;
        suitModel.effects.ForEach(ef=>{
            tlist.Add(getEffectText(ef,has_count>=i));
            ++i;
        });

        Transform tran = transform;
        GameObject equipments = tran.FindChild("equipments").gameObject;

        ResourceRequest req = Resources.LoadAsync<GameObject>("prefab2/equipment/EquipmentSuitItem");
        yield return req;

        GameObject prefab = req.asset as GameObject;
        suitModel.list.ForEach(eq=>{
            GameObject go = NGUITools.AddChild(equipments,prefab);
            Transform go_tran = go.transform;
            EquipmentIcon icon = go_tran.Find<EquipmentIcon>("EquipmentIcon");
            icon.equip = eq;
            // Clicking a member icon does not open another detail popup, and checkHave greys the
            // members that are not owned.
            icon.OpenDetailOnClick = false;
			icon.checkHave = true;
            go_tran.Find<UILabel>("Label").text = eq.NameColor;
        });

        equipments.GetComponent<UIGrid>().Reposition();


    }
    
    string getEffectText(EquipmentModel.Effect ef,bool is_have){
        
        List<string> values = new List<string>();
        
        // Only positive stats are listed.
        if(ef.hp>0){
            values.Add(string.Format("兵力+{0}",ef.hp));
        }
        if(ef.atk>0){
            values.Add(string.Format("攻击+{0}",ef.atk));
        }
        if(ef.bra>0){
            values.Add(string.Format("谋略+{0}",ef.bra));
        }

        if(is_have){
            return string.Format("[186f09]装备{0}件:[-] [ab3e3e]{1}[-]",ef.count,string.Join(" ",values.ToArray()));
        }
        else{
            return string.Format("[9c8243]装备{0}件: {1}[-]",ef.count,string.Join(" ",values.ToArray()));
        }

    }

}
