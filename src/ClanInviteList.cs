/*
 * Searches for players to invite into the clan, using an optional name keyword and a sort order
 * chosen in a popup list. Start sets up the search box before the base list starts and wires the
 * input afterwards. Each change of keyword or order reloads the list. Query then builds the
 * playerHandler.search request from search_name and search_level.
 */
using UnityEngine;
using System.Collections;
using SimpleJson;
using System.Collections.Generic;

//邀请入进军团列表
public class ClanInviteList : ListView<BasePlayerModel,ClanInvitePlayerItem>
{
	
		protected override string  prefab_item_path {
				get {
						return "prefab2/Clan/invite_player_item";
				}
		}
		
		protected string search_name { get; set; }
		
		protected string search_level{ get; set; }
		
		private UIInput inputSearch;
		
		private UIPopupList popLevels;
		
		protected override IEnumerator Start ()
		{
				#region init search
				Transform tranSearch = cacheTran.FindChild("Container/SearchPanel/searchBox");
				inputSearch = Util.Find<UIInput>(tranSearch, "keyword");
				popLevels = Util.Find<UIPopupList>(tranSearch, "levels");
				Player player = Player.instance();
				List<string> levels = Defines.getLevelRange(player.level);
				List<string> items = popLevels.items;
				// In review mode the order is pinned to the power option: the popup shows it,
				// takes no clicks and hides its arrow sprite, and Query forces power too.
				if(Defines.InReview)
				{
					popLevels.value = levels_next_option;
					Find<UILabel>("Label", popLevels.transform).text = levels_next_option;
					popLevels.collider.enabled = false;
					Find("Sprite", popLevels.transform).gameObject.SetActive(false);
				}
				else
				{
					EventDelegate.Add(popLevels.onChange, OnSearchLevelChange);
				}
				#endregion
				
				yield return StartCoroutine(base.Start());
				
				// Puts the item panel one depth above this object's own panel.
				contentPanel.depth = GetComponent<UIPanel>().depth + 1;
				
				
				EventDelegate.Add(inputSearch.onSubmit, OnSearchInputSubmit);
				EventDelegate.Add(popLevels.onChange, OnSearchLevelChange);
		}
		
		private void OnSearchInputSubmit()
		{
				string value = inputSearch.value;
				// Reloads only when the keyword actually changed.
				if(search_name != value)
				{
						search_name = value;
						Reload();
				}
		}
		
		string levels_default_option = "VIP等级";
		string levels_next_option = "战斗力";
		private void OnSearchLevelChange()
		{
				string value = popLevels.value;
				Util.Find<UILabel>(popLevels.transform, "Label").text = value;
				// The two known labels map to the server values vip and power; any other label
				// text is sent as it is.
				if(value == levels_default_option)
				{
					search_level = "vip";
				}
				else if(value == levels_next_option)
				{
					search_level = "power";
				}
				else
				{
					search_level = value;
					Reload();
				}
				Reload();
		}
	
		protected override PomeloRequest Query()
		{
				if(Defines.InReview)
		        {
		            search_level = "power";
		        }
				JsonObject req = new JsonObject{{"from","clan_invite"}};
				if(!string.IsNullOrEmpty(search_name))
				{
						req["name"] = search_name;
				}
				// With no order chosen, vip is sent; name is added only when non-empty.
				if(!string.IsNullOrEmpty(search_level))
				{
						req["order"] = search_level;
				}else{
					req["order"] = "vip";
				}
				
			return NetworkManager.instance.Request("player.playerHandler.search", req);
			
		}
	
		/**
	     * 返回数据列表
	    **/
		protected override List<JsonObject> ParseData(PomeloResponse resp)
		{
				// Expects data.list to be an array; entries that are not JsonObject become null in
				// the result.
				List<object> data = resp.getData()["list"] as List<object>;
				var ary = new List<JsonObject>();
				data.ForEach(d => ary.Add(d as JsonObject));
				return ary;
		}
	


}
