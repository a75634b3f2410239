/*
 * Moves one sprite along a fake perspective path and restarts it with random values once it has
 * receded far enough.
 */
using UnityEngine;

public class F_Welcome_huo_items : MonoBehaviour {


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

	private void init()
	{
		posX = Random.Range(0,2000)+302;
		posY = Random.Range(0,2000)+200;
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
		if(speedConstant > 8)
		{
			// This runs every ninth frame, and the scale is 1/posZ from before the step. posZ
			// starts at 0.3–0.8 and grows 0.01–0.02 per step. Once it passes 2 the scale drops
			// below 0.5 and init restarts the sprite; from 0.3 at 0.02 per step that takes about
			// 86 steps.
			float tempz = 1 / posZ;
			posX += speedX;
			posY += speedY;
			posZ += speedZ;
			
			tran.localPosition = new Vector3(posX* tempz/4 -600,posY* tempz/2 -400,0);
			tran.localScale = new Vector3(tempz,tempz,0);
			speedConstant = 0;
			if(tempz<0.5)
			{
				init();
			}
		}
	}
}
