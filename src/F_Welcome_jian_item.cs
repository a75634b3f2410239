/*
 * Works like the fire-item mover but starts on the left, with x from −2301 to −302. It steps every
 * sixth frame; with s = 1/posZ, it places the sprite at x·s/4+400, y·s/4−400 and scales it by s/2.
 */
using UnityEngine;

public class F_Welcome_jian_item : MonoBehaviour {
	private int posX;
	private int posY;
	private float posZ;
	
	private int speedX;
	private int speedY;
	private float speedZ;
	
	private Transform tran;
	private bool isPlay;
	
	private int speedConstant;

	// Use this for initialization
	void Start () {
		
		init ();

	}

	private void init(){
		posX = -Random.Range(0,2000)-302;
		posY = Random.Range(0,4000)+200;
		posZ = 0.5f * Random.value+0.3f;
		
		speedX = Random.Range(0,5)+5;
		speedY = - Random.Range(0,10)-5;
		speedZ = 0.01f * Random.value+0.01f;
		
		tran = transform;
		isPlay = true;
	}
	
	// Update is called once per frame
	void Update () {
		speedConstant++;
		if(speedConstant > 5)
		{
			float tempz = 1 / posZ;
			posX += speedX;
			posY += speedY;
			posZ += speedZ;
			
			tran.localPosition = new Vector3(posX* tempz/4 +400,posY* tempz/4 -400,0);
			tran.localScale = new Vector3(tempz/2,tempz/2,0);
			speedConstant = 0;
			// Resets once posZ has passed 2, when s falls below 0.5 and the drawn scale below
			// 0.25.
			if(tempz<0.5)
			{
				init();
			}
		}
	}
}
