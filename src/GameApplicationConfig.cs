/*
 * Holds the account, app and package flags that GameApplication reads, for example for the
 * version-check URL. Each flag keeps its default unless the JSON contains its key, checked on
 * construction and on every UpdateData.
 */
using UnityEngine;
using SimpleJson;

public class GameApplicationConfig : Model {
	public string AccountFlag = "lanvario";
	public string AppFlag = "lanvario";
	public string AppVersion = "1";
	public string AppPackageFlag = "lanvario";

	public GameApplicationConfig() {

	}

	public GameApplicationConfig(JsonObject obj) : base(obj) {
		SetData();
	}

	public override void UpdateData(JsonObject obj) {
		base.UpdateData(obj);
		SetData();
	}

	private void SetData() {
		if (HasKey("acc_flag")) {
			AccountFlag = GetString("acc_flag");
		}
		if (HasKey("app_flag")) {
			AppFlag = GetString("app_flag");
		}
		// The stat_flag key fills AppPackageFlag.
		if (HasKey("stat_flag")) {
			AppPackageFlag = GetString("stat_flag");
		}
	}

}
