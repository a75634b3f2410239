/*
 * Bag screen controller: it lists the bag view prefab in resources and, after the base
 * initialization coroutine completes, creates that view and reports success.
 */
using System;
using System.Collections;
using UnityEngine;
using SimpleJson;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class BagController : Controller
{
    public override ControllerId cid { get { return ControllerId.Bag; } }

    public override string bgm { get { return "bgm/01"; } }

    protected override string[] resources
    {
        get
        {
            return new string[]{
				"prefab2/Bag/BagView"
			};
        }
    }
    public override IEnumerator InitController(GameApplication pApp, ControllerId fromId)
    {
        yield return StartCoroutine(base.InitController(pApp, fromId));
        // Uses the same path that resources lists.
        CreateObject<BagView>("prefab2/Bag/BagView");
        OnInited(true);
    }
}
