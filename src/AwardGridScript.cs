/*
 * Shows one award row. Start turns each JSON entry in list into a drop-item widget inside this
 * grid, then sets up the sibling btnGet and getDown objects according to state. Pressing btnGet
 * sends a fetchPrize request that carries id. On success the prize icons fly off through
 * MoveSpritePanel, the button hides and getDown is animated in. id, state and list are read once
 * in Start, so callers must fill them before the row's first frame.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;

public class AwardGridScript : View
{
    /// <summary>
    /// Each row's Awake overwrites this, so with several rows alive it refers to the last one
    /// awakened.
    /// </summary>
    public static AwardGridScript instance;
    public int id;
    public int state;
    GameObject prefab;
    List<DropItemModel> modelList = new List<DropItemModel>();
    public List<JsonObject> list = new List<JsonObject>();
    GameObject getBtn;
    MoveSpritePanel spPanel;
    protected override void Awake()
    {
        instance = this;
    }

    void Start()
    {
        prefab = Resources.Load("prefab2/fb/DropItem") as GameObject;
        if (list != null)
        {
            list.ForEach(item =>
            {
                modelList.Add(new DropItemModel(item)); ;

            });
            UpdateContent();

            ShowColor(state);
        }

    }

    public void UpdateContent()
    {
        foreach (DropItemModel m in modelList)
        {
            DropItem item = DropItem.Create(this.gameObject, m);
            item.GetComponent<UIWidget>().depth = 10;
            item.FindLabel("Label").color = new Color(84f/255, 59f/255, 24f/255);
            // Lets drags that start on an item scroll the enclosing scroll view.
            item.gameObject.AddComponent<UIDragScrollView>();
        }
        getBtn = transform.parent.FindChild("btnGet").gameObject;
        UIEventListener.Get(getBtn.gameObject).onClick += SendClick;
        // Asks the grid to lay out the newly added items on its next update.
        GetComponent<UIGrid>().repositionNow = true;

    }

    void SendClick(GameObject s)
    {
        string route = "player.msgHandler.fetchPrize";
        JsonObject msg = new JsonObject();
        msg.Add("id", id);
        NetworkManager.request(route, msg, cb =>
        {
            // Unity objects compare equal to null once destroyed, so a reply that arrives after
            // the row is gone is ignored.
            if (this == null) return;
            if (cb.isOk())
            {
                PlayMove(s);
                s.SetActive(false);
                GameObject obj = transform.parent.FindChild("getDown").gameObject;
                MoveSpritePanel.GetDown(obj, 0.2f, 2.5f);
           }
            else
            {
                MessageBox.alert("请求失败，请稍后再试", 1f);
            }
        });
    }

    void PlayMove(GameObject s)
    {
        // The floating panel is created once under the application root and reused by later
        // claims.
        if (spPanel == null)
        {
            GameObject panel = NGUITools.AddChild(GameApplication.instance.gameObject, Resources.Load("prefab2/guide/MoveSpritePanel") as GameObject);
            spPanel = panel.GetComponent<MoveSpritePanel>();
        }
        // Icons are taken from the PrizeGrid that sits beside the pressed button, one animation
        // per child.
        GameObject prize = s.transform.parent.FindChild("PrizeGrid").gameObject;

        foreach (Transform item in prize.transform)
        {
            GameObject obj = Find("border/icon",item).gameObject;
            string spriteName = obj.GetComponent<UISprite>().spriteName;
            MoveSpritePanel.instance.PlayAnimationMove(obj, spriteName);
        }

    }

    //颜色

    void ShowColor(int i)
    {
        // -1 disables the button and swaps its background sprite, 0 (claimable) leaves the prefab
        // as it is, and 1 (already claimed) hides the button and shows getDown; any other value
        // changes nothing.
        switch (i)
        { 
            case -1:
               transform.parent.FindChild("btnGet").GetComponent<UIButton>().isEnabled = false;
               transform.parent.FindChild("btnGet/Background").GetComponent<UISprite>().spriteName = "btn_01_disable";
               break;
            case 0://可领取
               break;
            case 1: //已领取
               transform.parent.FindChild("btnGet").gameObject.SetActive(false);
               transform.parent.FindChild("getDown").gameObject.SetActive(true);
               break;
            
        
        }
    }

}
