/*
 * Small chat ticker on the main screen. Start fetches recent chats through chatList, keeps them in
 * history sorted by add_time, and shows at most the last three. While enabled, the widget listens
 * to the player's chat, clan chat and world chat events. Each incoming batch reveals the chat
 * area, restarts the fade and color tweens and adds its lines. A batch that arrives while the
 * tweens run is held in oldChats until OnColorFinish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using SimpleJson;

public class ChatWidget : MonoBehaviour
{
    public GameObject icon;

    private Player player;
    private ChatWidgetContent content;
    private UIWidget mWidget;
    private Transform tran_content;
    private Transform tranCached;

    private GameObject chat_item_prefab;
    private GameObject icon_flash;
    private TweenAlpha tweenAlpha;
    private TweenColor tweenColor;
    /// <summary>
    /// True from ResetAlpha until OnColorFinish; while it is set, new batches wait in oldChats.
    /// </summary>
    private bool isAccess = false;
    /// <summary>
    /// Holds only the latest batch received during the tweens; an earlier pending batch is
    /// replaced.
    /// </summary>
    List<ChatModel> oldChats = null;


    private bool mIconDisplay = true;
    private float last_time = 0;
    private float chat_wait = 3f;

    bool mStarted = false;

    /// <summary>
    /// Player and widgets are cached here, so OnEnable, which Unity calls after Awake, can
    /// subscribe.
    /// </summary>
    void Awake()
    {
        mStarted = true;

        tranCached = transform;

        player = Player.instance();
        mWidget = GetComponent<UIWidget>();

        tran_content = tranCached.FindChild("Content");
        content = tran_content.GetComponent<ChatWidgetContent>();

        tweenAlpha = Util.Find<TweenAlpha>(tranCached, "Content");
        tweenColor = Util.Find<TweenColor>(tranCached, "Content");
    }

    // Use this for initialization
    IEnumerator Start()
    {
        Transform tran = transform;

        chat_item_prefab = tran_content.FindChild("LabelPrefab").gameObject;
        // Clicking the icon opens the chat panel; OpenChat ignores the click while IconDisplay is
        // false.
        if (icon != null)
            UIEventListener.Get(icon).onClick = (go) => OpenChat();

        UpdateIconDisplay();

        //获取最近消息
        yield return StartCoroutine(LoadRecent());

        int history_count = history.Count;
        if (history_count > 0)
        {
            // Example: with 5 history entries, GetRange(2, 3) shows the three newest, in time
            // order.
            int show_count = Mathf.Min(history_count, 3);
            AddChat(history.GetRange(history_count - show_count, show_count), false);
        }
    }


    // 历史
    List<ChatModel> history = new List<ChatModel>();

    public bool IconDisplay
    {
        get
        {
            return mIconDisplay;
        }
        set
        {
            if (mIconDisplay != value)
            {
                mIconDisplay = value;
                UpdateIconDisplay();
            }
        }
    }



    void UpdateIconDisplay()
    {
        if (icon != null)
        {
            icon.SetActive(mIconDisplay);
        }
    }

    void ResetAlpha()
    {
        isAccess = true;
        tweenAlpha.value = 1;
        tweenAlpha.ResetToBeginning();
        tweenAlpha.PlayForward();

        tweenColor.ResetToBeginning();
        tweenColor.PlayForward();
    }

    GameObject CreateChatLabel(ChatModel chat)
    {
        GameObject item = NGUITools.AddChild(this.gameObject, chat_item_prefab);

        UILabel label = item.GetComponent<UILabel>();

        string str_channel = string.Empty;
        switch (chat.channel)
        {
            case ChatModel.Channel.Clan:
                str_channel = "军团";
                break;
            case ChatModel.Channel.World:
                str_channel = "世界";
                break;
            case ChatModel.Channel.Private:
                str_channel = "私聊";
                break;
        }

        string content = string.Empty;
        // Red messages get their content formatted with a color by the model; other messages use
        // the raw content.
        if (chat.IsRed())
        {
            content = chat.FormatContent("d0461b");
        }
        else
        {
            content = chat.content;
        }

        // The channel tag and sender name keep their color tags; the message part goes through
        // BBFilter first.
        label.text = string.Format(@"[ffee62]【{0}】[-][4eb5d1]{1}: [-]{2}"
            , str_channel, chat.name, BBFilter.Replace(content, string.Empty));
        return item;
    }


    /// <summary>
    /// Matches any bracketed run without an inner closing bracket, so "a[b]c" becomes "ac".
    /// </summary>
    static Regex BBFilter = new Regex(@"\[[^]]+\]");
    // 打开聊天面板
    public void OpenChat()
    {
        if (!IconDisplay)
        {
            return;
        }

        ChatPanel.Open(ChatPanel.Channel.None);
    }

    IEnumerator LoadRecent()
    {
        List<ChatModel> chats = new List<ChatModel>();

        PomeloRequest req = NetworkManager.instance.Request("player.clanHandler.chatList");

        // Polls once per frame until the request finishes.
        while (!req.IsDone)
        {
            yield return null;
        }

        PomeloResponse resp = req.Response;

        // A failed response leaves history empty, and the ticker starts with no lines.
        if (resp.IsOk)
        {
            JsonObject data = resp.getData();

            if (data.ContainsKey("list"))
            {
                Util.JsonArrayToList(data["list"]).ForEach(d =>
                {
                    chats.Add(new ChatModel(d));
                });
            }
        }

        if (chats.Count > 0)
        {
            // Sorted by ascending add_time, so the last entries in history are the newest.
            chats.Sort((x, y) =>
            {
                return x.add_time.CompareTo(y.add_time);
            });

            history.AddRange(chats);
        }
    }

    void AddChat(ChatModel chat)
    {
        GameObject item = CreateChatLabel(chat);

        content.Add(item);

    }


    void AddChat(List<ChatModel> chats, bool mind = true)
    {
        chats.ForEach(chat =>
        {
            AddChat(chat);
        });
    }



    public void OnAlphaFinish()
    {
        IsShowChat(false);
    }

    public void OnColorFinish()
    {
        isAccess = false;

        // Flushes a held batch without restarting the tweens.
        if (oldChats != null)
        {
            AddChat(oldChats);
            oldChats = null;
        }
    }



    void IsShowChat(bool bl)
    {
        GameObject content = transform.FindChild("Content/chat").gameObject;
        content.SetActive(bl);
    }

    void ReceiveWorldChats(List<ChatModel> chats)
    {
        if (!isAccess)
        {
            IsShowChat(true);
            ResetAlpha();
            AddChat(chats);
        }
        else
        {
            oldChats = chats;
        }
    }

    void OnEnable()
    {
        if (player != null)
        {
            player.chatNotify += new Player.ChatNotifyDelegate(ReceiveWorldChats);
            player.onClanChatNotify += new Player.ChatNotifyDelegate(ReceiveWorldChats);
            player.onWorldChatNotify += new Player.ChatNotifyDelegate(ReceiveWorldChats);
        }
    }

    void OnDisable()
    {
        if (player != null)
        {
            // Removing a new delegate instance works because delegates compare equal when they
            // share target and method.
            player.chatNotify -= new Player.ChatNotifyDelegate(ReceiveWorldChats);
            player.onClanChatNotify -= new Player.ChatNotifyDelegate(ReceiveWorldChats);
            player.onWorldChatNotify -= new Player.ChatNotifyDelegate(ReceiveWorldChats);
        }
    }
}
