/*
 * Drifts a sprite across the view with a fake depth. init picks a random start point, velocity and
 * depth; every eleventh frame Update moves all three, draws the point scaled by 1/depth and
 * restarts the sprite once it has receded far enough.
 */
using UnityEngine;

public class F_HuaItem : MonoBehaviour {
	
	private int posX;
	private int posY;
	private float posZ;
	
	private int speedX;
	private int speedY;
	private float speedZ;
	
	private Transform tran;
	private bool isPlay;


	private int speedConstant;
	void Start () {
        init();
	}
	
	void init()
	{
		posX = -(Random.Range(0, 2000)) - 302;
        posY = Random.Range(0, 4000) + 200;
        posZ = (float)(0.5*Random.value + 0.3);

        speedX = Random.Range (0, 5) + 5;
        speedY = -(Random.Range (0, 10)) - 5 ;
        speedZ = (float)(0.01*Random.value + 0.01);
		
        tran = transform;
        isPlay = true;
	}
	
	// Update is called once per frame
	void Update () {
		speedConstant ++;
		
		if(speedConstant > 10)
		{	
			
	    	float s = 1/posZ;
			
	        posX += speedX;
	        posY += speedY;
	        posZ += speedZ;
			
	        tran.localPosition = new Vector3(posX*s/4+400, posY*s/4-400, 0);
	        tran.localScale = new Vector3(s, s, 0);
	        speedConstant = 0;
			
	        // s is taken before posZ grows, so a restart needs posZ above 2: from 0.3 at 0.01 per
	        // step that takes about 170 steps.
	        if(s < 0.5)
	        {
	            init();
	        } 
		}
	}
}
