/*
 * Pages through the player's clan-war logs by turn. ReceiveInfo requests "player.cwarHandler.clog"
 * with the current index, and the reply sets maxCnt from "cnt" and index from "turn" before
 * ShowInfo fills three clan rows. Prev and next change index, clamp it to 1..maxCnt and request
 * again. Each clan row's search button opens that clan's member list in FightMembersPanel, and
 * return restores the clan tab.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;
using System;

public class fightRecord : View {
	private ClanFightInfoModel.ClanInfo claninfo;
	private GameObject itemPrefab;
	private UILabel clan1_name;
	private UILabel clan2_name;
	private UILabel clan3_name;

	private UILabel fen1;
	private UILabel fen2;
	private UILabel fen3;
	
	private UILabel numIndex;
	public string idx;
	
	private GameObject clanTab;
	private GameObject memeberTab;
	private GameObject curClan;

	private UILabel current;
	/// <summary>
	/// A 1-based turn index that each reply's "turn" value overwrites.
	/// </summary>
	private int index = 1;
	private UIButton prevBtn;
	private UIButton nextBtn;
	/// <summary>
	/// The number of available turns, which stays 0 until the first reply.
	/// </summary>
	private int maxCnt = 0;
	void Start (){
		ReceiveInfo();
	}
	private static Dictionary<string,int> ann;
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

		prevBtn = Find<UIButton> ("back/clan/PreBtn");
		nextBtn = Find<UIButton> ("back/clan/nextBtn");

		// Prev starts disabled because index starts at 1; the reply then sets the final button
		// state.
		prevBtn.isEnabled = false;
		nextBtn.isEnabled = true;

		EventDelegate.Add (prevBtn.onClick, leftBtnClick);
		EventDelegate.Add (nextBtn.onClick, rightBtnClick);
		itemPrefab = Resources.Load ("prefab2/Clan/fightItem") as GameObject;
		UIEventListener.Get(Find("titleback/close").gameObject).onClick = go => BtnClose();
	}
	
	
	private void ReceiveInfo(){
		string route = "player.cwarHandler.clog";
		JsonObject msg = new JsonObject();
		msg.Add("clan_id",Player.instance().clan_id);
		msg.Add("turn",index);
		NetworkManager.request(route, msg, (PomeloResponse cb) => {
			if(cb.isOk()){
				int i = 1;
				JsonObject result = cb.getData();

				maxCnt = Convert.ToInt32(result["cnt"]);
				// index is taken from the reply, so later prev and next steps start from the turn
				// actually shown.
				index = Convert.ToInt32(result["turn"]);
				numIndex.text = result["idx"].ToString();

				// With no turns, both tabs and the title stay hidden and NoRecord shows.
				clanTab.SetActive(maxCnt != 0);
				Find("back/title").gameObject.SetActive(maxCnt != 0);
				if(maxCnt == 0){
					memeberTab.SetActive(false);
					Find("titleback/NoRecord").gameObject.SetActive(true);
					return;
				}
				// Button states come from maxCnt and index, e.g. with maxCnt 3, index 1 enables
				// next only, 2 enables both and 3 enables prev only; with a single turn, both
				// buttons are hidden.
				if(maxCnt == 1){
					prevBtn.gameObject.SetActive(false);
					nextBtn.gameObject.SetActive(false);
				}else if(index == maxCnt){
					nextBtn.isEnabled = false;
					prevBtn.isEnabled = true;
				}else if(index == 1){
					nextBtn.isEnabled = true;
					prevBtn.isEnabled = false;
				}else{
					nextBtn.isEnabled = true;
					prevBtn.isEnabled = true;
				}

				// Without "info", claninfo keeps its value from the previous page.
				if(result.ContainsKey("info")){
					List<object> info = (List<object>)result["info"];
					claninfo = new ClanFightInfoModel.ClanInfo(info);
				}
				ShowInfo();
			}	
		});
	}
	
	void ShowInfo(){
		// Empty data hides all three rows but leaves the search handlers from earlier pages in
		// place.
		if (claninfo.empty) {		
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

		fen1.text = string.Format("{0}分",claninfo.score1.ToString());
		fen2.text = string.Format("{0}分",claninfo.score2.ToString());
		fen3.text = string.Format("{0}分",claninfo.score3.ToString());

		// Handlers are assigned rather than added on each page, so one click runs SearchMembers
		// once.
		UIEventListener.Get(Find("1/search1",clanTab.transform).gameObject).onClick = SearchMembers;
		UIEventListener.Get(Find("2/search2",clanTab.transform).gameObject).onClick = SearchMembers;
		UIEventListener.Get(Find("3/search3",clanTab.transform).gameObject).onClick = SearchMembers;
		
		UIEventListener.Get(Find("return",curClan.transform).gameObject).onClick = SearchMembers;
	}


	private void leftBtnClick()
	{
		index--;
		BtnEnable();
		
	}
	private void rightBtnClick()
	{
		index++;
		BtnEnable();
	}

	/// <summary>
	/// Clamps index to 1..maxCnt and sets both buttons before requesting; e.g. with maxCnt 4 and
	/// index 4, clicking next gives 5, which is clamped back to 4 with next disabled. ReceiveInfo
	/// then sets the buttons again from the reply.
	/// </summary>
	private void BtnEnable()
	{
		prevBtn.isEnabled = true;
		nextBtn.isEnabled = true;
		if(index<=1)
		{			
			index = 1;
			prevBtn.isEnabled = false;
		}
		if (index >= maxCnt) 
		{
			index = maxCnt;
			nextBtn.isEnabled = false;
		}

		ReceiveInfo();
	}
	/// <summary>
	/// Sets the header, hands the chosen clan's record list to FightMembersPanel and then enables
	/// it, which builds rows from that list.
	/// </summary>
	void SearchMembers(GameObject s){
		FightMembersPanel contentPanel = Find("membersPanel",memeberTab.transform).gameObject.GetComponent<FightMembersPanel>();
		switch(s.name){
		case "search1":
			Find<UILabel>("name",curClan.transform).text = clan1_name.text;
			Find<UILabel>("fen",curClan.transform).text = fen1.text;
			Find<UILabel>("bglabel",curClan.transform).text = "1";
			bool noOne = false;
			if(!noOne){
				contentPanel.list = claninfo.list1;
				noOne = true;
			}
			contentPanel.enabled = true;
			clanTab.SetActive(false);
			memeberTab.SetActive(true);			
			break;
		case "search2":
			Find<UILabel>("name",curClan.transform).text = clan2_name.text;
			Find<UILabel>("fen",curClan.transform).text = fen2.text;
			Find<UILabel>("bglabel",curClan.transform).text = "2";
			bool noOne2 = false;
			if(!noOne2){
				contentPanel.list = claninfo.list2;
				noOne2 = true;
			}
			contentPanel.enabled = true;
			clanTab.SetActive(false);
			memeberTab.SetActive(true);
			break;

		case "search3":
			Find<UILabel>("name",curClan.transform).text = clan3_name.text;
			Find<UILabel>("fen",curClan.transform).text = fen3.text;
			Find<UILabel>("bglabel",curClan.transform).text = "3";
			bool noOne3 = false;
			if(!noOne3){
				contentPanel.list = claninfo.list3;
				noOne3 = true;
			}
			contentPanel.enabled = true;
			clanTab.SetActive(false);
			memeberTab.SetActive(true);
			break;
		// Destroys the existing rows because FightMembersPanel only adds to the grid; without
		// this, rows would pile up across opens.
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
	
	public void BtnClose(){
		Close (View.AnimatorType.None);
	}
}
