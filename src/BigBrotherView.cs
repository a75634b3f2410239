/*
 * Chooses between two child panels from one index request. A type of 2 in the reply shows the
 * general list, and any other or missing type shows the list of groups to follow. The same list
 * field feeds whichever panel is chosen. A successful follow reruns the query, so the view can
 * switch panels.
 */
using UnityEngine;
using System.Collections;

public class BigBrotherView : MonoBehaviour
{
	GameObject goBrotherList;
	GameObject goBrotherGenerals;
	
	BigBrotherListView brotherList;
	BigBrotherGeneralList generalList;
	
	void Start ()
	{
		Transform tran = transform;
		goBrotherList = tran.FindChild ("BigBortherList").gameObject;
		goBrotherGenerals = tran.FindChild ("HasDgContentPanel").gameObject;
		
		brotherList = goBrotherList.GetComponent<BigBrotherListView> ();
		generalList = goBrotherGenerals.GetComponent<BigBrotherGeneralList> ();
		
		StartCoroutine (Query ());
	}
	
	IEnumerator Query()
	{
		PomeloRequest req = NetworkManager.instance.Request ("player.brotherHandler.index");
		
		while (!req.IsDone)
		{
			yield return null;
		}
		
		PomeloResponse resp = req.Response;
		
		if (!resp.IsOk) yield break;
		
		SimpleJson.JsonObject data = resp.getData ();
		
		// A missing type stays 0 and counts as having no group.
		int type = 0;
		
		if (data.ContainsKey ("type")) {
			type = Util.GetInt (data ["type"]);
		}
		
		bool has_brother = (type == 2);
		// Needs a ClanGroupIndexPanel among the parents, and sets that panel's exit button to
		// match group membership.
		NGUITools.FindInParents<ClanGroupIndexPanel> (transform).setTuichuBtnActive (has_brother);
		if (!has_brother)
		{
			// Here data["list"] is read without the key check that BigBrotherListView.ParseData
			// makes.
			brotherList.CreateModels(Util.JsonArrayToList(data["list"]));
			goBrotherList.SetActive(true);
			goBrotherGenerals.SetActive(false);
		}
		else
		{
			generalList.CreateModels(Util.JsonArrayToList(data["list"]));
			goBrotherGenerals.SetActive(true);
			goBrotherList.SetActive(false);
		}
	}
	
	public void Follow(BrotherGroupModel brother)
	{
		StartCoroutine(doFollow(brother));
	}
	
	IEnumerator doFollow(BrotherGroupModel brother)
	{
		PomeloRequest req = NetworkManager.instance.Request("player.brotherHandler.join", new SimpleJson.JsonObject()
			{
				{"tid", brother.pid}
			});
		
		while (!req.IsDone)
		{
			yield return null;
		}
		
		PomeloResponse resp = req.Response;
		
		if (!resp.IsOk) yield break;
		
		MessageBox.alert("恭喜您，结义成功！", 0.5f, null);
		// Querying again refreshes the type and the list, so a successful join can flip the view
		// to the general panel.
		StartCoroutine(Query());
	}
}
