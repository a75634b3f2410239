/*
 * Spawns copies of the f_w_huo_item child, one per frame, until nine exist besides the template,
 * each with a random alpha between 0.1 and 0.8.
 */
using UnityEngine;

public class F_welcome_huo : MonoBehaviour {

	private Transform item;
	int num_start = 0;
	GameObject HuoPrefab;
	int flowerMax = 10;
	int flowerCount = 1;
	int num = 20;
	
	// Use this for initialization
	void Start () {
		
		item = transform.FindChild ("f_w_huo_item");
		HuoPrefab = item.gameObject;
	}
	
	// Update is called once per frame
	void Update () {
		
		
		num_start ++;
		if (num_start < num && flowerCount < flowerMax)
		{
			
			GameObject flowerTmp = NGUITools.AddChild(gameObject, HuoPrefab);


			
			UISprite tempSprite = flowerTmp.GetComponent<UISprite>();
			tempSprite.alpha = Random.Range(0.1f,0.8f);
			num_start = 0;
			flowerCount++;
		}
		
		
	}
}
