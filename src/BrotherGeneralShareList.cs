/*
 * List of BrotherGeneralShareItem rows built from the BrotherShareItem prefab. QueryNeed is false
 * and no Query is overridden, so rows arrive through CreateModels.
 */
using UnityEngine;

public class BrotherGeneralShareList : ListView<BrotherGeneralShareModel, BrotherGeneralShareItem>
{
	protected override string prefab_item_path {
		get {
			return "prefab2/Clan/Group/BrotherShareItem";
		}
	}

	public override bool QueryNeed {
		get {
			return false;
		}
	}

	void Start()
	{
		contentPanel = GetComponent<UIPanel>();
		StartCoroutine(base.Start());
	}
}
