// Stand-in of NGUI's UIGrid and UITable: Reposition orders the active children (sibling order, or sorted) and
// places them as NGUI does — a grid in cells of cellWidth x cellHeight; a table by the children's widget bounds —
// then calls onReposition. repositionNow repositions in the next frame.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public delegate void OnReposition();

	public float cellWidth = 200f;
	public OnReposition onReposition;
	public System.Comparison<Transform> onCustomSort;

	// NGUI's settings, kept at their defaults (no prefab sets them here): one horizontal row from the top left,
	// inactive children left out.
	[SerializeField] float cellHeight = 200f;
	[SerializeField] int maxPerLine;
	[SerializeField] bool hideInactive = true;

	// Repositions in the next Update.
	public bool repositionNow
	{
		set { if (value) enabled = true; }
	}

	public static int SortByName(Transform a, Transform b) { return string.Compare(a.name, b.name); }

	public List<Transform> GetChildList()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || (t && t.gameObject.activeInHierarchy)) list.Add(t);
		}
		// The game's own comparer stands for the prefab's "Custom" sorting.
		if (onCustomSort != null) list.Sort(onCustomSort);
		return list;
	}

	public void AddChild(Transform trans, bool sort = true)
	{
		if (trans == null) return;
		trans.parent = transform;
		ResetPosition(GetChildList());
	}

	protected void Start()
	{
		Reposition();
		enabled = false;
	}

	protected void Update()
	{
		Reposition();
		enabled = false;
	}

	public void Reposition()
	{
		ResetPosition(GetChildList());
		if (onReposition != null) onReposition();
	}

	void ResetPosition(List<Transform> list)
	{
		int x = 0, y = 0;
		foreach (Transform t in list)
		{
			t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, t.localPosition.z);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
	}
}

public class UITable : UIWidgetContainer
{
	public delegate void OnReposition();
	public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

	public Sorting sorting = Sorting.None;
	public OnReposition onReposition;

	// The prefab's settings (no prefab sets them here): one column downwards as the game's tables are lists,
	// cells aligned top left, inactive children left out.
	[SerializeField] int columns = 1;
	[SerializeField] bool hideInactive = true;
	[SerializeField] Vector2 padding = Vector2.zero;

	protected bool mReposition;

	public bool repositionNow
	{
		set
		{
			if (value)
			{
				mReposition = true;
				enabled = true;
			}
		}
	}

	List<Transform> GetChildList()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || (t && t.gameObject.activeInHierarchy)) list.Add(t);
		}
		if (sorting != Sorting.None)
		{
			if (sorting == Sorting.Alphabetic) list.Sort(UIGrid.SortByName);
			else if (sorting == Sorting.Horizontal) list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
			else if (sorting == Sorting.Vertical) list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
			else Sort(list);
		}
		return list;
	}

	protected virtual void Sort(List<Transform> list) { list.Sort(UIGrid.SortByName); }

	protected virtual void Start()
	{
		Reposition();
		enabled = false;
	}

	protected virtual void LateUpdate()
	{
		if (mReposition) Reposition();
		enabled = false;
	}

	public void Reposition()
	{
		mReposition = false;
		List<Transform> ch = GetChildList();
		if (ch.Count > 0) RepositionVariableSize(ch);
		if (onReposition != null) onReposition();
	}

	void RepositionVariableSize(List<Transform> children)
	{
		float xOffset = 0, yOffset = 0;
		int cols = columns > 0 ? children.Count / columns + 1 : 1;
		int rows = columns > 0 ? columns : children.Count;
		Bounds[,] bounds = new Bounds[cols, rows];
		Bounds[] boundsRows = new Bounds[rows];
		Bounds[] boundsCols = new Bounds[cols];
		int x = 0, y = 0;
		foreach (Transform t in children)
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t, t, !hideInactive);
			Vector3 scale = t.localScale;
			b.min = Vector3.Scale(b.min, scale);
			b.max = Vector3.Scale(b.max, scale);
			bounds[y, x] = b;
			boundsRows[x].Encapsulate(b);
			boundsCols[y].Encapsulate(b);
			if (++x >= columns && columns > 0) { x = 0; ++y; }
		}
		x = 0; y = 0;
		foreach (Transform t in children)
		{
			Bounds b = bounds[y, x], br = boundsRows[x], bc = boundsCols[y];
			Vector3 pos = t.localPosition;
			pos.x = xOffset + b.extents.x - b.center.x + padding.x;
			pos.y = -yOffset - b.extents.y - b.center.y - padding.y;
			xOffset += br.size.x + padding.x * 2f;
			t.localPosition = pos;
			if (++x >= columns && columns > 0) { x = 0; ++y; xOffset = 0f; yOffset += bc.size.y + padding.y * 2f; }
		}
	}
}
