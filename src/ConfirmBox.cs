/*
 * A confirm dialog that wires its confirm and cancel buttons, found by child name, to one click
 * handler, records which one was pressed, and reports that to onCloseCallback. Init runs once,
 * from Start or from an earlier setText, so text can be filled right after the prefab is created.
 * With closeOnButton the handler calls Close and leaves the report to onClosed, which Init sets to
 * doCloseCallback; otherwise the report is sent at once and the box stays open.
 */
using System;
using UnityEngine;

public class ConfirmBox : View
{
    public Action<bool> onCloseCallback;
    private bool mInited = false;
    private UILabel lbText;
    private UILabel lbTrue;
    private UILabel lbClose;
    private bool isConfirm;
    public string confirmBtnName = "Button_true";
    public string cancelBtnName = "Button_close";
    public bool closeOnButton = true;

    void Start()
    {
        Init();
        if (panel != null)
        {
            panel.depth = UIPanel.nextUnusedDepth;
        }
    }

    public UIPanel panel
    {
        get { return GetComponent<UIPanel>(); }
    }

    private void Init()
    {
        if (mInited)
        {
            return;
        }

        string[] list = new string[] { confirmBtnName, cancelBtnName };
        foreach (string item in list)
        {
            UIButton btn = Find<UIButton>(item);
            EventDelegate.Add(btn.onClick, new EventDelegate.Callback(buttonClickHandler));
        };

        onClosed = this.doCloseCallback;
        lbText = FindLabel("Label");
        lbTrue = FindLabel(confirmBtnName + "/Label");
        lbClose = FindLabel(cancelBtnName + "/Label");
        mInited = true;
    }

    public void setText(string text = "", string trueText = "", string closeText = "")
    {
        Init();
        lbText.text = text;
        // Null or empty button texts keep the labels' prefab text.
        if (!String.IsNullOrEmpty(trueText))
        {
            lbTrue.text = trueText;
        }
        if (!String.IsNullOrEmpty(closeText))
        {
            lbClose.text = closeText;
        }
    }

    private void buttonClickHandler()
    {
        GameObject obj = UIButton.current.gameObject;
        // Any button whose name differs from confirmBtnName counts as cancel.
        isConfirm = obj.name == confirmBtnName;
        if(closeOnButton) {
            Close(AnimatorType.None);
        }
        else {
            this.doCloseCallback(false);
        }
    }

    private void doCloseCallback(bool isHide)
    {
        if (onCloseCallback != null)
        {
            onCloseCallback(isConfirm);
        }
    }
}
