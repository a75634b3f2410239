/*
 * Clan variant of ChatRoom. It points the base room at the clanContentPanel and clanInput
 * children, and on destroy it sends a chatLeave request before the base cleanup runs.
 */
using UnityEngine;
using System.Collections;

public class ClanChat : ChatRoom
{

    protected override System.Collections.IEnumerator Start()
    {
        yield return StartCoroutine(base.Start());
    }
    protected override void OnDestroy()
    {
        NetworkManager.instance.Request("player.clanHandler.chatLeave", null);
        base.OnDestroy();
    }
    protected override string content_panel_path {
        get {
            return "clanContentPanel";
        }
    }
    protected override string input_path {
        get {
            return "clanInput";
        }
    }
}
