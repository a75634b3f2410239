/*
 * A picker list for choosing the general to put into one team slot. It loads the same general list
 * as the main list and shows 10 items first. It keeps only the generals that
 * TeamView.CanGeneralJoinTeam allows for teamArray at teamIndex. Choosing a row stores it in
 * GeneralSelected and closes the popup, so the caller reads the choice once the popup has closed.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;

public class GeneralListView : ListView<GeneralModel, GeneralListItem>
{

    public enum Sorter
    {
        Id, Power, Level
    }

    public TeamPanel teamPanel;
    public GeneralModel[] teamArray;//已选中的4个武将
    public int teamIndex;//要更换位置的索引
    public GeneralModel GeneralSelected;


    private Player player;

    protected override string prefab_item_path
    {
        get
        {
            return "prefab2/main/item_changewujianglist";
        }
    }


    protected override PomeloRequest Query()
    {
        return NetworkManager.instance.Request("player.generalHandler.list");
    }

    protected override bool Enable_Show_More
    {
        get
        {
            return true;
        }
    }

    protected override int Item_Count_First_Page
    {
        get
        {
            return 10;//第一次显示的数量
        }
    }

    void Start()
    {
        player = Player.instance();
        // player must be set before loading starts, because CreateModel passes it to each
        // GeneralModel.
        StartCoroutine(base.Start());
    }


    void OnClipMove(UIPanel p)
    {
        Debug.LogError("p:" + p.clipOffset);
    }

    protected override List<JsonObject> ParseData(PomeloResponse resp)
    {
        JsonObject data = resp.getData();
        List<JsonObject> ls = new List<JsonObject>();
        // A reply without a "list" field gives an empty list instead of an error.
        if (data.ContainsKey("list"))
        {
            ls = Util.JsonArrayToList(data["list"]);
        }
        return ls;
    }

    protected override GeneralModel CreateModel(JsonObject obj)
    {
        return new GeneralModel(obj, player, true);
    }

    protected override bool OnDataLoaded(List<GeneralModel> model_list)
    {
        // teamArray and teamIndex have to be set before the data arrives, since they decide which
        // generals the filter keeps.
        List<GeneralModel> ls = model_list.FindAll(g =>
        {
           return TeamView.CanGeneralJoinTeam(teamArray,teamIndex,g);
        });  
        return base.OnDataLoaded(ls);
    }

    protected override void OnListGridReposition()
    {
        base.OnListGridReposition();
    }

    public void UpGeneralItem(GeneralListItem item)
    {
        
        GeneralModel general = item.model;
        GeneralSelected = general;
        //退出之前先将武将选好，返回给TeamPanel
        GetComponent<PopupView>().Close();
    }
}
