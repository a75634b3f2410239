/*
 * Clan brother tab: Query asks the server for the player's brother status and shows one of two
 * panels. Type 2 shows the share list; any other type shows the become-big-brother panel with its
 * condition text. Query then passes the result to the enclosing ClanGroupIndexPanel through
 * setShouhuoBtnActive. The become button checks the cached can flag before sending its request,
 * then reruns Query to refresh the view.
 */
using UnityEngine;
using System.Collections;

public class SmallBrotherView : MonoBehaviour {
	GameObject goBrothers;
	GameObject goToBeBigBrother;
	BrotherShareGeneralList generalList;
	UIButton btnToBeBigBrother;
	bool canBeBigBrother;

	// Use this for initialization
	void Start () {
		Transform trans = this.transform;
		goToBeBigBrother = trans.FindChild("ToBeBigBrother").gameObject;
		goBrothers = trans.FindChild("SmallBrotherList").gameObject;
		generalList = goBrothers.GetComponent<BrotherShareGeneralList>();
		btnToBeBigBrother = Util.Find<UIButton>(goToBeBigBrother.transform, "ShouyiContainer/btnPrize");
		EventDelegate.Add(btnToBeBigBrother.onClick, ToBeBigBrotherClick);
		StartCoroutine(Query());
	}

	IEnumerator Query() {
		PomeloRequest req = NetworkManager.instance.Request("player.brotherHandler.brotherIndex", null);
		// Polls once per frame until the request finishes, rather than using a callback.
		while (!req.IsDone) {
			yield return null;
		}
		PomeloResponse resp = req.Response;
		if (!resp.IsOk) {
			yield break;
		}

		SimpleJson.JsonObject data = resp.getData();
		int type = 0;
		// A missing type counts as 0, so the player sees the become-big-brother panel.
		if (data.ContainsKey("type")) {
			type = Util.GetInt(data["type"]);
		}
		bool isBigBrother = type == 2;

		if (!isBigBrother) {
			// Cached for ToBeBigBrotherClick; only the value 1 lets the request go out.
			canBeBigBrother = Util.GetInt(data["can"]) == 1;
			Transform tranToBe = goToBeBigBrother.transform;
			Util.Find<UILabel>(tranToBe, "ConditionSprite/label2").text = Util.GetString(data["term"]);
			goToBeBigBrother.SetActive(true);
			goBrothers.SetActive(false);
		} else {
			generalList.CreateModels(Util.JsonArrayToList(data["list"]));
			goBrothers.SetActive(true);
			goToBeBigBrother.SetActive(false);
		}
		NGUITools.FindInParents<ClanGroupIndexPanel>(this.transform).setShouhuoBtnActive(isBigBrother);
	}

	void ToBeBigBrotherClick() {
		if (!canBeBigBrother) {
			MessageBox.alert("您还没有达成当大哥的条件.", 1.0f, null);
			return;
		}
		StartCoroutine(doToBeBigBrother());
	}

	IEnumerator doToBeBigBrother() {
		PomeloRequest req = NetworkManager.instance.Request("player.brotherHandler.toBe", null);
		while (!req.IsDone) {
			yield return null;
		}
		PomeloResponse resp = req.Response;
		if (!resp.IsOk) {
			MessageBox.alert(resp.getErr(), 1.0f, null);
			yield break;
		}

		MessageBox.alert("success!", 0.5f, null);
		// Reruns the status query so the view switches to the list once the server reports type 2.
		StartCoroutine(Query());
	}
}
