/*
 * Popup that adds a HongBaoStoreList component to its own object during Awake if missing.
 */
using UnityEngine;
public class HongBaoStoreClan : PopupView
{
    private void Awake()
    {
        base.Awake();
        NGUITools.AddMissingComponent<HongBaoStoreList>(base.gameObject);
    }
}
