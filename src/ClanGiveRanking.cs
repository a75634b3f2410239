/*
 * Popup that attaches a ClanGiveRankingList to itself after the base Awake setup.
 */
using UnityEngine;


public class ClanGiveRanking : PopupView
{
    void Awake()
    {
        base.Awake();
        NGUITools.AddMissingComponent<ClanGiveRankingList>(this.gameObject);
    }

}
