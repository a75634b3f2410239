// Stand-in of NGUI's (legacy) UIAnchor: when enabled it puts the object on one side of the view of the panel
// above it (the screen for an unclipped panel), keeping its depth, then turns itself off (NGUI's runOnlyOnce).
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Side side = Side.Center;

	protected void Update()
	{
		UIPanel p = null;
		for (Transform t = transform.parent; t != null && p == null; t = t.parent) p = NGUITools.GetExisting<UIPanel>(t.gameObject);
		if (p != null)
		{
			Vector3[] c = p.worldCorners;
			float x = side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft ? c[0].x
				: side == Side.TopRight || side == Side.Right || side == Side.BottomRight ? c[2].x : (c[0].x + c[2].x) * 0.5f;
			float y = side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight ? c[0].y
				: side == Side.TopLeft || side == Side.Top || side == Side.TopRight ? c[2].y : (c[0].y + c[2].y) * 0.5f;
			transform.position = new Vector3(x, y, transform.position.z);
		}
		enabled = false;
	}
}
