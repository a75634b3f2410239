/*
 * Runs a nickname entry screen: it fills the input with a server-suggested random name on start
 * and on each dice click, and sends the typed name to the player's nickname setter on OK. Update
 * re-measures the text every frame and shows the msg label while it is too long. onSave is called
 * with the name only after the server accepts it; rejections appear in a message box. The
 * isGettingName flag keeps random-name requests from overlapping.
 */
using UnityEngine;

public class GuideNameInputer : View {
    UIInput input;
    UIButton btnDice;
    UIButton btnOk;
    UILabel msg;

    public System.Action<string> onSave;
    bool isGettingName = false;

    /// <summary>
    /// Adds the prefab as a child of parent and returns the component on the new child, which is
    /// null if the prefab lacks it.
    /// </summary>
    public static GuideNameInputer GetInstance(GameObject parent) {
        var prefab = Resources.Load<GameObject>("prefab2/guide/NicknameInputer");
        var go = NGUITools.AddChild(parent, prefab);
        return go.GetComponent<GuideNameInputer>();
    }

    protected override void Awake() {
        base.Awake();
        input = this.Find<UIInput>("inputer");
        btnDice = this.Find<UIButton>("inputer/dice");
        btnOk = this.Find<UIButton>("btnOk");
        msg = FindLabel("msg");
        // The label starts hidden and is shown only by PanDuan when the name grows past 20.
        msg.gameObject.SetActive(false);
    }

	void Start () {
        EventDelegate.Add(btnDice.onClick, btnHandler);
        EventDelegate.Add(btnOk.onClick, btnHandler);

        getRandName();
	}

    /// <summary>
    /// Both buttons share this handler, which dispatches on the clicked object's name, so renaming
    /// "dice" or "btnOk" in the prefab leaves that button doing nothing.
    /// </summary>
    void btnHandler() {
        var clicked = UIButton.current;
        switch (clicked.name) {
            case "dice":
                onDiceClick();
                break;
            case "btnOk":
                onOkClick();
                break;
        }
    }

    void onDiceClick() {
        getRandName();
    }

    void Update() {
        PanDuan();
    }

	void onOkClick () {
        // Accepted lengths are 4 to 20 inclusive by Util.GetLength, e.g. 3 and 21 raise the same
        // alert, while an empty value or the hint text returns silently.
        var length = Util.GetLength(input.value);

        if (input.value == "请输入您的大名" || string.IsNullOrEmpty(input.value)) {

            return;
        }
        if (length > 20) {
            MessageBox.alert("名称长度不符合要求，请重新输入", 1, null);

            return;
        }
        if (length < 4) {
            MessageBox.alert("名称长度不符合要求，请重新输入", 1, null);

            return;
        }

        // onSave receives input.value as read when the reply arrives, not as it was when sent.
        Player.instance().SetNickName(input.value, cb => {
            if (cb.isOk()) {

                if (onSave != null) {
                    onSave(input.value);
                }

            } else {
                MessageBox.alert(cb.getErr(), 1, null);
            }
        });
	}



    /// <summary>
    /// Called every frame from Update, so the warning follows typing live, but it only shows and
    /// never blocks; onOkClick checks the length again.
    /// </summary>
    void PanDuan()
    {
        int length = Util.GetLength(input.value);

        if (length > 20)
        {
            msg.gameObject.SetActive(true);

        }
        else
        {
            msg.gameObject.SetActive(false);
        }
    }

 

    void valid() {

    }

    void getRandName() {
        if (isGettingName) {
            return;
        }

        isGettingName = true;
        btnDice.isEnabled = false;

        // The dice button stays disabled until a reply arrives, and a failed reply leaves the
        // input unchanged.
        NetworkManager.instance.Request("player.playerHandler.randName", resp => {
            isGettingName = false;

            // Unity's overloaded == is true once the component is destroyed, so the callback stops
            // before touching UI.
            if (this == null) {
                return;
            }

            btnDice.isEnabled = true;

            if (resp.isOk()) {
                var rnd = resp.getData();
                setInputValue(System.Convert.ToString(rnd["username"]));
            } else {
            }
        });

    }

    void showErrMsg(string str) {
        msg.text = str;
        msg.gameObject.SetActive(true);
    }

    void hideErrMsg() {
        msg.gameObject.SetActive(false);
    }

    void setInputValue(string str) {
        input.value = str;
    }
}
