/*
 * Lists per-general fight records for one clan-war entry. The creator sets tpid before Start;
 * Start sends it as "cKey" to "player.cwarHandler.info", and each entry of the reply's "list"
 * becomes a FightRecordModel row in the scroll view's grid.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;

public class fightInfo : View{
	
	private UIScrollView view;
	private UIGrid grid;
	private GameObject itemPrefab;
	public string tpid;
	void Start (){
		ReceiveInfo();
	}

	void Awake(){
		view = Find<UIScrollView> ("back/scrollView");
		grid = Find<UIGrid> ("back/scrollView/Grid");
		itemPrefab = Resources.Load ("prefab2/Clan/fightItem") as GameObject;
	}
	
	void ReceiveInfo(){
		
		string route = "player.cwarHandler.info";
		JsonObject msg = new JsonObject();
		msg.Add("cKey",tpid);
		// An empty list shows the NoNote object; setting repositionNow lets the grid lay out its
		// rows on its next update.
		NetworkManager.request(route, msg, (PomeloResponse cb) => {
			if(cb.isOk()){
				// The row counter starts at 1 here, so the first row is drawn at half opacity,
				// unlike FightMembersPanel, which starts at 0.
				int i = 1;
				JsonObject result = cb.getData();
				List<object> list = (List<object>)result["list"];
				list.ForEach(item => {
					JsonObject genInfo = (JsonObject)item;
					FightRecordModel model = new FightRecordModel(genInfo);
					AddItem(model,i++);
				});	
				if(list.Count == 0){
					Find("back/NoNote").gameObject.SetActive(true);
				}
				grid.repositionNow = true;
				view.ResetPosition();	

			}
		});
	}
	
	void AddItem(FightRecordModel model,int index){
		GameObject itemObj = NGUITools.AddChild(grid.gameObject,itemPrefab);
		if(index%2 == 0){
			Find<UISprite>("back",itemObj.transform).alpha = 1f;
		}else{
			Find<UISprite>("back",itemObj.transform).alpha = .5f;
		}
		Find<UISprite>("GeneralHead/border",itemObj.transform).spriteName = GeneralModel.getBorderSpriteName(model.genmodel.grow,model.genmodel.rate);
		// The loading indicator stays on until a texture arrives, and the callback returns early
		// if this view is gone.
		Find("GeneralHead/loading",itemObj.transform).gameObject.SetActive(true);
		GeneralTextureManager.getTexture(model.genmodel.pic,"small",false,(Texture2D tex) => {
			if(this == null){return;}
			if(tex != null){
				Find<UITexture>("GeneralHead/texture",itemObj.transform).mainTexture = tex;
				Find("GeneralHead/texture",itemObj.transform).gameObject.SetActive(true);
				Find("GeneralHead/loading",itemObj.transform).gameObject.SetActive(false);
			}
		});
		Find<UILabel>("name",itemObj.transform).text = model.genmodel.name;
		Find<UILabel>("level",itemObj.transform).text = string.Format("国力: {0}",model.genmodel.level);
		Find<UILabel>("hurt/fen",itemObj.transform).text = model.hurt.ToString ();
		Find<UILabel>("beishu",itemObj.transform).text = model.multi.ToString();
	}
	public void ClosePanel(){
		Close (View.AnimatorType.None);
	}
	
}
