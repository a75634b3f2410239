/*
 * Test harness that wires each child of "buttons" to play an animation on every BattlePerson under
 * "map_desert", choosing the animation from the button's label text. It also lifts the frame-rate
 * cap and, after a one-second delay and then every five seconds, gives the cloth on
 * "InteractiveCloth" a random acceleration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleTest : MonoBehaviour
{

    static Dictionary<string, int> yz;
    #region MonoBehaviour implementation
    void Start()
    {
        Application.targetFrameRate = 1000;
        foreach (Transform t in transform.FindChild("buttons"))
        {
            UIEventListener.Get(t.gameObject).onClick += this.OnButtonClick;
        }

        this.InvokeRepeating("SetAcc", 1f, 5f);
    }

    void SetAcc()
    {
        var cloth = GameObject.Find("InteractiveCloth").GetComponent<Cloth>();
        cloth.randomAcceleration = new Vector3(UnityEngine.Random.Range(-1, -5), UnityEngine.Random.Range(0, -2), 0);
    }

    void OnButtonClick(GameObject btn)
    {

        var l = btn.transform.FindChild("Label").GetComponent<UILabel>();
        var txt = l.text;
        // Adjust is the default for labels not listed, the same as for "idle".
        PersonAnimator sta = PersonAnimator.Adjust;
        switch (txt)
        {
            case "attack":
                sta = PersonAnimator.Attack;
                break;
            case "idle":
                sta = PersonAnimator.Adjust;
                break;
            case "dead":
                sta = PersonAnimator.Dead;
                break;
            case "demage":
                sta = PersonAnimator.Demage;
                break;
            case "run":
                sta = PersonAnimator.Run;
                break;
            case "appear":
                sta = PersonAnimator.Appear;
                break;
        }

        var map = GameObject.Find("map_desert").transform;
        // Looked up fresh on every click, so persons added later are included.
        var scripts = map.GetComponentsInChildren<BattlePerson>();
        foreach (var item in scripts)
        {
            item.Play(sta);
        }


    }

    #endregion
}
