/*
 * Shows a scrollable list of clan reward entries. Start finds the grid, scroll view and row
 * prefab, then adds one row per prize entry, showing its name and a DropItem for each of its
 * rewards. prize must be filled before Start runs, because it is read only there.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;
public class ClanJiang : View {
	UIGrid grid;
	UIScrollView view;
	GameObject prefb;
	
	public List<JsonObject> prize = new List<JsonObject>();
	void Start () {
		view = Find<UIScrollView>("view",null);
		grid = Find<UIGrid>("view/Grid",null);
		prefb = Resources.Load("prefab2/Clan/jiangItem") as GameObject;
		EventDelegate.Add(Find<UIButton>("btnClose",null).onClick, ClosePanel);
		// With no entries, Start returns here, before the grid is laid out or the view reset.
		if(prize.Count==0){
			return;	
		}
		prize.ForEach(item =>{
				AddItem(item);
			});
		// Lays out the added rows, then resets the scroll view's position.
		grid.Reposition();
		view.ResetPosition();
	}
	
	void AddItem(JsonObject json){
		GameObject g = NGUITools.AddChild(grid.gameObject,prefb);
		Find<UILabel>("title/name",g.transform).text = (json["name"]).ToString();
		if(json.ContainsKey("prize")){
			List <object> lists = (List <object>)json["prize"];
			lists.ForEach(item =>{
				DropItemModel dim = new DropItemModel ((JsonObject)item);
				DropItem view = DropItem.Create (Find ("Grid",g.transform).gameObject, dim, new Vector2(0, 0), new Vector2(0, 0));
				view.depth = 10;
				view.labelColor = "78523a";
			});
			Find<UIGrid>("Grid",g.transform).Reposition();
		}
	}
	
	public void ClosePanel(){
		Close(View.AnimatorType.None);
	}
}
