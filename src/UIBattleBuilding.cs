/*
 * Battle overlay for a building. Awake casts the component to BattleBuilding, and the object gets
 * a building health bar colored by side, with no name or face.
 */
using UnityEngine;

public class UIBattleBuilding : UIBattleObject {
	
	private BattleBuilding building;
	
	protected override void Awake ()
	{
		base.Awake ();
		building = (BattleBuilding)battleObject;
	}
	
	protected override void initBattleObjectInfo ()
	{
		GameObject prefabInfo = battleMain.getPrefab("BuildBloodBar");
		GameObject go = NGUITools.AddChild(uiContainer, prefabInfo);
		armyInfo = go.GetComponent<ArmyInfo>();
		if(building.side == BattleObject.ObjectSide.Object_Side_Self){
			armyInfo.setBloodColor(normalBloodColor);
		}else{
			armyInfo.setBloodColor(enemyBloodColor);
		}
		updateBlood();
	}
}
