/*
 * Sets up the activity screen: once the base controller start finishes, it shows the main UI, puts
 * the activity panel prefab under this controller and records it in objects. It then reports
 * initialization and opens the panel's first page.
 */
using System;
using System.Collections;
using UnityEngine;
using SimpleJson;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class ActivityController : Controller
{
    public override ControllerId cid { get { return ControllerId.Activity; } }

    ActivityPanel activityPanel;

    public override string bgm { get { return "bgm/02"; } }

    protected override IEnumerator Start()
    {
        yield return StartCoroutine(base.Start());
        app.displayMainUI(true);
        var prefab = Resources.Load("prefab2/activity/ActivityPanel") as GameObject;
        var activetyGoPanel = NGUITools.AddChild(gameObject, prefab);
        objects.Add(activetyGoPanel);
        activetyGoPanel.gameObject.SetActive(true);
        activityPanel = activetyGoPanel.GetComponent<ActivityPanel>();
        OnInited(true);
        activityPanel.ShowFirstPanel();

    }
}
