/*
 * Result popup for an exchange that shows one of two things. A general's head texture loads
 * asynchronously behind a loading indicator, while a wuhunModel entry is drawn straight from
 * sprites. model takes priority when both are set, and the button closes the popup.
 */
using UnityEngine;
using SimpleJson;

public class DuihuanRs : View
{
	public GeneralModel model;
	public wuhunModel whModel;

	void Start()
	{
		// The indicator stays visible until the general texture callback arrives; the whModel
		// branch hides it at once.
		Find ("Container/styleCommon/GeneralHead/loading").gameObject.SetActive(true);
		EventDelegate.Add( Find<UIButton>("Container/btn").onClick, Close );
		ShowResult ();
	}

	void Update(){

	}
	
	/// <summary>
	/// With neither model set, the labels and sprites keep their prefab values.
	/// </summary>
	void ShowResult(){
		if (model != null) {
			Find<UISprite> ("Container/styleCommon/GeneralHead/border").spriteName = model.border;
			GeneralTextureManager.getTexture(model, "small", delegate(Texture2D cb) {
				Find("Container/styleCommon/GeneralHead/texture").gameObject.SetActive(true);
				Find("Container/styleCommon/GeneralHead/loading").gameObject.SetActive(false);
				Find<UITexture>("Container/styleCommon/GeneralHead/texture").mainTexture = cb;
			});
			
			Find<UILabel> ("Container/styleCommon/Label").text = model.colorNameTwo;
		}else if (whModel != null) {
			Find<UISprite> ("Container/styleCommon/GeneralHead/border").spriteName = whModel.wuhun_border;
			Find<UISprite> ("Container/styleCommon/GeneralHead/whTexture").spriteName = whModel.wuhun_pic;
			
			Find("Container/styleCommon/GeneralHead/loading").gameObject.SetActive(false);
			Find("Container/styleCommon/GeneralHead/whTexture").gameObject.SetActive(true);
			
			Find<UILabel> ("Container/styleCommon/Label").text = string.Format("{0} {1}[-]",whModel.wuhun_name,whModel.wuhun_cntColor);
		}
		
	}

	
}
