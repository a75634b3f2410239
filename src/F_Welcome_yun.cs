/*
 * Spawns copies of the f_welcome_yun_item child, one per frame, calling setDirection on each
 * copy's F_welcome_yun_item and giving it a random alpha between 0.4 and 1.0. flowerCount counts
 * the template, so the cap of 3 leaves two copies.
 */
using UnityEngine;

public class F_Welcome_yun : MonoBehaviour {
	
	private Transform item;
	int num_start = 0;
	GameObject YunPrefab;
	int flowerMax = 3;
	int flowerCount = 1;
	int num = 20;
	
	// Use this for initialization
	void Start () {
		
		item = transform.FindChild ("f_welcome_yun_item");
		YunPrefab = item.gameObject;
	}
	
	// Update is called once per frame
	void Update () {
		
		
		num_start ++;
		if (num_start < num && flowerCount < flowerMax)
		{
			
			GameObject flowerTmp = NGUITools.AddChild(gameObject, YunPrefab);
			F_welcome_yun_item item = flowerTmp.GetComponent<F_welcome_yun_item>();
			item.setDirection();
			UISprite tempSprite = flowerTmp.GetComponent<UISprite>();
			tempSprite.alpha = Random.Range(0.4f,1.0f);
			num_start = 0;
			flowerCount++;
		}
		
		
	}
}
