/*
 * Waits delayTime seconds after Start, then plays the default clip of the attached Animation
 * component.
 */
using UnityEngine;
using System.Collections;


public class AnimController : MonoBehaviour {
	public float delayTime;
	void Start () {
		StartCoroutine (DelayPlay ());
	}

	IEnumerator DelayPlay(){
		yield return new WaitForSeconds(delayTime);
		Animation anim = GetComponent<Animation> ();
		anim.Play ();

	}


}
