/*
 * Guided step that opens the team screen, shows a chosen general and prompts the player. It points
 * the cursor at the btnAutoChange button, then waits three seconds before finishing.
 */
using System;
using System.Collections;
using UnityEngine;

public class ActionGuideWearEquipment : ActionGuide
{
    public ActionGuideWearEquipment()
    {
    }
    ActionDataGeneral model
    {
        get { return (ActionDataGeneral)data; }
    }

    /// <summary>
    /// Returns the arrTeam position of the general whose id equals model.gid when gid is positive.
    /// Otherwise, or if no general matches, it returns the position of the lowest-level member, the
    /// earliest on ties, or 0 for an all-null array.
    /// </summary>
    private int FindGeneralIndex(GeneralModel[] arrTeam)
    {
        var gid = model.gid;
        int index = 0;
        if (gid > 0)
        {
            foreach (var g in arrTeam)
            {
                if (g != null && g.id == gid)
                    return index;
                index++;
            }
        }
        int least_level = Int32.MaxValue;
        int least_index = 0;
        // index is reset because the id search may have advanced it.
        index = 0;
        foreach (var g in arrTeam)
        {
            if (g != null)
            {
                int level = g.level;
                if (level < least_level)
                {
                    least_index = index;
                    least_level = level;
                }
            }
            index++;
        }
        return least_index;
    }

    protected override IEnumerator Execute()
    {
        yield return app.SetController(ControllerId.Team);
        var tv = TeamView.instance;
        while (!tv.isReady)
            yield return null;
        

        tv.ShowMember(FindGeneralIndex(tv.arrTeam));
        yield return ShowDialog("主公，您有武将没有穿戴装备，穿上装备后可以提升战斗力哦。", true);

        var btn = tv.info.FindChild("btnAutoChange");
        if (btn != null)
        {
            yield return guider.MoveCursorAndWaitClick(btn, default(Vector2), true);
            guider.BlockInput(false);
            yield return new WaitForSeconds(3);
        }
        Finish(true);
    }
}
