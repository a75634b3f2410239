/*
 * Fills the object with copies of its f_hua_img child, one per frame, each with a random alpha
 * between 0.4 and 1.0. flowerCount starts at 1 for the template, so 9 copies appear over the first
 * 9 frames.
 */
using UnityEngine;

public class F_Hua : MonoBehaviour {

	private Transform item;

	int num_start = 0;
	GameObject FlowerPrefab;
	int flowerMax = 10;
	int flowerCount = 1;
	int num = 20;

	// Use this for initialization
	void Start () {
		
		item = transform.FindChild ("f_hua_img");
		FlowerPrefab = item.gameObject;
	}
	
	// Update is called once per frame
	void Update () {
		
		
		num_start ++;
		if (num_start < num && flowerCount < flowerMax)
		{
			
			GameObject flowerTmp = NGUITools.AddChild(gameObject, FlowerPrefab);
			UISprite tempSprite = flowerTmp.GetComponent<UISprite>();
			tempSprite.alpha = Random.Range(0.4f,1.0f);
			num_start = 0;
			flowerCount++;
		}
		
		
	}
}
