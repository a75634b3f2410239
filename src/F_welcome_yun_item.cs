/*
 * Holds cloud state for one sprite: init sets scale 10 and a random alpha between 0.4 and 1.0, and
 * randomizes the position and speed fields. Every eleventh frame the fields advance; once posZ
 * passes 2, init runs again and rerolls the alpha. The transform changes only inside init.
 */
using UnityEngine;

public class F_welcome_yun_item : MonoBehaviour {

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
	
	public void setDirection(){
	}
	
	private void init(){
		tran = transform;
		isPlay = true;
		posX = -Random.Range(0,2000)-302;
		posY = Random.Range(0,4000)+200;
		posZ = 0.5f * Random.value+0.3f;
		speedX = Random.Range(0,5)+5;
		speedY = - Random.Range(0,10)-5;
		speedZ = 0.01f * Random.value+0.01f;
		tran.localScale = new Vector3(10,10,0);
		GetComponent<UISprite>().alpha = Random.Range(0.4f,1.0f);
	}
	
	// Update is called once per frame
	void Update () {
		speedConstant++;
		if(speedConstant > 10)
		{
			float tempz = 1 / posZ;
			posX += speedX;
			posY += speedY;
			posZ += speedZ;
	
			speedConstant = 0;

			if(tempz<0.5)
			{
				init();
			}

		}
	}
}
