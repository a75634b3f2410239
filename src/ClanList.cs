/*
 * Shows searchable clans, each of which can be applied to. Start anchors this list to its parent
 * panel. Once the base list has started, Enter in the input and the search button both go through
 * Search, which stores the keyword and reloads. Query then asks Player for clans matching that
 * keyword.
 */
using SimpleJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClanList : ListView<ClanModel, ClanListItem>
{
		private UIInput inputSearch;
		
		private UIButton btnSearch;
	
		/// <summary>
		/// 搜索关键字
		/// </summary>
		public String search { get; set; }
		
		protected override string content_panel_path {
				get {
						return "ContentPanel";
				}
		}
	
		protected override string  prefab_item_path {
				get {
						return "prefab2/Clan/ClanListItem";
				}
		}
		
		protected override string  loading_path {
				get {
						return "LoadingPanel";
				}
		}
		
		protected override IEnumerator Start() 
		{
				GetComponent<UIRect>().SetAnchor(NGUITools.FindInParents<UIPanel>(gameObject).transform);
				inputSearch = Util.Find<UIInput>(cacheTran, "Input");
				btnSearch = Util.Find<UIButton>(cacheTran, "searchBtn");
				yield return StartCoroutine(base.Start());
				EventDelegate.Add(inputSearch.onSubmit, Search);
				// The button calls inputSearch.Submit, so it reaches Search through onSubmit just
				// as Enter does.
				EventDelegate.Add(btnSearch.onClick, inputSearch.Submit);
		}
		
		private void Search() 
		{
				search = inputSearch.value;
				Reload();
		}
	
		/// <summary>
		/// 按搜索关键字发起军团列表查询请求
		/// </summary>
		/// <returns></returns>
		protected override PomeloRequest Query()
		{
			return Player.instance().QueryClanList(search);
		}
	
		/// <summary>
		/// 通过得到的响应 解析出具体数据赋值给列表项
		/// </summary>
		/// <param name="resp"></param>
		/// <returns></returns>
		protected override List<JsonObject> ParseData(PomeloResponse resp)
		{
				
				JsonObject data = resp.getData();
				List<JsonObject> ary = new List<JsonObject> ();
				// The cast throws if data.list is not a list; entries that are not JsonObject are
				// added as null.
				foreach (var d in (List<object>) data["list"]) {
						ary.Add (d as JsonObject);
				}
				return ary;
		}
	
		void OnGridReposition()
		{
				scrollView.ResetPosition();
		}
	
		void AddItem(ClanModel model)
		{
				// Adds one prefab instance under the grid and gives it the model directly.
				GameObject go = NGUITools.AddChild(goGrid, prefabItem);
				ClanListItem item = go.GetComponent<ClanListItem>();
				item.model = model;
		}
		
		/// <summary>
		/// 申请加入军团
		/// </summary>
		/// <param name="item"></param>
		public void ApplyJoinClan(ClanListItem item)
		{
				StartCoroutine(doApplyJoinClan(item));
		}
		
		/// <summary>
		/// 申请加入军团，处理请求和响应，并相应按钮状态
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		IEnumerator doApplyJoinClan(ClanListItem item)
		{
			// The button shows Applying while the request runs. Failure returns it to CanApply
			// with the server error; success waits 0.2 seconds before showing Applyed.
			item.SetButton(ClanListItem.ApplyState.Applying, false);
			PomeloRequest req = Player.instance().ApplyJoinClan(item.model.id);
			while(!req.IsDone) 
			{
				yield return null;
			}
			PomeloResponse resp = req.Response;
			if(!resp.IsOk)
			{
				item.SetButton(ClanListItem.ApplyState.CanApply, false);
				MessageBox.alert(resp.getErr(), 1f);
				yield break;
			}
			yield return new WaitForSeconds(0.2f);
			item.SetButton(ClanListItem.ApplyState.Applyed, true);
		}
}
