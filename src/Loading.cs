/*
 * Loading overlay with one text label, created from the LoadingPanel prefab under a given parent
 * or, by default, the application root. Init is guarded by mInited and runs from either Start or
 * setText, so Create can set the text before Unity calls Start.
 */
using UnityEngine;

public class Loading : View {
	
	bool mInited = false;
	private UILabel lbText;
	private UIPanel panel;

	// Use this for initialization
	void Start() {
		Init ();
	}

	void Init ()
	{
		if (mInited) return;
		lbText = FindLabel ("Container/Label");

		panel =  GetComponent<UIPanel> ();
		// Takes the next unused NGUI panel depth so the overlay draws above the panels already
		// present.
		panel.depth = UIPanel.nextUnusedDepth;

		mInited = true;
	}


	public void setText (string text)
	{
		Init ();
		lbText.text = text;
	}

	/// <summary>
	/// 创建一个LoadingPanel
	/// </summary>
	/// <returns>The create.</returns>
	/// <param name="text">Text.</param>
	/// <param name="parent">Parent.</param>
	public static Loading Create (string text = "", GameObject parent = null)
	{
		GameObject prefab = Resources.Load ("prefab2/common/LoadingPanel") as GameObject;
		if (parent == null) 
        {
			parent = GameApplication.instance.gameObject;
        }
		GameObject go = NGUITools.AddChild (parent,prefab);
		Loading panel = go.GetComponent <Loading> ();
		panel.setText (text);
		return panel;
	}
}
