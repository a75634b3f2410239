/*
 * Shows a read-only detail panel for one EquipmentModel. Start caches the widgets under base_info,
 * wires the back button to close the view and calls ShowInfo. ShowInfo fills the text at once,
 * while two coroutines fetch the artwork over the network and the grade frame from Resources. The
 * model field has to be assigned before Start runs, since every step reads it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EquipMerry : View {
	
	public EquipmentModel model;
	
	UITexture pic;
	GameObject loading;
	UITexture border;
	UILabel  level;
	UILabel  name;
	UILabel  grow;
	UILabel  desc;
	UILabel  atk;
	UILabel  bra;
	UILabel  hp;
	UILabel  atk_add;
	UILabel  bra_add;
	UILabel  hp_add;
	UIButton closeBtn;
	NetworkTexture nt;
	
	void Start () {
		pic    = Find<UITexture>("base_info/pic");
		level  = Find<UILabel>("base_info/level");
		border = Find<UITexture>("base_info/border");
		name   = Find<UILabel>("base_info/name");
		grow   = Find<UILabel>("base_info/grow");
		desc   = Find<UILabel>("base_info/desc");
		atk    = Find<UILabel>("base_info/values1/atk");
		bra    = Find<UILabel>("base_info/values1/bra");
		hp     = Find<UILabel>("base_info/values1/hp");
		atk_add= Find<UILabel>("base_info/values2/atk");
		bra_add= Find<UILabel>("base_info/values2/bra");
		hp_add = Find<UILabel>("base_info/values2/hp");
		loading = Find("base_info/pic/loading").gameObject;
		closeBtn = Find<UIButton>("back/SpBtn");
		EventDelegate.Add(closeBtn.onClick, CloseOnclick);
		// The spinner stays visible until LoadPic has received the network texture and switches it
		// off.
		loading.SetActive(true);
		ShowInfo();
	}
	
	void ShowInfo(){
		// Both coroutines run alongside the label updates below, so the text appears before either
		// image has finished loading.
		StartCoroutine("LoadPic");
		StartCoroutine(UpdateBorder());
		level.text = string.Format("Lv.{0}",model.level);
		name.text  = model.name;
		grow.text  = string.Format("品质 {0}",model.grow);
		desc.text  = model.desc;
		Find<UILabel>("Label", atk.transform).text = model.atk.ToString();
		Find<UILabel>("Label", bra.transform).text = model.bra.ToString();
		Find<UILabel>("Label", hp.transform).text = model.hp.ToString();
		Find<UILabel>("Label", atk_add.transform).text = model.atk_grow.ToString();
		Find<UILabel>("Label", bra_add.transform).text = model.bra_grow.ToString();
		Find<UILabel>("Label", hp_add.transform).text = model.hp_grow.ToString();
		
		// A stat row is shown only for a value above zero, so a model with atk 0 hides the attack
		// row entirely.
		atk.gameObject.SetActive(model.atk>0);
		bra.gameObject.SetActive(model.bra>0);
		hp.gameObject.SetActive(model.hp>0);
		
		atk_add.gameObject.SetActive(model.atk_grow>0);
		bra_add.gameObject.SetActive(model.bra_grow>0);
		hp_add.gameObject.SetActive(model.hp_grow>0);
		
		// The grids are repositioned after the visibility changes so the remaining rows close up
		// instead of leaving gaps.
		Find<UIGrid>("base_info/values1").Reposition();
		Find<UIGrid>("base_info/values2").Reposition();
		
	}
	
	IEnumerator UpdateBorder() {
		EquipmentModel.Grow grow = model.grow_level;
		string image = string.Empty;
		// Only Green, Blue and Purple map to a frame image; any other grade leaves the name empty.
		switch(grow){
		case EquipmentModel.Grow.Green:
		    image = "bigbox_epuiq_green";
		    break;
		case EquipmentModel.Grow.Blue:
		    image = "bigbox_epuiq_blue";
		    break;
		case EquipmentModel.Grow.Purple:
		    image = "bigbox_epuiq_purple";
		    break;
		}
		ResourceRequest req = Resources.LoadAsync<Texture2D>("images/bigbox_epuiq/"+image);
		yield return req;
		border.mainTexture = req.asset as Texture2D;
		
	}
	
	IEnumerator LoadPic() {
		nt = new NetworkTexture(model.bigPic);
		yield return StartCoroutine(nt.Execture());
		pic.mainTexture = nt.texture;
		loading.SetActive(false);
	}
	
	void CloseOnclick() {
		Close(AnimatorType.None);
	}
	
}
