/*
 * Popup for one quick-chat phrase. It shows content in its label and, on Enter or Delete, passes
 * the label text and the original content to quick, then closes.
 */
using UnityEngine;
using SimpleJson;

public class ChatShortcutOpener : PopupView
{

    public ChatQuick quick;
    UILabel label;

    public string content = string.Empty;
    // Use this for initialization
    void Start()
    {
        base.Start();
        label = Util.Find<UILabel>(this.transform, "Container/Container/Label");

        label.text = content;
        EventDelegate.Add(Find<UIButton>("Container/btnEnter").onClick, OnEnter);
        EventDelegate.Add(Find<UIButton>("Container/btnDel").onClick, onDel);
    }

    public void OnEnter()
    {
        string text = label.text;

        // An empty label is rejected and the popup stays open.
        if (text == string.Empty)
        {
            MessageBox.alert("请输入快捷文字内容！");
            return;
        }

        quick.OnQuickEnter(text, content);

        this.Close();
    }

    public void onDel()
    {
        string text = label.text;

        quick.OnQuickDel(text, content);

        this.Close();
    }
}
