/*
 * Helpers for an animated object that destroy it, switch its Animator off, or, once a number pop
 * ends, move it back under sourcePool when set, reset its local position and stop the Animator.
 */
using UnityEngine;

public class AnimatorWidjet : MonoBehaviour {

    public float tmp_x;
    public float tmp_y;
    public float tmp_z;
    public BattleObject tmp_Battleobj;

    public Transform sourcePool;

    void DestorySelf() {

        GameObject.Destroy(gameObject);
    }
    void DisEnabledAnimator()
    {
        gameObject.GetComponent<Animator>().enabled = false;
    }

    public void onPopNumberFinish()
    {
        if (sourcePool != null)
        {
            transform.parent = sourcePool;
        }
        transform.localPosition = Vector3.zero;
        GetComponent<Animator>().enabled = false;
    }

}
