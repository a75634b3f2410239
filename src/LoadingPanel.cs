/*
 * Loading overlay built as a PopupView. It loads the same LoadingPanel prefab as Loading but
 * returns the LoadingPanel component found on the new instance. Init runs once, guarded by
 * mInited, from whichever comes first of Start and setText, so Create can set the text
 * immediately.
 */
using UnityEngine;

public class LoadingPanel : PopupView {
	
	bool mInited = false;
	private UILabel lbText;
	private UIPanel panel;

	// Use this for initialization
	void Start() {
        base.Start();
		// PopupView's own Start runs before the label lookup and depth assignment.
		Init ();
	}

	void Init ()
	{
		if (mInited) return;
		lbText = FindLabel ("Container/Label");

		panel =  GetComponent<UIPanel> ();
		// Uses the next unused NGUI depth so this panel draws on top of existing ones.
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
	public static LoadingPanel Create (string text = "", GameObject parent = null)
	{
		GameObject prefab = Resources.Load ("prefab2/common/LoadingPanel") as GameObject;
		if (parent == null) 
        {
			parent = GameApplication.instance.gameObject;
        }
		GameObject go = NGUITools.AddChild (parent,prefab);
		LoadingPanel panel = go.GetComponent <LoadingPanel> ();
		panel.setText (text);
		return panel;
	}
}
