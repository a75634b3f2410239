/*
 * The formation screen. It places each general from generals into the drag-drop container matching
 * its position. Start loads the card prefab asynchronously and sorts the containers by position so
 * that position works as an array index. It then creates one card per general. Save sends every
 * general's position to upExt, keyed by id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TeamPositionSetting : PopupView
{
    private GameObject prefab_item;
    private TeamPositionDragDropContainer[] containers;
    public List<GeneralModel> generals=new List<GeneralModel>();
	// Use this for initialization
	
	IEnumerator Start () {
        base.Start();
        ResourceRequest req = Resources.LoadAsync<GameObject>("prefab2/main/buzhenItem");
        yield return req;
        prefab_item = req.asset as GameObject;
        containers = GetComponentsInChildren<TeamPositionDragDropContainer>();
        // After sorting, containers[i] is the slot with the i-th lowest position, so general
        // positions must run from 0 to the container count minus 1.
        Array.Sort<TeamPositionDragDropContainer>(containers, (x,y)=>{
            return x.position.CompareTo(y.position);
        });
        InitItems();
	}

    void InitItems()
    {
        if(generals.Count>0){
            generals.ForEach(g => { CreateItem(g); });
        }
    }

    void CreateItem(GeneralModel gen)
    {
        int index = gen.position;
        GameObject go=NGUITools.AddChild(containers[index].gameObject, prefab_item);
        TeamPositionDropItem item = go.GetComponent<TeamPositionDropItem>();
        item.general = gen;
    }

    public void Save()
    {
        SimpleJson.JsonObject pos = new SimpleJson.JsonObject();
        generals.ForEach(g =>
        {
            // Keys are the id as text; for example, a general with id 12 in slot 3 adds "12": 3.
            pos.Add(g.id.ToString(), g.position);
        });
        NetworkManager.instance.Request("player.generalHandler.upExt", new SimpleJson.JsonObject() { 
            {"pos",pos}
        });
    }
}
