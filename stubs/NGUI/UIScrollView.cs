// Stand-in of NGUI's UIPanel, UIScrollView, UIDragScrollView, UICenterOnChild and SpringPanel: panels keep
// depth, alpha and clip region; a scroll view moves its content (transform and clip offset together) as NGUI
// does; a spring reaches its target over frames. Nothing is drawn and no drag input comes.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	public delegate void OnClippingMoved(UIPanel panel);

	static List<UIPanel> list = new List<UIPanel>();

	public OnClippingMoved onClipMove;
	public bool widgetsAreStatic;

	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth;
	[SerializeField] Vector4 mClipRange = Vector4.zero;
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	// One above the highest depth of the enabled panels.
	public static int nextUnusedDepth
	{
		get
		{
			int highest = int.MinValue;
			foreach (UIPanel p in list) if (p != null) highest = Mathf.Max(highest, p.mDepth);
			return highest == int.MinValue ? 0 : highest + 1;
		}
	}

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	// A panel clips once it has a clip region (the prefab's clipping setting is not kept).
	bool clipped { get { return mClipRange.z > 0f && mClipRange.w > 0f; } }

	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	// Moving the clip offset runs onClipMove.
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set
		{
			if (mClipOffset == value) return;
			mClipOffset = value;
			if (onClipMove != null) onClipMove(this);
		}
	}

	// Centre and size of the view: the clip region moved by the clip offset, or the screen in UI units.
	public Vector4 finalClipRegion
	{
		get
		{
			Vector2 size = GetViewSize();
			if (clipped) return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, size.x, size.y);
			return new Vector4(0f, 0f, size.x, size.y);
		}
	}

	public Vector2 GetViewSize()
	{
		if (clipped) return new Vector2(mClipRange.z, mClipRange.w);
		float adj = UIRoot.GetPixelSizeAdjustment(gameObject);
		return new Vector2(Screen.width * adj, Screen.height * adj);
	}

	internal override Vector3[] worldCorners
	{
		get
		{
			Vector4 cr = finalClipRegion;
			float x0 = cr.x - cr.z * 0.5f, y0 = cr.y - cr.w * 0.5f, x1 = x0 + cr.z, y1 = y0 + cr.w;
			Transform t = transform;
			return new Vector3[] { t.TransformPoint(new Vector3(x0, y0)), t.TransformPoint(new Vector3(x0, y1)),
				t.TransformPoint(new Vector3(x1, y1)), t.TransformPoint(new Vector3(x1, y0)) };
		}
	}

	// How far content spanning min..max must move to lie within the view (NGUI's ConstrainRect).
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector4 cr = finalClipRegion;
		float ox = cr.z * 0.5f, oy = cr.w * 0.5f;
		Vector2 minArea = new Vector2(cr.x - ox, cr.y - oy), maxArea = new Vector2(cr.x + ox, cr.y + oy);
		float contentX = max.x - min.x, contentY = max.y - min.y;
		if (contentX > cr.z) { float diff = contentX - cr.z; minArea.x -= diff; maxArea.x += diff; }
		if (contentY > cr.w) { float diff = contentY - cr.w; minArea.y -= diff; maxArea.y += diff; }
		Vector3 offset = Vector3.zero;
		if (min.x < minArea.x) offset.x += minArea.x - min.x;
		if (max.x > maxArea.x) offset.x -= max.x - maxArea.x;
		if (min.y < minArea.y) offset.y += minArea.y - min.y;
		if (max.y > maxArea.y) offset.y -= max.y - maxArea.y;
		return offset;
	}

	// Shown and (for a clipped panel) overlapping the view.
	public bool IsVisible(UIWidget w)
	{
		if (w == null || !w.enabled || !w.gameObject.activeInHierarchy || w.alpha < 0.001f) return false;
		if (!clipped) return true;
		Vector4 cr = finalClipRegion;
		Vector3[] c = w.worldCorners;
		Vector3 a = transform.InverseTransformPoint(c[0]), b = transform.InverseTransformPoint(c[2]);
		return b.x >= cr.x - cr.z * 0.5f && a.x <= cr.x + cr.z * 0.5f && b.y >= cr.y - cr.w * 0.5f && a.y <= cr.y + cr.w * 0.5f;
	}

	// A clipped panel's region follows its anchors, as in NGUI.
	protected override void OnAnchor()
	{
		if (!clipped) return;
		Vector3 pos = transform.localPosition;
		Vector4 cr = finalClipRegion;
		float lt = pos.x + cr.x - cr.z * 0.5f, rt = lt + cr.z, bt = pos.y + cr.y - cr.w * 0.5f, tt = bt + cr.w;
		AnchoredEdges(ref lt, ref rt, ref bt, ref tt);
		mClipRange = new Vector4((lt + rt) * 0.5f - pos.x - mClipOffset.x, (bt + tt) * 0.5f - pos.y - mClipOffset.y, rt - lt, tt - bt);
	}

	// Nothing is drawn, so there is no draw call to rebuild.
	public void Refresh() { }

	protected override void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		list.Remove(this);
		base.OnDisable();
	}
}

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public OnDragNotification onDragFinished;

	// NGUI's defaults for what the prefab would set.
	[SerializeField] bool horizontal = true;
	[SerializeField] UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	// Bounds of the content's widgets in the scroll view's space.
	public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform, false); } }

	internal bool canMoveHorizontally { get { return horizontal; } }
	internal bool canMoveVertically { get { return !horizontal; } }

	// Content's pivot corner to the view's matching corner.
	public void ResetPosition()
	{
		if (!NGUITools.GetActive(this)) return;
		Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
		SetDragAmount(pv.x, 1f - pv.y);
	}

	void SetDragAmount(float x, float y)
	{
		UIPanel p = panel;
		if (p == null) return;
		SpringPanel sp = NGUITools.GetExisting<SpringPanel>(gameObject);
		if (sp != null) sp.enabled = false;
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;
		Vector4 clip = p.finalClipRegion;
		float hx = clip.z * 0.5f, hy = clip.w * 0.5f;
		float ox = Mathf.Lerp(b.min.x + hx, b.max.x - hx, x), oy = Mathf.Lerp(b.max.y - hy, b.min.y + hy, y);
		Vector3 pos = transform.localPosition;
		if (canMoveHorizontally) { pos.x += clip.x - ox; clip.x = ox; }
		if (canMoveVertically) { pos.y += clip.y - oy; clip.y = oy; }
		transform.localPosition = pos;
		Vector4 cr = p.baseClipRegion;
		p.clipOffset = new Vector2(clip.x - cr.x, clip.y - cr.y);
	}

	// Moves the content by relative: the transform one way, the clip offset the other.
	internal void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p == null) return;
		Vector2 co = p.clipOffset;
		co.x -= relative.x;
		co.y -= relative.y;
		p.clipOffset = co;
	}

	// Follows the scroll bars; this stand-in keeps none, so the position stays.
	public void UpdatePosition() { }
}

// Lets drags on an item move its scroll view; no drag input reaches it here.
public class UIDragScrollView : MonoBehaviour { }

public class UICenterOnChild : MonoBehaviour
{
	// Springs the scroll view above so that target sits in the middle of its panel.
	public void CenterOn(Transform target)
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (target == null || sv == null || sv.panel == null) return;
		UIPanel p = sv.panel;
		Vector3[] corners = p.worldCorners;
		Vector3 center = (corners[2] + corners[0]) * 0.5f;
		Transform pt = p.transform;
		Vector3 offset = pt.InverseTransformPoint(target.position) - pt.InverseTransformPoint(center);
		if (!sv.canMoveHorizontally) offset.x = 0f;
		if (!sv.canMoveVertically) offset.y = 0f;
		offset.z = 0f;
		SpringPanel.Begin(p.gameObject, pt.localPosition - offset, 8f);
	}
}

public class SpringPanel : MonoBehaviour
{
	Vector3 target;
	float strength = 10f;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = NGUITools.AddMissingComponent<SpringPanel>(go);
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	protected void Update()
	{
		Vector3 before = transform.localPosition;
		Vector3 after = NGUIMath.SpringLerp(before, target, strength, Time.deltaTime);
		if ((target - after).sqrMagnitude < 0.01f)
		{
			after = target;
			enabled = false;
		}
		UIScrollView sv = NGUITools.GetExisting<UIScrollView>(gameObject);
		if (sv != null) sv.MoveRelative(after - before);
		else transform.localPosition = after;
	}
}
