/*
 * Tracks whether an animation is playing through three callbacks, and reports step 1 and then step
 * 2 to onStep on the nearest parent Enlist3DCtrl.
 */
using UnityEngine;

public class tamaContoller : MonoBehaviour {
	public bool isPlaying = true;
	void Start () {
		
	}

	public void OnAnimationStart(){
		isPlaying = true;
	}


	public void OnAnimationWillFinished () {
		isPlaying = false;

		Enlist3DCtrl ah = NGUITools.FindInParents<Enlist3DCtrl>(this.transform);
		if (ah != null && ah.onStep != null) {
			ah.onStep(1);
		}


	}
	public void OnAnimationFinished(){

		Animator anim = GetComponent<Animator>();
		// Sets the play parameter back to 0, then stops both this object's animator and the one on
		// the EnlistCamera object.
		anim.SetInteger("play",0);

		GameObject camera = GameObject.Find ("EnlistCamera");
		Animator camAnim = camera.GetComponent<Animator> ();

		anim.enabled = false;
		camAnim.enabled = false;

		Enlist3DCtrl ah = NGUITools.FindInParents<Enlist3DCtrl>(this.transform);
		if (ah != null && ah.onStep != null) {
			ah.onStep(2);
		}
	
	
	
	}

}
