/*
 * Refreshes the equipment slots' upgrade hints from the server's list of unworn equipment, as a
 * coroutine that has to be started. When clear is set or topFreeEquipments is empty, it fetches
 * player.equipHandler.freeEquips, groups the pieces by kind and keeps the first piece of each kind
 * in topFreeEquipments. Each filled slot whose kind has free pieces then lights its topLight if
 * any of them grows more than the worn piece.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJson;

public partial class TeamPanel {
	/// <summary>
	/// The same check as TeamView.CheckTopFreeEquipment: lights a slot's topLight when a free equipment
	/// of its kind has a higher grow than the one worn.
	/// </summary>
	IEnumerator CheckTopFreeEquipment(bool clear = false){
		Dictionary<EquipmentModel.Kind, List<EquipmentModel>> dic_free_equips = 
			new Dictionary<EquipmentModel.Kind, List<EquipmentModel>>();
		int size = topFreeEquipments.Count;
		EquipmentModel fixEquip = null;
		Dictionary<string, object> kv = null;
		if (clear || size == 0) {
			yield return NetworkManager.instance.Request("player.equipHandler.freeEquips").waitDone(response => {
				var list = response.getList();
				fixEquip = null;
				size = list.Count;
				for (int i = 0; i < size; i ++){
					kv = list[i];
					fixEquip = new EquipmentModel((JsonObject)kv);
					if(!dic_free_equips.ContainsKey(fixEquip.kind)){
						dic_free_equips.Add(fixEquip.kind, new List<EquipmentModel>{ fixEquip });
					}else{
						dic_free_equips[fixEquip.kind].Add(fixEquip);
					}
				}
				topFreeEquipments.Clear();
				foreach(var kvp in dic_free_equips){
					if(kvp.Value.Count == 0)
						continue;
					topFreeEquipments.Add(kvp.Value[0]);
				}
			});
		}
		foreach (KeyValuePair<EquipmentModel.Kind, TeamEquuipmentItem> kvp in equipmentItems) {
			TeamEquuipmentItem item = kvp.Value;
			if (item.state == TeamEquuipmentItem.State.Full) {
				if(!dic_free_equips.ContainsKey(kvp.Key))
					continue;
				equipmentItems [kvp.Key].topLight.gameObject.SetActive(false);
				var lst = dic_free_equips[kvp.Key];
				size = lst.Count;
				for(int i = 0; i < size; i++){
					var eq = lst[i];
					// Example: worn grow 5, free pieces with grow 4 then 7: the first turns the
					// light off, the second turns it on and ends the loop; if every grow is 5 or
					// lower the light stays off.
					if(eq.kind == kvp.Key && eq.grow > equipmentItems[kvp.Key].equipment.grow){
						equipmentItems [kvp.Key].topLight.gameObject.SetActive(true);
						break;
					}else{
						equipmentItems [kvp.Key].topLight.gameObject.SetActive(false);
					}
				}
			}
		}
	}
}
