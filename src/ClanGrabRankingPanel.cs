/*
 * Popup that attaches a ClanGrabRankingList to itself after the base Awake setup.
 */
using UnityEngine;


public class ClanGrabRankingPanel : PopupView
{
    void Awake()
    {
        base.Awake();
        NGUITools.AddMissingComponent<ClanGrabRankingList>(this.gameObject);
    }

}
