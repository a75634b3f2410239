// Stand-in of NGUI's UIDragDropItem and UIDragDropContainer: the drag-drop hooks that subclasses override. A
// released item goes into the container under the surface it was dropped on, else back to its old parent,
// and that parent's grid or table repositions. UICamera.DragDrop delivers a drag.
using UnityEngine;

public class UIDragDropContainer : MonoBehaviour { }

public class UIDragDropItem : MonoBehaviour
{
	Transform mParent;

	protected virtual void Start() { }

	internal void DragDrop(GameObject surface)
	{
		OnDragDropStart();
		OnDragDropRelease(surface);
	}

	protected virtual void OnDragDropStart()
	{
		mParent = transform.parent;
	}

	protected virtual void OnDragDropRelease(GameObject surface)
	{
		UIDragDropContainer container = null;
		for (Transform t = surface != null ? surface.transform : null; t != null && container == null; t = t.parent)
			container = NGUITools.GetExisting<UIDragDropContainer>(t.gameObject);
		transform.parent = container != null ? container.transform : mParent;
		Transform p = transform.parent;
		if (p == null) return;
		UIGrid grid = NGUITools.GetExisting<UIGrid>(p.gameObject);
		if (grid != null) grid.repositionNow = true;
		UITable table = NGUITools.GetExisting<UITable>(p.gameObject);
		if (table != null) table.repositionNow = true;
	}
}
