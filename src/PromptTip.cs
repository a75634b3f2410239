/*
 * A view whose ClosePanel closes it with no animation.
 */
using UnityEngine;

public class PromptTip : View
{
    void Start()
    {
    }

    public void ClosePanel()
    {
        Close(AnimatorType.None);
    }
}
