/*
 * Popup for renaming the player's character. open loads the prefab, adds it under the application
 * root and passes in the bag item and list that hold the rename item. Start wires all three
 * buttons to one dispatcher and asks the server for a random name to pre-fill. Update shows or
 * hides the length warning every frame. onOkClick checks the name and sends changeName; on success
 * LateClose uses up one of the item and closes the popup after a second.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using SimpleJson;

public class ChangeName : View
{
    UIInput input;
    UIButton btnDice;
    UIButton btnOk;
    UIButton btnFalse;
    UILabel msg;
    public BagPropItem item;
    public BagPropList list;

    public System.Action<string> onSave;
    bool bChange = false;
    bool isGettingName = false;

    /// <summary>
    /// The three GetComponent calls return the same ChangeName on the new instance. item and list
    /// are set here, before Start runs, so LateClose can rely on them.
    /// </summary>
    public static ChangeName open(BagPropItem model, BagPropList list)
    {
        GameObject go = Resources.Load<GameObject>("prefab2/guide/ChangeName");
        GameObject popObj = NGUITools.AddChild(GameApplication.instance.gameObject, go);
        popObj.GetComponent<ChangeName>().item = model;
        popObj.GetComponent<ChangeName>().list = list;
        return popObj.GetComponent<ChangeName>();
    }

    protected override void Awake()
    {
        base.Awake();
        input = this.Find<UIInput>("inputer");
        btnDice = this.Find<UIButton>("inputer/dice");
        btnOk = this.Find<UIButton>("btnOk");
        btnFalse = this.Find<UIButton>("btnFalse");
        msg = FindLabel("msg");
        msg.gameObject.SetActive(false);
    }

    void Start()
    {
        EventDelegate.Add(btnDice.onClick, btnHandler);
        EventDelegate.Add(btnOk.onClick, btnHandler);
        EventDelegate.Add(btnFalse.onClick, btnHandler);
        getRandName();
    }

    void btnHandler()
    {
        // Dispatches on the clicked object's name, so the prefab's buttons must keep the names
        // "dice", "btnOk" and "btnFalse".
        UIButton btn = UIButton.current;
        switch (btn.name)
        {
            case "dice":
                onDiceClick();
                break;
            case "btnOk":
                onOkClick();
                break;
            case "btnFalse":
                OnClose();
                break;
        }
    }

    void onDiceClick()
    {
        getRandName();
    }

    void OnClose()
    {
        this.Close();
    }

    void Update()
    {
        PanDuan();
    }

    void onOkClick()
    {
        // Length is measured with Util.GetLength, not string.Length. PanDuan uses the same
        // measure, so the upper bound of 20 here matches the warning label.
        int num = Util.GetLength(input.value);

        if (input.value == "请输入新的角色名" || string.IsNullOrEmpty(input.value)) return;
        if (input.value == Player.instance().name)
        {
            MessageBox.alert("该昵称已经存在");
            return;
        }
        
        // The button stays disabled while the request is pending so repeated taps send one rename.
        // Every early return below enables it again.
        btnOk.isEnabled = false;
        if (num > 20)
        {
            MessageBox.alert("名称长度不符合要求，请重新输入");
            btnOk.isEnabled = true;
            return;
        }
        if (num < 4)
        {
            MessageBox.alert("名称长度不符合要求，请重新输入");
            btnOk.isEnabled = true;
            return;
        }
        NetworkManager.instance.Request("player.playerHandler.changeName", new SimpleJson.JsonObject()
        {
            {"name",input.value}
        }, (PomeloResponse resp) =>
        {
            // The reply can arrive after the popup was destroyed. Unity's overloaded == makes a
            // destroyed component equal null, so the widgets are not touched then.
            if (this == null)
                return;
            if (resp.isOk())
            {
                btnOk.isEnabled = true;
                bChange = true;
                MessageBox.alert("角色名修改成功");
                // The coroutine is started by name, so this string must match the LateClose
                // method.
                StartCoroutine("LateClose");
            }
            else
            {
                MessageBox.alert(resp.getErr());
                btnOk.isEnabled = true;
            }
        });
    }

    IEnumerator LateClose()
    {
        // With no bag item nothing is used up and the popup just closes. With count 2 the row is
        // redrawn showing 1; with count 1 it reaches 0 and the whole list is refreshed instead.
        if (item != null)
        {
            item.model.count--;
            if (item.model.count > 0)
            {
                item.UpdateContent();
            }
            else
            {
                list.ReFrush();
            }
        }
        yield return new WaitForSeconds(1);
        this.Close();
    }

    void PanDuan()
    {
        int num = Util.GetLength(input.value);
        if (num > 20)
        {
            msg.gameObject.SetActive(true);
        }
        else
        {
            msg.gameObject.SetActive(false);
        }
    }

    void valid()
    {
    }



    void getRandName()
    {
        // Prevents overlapping random-name requests. The flag is cleared in the callback before
        // the destroyed check, so it resets even if the popup is gone.
        if (isGettingName) return;
        isGettingName = true;
        btnDice.isEnabled = false;
        NetworkManager.instance.Request("player.playerHandler.randName", (PomeloResponse resp) =>
        {
            isGettingName = false;
            if (this == null) return;
            btnDice.isEnabled = true;
            if (resp.isOk())
            {
                JsonObject data = resp.getData();
                // The username field of the reply replaces whatever is in the input.
                setInputValue(Convert.ToString(data["username"]));
            }
        });
    }

    void showErrMsg(string str)
    {
        msg.text = str;
        msg.gameObject.SetActive(true);
    }

    void hideErrMsg()
    {
        msg.gameObject.SetActive(false);
    }

    void setInputValue(string str)
    {
        input.value = str;
    }
}
