using UnityEngine;

/// <summary>
/// Fits the box collider, and the widget if there is one, to the bounds of the child
/// widgets whenever the attached list, grid or table repositions its content.
/// </summary>

[RequireComponent(typeof(BoxCollider))]
[AddComponentMenu("Scripts/Drag Grid")]
public class DragGrid : MonoBehaviour
{
	// Cached values
	Transform mTran;
	UIGrid grid;
	BoxCollider boxColl;
	bool mStarted = false;
	
	// Start this instance.
	void Start ()
	{	
		mStarted	= true;
		mTran	= transform;
		boxColl	= GetComponent<BoxCollider>();
		grid	= GetComponent<UIGrid>();
		UITable table = GetComponent<UITable>();
		UIWidgetList wList = GetComponent<UIWidgetList>();
		// Only one source is subscribed: a widget list wins over a grid, and a grid wins over a
		// table.
		if (wList != null)
		{
			wList.onChange += OnReposition;
		}
		else if (grid != null)
		{
			grid.onReposition += OnReposition;
		}
		else if (table != null)
		{
			table.onReposition += OnReposition;
		}
		// Fit once now, because content laid out before the subscription raised no event.
		OnReposition();
	}

	/// <summary>
	/// Recalculate the bounds of the children and resize the collider and widget to them.
	/// </summary>

	public void OnReposition ()
	{
		// An event before Start would find the cached fields still unset.
		if(!mStarted) return;
		Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(mTran);
		boxColl.center = bound.center;
		
		Vector2 size = bound.size;
		// A minimum of 2 keeps a usable collider when there are no children or their bounds are
		// zero.
		size.x = Mathf.Max(size.x, 2f);
		size.y = Mathf.Max(size.y, 2f);
		boxColl.size	= size;
		
		UIWidget widget	= GetComponent<UIWidget>();
		if (widget != null) widget.SetDimensions((int)size.x, (int)size.y);
	}
}
