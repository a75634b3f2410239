/*
 * Fills a scrolling grid with one row per FightRecordModel in list. Start loads the row prefab and
 * builds the first time; after that, each re-enable rebuilds from the current list. The owner must
 * set list before enabling the component and must clear old rows before the next build.
 */
using UnityEngine;
using System.Collections.Generic;

public class FightMembersPanel : View {
	private UIGrid grid;
	private GameObject preb;
	private bool mStarted;
	
	public List<FightRecordModel> list = new List<FightRecordModel>();
	
	void Start () {
		grid = Find<UIGrid>("Grid");
		preb = Resources.Load ("prefab2/Clan/fightItem") as GameObject;

		mStarted = true;
		ShowInfo();
	}

	/// <summary>
	/// mStarted keeps OnEnable from building before Start has found the grid and loaded the prefab,
	/// because OnEnable runs first on the initial activation.
	/// </summary>
	void OnEnable () {

		if(mStarted)
		{
			ShowInfo();
		}
	}
	
	void ShowInfo(){
		int i = 0;
		foreach(FightRecordModel model in list){
			AddItem(model,i++);
		}
		grid.Reposition();
		gameObject.GetComponent<UIScrollView>().ResetPosition();
	}
	
	void AddItem(FightRecordModel model,int index){
		GameObject itemObj = NGUITools.AddChild(grid.gameObject,preb);
		// Rows alternate full and half opacity by index: 0 is opaque, 1 is half, 2 is opaque.
		if(index%2 == 0){
			Find<UISprite>("back",itemObj.transform).alpha = 1f;
		}else{
			Find<UISprite>("back",itemObj.transform).alpha = .5f;
		}
		Find<UISprite>("GeneralHead/border",itemObj.transform).spriteName = GeneralModel.getBorderSpriteName(model.genmodel.rate);
		Find("GeneralHead/loading",itemObj.transform).gameObject.SetActive(true);
	
		GeneralTextureManager.getTexture(model.genmodel.pic,"small",false,(Texture2D tex) => {
			// The texture loads asynchronously; this check skips the update if the panel was
			// destroyed in the meantime.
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
}
