/*
 * Keeps the widget the same size as its panel's view, checking on start and every update and
 * resizing only when the size changes.
 */
using UnityEngine;

public class FullScreenWidget : UIWidget {
	Vector2 panelSize;
	protected override void OnStart() {
		base.OnStart();
		toFullScreen();
	}
	public void toFullScreen() {
		if(panel == null)
			return;
		var pvs = panel.GetViewSize();
		if(pvs != panelSize) {
			panelSize = pvs;
			SetDimensions((int)panelSize.x, (int)panelSize.y);
		}
	}
	protected override void OnUpdate() {
		base.OnUpdate();
		toFullScreen();
	}
}
