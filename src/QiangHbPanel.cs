/*
 * Popup that adds a QiangHbList component to its own object during Awake if missing.
 */
using UnityEngine;
public class QiangHbPanel : PopupView
{
    private void Awake()
    {
        base.Awake();
        NGUITools.AddMissingComponent<QiangHbList>(base.gameObject);
    }
}
