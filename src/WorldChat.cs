/*
 * World channel of the chat room. It supplies the ChatRoom base with its content panel and input
 * paths and with the worldList and worldSay routes, and otherwise runs the base Start and
 * OnDestroy unchanged.
 */
using UnityEngine;
using System.Collections;
using SimpleJson;
using System.Collections.Generic;

public class WorldChat : ChatRoom
{
    protected override string content_panel_path
    {
        get { return "worldContentPanel"; }
    }

    protected override string input_path
    {
        get { return "worldInput"; }
    }

    protected override string route_recent
    {
        get { return "player.clanHandler.worldList"; }
    }

    protected override string route_say
    {
        get { return "player.clanHandler.worldSay"; }
    }

    // Use this for initialization
    protected override IEnumerator Start()
    {
        // Waits for the base coroutine, so the world room goes through the same startup as
        // ChatRoom.
        yield return StartCoroutine(base.Start());
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

}
