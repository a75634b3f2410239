/*
 * Search panel: the static opens method loads its prefab, attaches it under the application object
 * and shows it with a 0.2 second scale animation. ClosePanel closes it without animation.
 */
using SimpleJson;
using UnityEngine;


public class RankSearch : View
{
	void Start () {

	
	}
	
	public void Search()
	{

	}


	public void Fight()
	{

	}

	public void ClosePanel()
	{
		this.Close (View.AnimatorType.None, null, true, 0.2f, 0f);
	}

	public static void opens()
	{
		var prefab = Resources.Load("prefab2/fight/RankSearch") as GameObject;
		var obj  = NGUITools.AddChild (GameApplication.instance.gameObject, prefab);
		var panel = obj.GetComponent<RankSearch> ();
		panel.Show (View.AnimatorType.Scale, null, null, 0.2f, 0f);

	}

}
