/*
 * Flies a copy of a sprite from where it is shown toward a resource counter on the main UI and
 * fades it out, and offers two static helpers for other panels. PlayAnimationMove clones the given
 * object under this panel, starts a 5-second move toward the target picked by ChoosePosition, and
 * starts DestoryThis, which closes the panel after 4 seconds. GetDown scales and fades an object
 * in, and ShowTips shows a single tips popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MoveSpritePanel : View
{
	public static MoveSpritePanel instance;
	static Dictionary<string, int> dictionary;

	// Use this for initialization
	void Start ()
	{
		
		
	}

	void Awake ()
	{
		instance = this;
	}

	
	public void PlayAnimationMove (GameObject obj, string objname)
	{
		GameObject sprite = NGUITools.AddChild (gameObject, obj);
		Transform A = obj.transform;
		Transform B = sprite.transform;
		B.localPosition = B.InverseTransformPoint (A.position);
		TweenTransform tranAnimation = sprite.AddComponent<TweenTransform> ();
		TweenAlpha tweenAlpha = sprite.AddComponent<TweenAlpha> ();
		tranAnimation.from = sprite.transform; 
		// Names other than the three icons return the copy's own transform, so from and to match
		// and the copy stays in place.
		tranAnimation.to = ChoosePosition (objname, sprite.transform);
		tranAnimation.duration = 5.0f;
		tweenAlpha.from = 1.0f;
		tweenAlpha.to = 0.0f;
		tweenAlpha.duration = 1.0f;
		tranAnimation.Play ();
		StartCoroutine ("DestoryThis");
	}

	/// <summary>
	/// Scale shrinks from scale to 1 over time seconds, while the fade from 0 to 1 always takes 0.3
	/// seconds; with the defaults the object ends at full size after 0.2 seconds.
	/// </summary>
	public static void GetDown (GameObject s, float time = 0.2f, float scale = 2.5f)
	{
		
		TweenScale anima = s.AddComponent<TweenScale> ();
		anima.from = new Vector3 (scale, scale, scale);
		anima.to = new Vector3 (1, 1, 1); 
		anima.duration = time;
		
		TweenAlpha tween = s.AddComponent<TweenAlpha> ();
		tween.from = 0.0f;
		tween.to = 1.0f;
		tween.duration = 0.3f;
		
		s.gameObject.SetActive (true); 
		anima.Play (); 
		tween.Play ();
	}
	//	GetDown(渐变对象 timer 变化速度 scale 初始大小）
	// parm1：需要渐变的对象
	// parm2: 变化速度
	// parm3: 缩放比例


	public static void ShowTips (GameObject s, string note)
	{
		// Closing the current tips first keeps only one SearchTips on screen at a time.
		if (SearchTips.instance != null) {
			SearchTips.instance.CloseThis ();
		}
		GameObject pre = Resources.Load ("prefab2/common/SearchTips") as GameObject;
		GameObject sprite = NGUITools.AddChild (s, pre);
		// Places the popup 50 units below its parent's origin.
		sprite.transform.localPosition = new Vector3 (0, -50, 0);
		sprite.transform.FindChild ("Label").GetComponent<UILabel> ().text = note; 
	}


	IEnumerator DestoryThis ()
	{

		yield return new WaitForSeconds (4.0f);
		Close (AnimatorType.None);
	}

	IEnumerator SecondMove ()
	{
		yield return new WaitForSeconds (1.0f);
	}


	/// <summary>
	/// Maps the gold, wood and yu icon names to the matching counters on UIMain.
	/// </summary>
	Transform ChoosePosition (string name, Transform from)
	{
		Transform tran = from;
		switch (name) {
		case "icon_gold":
			tran = UIMain.instance.gold;
			break;
		case "icon_wood":
			tran = UIMain.instance.wood;
			break;
		case "icon_yu":
			tran = UIMain.instance.gem;
			break;
		}
		return tran;
	}
}
