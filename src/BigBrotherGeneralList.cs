/*
 * Lists the generals of the held group and handles apply requests. After a successful askGen call,
 * the row found marked as applied is cleared and the clicked row is marked instead, so the newly
 * chosen general replaces the earlier one on screen.
 */
using UnityEngine;
using System.Collections;

public class BigBrotherGeneralList : ListView<BrotherGeneralModel, BigBrotherGeneralItem>
{
	protected override string prefab_item_path {
		get {
			return "prefab2/Clan/Group/BrotherGeneralItem";
		}
	}
	
	/// <summary>
	/// Returns false. The rows for this list are supplied through CreateModels from BigBrotherView.
	/// </summary>
	public override bool QueryNeed {
		get {
			return false;
		}
	}
		
	void Start()
    {
        contentPanel = GetComponent<UIPanel>();
        StartCoroutine(base.Start());
		btnUnFollow = Util.Find<UIButton>(cacheTran, "btn");
    }

	public void Apply(BigBrotherGeneralItem item)
	{
		StartCoroutine(doApply(item));
	}

	IEnumerator doApply(BigBrotherGeneralItem item)
	{
		PomeloRequest req = NetworkManager.instance.Request("player.brotherHandler.askGen", new SimpleJson.JsonObject()
		{
			{"gid", item.model.id}
		}, null);

		while (!req.IsDone)
		{
			yield return null;
		}

		PomeloResponse resp = req.Response;
		
		// On a failed response the coroutine ends with no message, and no row changes.
		if (!resp.IsOk) yield break;

		MessageBox.alert("applly success!", 0.5f, null);

		// Find returns only the first row marked as applied, or null when no row is marked.
		BigBrotherGeneralItem item_applyed = items.Find(delegate(BigBrotherGeneralItem it) {
			return it.model.applyed;
		});

		if (item_applyed != null)
		{
			item_applyed.model.applyed = false;
			item_applyed.UpdateBtn();
		}

		item.model.applyed = true;
		item.UpdateBtn();
	}
	
	void OnDestroy()
	{
		base.OnDestroy();
	}

	UIButton btnUnFollow;
}
