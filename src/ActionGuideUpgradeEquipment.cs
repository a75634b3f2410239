/*
 * Guided step that opens the team screen and selects the first team member holding the equipment
 * named in the action data. It prompts the player, then walks the cursor to that equipment slot
 * and on to the strengthen button in the detail view. It finishes once the player has left the
 * team controller.
 */
using System.Collections;
using UnityEngine;

public class ActionGuideUpgradeEquipment : ActionGuide
{
    public ActionGuideUpgradeEquipment()
    {
    }
    ActionDataEquipment model
    {
        get { return (ActionDataEquipment)data; }
    }

    protected override IEnumerator Execute()
    {
        yield return app.SetController(ControllerId.Team);
        var tv = TeamView.instance;
        while (!tv.isReady)
            yield return null;
        // If no member holds the equipment, index 0 and the Armor slot stay as the defaults.
        int found_index = 0;
        int index = 0;
        EquipmentModel.Kind kind = EquipmentModel.Kind.Armor;
        foreach (var g in tv.arrTeam)
        {
            if (g != null)
            {
                var equip = g.GetEquipment(model.equipId);
                if (equip != null)
                {
                    found_index = index;
                    kind = equip.kind;
                    break;
                }
            }
            // index also counts null slots, so it stays a position in arrTeam.
            index++;
        }
        tv.ShowMember(found_index);
        yield return ShowDialog("主公，您的装备等级太低了，您可以通过强化提升装备等级", true);
        var btn = tv.equipmentItems[kind].transform;
        if (btn != null)
        {
            yield return guider.MoveCursorAndWaitClick(btn, default(Vector2), true);
            yield return new WaitForSeconds(0.5f);
            var detail = app.FindView<EquipmentDetail>();
            if (detail != null)
            {
                var str_btn = detail.Find("Container/btns/btnStrengthen");
                yield return guider.MoveCursorAndWaitClick(str_btn, default(Vector2), true);
                guider.BlockInput(false);
            }
            // Waits until the strengthen flow has switched away from the team controller.
            while (app.CurrentCtrlId == ControllerId.Team)
                yield return null;
        }
        Finish(true);
    }
}
