// Stand-in of NGUI's UIRoot (pixel-perfect scaling): the UI's active height is the screen height kept within
// minimumHeight..maximumHeight, and pixelSizeAdjustment converts screen pixels to UI units.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	int activeHeight
	{
		get { return Mathf.Clamp(Mathf.Max(2, Screen.height), minimumHeight, Mathf.Max(minimumHeight, maximumHeight)); }
	}

	float pixelSizeAdjustment
	{
		get { return (float)activeHeight / Mathf.Max(2, Screen.height); }
	}

	public static float GetPixelSizeAdjustment(GameObject go)
	{
		UIRoot root = null;
		for (Transform t = go != null ? go.transform : null; t != null && root == null; t = t.parent)
			root = NGUITools.GetExisting<UIRoot>(t.gameObject);
		return root != null ? root.pixelSizeAdjustment : 1f;
	}
}
