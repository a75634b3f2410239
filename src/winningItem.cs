/*
 * Shows one row of a ranking list from its WinModel. Start finds the labels and the head sprites,
 * then ShowInfo fills in the power, rate, rank, border and name, shows the star when there is one,
 * and loads the portrait.
 */
using UnityEngine;

public class winningItem : ListItem<WinModel>{
	private UILabel name;
	private UILabel level;
	private UILabel shenglv;
	private UILabel rank;
	private UISprite border;
	private UITexture pic;
	private UISprite star;
	void Start () {
		name = Util.Find<UILabel>(transform,"name");
		level = Util.Find<UILabel>(transform,"level");
		shenglv = Util.Find<UILabel>(transform,"cnt");
		rank = Util.Find<UILabel>(transform,"rank");
		border = Util.Find<UISprite>(transform,"GeneralHead/border");
		pic = Util.Find<UITexture>(transform,"GeneralHead/texture");
		star = Util.Find<UISprite>(transform,"GeneralHead/star");
		ShowInfo();
	}
	
	void ShowInfo(){
		level.text = string.Format("战斗力: {0}", model.power);
		shenglv.text = string.Format("{0}%", model.shenglv);
		rank.text = model.winRank.ToString();
		border .spriteName = model.boderName;
		// Ranks below 4, such as 1 to 3, get the ff2727 color tag and all others 78523a.
		if(model.winRank<4){
			name.text = string.Format("[ff2727]{0}[-]",model.name);
		}else{
			name.text = string.Format("[78523a]{0}[-]",model.name);
		}
		// The star sprite is turned on only when a star name is set; otherwise it keeps its prefab
		// state.
		if(!string.IsNullOrEmpty(model.star)){
			star.spriteName = model.star;
			star.gameObject.SetActive(true);
		}
		// The texture arrives through a callback, so the portrait may appear after the rest of the
		// row.
		GeneralTextureManager.getTexture(model.pic,"small",false,d =>{
				pic.mainTexture = d;
			});
	}
}
