/*
 * Popup for one recruited general. Play creates and shows it, records the enlist type and starts
 * doPlay, which waits for Start, fills the detail card, loads the big portrait, sets up the repeat
 * button and only then unfreezes the animator that Start set to speed 0. The NetworkTexture is
 * disposed before each reload and on destroy.
 */
using UnityEngine;
using System.Collections;

//招将 - 选择武将 - 1 - 结算抽中武将
public class WuJiangOne : PopupView {
	private GeneralModel general;
	public Animator animator;
	public GameObject container;
	public GameObject card;
	public UITexture pic;
	public EnlistGeneralDetail detail;
	
	private bool mStarted = false;
	private NetworkTexture nt;
	private Shop_Jiuguan.EnlistType eType = Shop_Jiuguan.EnlistType.UNKNOW;

	void Start() {
		mStarted = true;
		base.Start ();
		// the recruit's card sits on GeneralEnlist, as EnlistPlayer finds it
		detail = Find<EnlistGeneralDetail>("GeneralEnlist", null);
		animator.speed = 0;

	}

	protected override string btn_close_path {
		get { return "GeneralEnlist/Container/title/back/Sprite/btnClose"; }
	}

	public Coroutine StartPlay(GeneralModel gen) {
		general = gen;
		return StartCoroutine (doPlay ());
	}
	
	private void DisposeTexture() {
		if (nt == null) {
			return;
		}
		nt.Dispose ();
		nt = null;
	}
	
	private IEnumerator LoadPic() {
		DisposeTexture ();
		
		nt = new NetworkTexture (general.big_uri);
		yield return StartCoroutine (nt.Execture ());
		
		pic.mainTexture = nt.texture;
	}

	private void IsShowAgain(Transform trans) {
		
		Defines.EnlistData ed = Defines.EnlistCost[eType];
		// With a cost and sprite, the cost shows and the again button re-enlists; otherwise both
		// are hidden and close moves 100 units left.
		if (ed.cost != 0 && ed.spriteName != string.Empty) {
			UILabel needNum = Util.Find<UILabel>(trans, "needCost/Label");
			UISprite spr = Util.Find<UISprite>(trans, "needCost");
			spr.spriteName = ed.spriteName;
			needNum.text = ed.cost.ToString();
			UIButton btn = Util.Find<UIButton>(trans, "btnAgain");
			EventDelegate.Add(btn.onClick, btnAgainHandler);
		} else {
			Transform tran1 = trans.FindChild("needCost");
			Transform tran2 = trans.FindChild("btnClose");
			Transform tran3 = trans.FindChild("btnAgain");
			tran1.gameObject.SetActive(false);
			tran3.gameObject.SetActive(false);
			tran2.localPosition = new Vector3(tran2.localPosition.x - 100,tran2.localPosition.y,tran2.localPosition.z);
		}
	}

	private void btnAgainHandler() {
		// Repeats the same enlist type, then closes this popup.
		Shop_Jiuguan.instance.Enlist (eType);
		this.Close (View.AnimatorType.None, null, true, 0.2f, 0f);
	}
	
	private IEnumerator doPlay() {
		
		// Play starts this in the frame the view is created, before Start sets detail, so it waits
		// on mStarted.
		while (!mStarted) {
			yield return null;
		}
		
		detail.UpdateGeneral (general);
		yield return StartCoroutine (LoadPic ());

		IsShowAgain (transform.FindChild("GeneralEnlist/Container/title/back/Sprite"));
		animator.speed = 1;

	}
	
	void OnDestroy() {
		base.OnDestroy ();
		
		DisposeTexture ();
	}
	
	public static WuJiangOne Open() {
		WuJiangOne t = Util.CreateView<WuJiangOne>();
		
		t.Show(View.AnimatorType.None, null, null, 0.2f, 0f);
		
		return t;
	}
	
	public static WuJiangOne Play(GeneralModel gen, Shop_Jiuguan.EnlistType etype = Shop_Jiuguan.EnlistType.UNKNOW) {
		WuJiangOne ct = Open ();
		ct.eType = etype;
		ct.StartPlay (gen);
		return ct;
	}
}
