/*
 * Stacks added children downward in order. Each child is placed one frame-end after it is added,
 * below the previous one, using its measured height plus padding. onChange is invoked once from
 * LateUpdate after any placement.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// UI列表容器
/// </summary>
public class UIWidgetList : UIWidgetContainer
{

	/// <summary>
	/// The running downward distance at which the next child will be placed.
	/// </summary>
	float offset;
	public UIWidget.OnDimensionsChanged onChange;
	bool changed;
	float padding = 5;
	void Start()
	{

	}

	void LateUpdate()
	{
		if (changed && onChange != null)
		{
			changed = false;
			onChange.Invoke();
		}

	}

	void PutBottom(UIWidget w)
	{
		Transform tran = w.transform;
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(tran);
		float off = offset;
		float height = bounds.size.y;
		tran.localPosition = new Vector3(0, -off, 0);
		w.alpha = 1;
		// Example: a first child 40 high sits at y 0 and moves offset to 45; the next child then
		// sits at y -45.
		offset += height + padding;
		changed = true;
	}

	public GameObject Add(GameObject prefab)
	{
		var go = NGUITools.AddChild(gameObject, prefab);
		StartCoroutine(doAdd(go));
		return go;
	}

	IEnumerator doAdd(GameObject go)
	{
		UIWidget w = go.GetComponent<UIWidget>();
		w.alpha = 0;
		// The child stays invisible until end of frame, so its bounds are measured after layout
		// and it never shows at the wrong spot.
		yield return new WaitForEndOfFrame();
		PutBottom(w);
		Transform tran = transform;
		// Only after the first child is placed is the parent scroll view reset to its start.
		if (tran.childCount <= 1)
		{
			var sv = NGUITools.FindInParents<UIScrollView>(tran);
			if (sv != null)
			{
				sv.ResetPosition();
			}
		}
	}
}
