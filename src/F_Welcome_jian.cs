/*
 * Spawns copies of the f_w_jian_item child, one per frame, until four copies exist besides the
 * template. Each copy gets a random alpha between 0.1 and 1.0.
 */
using UnityEngine;

public class F_Welcome_jian : MonoBehaviour {

	private Transform item;

	int num_start = 0;
	GameObject JianPrefab;
	int flowerMax = 5;
	int flowerCount = 1;
	int num = 20;

	// Use this for initialization
	void Start () {

		item = transform.FindChild ("f_w_jian_item");
		JianPrefab = item.gameObject;
	}
	
	// Update is called once per frame
	void Update () {


		num_start ++;
		if (num_start < num && flowerCount < flowerMax)
		{

			GameObject flowerTmp = NGUITools.AddChild(gameObject, JianPrefab);
			
			UISprite tempSprite = flowerTmp.GetComponent<UISprite>();
			tempSprite.alpha = Random.Range(0.1f,1.0f);
			num_start = 0;
			flowerCount++;

		}

	
	}
}
