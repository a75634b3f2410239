/*
 * Spawns a bubble prefab under a parent at a world position, using the upward variant only when
 * direction equals Vector3.up; a positive time destroys it after that many seconds, and Start
 * copies text into the label.
 */
using UnityEngine;

public class UIBubble : MonoBehaviour
{
    public UILabel label;
    public string text;

    void Start()
    {
        label.text = text;
    }

    public static UIBubble BubbleTo(GameObject parent, Vector3 position, Vector3 direction, string p_text, float time = -1)
    {
        string sp = "prefab2/guide/Bubble";
        if (direction == Vector3.up)
        {
            sp = "prefab2/guide/BubbleUp";
        }
        GameObject go = NGUITools.AddChild(parent, Resources.Load<GameObject>(sp));
        go.transform.position = position;
        UIBubble b = go.GetComponent<UIBubble>();
        b.text = p_text;
        if (time > 0)
        {
            Destroy(go, time);
        }
        return b;
    }
}
