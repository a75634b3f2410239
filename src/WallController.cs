/*
 * Gives a wall piece a diamond-shaped 2D collider sized from its sprite and plays a short scale
 * pulse when it is selected.
 */
using UnityEngine;
using System.Collections;

public class WallController : MonoBehaviour {
	
	public HomeController homeController;
	
	
	void Start () {
		InitTexture();
		InitCollider();
	}
	
	private void InitTexture()
	{
       
	}
	
	private void InitCollider()
	{
		UI2DSprite sprite = this.GetComponent<UI2DSprite>();
		Sprite sp = sprite.sprite2D;

		Vector2[] points = new Vector2[4];

		// The diamond uses the left, top, right and bottom midpoints of the texture rect. A 128 by
		// 64 rect gives (-64,0), (0,32), (64,0) and (0,-32).
		points[0] = new Vector2(-sp.textureRect.width/2, 0);
		points[1] = new Vector2(0,  sp.textureRect.height/2);
		points[2] = new Vector2( sp.textureRect.width/2, 0);
		points[3] = new Vector2(0, -sp.textureRect.height/2);
	
	    PolygonCollider2D collider = GetComponent<PolygonCollider2D>();
	    
		collider.points = points;
	}
	
	
	private void ScaleBy()
	{
		Debug.Log("ScaleBy()");
		// iTween scales x and y by 1.05 over 0.4 seconds without looping, then sends StopScale to
		// this game object.
		Hashtable ht = new Hashtable();
		ht.Add("amount", new Vector3(1.05f, 1.05f, 1f));
		ht.Add("time", 0.4);
		ht.Add("easeType", iTween.EaseType.easeInOutExpo);
		ht.Add("looptype", iTween.LoopType.none);
		ht.Add("oncomplete", "StopScale");
		ht.Add("oncompletetarget", this.gameObject);
		iTween.ScaleBy(this.gameObject, ht);
	}

	private bool isSelected;
	public void OnSelect()
	{
		Debug.Log("SelectedBuilding");
		ScaleBy ();
		isSelected = true;
		
	}
	public void OnDisSelect()
	{
	 	isSelected = false;
		UI2DSprite sprite = this.GetComponent<UI2DSprite>();
		// Deselecting resets the sprite tint to white.
		sprite.color = Color.white;
	}
}
