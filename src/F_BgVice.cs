/*
 * Caches its transform on start and offers two methods that switch this object's GameObject on or
 * off.
 */
using UnityEngine;


public class F_BgVice : MonoBehaviour {
	
	private TweenAlpha s1;
	private TweenAlpha s2;

	private TweenAlpha s3;

	private Transform trans;
	private TweenAlpha[] tweens;

	
	void Start () {
		trans = this.transform;
	}

	// Update is called once per frame
	void Update () {
	
	}
	
	void HuoActive(){
		this.gameObject.SetActive(true);
	}
	
	void HuoDisabled(){
		this.gameObject.SetActive(false);
	}
}
