/*
 * Stacks short-lived tips vertically. showTip clones the "prefab/fight/BattleTip" resource and
 * starts a coroutine that fills in the text and style, claims the lowest free slot, and slides the
 * tip in from the left. The coroutine then pulses the tip's icon, waits three seconds, fades the
 * tip out and destroys it. A destroyed tip leaves a null slot that the next tip reuses, so tips
 * fill gaps before the stack grows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleTips : MonoBehaviour
{

    /// <summary>
    /// Static, so the resource is loaded once and shared by every BattleTips.
    /// </summary>
    private static GameObject _prefab;


    List<GameObject> tips = new List<GameObject>();

    int padding = 10;

    GameObject prefab
    {
        get
        {
            if (_prefab == null)
                _prefab = Resources.Load("prefab/fight/BattleTip") as GameObject;
            return _prefab;
        }
    }

    // Use this for initialization
    IEnumerator Start()
    {
        yield break;
    }

    public BattleTip showTip(string text, BattleTip.TipStyle style = BattleTip.TipStyle.Normal)
    {
        GameObject go = NGUITools.AddChild(gameObject, prefab);
        StartCoroutine(doShow(go, text, style));

        return go.GetComponent<BattleTip>();
    }

    /// <summary>
    /// Returns the index of the first slot whose tip has been destroyed, which Unity reports as
    /// null, or the list length if no slot is free; e.g. slots [tip, destroyed, tip] give 1.
    /// </summary>
    private int getFreePosition()
    {
        int index = 0;
        if (tips.Count > 0)
        {
            int i = 0;
            bool find = false;
            foreach (GameObject go in tips)
            {
                if (go == null)
                {
                    index = i;
                    find = true;
                    break;
                }
                i++;
            }

            if (!find)
            {
                index = tips.Count;
            }
        }
        return index;
    }

    #region IEnumerator doShow(GameObject go, string text, BattleTip.TipStyle style)
    private IEnumerator doShow(GameObject go, string text, BattleTip.TipStyle style)
    {
        Transform tran = go.transform;
        UIWidget w = go.GetComponent<UIWidget>();
        go.GetComponent<BattleTip>().style = style;
        tran.FindChild("text").GetComponent<UILabel>().text = text;

        int posIndex = getFreePosition();
        if (posIndex >= tips.Count)
            tips.Add(go);
        else
            tips[posIndex] = go;

        // The slot index sets the height; with a height of 40 and padding of 10, slot 2 sits at y
        // = 20 + 50 * 2 = 120.
        int targetY = w.height / 2 + (w.height + padding) * posIndex;
        // Starts one widget width left of the final x, so the tween slides the tip in.
        Vector3 pos = new Vector3(-w.width, targetY, 0);
        Vector3 targetPos = new Vector3(0, targetY, 0);
        tran.localPosition = pos;
        go.SetActive(true);
        TweenPosition tw = go.GetComponent<TweenPosition>();
        tw.from = pos;
        tw.to = targetPos;
        tw.enabled = true;
        yield return new WaitForSeconds(tw.duration);

        tran.FindChild("icon").GetComponent<TweenScale>().enabled = true;
        yield return new WaitForSeconds(3);

        TweenAlpha ta = tran.GetComponent<TweenAlpha>();
        ta.enabled = true;
        yield return new WaitForSeconds(ta.duration);

        // Destroying the tip leaves its slot entry null for getFreePosition to reuse.
        NGUITools.Destroy(go);
    }
    #endregion
}
