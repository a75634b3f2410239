/*
 * When called, hides the parent's Container child, activates its GeneralEnlist child and sets
 * isFinished.
 */
using UnityEngine;

public class WuJiangOneAni : View {
	public bool isFinished = false;
	
	public void OnAnimatorFinish() {
		
		Transform container = transform.parent.FindChild ("Container");
		Transform general_enlist = transform.parent.FindChild ("GeneralEnlist");
		
		container.gameObject.SetActive (false);
		general_enlist.gameObject.SetActive (true);
		
		isFinished = true;
	}
}
