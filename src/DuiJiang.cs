/*
 * Panel that shows tips on its label when set, and closes on request.
 */
using UnityEngine;

public class DuiJiang : View
{
	public string tips = string.Empty;

	void Start() {
		if (!string.IsNullOrEmpty(tips))
			Find<UILabel>("back/Label").text = tips;
	}

	public void ClosePanel() {
		Close();
	}
}
