/*
 * Guided step that opens the team screen and selects the member with the lowest rate value. It
 * prompts the player and moves the cursor to that member's btnQh button before finishing.
 */
using System;
using System.Collections;
using UnityEngine;

public class ActionGuideUpgradeGeneral : ActionGuide
{
    public ActionGuideUpgradeGeneral()
    {
    }
    protected override IEnumerator Execute()
    {
        yield return app.SetController(ControllerId.Team);
        var tv = TeamView.instance;
        while (!tv.isReady)
            yield return null;

        // Strict less-than keeps the earliest member on ties; with no members at all, index 0 is
        // shown.
        int min_evo = Int32.MaxValue;
        int min_index = 0;
        int index = 0;
        foreach (var g in tv.arrTeam)
        {
            if (g != null)
            {
                // rate is compared as an int after the cast.
                var evo = (int)g.rate;
                if (evo < min_evo)
                {
                    min_index = index;
                    min_evo = evo;
                }
            }
            index++;
        }
        tv.ShowMember(min_index);
        yield return ShowDialog("主公，武将强化可以提升武将等级，加强战斗力，快去看看吧。", true);
        var btn = tv.info.FindChild("btnQh");
        if (btn != null)
        {
            yield return guider.MoveCursorAndWaitClick(btn, default(Vector2), true);
            guider.BlockInput(false);
            var cg = app.FindView<GeneralQianghua>();
            while (cg != null)
                yield return null;
        }
        Finish(true);
    }
}
