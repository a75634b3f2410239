/*
 * City marker on a ranking map. Start picks the building sprite from the owner and the city size.
 * The local player's own city uses the "my" state with the big size and shows the tip3 panel.
 * Other cities use their occupy state and this item's size, and only cities held by "ta" show the
 * tip2 panel. Both panels display the owner's name up to the first '-', the power and a downloaded
 * small picture. Clicking another player's city shows the tip for "my" occupancy or opens the rank
 * start popup on the parent RankMap for "ta".
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class MapCityItem : MonoBehaviour {
	public RankCity.CityType cityType = RankCity.CityType.small;
	public RankPlayerModel model;
	/// <summary>
	/// The sprite name is the state prefix, an underscore and this size suffix; "my" with big gives
	/// building_blue_01.
	/// </summary>
	Dictionary<RankCity.CityType,string> mapSize= new Dictionary<RankCity.CityType, string>{
		{RankCity.CityType.big,"01"},{RankCity.CityType.small,"02"},
	};
	Dictionary<RankPlayerModel.OccupyType,string> mapState = new Dictionary<RankPlayerModel.OccupyType, string>{
		{RankPlayerModel.OccupyType.my,"building_blue"},{RankPlayerModel.OccupyType.ta,"building_red"}
	};
	Vector3 tipVector3;
	Vector3 tip2Vector3;

	UISprite city;
	UISprite tip;
	UISprite tip3;
	UISprite tip2;
	UISprite city_bg;
	// Use this for initialization
	void Start () {
		city = Util.Find<UISprite>(transform,"Container/city");
		tip = Util.Find<UISprite>(transform,"Container/tip");
		tip3 = Util.Find<UISprite>(transform,"Container/tip3");
		tip2 = Util.Find<UISprite>(transform,"Container/tip2");
		city_bg = Util.Find<UISprite>(transform,"Container/center");
		
		// The original tip positions are saved so the small-city offset is applied from them and
		// does not add up across calls.
		tipVector3 = tip.transform.localPosition;
		tip2Vector3 = tip2.transform.localPosition;

		if(IsMy()){
			// tip3
			city_bg.gameObject.SetActive(true);
			tip3.gameObject.SetActive(true);
			city.GetAtlasSprite();


			city.spriteName = mapState[RankPlayerModel.OccupyType.my]+"_"+mapSize[RankCity.CityType.big];
			city.MakePixelPerfect();
			UILabel level = Util.Find<UILabel>(transform,"Container/tip3/level");
			UITexture tex = Util.Find<UITexture>(transform,"Container/tip3/Texture");
			UILabel name = Util.Find<UILabel>(transform,"Container/tip3/name");
			level.text = model.power.ToString();
			name.text = FormatName(model.name);
			StartCoroutine(GetPic(tex,model.small_uri));
		}else{
			// tip2
			city.spriteName = mapState[model.occupy]+"_"+mapSize[cityType];
			city.MakePixelPerfect();
			
			if(model.occupy == RankPlayerModel.OccupyType.ta){
				tip2.gameObject.SetActive(true);
				if(cityType == RankCity.CityType.small){
					// For small cities the panel moves 5 right and 8 down from its saved position.
					Vector3 v3 = new Vector3(tip2Vector3.x+5,tip2Vector3.y-8,0);
					tip2.transform.localPosition = v3;
				}
				UITexture tex = Util.Find<UITexture>(transform,"Container/tip2/Texture");
				StartCoroutine(GetPic(tex,model.small_uri));
				UILabel level = Util.Find<UILabel>(transform,"Container/tip2/Label");
				UILabel name = Util.Find<UILabel>(transform,"Container/tip2/name");
				name.text = FormatName(model.name);
				level.text = model.power.ToString();
			}
		}
		
	}
	/// <summary>
	/// power only serves as a guard: zero leaves the labels alone, and otherwise the label is read
	/// from model.power, so the model has to be updated first.
	/// </summary>
	public void UpdatePower(int power){
		if(power == 0) return;
		if(IsMy()){
			UILabel level = Util.Find<UILabel>(transform,"Container/tip3/level");
			level.text = model.power.ToString();
		}else if(model.occupy == RankPlayerModel.OccupyType.ta){
			UILabel level = Util.Find<UILabel>(transform,"Container/tip2/Label");
			level.text = model.power.ToString();
		}
	}
	/// <summary>
	/// Keeps the text before the first '-': "abc-2" gives "abc", and a name without '-' comes back
	/// whole.
	/// </summary>
	string FormatName(string name){
		string[] arr = name.Split(new char[]{'-'});
		if(arr.Length > 0)return arr[0];
		return name;
	}
	bool IsMy(){
		return model.pid == Player.instance().pid;
	}
	IEnumerator GetPic(UITexture texture,string pic){
		NetworkTexture nt = new NetworkTexture(pic);
		yield return StartCoroutine(nt.Execture());
		texture.mainTexture = nt.texture;
	}
		
	void OnClick(){
		// Clicks on the player's own city do nothing.
		if(IsMy()) return;
		switch(model.occupy){
		case RankPlayerModel.OccupyType.my:
			tip.gameObject.SetActive(true);
			if(cityType == RankCity.CityType.small){
				Vector3 v3 = new Vector3(tipVector3.x+5,tipVector3.y-8,0);
				tip.transform.localPosition = v3;
			}
			break;
		case RankPlayerModel.OccupyType.ta:
			RankMap rankMap = NGUITools.FindInParents<RankMap>(this.transform);
			// The popup is anchored 20 left of and 23 above this marker's local position.
			rankMap.OpenRankStart(model,new Vector3(this.transform.localPosition.x-20,this.transform.localPosition.y+20+3,0));
			break;
		}

	}
	/// <summary>
	/// Hides the tip that OnClick showed.
	/// </summary>
	void OnSelect(){
		HideTip();
	}
	void HideTip(){
		tip.gameObject.SetActive(false);
	}

}
