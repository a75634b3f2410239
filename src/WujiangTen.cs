/*
 * Popup that shows a list of generals: the first nine on small cards, and any later one on the
 * large main panel. Play opens the view and starts the coroutine at once, so doPlay first waits
 * until Start has run and paused the animator. It then loads each texture in turn, sets up the
 * again button from the enlist cost for eType, and only then starts the animation. Clicking a card
 * or the main panel opens the detail of the general whose index is the clicked object's name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WujiangTen : PopupView
{
	Animator animator;

	bool mStarted = false;
	public Transform GeneralCardContainer;
	public Transform GeneralMainContainer;

	Shop_Jiuguan.EnlistType eType = Shop_Jiuguan.EnlistType.UNKNOW;

	protected override string btn_close_path {
		get {
			return "Container/btn/btnClose";	
		}
	}

	void Start()
	{	
		base.Start ();

		mStarted = true;
		animator = GetComponent<Animator>();
		// Speed 0 freezes the animation until doPlay finishes loading.
		animator.speed = 0;
	}

	List<GeneralModel> mGeneralList = new List<GeneralModel>();
	List<NetworkTexture> nTextures = new List<NetworkTexture>();
	public Coroutine StartPlay(List<GeneralModel> gens)
	{
		mGeneralList = gens;
		return StartCoroutine(doPlay());
	}

	IEnumerator doPlay()
	{
		// StartPlay may run before Start has been called, when animator is still unset.
		while(!mStarted)
		{
			yield return null;
		}

		yield return StartCoroutine(InitGeneralInfo());
		IsShowAgain(transform.FindChild("Container/btn"));
		animator.speed = 1;

	}

	IEnumerator InitGeneralInfo()
	{
		for(int i = 0; i < mGeneralList.Count; i++)
		{
			var gen = mGeneralList[i];
			NetworkTexture ntex = null;

			// Index 9 and beyond all write to the same main panel, so the last of them stays
			// shown.
			if(i<9)
			{
				ntex = new NetworkTexture(gen.small_uri);
				// Textures load one at a time; each download finishes before the next starts.
				yield return StartCoroutine(ntex.Execture());

				// Small slots are children named by their index, which genClickHandler parses
				// back.
				UpdateSmallGen(GeneralCardContainer.FindChild(string.Format("{0}/GeneralHead",i)),gen,ntex.texture,i);
			}
			else
			{
				ntex = new NetworkTexture(gen.big_uri);
				yield return StartCoroutine(ntex.Execture());
				UpdateMainGen(gen,ntex.texture);
			}

			nTextures.Add(ntex);
		}
	}

	void IsShowAgain(Transform trans)
	{
		Defines.EnlistData data = Defines.EnlistCost[eType];
		// With a zero cost or an empty sprite name, the again option is hidden and the close
		// button moves 100 units left.
		if(data.cost!=0 && data.spriteName!=string.Empty)
		{
			var num = Util.Find<UILabel>(trans,"needCost/Label");
			var sprite = Util.Find<UISprite>(trans,"needCost");
			sprite.spriteName = data.spriteName;
			num.text = data.cost.ToString();
			var btn = Util.Find<UIButton>(trans,"btnAgain");
			EventDelegate.Add(btn.onClick,btnAgainHandler);
		}
		else
		{
			var needCost = trans.FindChild("needCost");
			var btnClose = trans.FindChild("btnClose");
			var btnAgain = trans.FindChild("btnAgain");

			needCost.gameObject.SetActive(false);
			btnAgain.gameObject.SetActive(false);
    
			btnClose.localPosition = new Vector3(btnClose.localPosition.x - 100 ,btnClose.localPosition.y,btnClose.localPosition.z);
		}
	}
	/// <summary>
	/// Enlists again with the same type, then closes this popup.
	/// </summary>
	void btnAgainHandler()
	{
		Shop_Jiuguan.instance.Enlist(eType);
		Close(View.AnimatorType.None,null,true,0.2f,0);
	}

	void UpdateSmallGen(Transform tran,GeneralModel gen,Texture2D tex,int idx)
	{
		Util.Find<UITexture>(tran,"texture").mainTexture = tex;
		Util.Find<UISprite>(tran,"armyType").spriteName = gen.armySpriteName;
		Util.Find<UILabel>(tran,"name").text = gen.colorName;
		Util.Find<UISprite>(tran,"border").spriteName = gen.border;
		// The listener goes on the slot's parent, whose name is the index.
		UIEventListener.Get (tran.parent.gameObject).onClick += genClickHandler;
	}

	void genClickHandler (GameObject go)
	{
		// The clicked object's name must parse as an integer; the main container answers as 9.
		GeneralModel gen = mGeneralList [int.Parse (go.name)];
		if (gen != null) {
			GeneralDetailPanel.Open(gen);
		}
	}

	void UpdateMainGen(GeneralModel gen,Texture2D tex)
	{
		Util.Find<UISprite>(GeneralMainContainer,"army").spriteName = gen.armySpriteName;
		Util.Find<UITexture>(GeneralMainContainer,"pic").mainTexture = tex;
		Util.Find<UISprite>(GeneralMainContainer,"country/Sprite").spriteName = gen.countrySpriteName;
		Util.Find<UILabel>(GeneralMainContainer,"name").text = gen.colorNameTwo;
		Util.Find<UILabel>(GeneralMainContainer,"tipo/num").text = gen.tipo.ToString();
		Util.Find<UILabel>(GeneralMainContainer,"wuli/num").text = gen.wuli.ToString();
		Util.Find<UILabel>(GeneralMainContainer,"zhili/num").text = gen.zhili.ToString();
		// Renamed so that a click maps to mGeneralList[9] in genClickHandler.
		GeneralMainContainer.name = "9";
		UIEventListener.Get(GeneralMainContainer.gameObject).onClick += genClickHandler;
	}

	public static WujiangTen Open()
	{
		WujiangTen d = Util.CreateView<WujiangTen>(string.Empty);
		d.Show(View.AnimatorType.None, null, null, 0.2f, 0);
		return d;
	}

	public static WujiangTen Play(List<GeneralModel> list,Shop_Jiuguan.EnlistType etype = Shop_Jiuguan.EnlistType.UNKNOW)
	{
		WujiangTen d = Open();
		d.eType = etype;
		d.StartPlay(list);
		return d;
	}


}
