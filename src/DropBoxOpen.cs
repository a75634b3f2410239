/*
 * Short drop-box animation. After 0.1 s the closed box is swapped for the open one. After another
 * 0.3 s the open box hides and the dropped item appears, then the enclosing BattleTranscript
 * receives this box's index through nextDropBox.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class DropBoxOpen : MonoBehaviour {
	GameObject goDefault;
	/// <summary>
	/// Passed back in the nextDropBox call to identify this box.
	/// </summary>
	public int index = 0;
	UISprite default_box;
	UISprite open_box;
	GameObject item;

	void Start () {
		Transform t = transform;

		default_box = Util.Find<UISprite>(t,"box/default");
		open_box = Util.Find<UISprite>(t,"box/open");

		item = t.FindChild("DropItem").gameObject;

		StartCoroutine(DropBoxProcess());
	}

	IEnumerator DropBoxProcess(){
		yield return new WaitForSeconds(0.1f);
		default_box.gameObject.SetActive(false);
		open_box.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.3f);
		open_box.gameObject.SetActive(false);

		BattleTranscript b_t = NGUITools.FindInParents<BattleTranscript>(this.gameObject);
		item.gameObject.SetActive(true);
		b_t.nextDropBox(index);
		
	}
}
