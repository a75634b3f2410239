/*
 * A tip view that closes itself four seconds after Start and exposes the most recently awakened
 * instance through the static instance field.
 */
using System.Collections;
using UnityEngine;

public class SearchTips : View
{
	void Start()
	{
        alp = gameObject.GetComponent<TweenAlpha>();
        StartCoroutine(DownLine());
    }

    IEnumerator DownLine()
    {
		yield return new WaitForSeconds(4f);
		if(this != null)
			CloseThis();
    }

    public void CloseThis()
    {
        Close(AnimatorType.None);
    }

	public static SearchTips instance;
   
	TweenAlpha alp;

	void Awake()
	{
		instance = this;
	}

}
