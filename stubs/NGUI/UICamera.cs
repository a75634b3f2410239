// Stand-in of NGUI's UICamera: the selected object (OnSelect messages on change), the last hit, and Click(go),
// which delivers a tap to go as NGUI's touch input does: OnPress(true), selection of go, OnPress(false), OnClick —
// each as a SendMessage to go, so UIEventListener, UIButton (onClick with UIButton.current), UIToggle,
// UIPopupList, UIInput and the game's own OnClick/OnPress methods each react once; and DragDrop(item, surface),
// which drags a UIDragDropItem and lets go over surface. Nothing is raycast.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	internal static List<UICamera> list = new List<UICamera>();
	public static RaycastHit lastHit;

	static GameObject mSelected;

	internal Camera cachedCamera { get { return GetComponent<Camera>(); } }

	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			GameObject old = mSelected;
			mSelected = value;
			if (old != null) Notify(old, "OnSelect", false);
			if (mSelected != null) Notify(mSelected, "OnSelect", true);
		}
	}

	protected void Awake() { if (!list.Contains(this)) list.Add(this); }
	protected void OnDestroy() { list.Remove(this); }

	static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	// True when go has no collider or an enabled one (a disabled collider takes no touches).
	internal static bool HasEnabledCollider(GameObject go)
	{
		Collider[] cols = go.GetComponents<Collider>();
		if (cols.Length == 0) return true;
		foreach (Collider c in cols) if (c.enabled) return true;
		return false;
	}

	// A tap on go. Only an active object whose collider (if any) is enabled takes it; a disabled button takes
	// none either (in NGUI disabling a button turns its collider off).
	public static void Click(GameObject go)
	{
		if (go == null || !go.activeInHierarchy || !HasEnabledCollider(go)) return;
		UIButton button = NGUITools.GetExisting<UIButton>(go);
		if (button != null && !button.isEnabled) return;
		RaycastHit hit = new RaycastHit();
		hit.point = go.transform.position;
		lastHit = hit;
		Notify(go, "OnPress", true);
		selectedObject = go;
		Notify(go, "OnPress", false);
		Notify(go, "OnClick", null);
	}

	// Drags go's UIDragDropItem and releases it over surface, as NGUI's drag events do (start, then release).
	public static void DragDrop(GameObject go, GameObject surface)
	{
		UIDragDropItem item = go != null && go.activeInHierarchy ? NGUITools.GetExisting<UIDragDropItem>(go) : null;
		if (item != null) item.DragDrop(surface);
	}
}
