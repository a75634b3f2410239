using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Main menu popup; each button opens a panel and the menu closes after any click.
/// </summary>
public class MenuList : PopupView {

    private UIButton btn1;
    private UIButton btn2;
    private UIButton btn3;
    private UIButton btn4;
    private UIButton btn5;
    private UIButton btn6;
    private UIButton close;
    private UISprite mask;
    private SettingSystem settingSystem;
    private PersonalData personal;
    private MailBox mailbox;

	// Use this for initialization
	
	void Start () {
        // In CityHome the mask is nearly transparent yet still catches taps.
        if (GameApplication.instance.CurrentCtrlId == ControllerId.CityHome)
        {
            mask.alpha = 0.01f;
        }
        else
        {
            mask.alpha = 0.7f;
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    protected override void Awake()
    {
        base.Awake();

        btn1 = Find<UIButton>("Container/content/btn1");
        btn2 = Find<UIButton>("Container/content/btn2");
        btn3 = Find<UIButton>("Container/content/btn3");
        btn4 = Find<UIButton>("Container/content/btn4");
        btn5 = Find<UIButton>("Container/content/btn5");
        btn6 = Find<UIButton>("Container/content/btn6");
        close = Find<UIButton>("Container/titleBg/close");
        mask = Find<UISprite>("mask");

        // All buttons share ChooseClick, which dispatches by the clicked object's name.
        List<UIButton> btnList = new List<UIButton>(){
            btn1,btn2,btn3,btn4,btn5,btn6,close
        };

        btnList.ForEach(delegate(UIButton obj)
        {
            EventDelegate.Add(obj.onClick, ChooseClick);
        });

        // Unread markers are set once at Awake and do not refresh while the menu stays open.
        if (Player.instance().GetUnread(Player.UnreadMsgType.Mail) > 0)
        {
            Find<UISprite>("light", btn4.transform).gameObject.SetActive(true);
        }

        if (Player.instance().GetUnread(Player.UnreadMsgType.GenSp) > 0)
        {
            Find<UISprite>("light", btn2.transform).gameObject.SetActive(true);
        }

        // btn5 is checked for null, so the menu also works where that button is absent.
        if (btn5 != null)
        {
            setNewsIcon(btn5.transform, Player.instance().GetUnread(Player.UnreadMsgType.FriendApply) > 0);
        }
    }

    protected override void OnShow()
    {
        base.OnShow();
    }

    /// <summary>
    /// The marker is optional; a button with no "light" child is left as is.
    /// </summary>
    private void setNewsIcon(Transform tran, bool showed)
    {
        Transform children = tran.FindChild("light");
        if (children != null)
        {
            children.gameObject.SetActive(showed);
        }
    }

    private void ChooseClick()
    {
        UIButton btn = UIButton.current;
        // Cases must match the GameObject names in the prefab; renaming a button breaks its
        // action.
        switch (btn.name)
        {
            case "btn1":
                ShowBreeUpPanel();
                break;
            case "btn2":
                ShowGeneralPanel();
                break;
            case "btn3":
                ShowPersonal();
                break;
            case "btn4":
                MailBox.Open();
                break;
            case "btn5":
                ShowFriendsPanel();
                break;
            case "btn6":
                ShowSetSystem();
                break;
            case "close":
                Close(View.AnimatorType.Scale, null, true, 0.2f, 0);
                break;
            default:
                break;
        }
        // Runs for every click, so after the close case the menu is closed twice.
        Close(View.AnimatorType.None, null, true, 0.2f, 0);
    }
    
    void ShowFriendsPanel()
    {
        var childPrefab = (Resources.Load("prefab2/main/friends_Panel") as GameObject);

        GameObject parent = NGUITools.FindInParents<UIRoot>(gameObject).gameObject;
        var newChild = NGUITools.AddChild(parent, childPrefab);

        FriendslPanel gateDetail = newChild.GetComponent<FriendslPanel>();
        gateDetail.Show(View.AnimatorType.Scale, null, null, 0.2f, 0);
    }
    
    void ShowBreeUpPanel()
    {
        BreeUp.Open(0, string.Empty);
    }
    
    void ShowGeneralPanel()
    {
        GeneralPopupPanel.Open();
    }

    //设置
    void ShowSetSystem()
    {
        // The settings panel is cached and reused while this menu lives.
        if(settingSystem == null)
        {
            var childPrefab = (Resources.Load("prefab2/common/XitongShezhi") as GameObject);
            GameObject parent = NGUITools.FindInParents<UIRoot>(gameObject).gameObject;
            var newChild = NGUITools.AddChild(parent, childPrefab);
            settingSystem = newChild.GetComponent<SettingSystem>();
        }

        settingSystem.Show (View.AnimatorType.Scale, null, null, 0.2f, 0);
    }

    void ShowPersonal()
    {
        if (personal == null)
        {
            var childPrefab = (Resources.Load("prefab2/common/PersonalData") as GameObject);
            GameObject parent = NGUITools.FindInParents<UIRoot>(gameObject).gameObject;
            var newChild = NGUITools.AddChild(parent, childPrefab);
            personal = newChild.GetComponent<PersonalData>();
        }
        personal.Show(View.AnimatorType.Scale, null, null, 0.2f, 0);
    }

    void ShowMailBox()
    {
        if (mailbox == null)
        {
            var childPrefab = Resources.Load<GameObject>("prefab2/common/MailBox");

            GameObject parent = NGUITools.FindInParents<UIRoot>(gameObject).gameObject;
            var newChild = NGUITools.AddChild(parent, childPrefab);

            // Adds its own MailBox component and does not go through MailBox.instance.
            mailbox = newChild.AddComponent<MailBox>();
        }

        mailbox.Show(View.AnimatorType.Scale, null, null, 0.2f, 0);
    }
}
