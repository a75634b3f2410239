/*
 * List of BrotherShareGeneralItem rows built from the ShareGeneralItem prefab. With QueryNeed
 * false and no Query override, its models come through CreateModels.
 */
using UnityEngine;

public class BrotherShareGeneralList : ListView<BrotherGeneralModel, BrotherShareGeneralItem>
{
	protected override string prefab_item_path {
		get {
			return "prefab2/Clan/Group/ShareGeneralItem";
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
