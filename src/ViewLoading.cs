/*
 * Loading indicator: Start waits one second and shows the child "Sprite" if mStarted is still
 * true, while LateUpdate hides it and closes the view once mStarted is false, so clearing mStarted
 * dismisses it.
 */
using UnityEngine;
using System.Collections;

/*加载界面*/
[ExecuteInEditMode]
public class ViewLoading : View {
	public UIWidget Container;
	private Transform mTran;
	private UIWidget mWidget;
	public bool mStarted = true;

	public int depth { get; set; }

	public bool mask { get; set; }

	public bool ColliderIntercept { get; set; }

	// Use this for initialization
	IEnumerator Start () {
		mTran = transform;
		mWidget = GetComponent<UIWidget>();
		yield return new WaitForSeconds(1f);
		if (mStarted) {
			Find("Sprite", null).gameObject.SetActive(true);
		}
	}

	void LateUpdate () {
		if (!mStarted) {
			Find("Sprite", null).gameObject.SetActive(false);
			Close(View.AnimatorType.None, null, true, 0.2f, 0f);
		}
	}

	public static ViewLoading AddLoad(GameObject s, Vector3 ve3) {
		GameObject prefab = Resources.Load<GameObject>("prefab2/common/Loading");
		// Instantiated under s, placed at local position ve3.
		GameObject obj = NGUITools.AddChild(s, prefab);
		obj.transform.localPosition = ve3;
		return obj.GetComponent<ViewLoading>();
	}
}
