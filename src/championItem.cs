/*
 * Fills one ranking row from a WinModel: the power, win count and rank labels, a name wrapped in
 * one color tag for ranks below 4 and another otherwise, the head border, an optional star sprite,
 * and a head texture loaded through a callback.
 */
using UnityEngine;
using SimpleJson;

public class championItem : ListItem<WinModel> {

	UILabel name;
	UILabel level;
	UILabel cnt;
	UILabel rank;
	UISprite border;
	UITexture pic;
	UISprite star;


	void Start () {
		this.name = Util.Find<UILabel> (this.transform, "name");
		this.level = Util.Find<UILabel> (this.transform, "level");
		this.cnt = Util.Find<UILabel> (this.transform, "cnt");
		this.rank = Util.Find<UILabel> (this.transform, "rank");
		this.border = Util.Find<UISprite> (this.transform, "GeneralHead/border");
		this.pic = Util.Find<UITexture> (this.transform, "GeneralHead/texture");
		this.star = Util.Find<UISprite> (this.transform, "GeneralHead/star");
		this.ShowInfo ();
	}

	private void ShowInfo () {
		this.level.text = string.Format ("战斗力: {0}", model.power);
		this.cnt.text = model.winCnt.ToString ();
		this.rank.text = model.winRank.ToString ();
		if (model.winRank < 4) {
			this.name.text = string.Format ("[ff2727]{0}[-]", model.name);
		} else {
			this.name.text = string.Format ("[78523a]{0}[-]", model.name);
		}
		this.border.spriteName = model.boderName;
		// The star object is only switched on here and never off, so the prefab's state holds when
		// the model has no star.
		if (!string.IsNullOrEmpty (model.star)) {
			this.star.spriteName = model.star;
			this.star.gameObject.SetActive (true);
		}
		// The texture is set whenever the callback runs, which may be after Start has returned.
		GeneralTextureManager.getTexture (model.pic, "small", false, (Texture2D cb) => {
			this.pic.mainTexture = cb;
		});
	}

}
