/*
 * Guide panel with four tabs, each a button paired with a scroll view. Open creates the panel from
 * its prefab when needed, records the wanted tab and shows the panel. OnShow maps that tab to its
 * button and calls ChoosePanel, which resets all tabs, disables the chosen button, shows its
 * scroll view and, for tabs 0 to 2, fills its grid from config/breeup_tips_N. Each grid is filled
 * only once. When currentPsBool is set, the filled view is shifted to the row whose title equals
 * currentName.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using SimpleJson;

public class BreeUp : View
{
    /// <summary>
    /// Set by Open; BreeItem closes the panel through it.
    /// </summary>
    public static BreeUp instance;
    GameObject btn0;
    GameObject btn1;
    GameObject btn2;
    GameObject btn3;
    GameObject closeBtn;
    GameObject ScrollView0;
    GameObject ScrollView1;
    GameObject ScrollView2;
    GameObject ScrollView3;
    GameObject prefab;

    GameObject currBtn;

    bool mShowed = false;
    /// <summary>
    /// Tab to open on the next OnShow; only 0 to 3 map to a button.
    /// </summary>
    int showTabId = 0;

    /// <summary>
    /// currentPsBool, currentIndex and currentName are set by callers before a grid is built;
    /// doCreat uses them once and then clears the flag.
    /// </summary>
    public bool currentPsBool = false;

    public int currentIndex = 0;

    public string currentName;

    JsonObject json1;
    JsonObject json2;
    JsonObject json3;
    JsonObject json4;

    void Start()
    {
        prefab = Resources.Load("prefab2/common/BreeItem") as GameObject;
        // The power value is read once, at Start.
        this.Find<UILabel>("Container/mainPanel/bg/Sprite/power").text = Player.instance().power.ToString();
        btn0 = Find("Container/mainPanel/bg/back/btn0").gameObject;
        btn1 = Find("Container/mainPanel/bg/back/btn1").gameObject;
        btn2 = Find("Container/mainPanel/bg/back/btn2").gameObject;
        btn3 = Find("Container/mainPanel/bg/back/btn3").gameObject;
        closeBtn = Find("Container/mainPanel/close_button").gameObject;
        UIEventListener.Get(btn0.gameObject).onClick += ChoosePanel;
        UIEventListener.Get(btn1.gameObject).onClick += ChoosePanel;
        UIEventListener.Get(btn2.gameObject).onClick += ChoosePanel;
        UIEventListener.Get(btn3.gameObject).onClick += ChoosePanel;
        UIEventListener.Get(closeBtn.gameObject).onClick += ClosePanel;

        ScrollView0 = Find("Container/mainPanel/Scroll View0").gameObject;
        ScrollView1 = Find("Container/mainPanel/Scroll View1").gameObject;
        ScrollView2 = Find("Container/mainPanel/Scroll View2").gameObject;
        ScrollView3 = Find("Container/mainPanel/Scroll View3").gameObject;

        UIGrid grid = null;
        // Hooks OnGridRepositioned on the grids under the first three scroll views.
        foreach (GameObject obj in new GameObject[] { ScrollView0, ScrollView1, ScrollView2 })
        {
            grid = obj.transform.FindChild("grid").GetComponent<UIGrid>();
            if (grid != null)
            {
                grid.onReposition = OnGridRepositioned;

            }
        }

    }

    protected override void OnShow()
    {
        base.OnShow();

        GameObject btn = null;
        switch (showTabId)
        {
            case 0:
                btn = btn0;
                break;
            case 1:
                btn = btn1;
                break;
            case 2:
                btn = btn2;
                break;
            case 3:
                btn = btn3;
                break;
        }
        ChoosePanel(btn);
    }

    public void showTab(int i)
    {
        showTabId = i;
    }

    void OnGridRepositioned()
    {
        // Before any tab is chosen there is no scroll view to reset.
        if(currBtn == null)
        {
            return;
        }

        UIScrollView scrollView = null;

        // The current tab's button name picks the scroll view whose position is reset after its
        // grid lays out.
        switch(currBtn.name)
        {
            case "btn0":
                scrollView = ScrollView0.GetComponent<UIScrollView>();
                break;
            case "btn1":
                scrollView = ScrollView1.GetComponent<UIScrollView>();
                break;
            case "btn2":
                scrollView = ScrollView2.GetComponent<UIScrollView>();
                break;
            case "btn3":
                scrollView = ScrollView3.GetComponent<UIScrollView>();
                break;
        }

        if(scrollView != null)
        {
            scrollView.ResetPosition();
        }


    }

    public static void Open(int i = 0, string name = "")
    {
        // Later calls reuse the existing instance and only change the tab and show it again.
        if (instance == null)
        {
            GameObject prefab = Resources.Load("prefab2/common/BreeUp") as GameObject;
            GameObject copy = NGUITools.AddChild(GameApplication.instance.gameObject, prefab);
            instance = copy.GetComponent<BreeUp>();

        }

        instance.showTab(i);

        instance.Show(View.AnimatorType.Scale);
    }

    public void CurrentPostion(int Panel_i, String name)
    {
        GameObject obj = Find("Container/mainPanel/Scroll View" + Panel_i).gameObject;
        // Rows are named by their index in doCreat, so the matching row's name gives its offset.
        // Example: a match in the row named 2 moves the scroll view up by 170*2+5 = 345 units.
        foreach (Transform item in Find("grid", obj.transform))
        {
            UILabel title = this.Find<UILabel>("title", item.transform);
            string values = title.text;
            if(values == name)
            {
                int i = Convert.ToInt32(item.gameObject.name);

                obj.transform.localPosition += new Vector3(0, 170* i + 5, 0);
                break;
            }
        }
    }

    void ChoosePanel(GameObject btn)
    {
        // All tabs are reset first, so only the chosen tab stays disabled and visible.
        refreshBtn();
        switch (btn.name)
        {
            case "btn0":
                btn0.GetComponent<UIButton>().isEnabled = false;
                ScrollView0.SetActive(true);
                Creat(0);
                break;
            case "btn1":
                btn1.GetComponent<UIButton>().isEnabled = false;
                ScrollView1.SetActive(true);
                Creat(1);
                break;
            case "btn2":
                btn2.GetComponent<UIButton>().isEnabled = false;
                ScrollView2.SetActive(true);
                Creat(2);
                break;
            case "btn3":
                btn3.GetComponent<UIButton>().isEnabled = false;
                ScrollView3.SetActive(true);
                // Tab 3 shows its scroll view without building items here.
                break;
        }

        // Remembered so that OnGridRepositioned knows which scroll view to reset.
        currBtn = btn;
    }

    public void ClosePanel(GameObject a = null)
    {

        Close();
    }

    void refreshBtn()
    {
        btn0.GetComponent<UIButton>().isEnabled = true;
        btn1.GetComponent<UIButton>().isEnabled = true;
        btn2.GetComponent<UIButton>().isEnabled = true;
        btn3.GetComponent<UIButton>().isEnabled = true;
        ScrollView0.SetActive(false);
        ScrollView1.SetActive(false);
        ScrollView2.SetActive(false);
        ScrollView3.SetActive(false);
    }

    void Creat(int i)
    {
        StartCoroutine(doCreat(i));       
    }

    IEnumerator doCreat(int i)
    {
        // Waits one frame, then returns early if the grid already has rows, so each tab's items
        // are built only on its first visit.
        yield return null;
        GameObject grid = Find("Container/mainPanel/Scroll View" + i + "/grid").gameObject;
        int m = 0;
        if (grid.transform.childCount > 0)
            yield break;
        // A missing file or a missing tips key leaves the tab empty.
        JsonObject json = Util.loadJson<JsonObject>("config/breeup_tips_" + i);
        if (json == null||!json.ContainsKey("tips"))
        {
            yield break;
        }
        foreach (JsonObject obj in (List<object>)json["tips"])
        {
            GameObject con = NGUITools.AddChild(grid.gameObject, prefab);
            // Index names let CurrentPostion turn a matched row back into its offset.
            con.name = m.ToString();
            con.GetComponent<BreeItem>().Json = obj;
            m++;
        }
        grid.GetComponent<UIGrid>().repositionNow = true;
        // Waiting for the end of the frame lets the reposition requested above run before the view
        // is shifted.
        yield return new WaitForEndOfFrame();
        if (currentPsBool)
        {
            CurrentPostion(currentIndex, currentName);
            currentPsBool = false;           
               
        }

    }
}
