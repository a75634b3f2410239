/*
 * Shows the clan-war result for the player's clan at turn 1. ReceiveInfo requests
 * "player.cwarHandler.clog", stores the parsed ClanInfo and calls ShowInfo to fill three clan rows
 * with names and scores. Each row's search button swaps the clan tab for the member tab and hands
 * that clan's record list to the FightMembersPanel; the member tab's return button clears the grid
 * and swaps back. Awake caches labels and hides both tabs, so nothing shows until the reply
 * arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;

public class FightEnd : View{
	private ClanFightInfoModel.ClanInfo claninfo;
	private GameObject itemPrefab;
	private UILabel clan1_name;
	private UILabel clan2_name;
	private UILabel clan3_name;
	
	private UILabel fen1;
	private UILabel fen2;
	private UILabel fen3;
	
	private UILabel numIndex;
	
	private GameObject clanTab;
	private GameObject memeberTab;
	private GameObject curClan;
	
	/// <summary>
	/// Start runs after Awake, so the cached labels and tabs are ready when the request callback
	/// uses them.
	/// </summary>
	void Start (){
		ReceiveInfo();
	}

	private static Dictionary<string,int> ani;

	void Awake(){
		clan1_name = Find<UILabel> ("back/clan/1/name");
		clan2_name = Find<UILabel> ("back/clan/2/name");
		clan3_name = Find<UILabel> ("back/clan/3/name");
		fen1 = Find<UILabel> ("back/clan/1/fen");
		fen2 = Find<UILabel> ("back/clan/2/fen");
		fen3 = Find<UILabel> ("back/clan/3/fen");
		
		numIndex = Find<UILabel>("back/title/name");
		
		clanTab = Find ("back/clan").gameObject;
		memeberTab = Find ("back/member").gameObject;
		curClan = Find ("1",memeberTab.transform).gameObject;
		
		clanTab.SetActive (false);
		memeberTab.SetActive (false);
		
		itemPrefab = Resources.Load ("prefab2/Clan/fightItem") as GameObject;
		UIEventListener.Get(Find("titleback/close").gameObject).onClick = go => BtnClose();
	}
	
	
	private void ReceiveInfo(){
		string route = "player.cwarHandler.clog";
		JsonObject msg = new JsonObject();
		msg.Add("clan_id",Player.instance().clan_id);
		msg.Add("turn",1);
		// If the reply is not ok, nothing is shown, because both tabs stay hidden from Awake.
		NetworkManager.request(route, msg, (PomeloResponse cb) => {
			if(cb.isOk()){
				int i = 1;
				JsonObject result = cb.getData();
				numIndex.text = result["idx"].ToString();
				clanTab.SetActive(true);
				Find("back/title").gameObject.SetActive(true);
				// claninfo is set only when "info" is present. Without it, ShowInfo treats the
				// result as empty.
				if(result.ContainsKey("info")){
					List<object> info = (List<object>)result["info"];
					claninfo = new ClanFightInfoModel.ClanInfo(info);
				}
				ShowInfo();
			}	
		});
	}
	
	/// <summary>
	/// All three rows are hidden together when no clan data arrived; otherwise all three are filled
	/// from the fixed name1..3 and score1..3 fields.
	/// </summary>
	void ShowInfo(){
		if (claninfo == null || claninfo.empty) {		
			Find("back/clan/1").gameObject.SetActive(false);
			Find("back/clan/2").gameObject.SetActive(false);
			Find("back/clan/3").gameObject.SetActive(false);
			return;
		}
		Find("back/clan/1").gameObject.SetActive(true);
		Find("back/clan/2").gameObject.SetActive(true);
		Find("back/clan/3").gameObject.SetActive(true);	
		clan1_name.text = claninfo.name1;
		clan2_name.text = claninfo.name2;
		clan3_name.text = claninfo.name3;
		
		// Each score gets the 分 suffix, e.g. a score1 of 120 shows as "120分".
		fen1.text = string.Format("{0}分",claninfo.score1.ToString());
		fen2.text = string.Format("{0}分",claninfo.score2.ToString());
		fen3.text = string.Format("{0}分",claninfo.score3.ToString());
		
		// All four buttons share SearchMembers, which branches on the clicked object's name, so
		// these objects must stay named "search1".."search3" and "return".
		UIEventListener.Get(Find("1/search1",clanTab.transform).gameObject).onClick = SearchMembers;
		UIEventListener.Get(Find("2/search2",clanTab.transform).gameObject).onClick = SearchMembers;
		UIEventListener.Get(Find("3/search3",clanTab.transform).gameObject).onClick = SearchMembers;
		
		UIEventListener.Get(Find("return",curClan.transform).gameObject).onClick = SearchMembers;
	}
	
	/// <summary>
	/// The list is set before the panel is enabled because FightMembersPanel builds its rows in
	/// OnEnable from whatever list it holds at that moment.
	/// </summary>
	void SearchMembers(GameObject s){
		FightMembersPanel contentPanel = Find("membersPanel",memeberTab.transform).gameObject.GetComponent<FightMembersPanel>();
		switch(s.name){
		case "search1":
			Find<UILabel>("name",curClan.transform).text = clan1_name.text;
			Find<UILabel>("fen",curClan.transform).text = fen1.text;
			Find<UILabel>("bglabel",curClan.transform).text = "1";
			contentPanel.list = claninfo.list1;
			contentPanel.enabled = true;
			clanTab.SetActive(false);
			memeberTab.SetActive(true);			
			break;
		case "search2":
			Find<UILabel>("name",curClan.transform).text = clan2_name.text;
			Find<UILabel>("fen",curClan.transform).text = fen2.text;
			Find<UILabel>("bglabel",curClan.transform).text = "2";
			contentPanel.list = claninfo.list2;
			contentPanel.enabled = true;
			clanTab.SetActive(false);
			memeberTab.SetActive(true);
			break;
			
		case "search3":
			Find<UILabel>("name",curClan.transform).text = clan3_name.text;
			Find<UILabel>("fen",curClan.transform).text = fen3.text;
			Find<UILabel>("bglabel",curClan.transform).text = "3";
			contentPanel.list = claninfo.list3;
			contentPanel.enabled = true;
			clanTab.SetActive(false);
			memeberTab.SetActive(true);
			break;
		// Rows are destroyed here because FightMembersPanel only adds children; without this,
		// reopening a clan would stack its rows under the earlier ones.
		case "return":
			contentPanel.enabled = false;
			Transform grid = Find("membersPanel/Grid",memeberTab.transform);
			foreach(Transform gridItem in grid){
				if(gridItem != null){
					GameObject.Destroy(gridItem.gameObject);
				}
			}
			clanTab.SetActive(true);
			memeberTab.SetActive(false);
			break;			
		}
		
	}
	
	/// <summary>
	/// Disables the close button first to block repeated clicks, closes any open ClanFight and then
	/// this view, and finally creates a fresh ClanFight view.
	/// </summary>
	public void BtnClose(){
		Find<UIButton>("titleback/close").GetComponent<UIButton>().isEnabled = false;

		if (ClanFight.instance != null) ClanFight.instance.ClosePanel();
		Close (View.AnimatorType.None);
		Util.CreateView<ClanFight>();
	}
}
