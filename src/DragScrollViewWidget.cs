/*
 * Turns a widget into a drag surface for a scroll view, and sizes it to fit its children each time
 * a UIGrid on the same object repositions.
 */
using UnityEngine;
public class DragScrollViewWidget : UIWidget
{
	Transform mTran ;
	GameObject mGameObject;
	UIDragScrollView mDrag;
	protected override void Awake()
	{
		base.Awake();
		mTran = transform;
		mGameObject = gameObject;
		// Adds UIDragScrollView only if one is not already attached.
		mDrag = NGUITools.AddMissingComponent<UIDragScrollView>(mGameObject);

	}
	protected override void OnStart()
	{
		base.OnStart();
		UIGrid grid	= GetComponent<UIGrid>();
		if(grid != null)
		{
			grid.onReposition += AdjustWidget;
		}
	}

	void AdjustWidget()
	{
		// The bounds are relative to this transform, so the widget takes the size of all child
		// widgets together.
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(mTran);
		Vector3 size = bounds.size;
		SetDimensions((int)size.x,(int) size.y);
	}
	protected override void OnDisable()
	{
		base.OnDisable();
	}
}
