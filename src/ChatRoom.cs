/*
 * Base chat room whose subclasses give the content and input paths and may change the routes and
 * item prefab. Start resolves the children and item prefab, subscribes one handler to three player
 * chat delegates, then waits for the recent list. Both the recent list and pushes go through
 * AddChats, which appends rows, trims to the cap and repositions the table. Sending is throttled
 * and clears the input only on success. OnDestroy removes the same three subscriptions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// Chat room panel: loads the recent messages of its channel from route_recent, lists them in the
/// content panel, adds the messages the server pushes for that channel, and sends what is typed in
/// the input on route_say. Without overrides the room is the clan channel.
/// </summary>
public abstract class ChatRoom : MonoBehaviour
{
    /// <summary>
    /// Row cap; when exceeded, the oldest rows are destroyed first.
    /// </summary>
    private const int MAX_ITEM_NUM = 100;

    /// <summary>
    /// The channel of a room follows its say route, as ChatPanel maps channels to routes.
    /// </summary>
    private static Dictionary<string, ChatModel.Channel> SayChannels = new Dictionary<string, ChatModel.Channel>()
    {
        {"player.clanHandler.chatSay", ChatModel.Channel.Clan},
        {"player.clanHandler.worldSay", ChatModel.Channel.World},
        {"player.clanHandler.personSay", ChatModel.Channel.Private},
    };

    protected Player player;
    protected Transform tranContent;
    protected UITable table;
    protected UIScrollView scrollView;
    protected UIInput input;
    protected GameObject prefabItem;
    protected List<ChatOtherItem> items = new List<ChatOtherItem>();
    /// <summary>
    /// Time of the last accepted send, in Util.now() units; compared in OnSubmit.
    /// </summary>
    private int lastSendTime = 0;

    protected abstract string content_panel_path { get; }

    protected abstract string input_path { get; }

    protected virtual string route_recent
    {
        get { return "player.clanHandler.chatList"; }
    }

    protected virtual string route_say
    {
        get { return "player.clanHandler.chatSay"; }
    }

    protected virtual string prefab_item_path
    {
        get { return "prefab2/Chat/ChatOtherItem"; }
    }

    /// <summary>
    /// A route_say missing from SayChannels gives Undefined, which OnChatNotify treats as accepting
    /// every channel.
    /// </summary>
    protected ChatModel.Channel channel
    {
        get
        {
            ChatModel.Channel c;
            if (SayChannels.TryGetValue(route_say, out c))
            {
                return c;
            }
            return ChatModel.Channel.Undefined;
        }
    }

    protected virtual IEnumerator Start()
    {
        player = Player.instance();
        Transform tran = transform;
        tranContent = tran.FindChild(content_panel_path);
        scrollView = tranContent.GetComponent<UIScrollView>();
        table = Util.Find<UITable>(tranContent, "Grid");
        input = Util.Find<UIInput>(tran, input_path);
        EventDelegate.Add(input.onSubmit, OnSubmit);

        prefabItem = Resources.Load<GameObject>(prefab_item_path);

        if (player != null)
        {
            // All three delegates feed one handler, which filters by this room's channel.
            player.chatNotify += OnChatNotify;
            player.onClanChatNotify += OnChatNotify;
            player.onWorldChatNotify += OnChatNotify;
        }

        yield return StartCoroutine(LoadRecent());
    }

    protected virtual void OnDestroy()
    {
        if (player != null)
        {
            player.chatNotify -= OnChatNotify;
            player.onClanChatNotify -= OnChatNotify;
            player.onWorldChatNotify -= OnChatNotify;
        }
    }

    IEnumerator LoadRecent()
    {
        // The channel goes out as its int value, Undefined included.
        JsonObject msg = new JsonObject() { { "type", (int)channel } };
        PomeloRequest req = NetworkManager.instance.Request(route_recent, msg);
        // Polled once per frame until the request finishes.
        while (!req.IsDone)
        {
            yield return null;
        }
        PomeloResponse resp = req.Response;
        // A failed load adds nothing and shows no message.
        if (!resp.IsOk)
        {
            yield break;
        }
        List<ChatModel> chats = new List<ChatModel>();
        JsonObject data = resp.getData();
        if (data != null && data.ContainsKey("list"))
        {
            Util.JsonArrayToList(data["list"]).ForEach(d =>
            {
                chats.Add(new ChatModel(d));
            });
        }
        // Oldest first, so the newest message ends at the bottom of the table.
        chats.Sort((x, y) => x.add_time.CompareTo(y.add_time));
        AddChats(chats);
    }

    void OnChatNotify(List<ChatModel> chats)
    {
        // True once the Unity object is destroyed, so a late push does nothing.
        if (this == null) return;
        ChatModel.Channel c = channel;
        // For example, a World room keeps only World messages from a mixed batch.
        AddChats(chats.FindAll(m => c == ChatModel.Channel.Undefined || m.channel == c));
    }

    protected void AddChats(List<ChatModel> chats)
    {
        // Nothing happens for an empty batch or before Start has loaded the prefab.
        if (chats.Count == 0 || prefabItem == null) return;
        chats.ForEach(m =>
        {
            GameObject go = NGUITools.AddChild(table.gameObject, prefabItem);
            ChatOtherItem item = NGUITools.AddMissingComponent<ChatOtherItem>(go);
            item.model = m;
            items.Add(item);
        });
        // Only the newest MAX_ITEM_NUM messages are kept.
        while (items.Count > MAX_ITEM_NUM)
        {
            ChatOtherItem old = items[0];
            items.RemoveAt(0);
            // Destroying is deferred to the end of the frame, so detaching first keeps the row out
            // of the reposition below.
            old.transform.parent = null;
            NGUITools.Destroy(old.gameObject);
        }
        table.repositionNow = true;
        if (scrollView != null)
        {
            scrollView.ResetPosition();
        }
    }

    void OnSubmit()
    {
        string note = input.value;
        if (string.IsNullOrEmpty(note))
        {
            MessageBox.alert("发送聊天内容不能为空。");
            return;
        }
        // The slot is taken when the send is accepted, so a failed send still blocks the next 5
        // units.
        if (Util.now() - lastSendTime < 5)
        {
            MessageBox.alert("发送消息的间隔时间应该大于5秒！");
            return;
        }
        lastSendTime = Util.now();
        StartCoroutine(Send(note));
    }

    IEnumerator Send(string note)
    {
        PomeloRequest req = NetworkManager.instance.Request(route_say, new JsonObject() { { "note", note } });
        while (!req.IsDone)
        {
            yield return null;
        }
        // The room may have been destroyed while the request ran.
        if (this == null) yield break;
        if (req.Response.IsOk)
        {
            // Only success clears the input, so failed text remains for another try.
            input.value = string.Empty;
        }
        else
        {
            MessageBox.alert("消息发送失败！");
        }
    }
}
