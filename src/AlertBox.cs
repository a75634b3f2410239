/*
 * Shows a popup whose title and body labels are filled from the public title and content strings
 * once, at Start; changing the strings afterwards does not update the labels.
 */
using UnityEngine;

public class AlertBox : PopupView
{
    private UILabel lbTitle;
    private UILabel lbContent;
    public string title = string.Empty;
    public string content = string.Empty;

    void Start()
    {
        base.Start();
        lbTitle = Util.Find<UILabel>(this.cacheTran, "Container/title");
        lbContent = Util.Find<UILabel>(cacheTran, "Container/backdi/Label");
        UpdateContent();
    }

    private void UpdateContent()
    {
        lbTitle.text = title;
        lbContent.text = content;
    }
}
