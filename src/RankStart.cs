/*
 * Shows one arena opponent. Start fills the name, power, food cost, team heads and prize grid from
 * model, and the prize button starts a fight against the opponent's tpid. A successful fight
 * closes every popup, records the opponent's idx in the static oldIdx for RankMap to use after the
 * battle, starts a PVP battle and increments a per-day fight counter kept in PlayerPrefs.
 */
using UnityEngine;

public class RankStart : PopupView {
	private const string LastestPvpFightDataKey = "LastestPvpFightData";
	public RankPlayerModel model;
	public int food;
	
	public static int oldIdx = -1;

	private static string TodayStr
	{
		get
		{
			// Built from the local year, month and day with no separators and no zero padding.
			System.DateTime now = System.DateTime.Now;
			return string.Format("{0}{1}{2}", now.Year, now.Month, now.Day);
		}
	}

	/// <summary>
	/// The value is stored as "date,count". A count saved on an earlier day, or a value that does
	/// not split into exactly two parts, reads as 0. The setter always stamps today's date, so an
	/// increment on a new day writes 1.
	/// </summary>
	public static int TodayFightCount
	{
		get
		{
			string today = TodayStr;
			string lastestFightData = PlayerPrefs.GetString (LastestPvpFightDataKey, string.Empty);
			string[] lastestFightDataSplit = lastestFightData.Split(',');
			if (lastestFightDataSplit.Length == 2)
			{
				string lastestDate = lastestFightDataSplit[0];
				string lastestCount = lastestFightDataSplit[1];
				if (lastestDate == today)
				{
					return Util.GetInt (lastestCount);
				}
			}
			return 0;
		}
		set
		{
			string s = string.Join (
				",", 
				new string[]{
					TodayStr, 
					value.ToString()
				});
			PlayerPrefs.SetString (LastestPvpFightDataKey, s);
		}
	}

	void Start () {
		base.Start();
		UILabel name = Util.Find<UILabel> (transform, "Container/name");
		UILabel num = Util.Find<UILabel> (transform, "Container/num");
		
		UILabel txt = Util.Find<UILabel> (transform, "Container/need/food");
		txt.text = food + "";
		
		// When a place is present it follows the name in a second color; otherwise only the name
		// is shown.
		string place = string.IsNullOrEmpty(model.place) ? string.Empty :  "(" + model.place + ")";
		if (string.IsNullOrEmpty(place)) {
			name.text = "[0070cf]" + "" + model.name + "[-]";
		} else {
			name.text = "[0070cf]" + "" + model.name + "[-][78523a]" + "(" + model.place + ")" + "[-]";
		}
		
		
		num.text = model.power + "";
		
		
		UIGrid teamGrid = Util.Find<UIGrid>(transform, "Container/team");
		GameObject genHead = Resources.Load("prefab2/common/GeneralHead") as GameObject;
		// Each team member gets a 72 by 72 head at depth 20, with its name label drawn above it at
		// depth 30.
		model.teamList.ForEach(m => {
			GameObject obj = NGUITools.AddChild(teamGrid.gameObject, genHead);
			GeneralHead more = obj.AddComponent<GeneralHead>();
			UIWidget wight = more.GetComponent<UIWidget>();
			wight.depth = 20;
			wight.width = 72;
			wight.height = 72;
			more.general = m;
			UILabel l = Util.Find<UILabel>(obj.transform, "name");
			l.depth = 30;
			l.text = "[78523a]" + m.name;
			l.gameObject.SetActive(true);
		});
		teamGrid.repositionNow = true;
		
		UIGrid prizeGrid = Util.Find<UIGrid>(transform, "Container/prize");
		model.prizeList.ForEach(m => {
			DropItem item = DropItem.Create(prizeGrid.gameObject, m, Vector2.zero, Vector2.zero);
		});
		prizeGrid.repositionNow = true;
		EventDelegate.Add(Find<UIButton>("Container/btnPrize").onClick, ClickHandler);
	}
	
	public void ClickHandler() {
		ChooseFight(model.tpid);
	}
	

	
	void ChooseFight(string tpid) {
		LoadingPanel loading = LoadingPanel.Create("正在发起战斗，请稍候...");
		loading.Show();
		Player.instance().FightToPlayer(tpid, (PomeloResponse resp) => {
			// Unity reports a destroyed popup as null, so the reply is ignored if the popup is
			// gone.
			if (this == null) {
				return;
			}
			loading.Close();
			if (!resp.isOk()) {
				// One specific error text opens the food purchase window instead of an alert.
				if(resp.getErr() == "粮草不足"){
					BuyFood.Open();
				}
				else{
					MessageBox.alert(resp.getErr());
				}
				return;
			}

			var json = resp.getData();
			PopupView.CloseAll();
			// oldIdx is static, so it survives CloseAll destroying this popup and is still set
			// when RankMap loads again.
			RankStart.oldIdx = model.idx;
			app.StartBattle(Defines.BattleType.Battle_Type_Pvp, json);
			TodayFightCount++;
		});
	}
}
