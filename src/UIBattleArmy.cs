/*
 * Battle overlay for an army. It chooses a general info panel, a building bar or a plain health
 * bar, names and colors it, and shows floating damage labels cloned from an InjuryLabel template
 * in the follow container. Buff changes on the army refresh the panel's buff display.
 */
using UnityEngine;

public class UIBattleArmy : UIBattleObject {
	
	private BattleArmy army;
	private GameObject PrefabInjuryText;
	
	protected override void Awake ()
	{
		base.Awake ();
		// base.Awake sets battleObject, so the cast must come after it. The cast throws if the
		// component is not a BattleArmy.
		army = (BattleArmy)battleObject;
	}
	
	protected override void Start ()
	{
		// base.Start builds armyInfo before the buff handler is subscribed.
		base.Start ();
		PrefabInjuryText = ((Transform)uiContainer.transform.FindChild("InjuryLabel")).gameObject;
		army.onBuffChange += OnBuffChange;
	}
	
	private void OnBuffChange(BattleArmy.BuffType buffType, bool isAdd) {
		if (armyInfo != null) {
			armyInfo.RefreshBuff(army.buffs);
		}
	}
	
	protected override void initBattleObjectInfo ()
	{
		GameObject prefabInfo = null;
		string name = string.Empty;
		// A general, or an Important or Normal effect, gets the full info panel, named after the
		// general or the army. Otherwise a building gets the building bar and anything else gets
		// the plain bar. Each of these prefabs must carry ArmyInfo.
		if(army.generalModel != null || (army.armyEffect == BattleArmy.ArmyEffect.Army_Effect_Important || army.armyEffect == BattleArmy.ArmyEffect.Army_Effect_Normal)) {
			prefabInfo = battleMain.getPrefab("ArmyInfo");
			name = army.generalModel != null ? army.generalModel.name : army.armyName;
		} else if (army.objectType == BattleObject.ObjectType.Object_Building) {
			prefabInfo = battleMain.getPrefab("BuildBloodBar");
		} else {
			prefabInfo = battleMain.getPrefab("ArmyBloodBar");
		}
		
		GameObject go = NGUITools.AddChild(uiContainer, prefabInfo);
		armyInfo = go.GetComponent<ArmyInfo>();
		armyInfo.army = army;
		if (!string.IsNullOrEmpty(name)) {
			armyInfo.setName(name);
		}
		if(army.side == BattleObject.ObjectSide.Object_Side_Self){
			armyInfo.setBloodColor(normalBloodColor);
		}else{
			armyInfo.setBloodColor(enemyBloodColor);
		}
		// setFace can receive null here when only the effect qualifies.
		if (army.generalModel != null || army.armyEffect != BattleArmy.ArmyEffect.Army_Effect_None) {
			armyInfo.setFace(army.generalModel);
		}
		
		updateBlood();
	}
	

	/// <summary>
	/// Clones the template and shows the absolute value after a minus sign, so an injury of -350 or
	/// 350 both read "- 350".
	/// </summary>
	public void ShowInjuryText(int injury, string name) {

		GameObject txtinj = NGUITools.AddChild(this.uiContainer, PrefabInjuryText);
		UILabel  injLabelTop = txtinj.GetComponent<UILabel>(); 
		injLabelTop.text = name;
		Util.Find<UILabel>(txtinj.transform, "num").text = string.Format("- {0}", Mathf.Abs(injury));
		txtinj.SetActive (true);
	}
}
