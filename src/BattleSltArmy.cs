/*
 * Builds and drives the battle UI for one army on the same GameObject: a minimap arrow, a floating
 * portrait ("face") with health bar, name and buff grid, a connecting line, and an edge indicator
 * (faceSprite) for when the army is off screen. Start creates these from prefabs under shared UI
 * panels and chooses portrait, colours and starting side. Update moves the minimap arrow every
 * fifth frame. LateUpdate projects the army into NGUI space each frame and either shows the face
 * or pins the indicator to the screen edge. The static members pool and pop damage numbers and
 * depend on the static UI references that Start sets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleSltArmy : MonoBehaviour
{
	/// <summary>
	/// Pools of damage-number objects shared by all instances; only InitBlloodTips fills them, and
	/// each getBloodTip call removes at most one entry.
	/// </summary>
	public static Queue<GameObject> mBloodTips = new Queue<GameObject>() ; 
	public static Queue<GameObject> mBloodGreenTips = new Queue<GameObject>() ;
	public static Queue<GameObject> mBloodRedTips = new Queue<GameObject>() ;
	
	private GameObject slt ; 
	private GameObject spriteArrow ;
	private GameObject face ;
	private GameObject faceMoveWidget ;
	private GameObject faceSprite ;
	private GameObject faceSpriteCircular ;
	private Animator faceAnim ; 
	
	private GameObject grid ;
	

	private UISprite sprite ; 

	private BattleArmy m_battleArmy ; 
	private BattleController battleController ; 

	private GameObject ProgressBar ;
	private GameObject ProgressBarForeground ;
	private GameObject GeneralsFace ;
	private GameObject GeneralsLabel ;

	private GameObject buffSprite ;
		
	/// <summary>
	/// Static references that every instance's Start overwrites with the same scene objects; the
	/// static popNumber and InitBlloodTips use them, so at least one Start must have run first.
	/// </summary>
	public static GameObject uiRoot ; 
	public static GameObject ArmyFaces ;
	public static GameObject mainCamera ; 
	public static GameObject nguiCamera ;  

	/// <summary>
	/// Local offsets of faceMoveWidget around the army for each side; faceLocation selects the
	/// array (0 up, 1 left, 2 down, 3 right, as mapped in faceTwPosition).
	/// </summary>
	private Vector3[] facePosDown ; 
	private Vector3[] facePosUp ; 
	private Vector3[] facePosLeft ; 
	private Vector3[] facePosRight ; 
	private Vector3 facePosNormal ;
	public int faceLocation = 0 ; 

	/// <summary>
	/// Screen height expressed in units of a screen 640 units wide, filled in Start.
	/// </summary>
	private int ScreenHeight ; 
	private float pixelWidthX = 1.0f;
	private float pixelHeightX = 1.0f;
	/// <summary>
	/// Visible area in those units plus a 30-unit margin on every side; LateUpdate treats a point
	/// outside it as off screen.
	/// </summary>
	private static float ScreenMinX ; 
	private static float ScreenMaxX ; 
	private static float ScreenMinY ; 
	private static float ScreenMaxY ;

	private LineRenderer line ; 
	private Vector3 linePos1 ; 
	private Vector3 linePos2 ;

	/// <summary>
	/// Alternates between 0 and 1 on each popNumber call so consecutive numbers are offset to
	/// opposite sides.
	/// </summary>
	private static int numIdx = 0 ; 

	private int ScreenWidth = 640 ; 
	private int random = 10 ; 
	
	private bool faceMoving ;

	public static int lastInstanceID = 0;
	// Use this for initialization
	void Start ()
	{ 
		uiRoot = GameObject.Find("UI Root").gameObject;
		mainCamera = GameObject.Find("Main Camera").gameObject;
		
		nguiCamera = uiRoot.transform.FindChild("Camera").gameObject; 
		
		 // Scales the real height to a 640-wide reference: a 1280x720 screen gives ratio 0.5 and
		 // ScreenHeight 360.
		 float kScreenRatio = 640f/Screen.width;
        ScreenHeight = (int)(Screen.height * kScreenRatio);
		
		// With ScreenHeight 360 the bounds become x from -30 to 670 and y from -30 to 390.
		ScreenMinX = 0f - 30;;
		ScreenMaxX = ScreenWidth + 30;
		
		ScreenMinY = 0f - 30; ;
		ScreenMaxY = ScreenHeight + 30; ;
		
		
		// Factors that LateUpdate multiplies into the NGUI camera's screen point so it can be
		// compared with the bounds above.
		pixelWidthX = ScreenWidth / nguiCamera.camera.pixelWidth;
        pixelHeightX = ScreenHeight / nguiCamera.camera.pixelHeight;
		
		// The shared minimap panel stays hidden until activeFace(true) at the end of Start.
		slt = uiRoot.transform.FindChild("FightUIPanel/map").gameObject ; 
		slt.SetActive(false);
		
		
		battleController = BattleController.GetInstance(); 
		
		// The arrow is parked far outside the map until the next Update positions it.
		spriteArrow = NGUITools.AddChild(slt,Resources.Load("battlefield/ArmyPrefab/OrgSltSprite") as GameObject);
		spriteArrow.transform.localPosition = new Vector3(-1500,0,0);
		
		// The BattleArmy on this GameObject is required; Start and every later frame dereference
		// it.
		m_battleArmy = (BattleArmy)gameObject.GetComponent("BattleArmy") ; 
		
		sprite = spriteArrow.GetComponent<UISprite>() ; 
		
		ArmyFaces = uiRoot.transform.FindChild("ActiveFacePanel/CenterContainer/ArmyFaces").gameObject ; 

		face = NGUITools.AddChild(ArmyFaces,Resources.Load("prefab/face/army_face") as GameObject) ; 
		face.name = "army_face" ; 
		
		faceMoveWidget = face.transform.FindChild("face").gameObject ; 
		// Parks the face off screen until LateUpdate moves it onto the army.
		face.transform.localPosition = new Vector3(2000,2000,0) ; 
		
		line = faceMoveWidget.GetComponent(typeof (LineRenderer)) as LineRenderer ; 
		// The connector line stays hidden for the first five seconds; displayLine turns it on.
		line.enabled = false ;
		
		

		// Portrait scale is half the height-to-width ratio, e.g. 720/1280*0.5 = 0.28125 on a
		// 1280x720 screen.
		double height = System.Convert.ToDouble(Screen.height);
		double wide = System.Convert.ToDouble(Screen.width);
		var value = (float)(height / wide * 0.5);

		faceMoveWidget.transform.localScale =
			new Vector3(value, value, value);

		 
		// The animator stays off until LateUpdate sees the army attack or be attacked.
		faceAnim = face.transform.GetComponent(typeof(Animator)) as Animator ; 
		faceAnim.enabled = false ; 
		
		faceSprite = NGUITools.AddChild(ArmyFaces,Resources.Load("prefab/face/faceSprite") as GameObject) ; 
		faceSprite.name = "faceSprite" ; 
		
		faceSpriteCircular = faceSprite.transform.FindChild("circular").gameObject ; 
		faceSprite.transform.localPosition = new Vector3(2000,2000,0) ; 
		
		// These paths must match the prefab hierarchy; if FindChild returns null the .gameObject
		// access throws and Start stops.
		grid 					= face.transform.FindChild("face/Grid").gameObject ; 
		
		ProgressBar 			= face.transform.FindChild("face/Progress Bar").gameObject ; 
		ProgressBarForeground 	= ProgressBar.transform.FindChild("Foreground").gameObject ;
		
		GeneralsFace 			= face.transform.FindChild("face/face").gameObject ; 
		GeneralsLabel 			= face.transform.FindChild("face/nameBg/Label").gameObject ;

		// Offset used by armies without an effect; they never tween, because the overlap and tween
		// code in LateUpdate only runs for armies with an effect.
		facePosNormal = new Vector3(0, -25f, 0) ; 
		facePosDown = new Vector3[]{new Vector3(-20f, -120f, 0), new Vector3(-45f, -125f, 0), new Vector3(30f, -115f, 0)}; 
		facePosRight = new Vector3[]{new Vector3(90f, 35f, 0), new Vector3(100f, 3f, 0), new Vector3(100f, -55f, 0)};
		facePosUp = new Vector3[]{new Vector3(42f, 85f, 0), new Vector3(-30f, 90, 0), new Vector3(5.6f, 100, 0)};
		facePosLeft = new Vector3[]{new Vector3(-80f, 70.0f, 0), new Vector3(-95f, 17.5f, 0), new Vector3(-100f, -61, 0)};
		
		buffSprite 				= Resources.Load("prefab/fight/buffSprite") as GameObject ;
		


		// Hides everything while setup runs; the end of Start shows it again only if this object
		// is active.
		activeFace(false) ;
		
		// Used below only to fetch the general's portrait texture.
		BattleMain bMain = uiRoot.GetComponent("BattleMain") as BattleMain ;
		 
		StartCoroutine( displayLine(5.0f) ) ; 
		
		 random = Random.Range(10,20) ; 
		

		// Armies with an effect show a general's portrait and name; the others hide both and show
		// a generic troop-type image in the edge indicator.
		if(m_battleArmy.armyEffect != BattleArmy.ArmyEffect.Army_Effect_None)
		{
			GeneralsLabel.GetComponent<UILabel>().text=m_battleArmy.armyName;

			string general_imageId=string.Empty;

			bool isMaxLevel=false;

			// A general model's picture takes priority; without one the army's own imageId is
			// used.
			if(m_battleArmy.generalModel!=null)
			{
				general_imageId=m_battleArmy.generalModel.pic;
				isMaxLevel=m_battleArmy.generalModel.isMaxLevel(false);
			}
			else
			{
				general_imageId=m_battleArmy.imageId;
			}

			// Enemies always start above the army (faceLocation 0) and get a red edge indicator.
			if(m_battleArmy.side == BattleObject.ObjectSide.Object_Side_Enemy)
			{
				faceMoveWidget.transform.localPosition = facePosUp[Random.Range(0,2)] ;
				faceLocation = 0 ; 
				
				faceSpriteCircular.GetComponent<UISprite>().color = Color.red;
				faceSpriteCircular.transform.FindChild("Sprite").GetComponent<UISprite>().color = Color.red;
			}
			else
			{
				// Friendly portraits pass the army to AnimatorWidjet on both the edge indicator
				// and the portrait; the starting side comes from the random switch below.
				faceSprite.GetComponent<AnimatorWidjet>().tmp_Battleobj = m_battleArmy;
				GeneralsFace.GetComponent<AnimatorWidjet>().tmp_Battleobj = m_battleArmy;

				int assert = Random.Range(0,2) ; 
				switch (assert)
				{
				case 1:
					faceMoveWidget.transform.localPosition = facePosLeft[Random.Range(0,2)] ;
					faceLocation = 1 ; 
					break;
				case 2:
					faceMoveWidget.transform.localPosition = facePosDown[Random.Range(0,2)] ;
					faceLocation = 2 ; 
					break;
				default:
					faceMoveWidget.transform.localPosition = facePosRight[Random.Range(0,2)] ;
					faceLocation = 3 ; 
					break;
				}
			}
			
			// If the texture lookup returns null, the prefab's default image remains.
			Texture2D texture = bMain.getTexture(general_imageId, "small");
			if(texture != null)
			{
				GeneralsFace.GetComponent<UITexture>().mainTexture = texture;
				faceSprite.GetComponent<UITexture>().mainTexture = texture ;
			}
		}
		else
		{
			// Effect-less armies hide the portrait and name plate, use the fixed normal offset and
			// a red indicator whatever their side.
			GeneralsFace.SetActive(false) ; 
			face.transform.FindChild("face/nameBg").gameObject.SetActive(false) ;
			faceMoveWidget.transform.localPosition = facePosNormal ; 
			
			faceSpriteCircular.GetComponent<UISprite>().color = Color.red;
			faceSpriteCircular.transform.FindChild("Sprite").GetComponent<UISprite>().color = Color.red;

			// Horse uses face3, spear uses face2, and every other type uses face1; a missing
			// resource leaves the prefab texture.
			if(m_battleArmy.armyType == BattleArmy.ArmyType.Army_Type_Horse)
			{
				Texture2D 	texture 	= Resources.Load("battlefield/Texture2D/face3") as Texture2D;
				
				if(texture != null)  faceSprite.GetComponent<UITexture>().mainTexture = texture ;
			}
			else if(m_battleArmy.armyType == BattleArmy.ArmyType.Army_Type_Spear)
			{
				Texture2D 	texture 	= Resources.Load("battlefield/Texture2D/face2") as Texture2D;
				
				if(texture != null) faceSprite.GetComponent<UITexture>().mainTexture = texture ;
			}
			else
			{
				Texture2D 	texture 	= Resources.Load("battlefield/Texture2D/face1") as Texture2D;
				
				if(texture != null) faceSprite.GetComponent<UITexture>().mainTexture = texture ;
			}
		}
		 
		
		// Every side other than Self gets the alternate health-bar foreground and arrow sprite
		// "116"; Self gets "117". Each swap only runs when the current name differs.
		if(m_battleArmy.side != BattleObject.ObjectSide.Object_Side_Self)
		{
			if( ProgressBarForeground.GetComponent<UISprite>().spriteName != "bg_head_blood_02.jpg" ) 
			{
				ProgressBarForeground.GetComponent<UISprite>().spriteName= "bg_head_blood_02.jpg" ;  
			}
			
			if( sprite.spriteName == "117" ) 
			{
				sprite.spriteName = "116" ; 
			}
		}
		else
		{
			if( sprite.spriteName == "116" ) 
			{
				sprite.spriteName = "117" ; 
			}
		}

		// An inactive army keeps its UI hidden, but LateUpdate can still switch it on every tenth
		// frame during battle.
		if (gameObject.activeInHierarchy)
		{
			activeFace (true);
		}
	}
	
	
	/// <summary>
	/// Started once from Start; after the delay it enables the line whose end points
	/// switchFace(true) keeps updating.
	/// </summary>
	public IEnumerator displayLine(float times)
    { 
        yield return new WaitForSeconds(times);
        line.enabled = true  ; 
    }
	
	/// <summary>
	/// Schedules obj for destruction after times seconds on this component's coroutine runner.
	/// </summary>
	private void destoryOnTimes(GameObject obj,float times)
	{ 
		StartCoroutine( DestroyCoroutine(obj,times) ) ; 
	}
	
	/// <summary>
	/// Static so any MonoBehaviour can run it with StartCoroutine; the object is destroyed only
	/// after the wait ends.
	/// </summary>
	public static IEnumerator DestroyCoroutine(GameObject obj,float times)
	{
		yield return new WaitForSeconds(times) ; 
		Destroy(obj) ; 
	}
	
	/// <summary>
	/// The arrow, face and indicator are parented under shared UI panels, not under this object, so
	/// they have to be destroyed here or they would stay on screen.
	/// </summary>
	void OnDestroy()
	{
		Destroy(spriteArrow) ; 
		Destroy(face) ; 
		Destroy(faceSprite) ; 
	}
	
	/// <summary>
	/// slt is the shared minimap panel, so any instance calling this hides or shows the whole map
	/// for all armies.
	/// </summary>
	private void activeFace(bool active)
	{
		slt.SetActive(active) ; 
		spriteArrow.SetActive(active) ; 
		face.SetActive(active) ; 
		faceSprite.SetActive(active) ; 
	}
	
	// Update is called once per frame
	void Update ()	
	{
		// Runs on every fifth frame only; the arrow keeps its last position in between.
		if( Time.frameCount % 5 != 0 ) return ;
		
		// Clamps the army to the map limits so the arrow never leaves the minimap.
		Vector3 pos = gameObject.transform.position ; 
		if(pos.x < battleController.mapLimitMinX) pos.x = battleController.mapLimitMinX ; 
		else if(pos.x > battleController.mapLimitMaxX) pos.x = battleController.mapLimitMaxX ; 
		
		if(pos.z < battleController.mapLimitMinZ) pos.z = battleController.mapLimitMinZ ; 
		else if(pos.z > battleController.mapLimitMaxZ) pos.z = battleController.mapLimitMaxZ ; 
		
		// Maps x into -70..70 and z into -115..115; with limits 0..100, x = 25 gives 25/100*140-70
		// = -35.
		float x = ( pos.x - battleController.mapLimitMinX ) / ( battleController.mapLimitMaxX - battleController.mapLimitMinX ) * 140 - 70 * 1; 
		float y = ( pos.z - battleController.mapLimitMinZ ) / ( battleController.mapLimitMaxZ - battleController.mapLimitMinZ ) * 230 - 115 * 1;
		
		spriteArrow.transform.localPosition = new Vector3(x, y,0 ) ; 
		// Negating the yaw turns the arrow clockwise on the map when the army turns clockwise in
		// the world.
		spriteArrow.transform.localEulerAngles = new Vector3(0, 0, base.transform.rotation.eulerAngles.y * -1) ;
	}
	
	public static void OnMovePosition()
	{
	}
	
	private void LateUpdate()
	{  
		// Battle state is checked every tenth frame only; outside InBattle and ConfirmSkill the UI
		// is hidden and that frame stops here, but other frames still run the positioning below.
		if( Time.frameCount % 10 == 0 ) 
		{
			if((int)battleController.battleState != (int)BattleController.BattleState.Battle_InBattle && (int)battleController.battleState != (int)BattleController.BattleState.Battle_ConfirmSkill)
			{
				activeFace(false);
				return;
			}
			else
				activeFace(true);
		}
			
 
		// World position goes to screen pixels through the main camera, then back to world space
		// through the NGUI camera; z is cleared so the UI stays on its plane.
		Vector3 objPos = mainCamera.camera.WorldToScreenPoint(gameObject.transform.position);
        objPos = nguiCamera.camera.ScreenToWorldPoint(objPos);
        objPos.z = 0;
		
		
		// The army's position in the face widget's local space becomes the line's start, so the
		// line runs from the portrait down to the army.
		Vector3 facePoint = faceMoveWidget.transform.InverseTransformPoint(objPos) ; 
		
		// The face root follows the army even while it is off screen; the edge branches below
		// clamp against its local position.
		face.transform.position = objPos ;
		         
		linePos1 = new Vector3(facePoint.x,facePoint.y,1) ;
		linePos2 = new Vector3(1f,ProgressBar.transform.localPosition.y,1) ; 
		
		// The first value is replaced at once: facePos becomes the NGUI screen point scaled into
		// the 640-wide units used by the bounds.
		Vector4 facePos = GeneralsFace.transform.position ;
		facePos = nguiCamera.camera.WorldToScreenPoint(objPos);
        facePos.x = pixelWidthX * facePos.x;
        facePos.y = pixelHeightX * facePos.y;
		
		
		// Any coordinate beyond the margined bounds switches to the edge indicator; x is tested
		// before y, so a corner takes the left or right branch.
		if ((facePos.x < ScreenMinX || facePos.x > ScreenMaxX) || (facePos.y < ScreenMinY || facePos.y > ScreenMaxY))
		{
			switchFace(false) ; 
			
			// The further off screen, the smaller the indicator: beyond 500 units 0.4, beyond 300
			// 0.5, otherwise 0.6.
			float faceScale = 0.6f ; 
			if(facePos.x < ScreenMinX - 500 || facePos.x > ScreenMaxX + 500 || facePos.y < ScreenMinY - 500 || facePos.y > ScreenMaxY + 500)
			{
				faceScale = 0.4f ; 
			}
			else if(facePos.x < ScreenMinX - 300 || facePos.x > ScreenMaxX + 300 || facePos.y < ScreenMinY - 300 || facePos.y > ScreenMaxY + 300)
			{
				faceScale = 0.5f ; 
			}
			else if(facePos.x < ScreenMinX - 100 || facePos.x > ScreenMaxX + 100 || facePos.y < ScreenMinY - 100 || facePos.y > ScreenMaxY + 100)
			{
				faceScale = 0.6f ; 
			}
			else
			faceScale = 0.6f ; 
			
			faceSprite.transform.localScale = new Vector3(faceScale,faceScale,faceScale) ; 
			
			// Inset from the screen edge for the indicator: at scale 0.6 and width 640, -320 +
			// 31.8 + 36 = -252.2; the reverse values give the opposite edge.
			float FaceWidth = -ScreenWidth * 0.5f + 106 * faceScale * 0.5f + 60f * faceScale ; 
			float FaceHeight = -ScreenHeight * 0.5f + 106 * faceScale * 0.5f + 60f * faceScale;
			
			float FaceReverseWidth = FaceWidth * -1 ; 
			float FaceReverseHeight = FaceHeight * -1 ;

			// Left edge: x fixed at FaceWidth, y clamped between FaceHeight and its reverse, with
			// the arrow turned -135 or -45 at the corners and -90 otherwise.
			if(facePos.x < ScreenMinX)
			{
				float localY ; 
				
				if(face.transform.localPosition.y > FaceReverseHeight)
				{
					localY = FaceReverseHeight ; 	
					faceSpriteCircular.transform.localEulerAngles = new Vector3(0,0,-135) ;
				}
				else if(
					face.transform.localPosition.y < FaceHeight
				)
				{
					localY = FaceHeight ; 
					faceSpriteCircular.transform.localEulerAngles = new Vector3(0,0,-45) ;
				}
				else
				{
					localY = face.transform.localPosition.y ; 
					faceSpriteCircular.transform.localEulerAngles = new Vector3(0,0,-90) ;
				}
			
				faceSprite.transform.localPosition = new Vector3(FaceWidth,localY,0) ; 
				
			}
			else if(facePos.x > ScreenMaxX)
			{
				float localY ; 
				
				if(face.transform.localPosition.y > FaceReverseHeight)
				{
					localY = FaceReverseHeight ; 	
					faceSpriteCircular.transform.localEulerAngles = new Vector3(0,0,135) ;
				}
				else if(
					face.transform.localPosition.y < FaceHeight
				)
				{
					localY = FaceHeight ; 
					faceSpriteCircular.transform.localEulerAngles = new Vector3(0,0,45) ;
				}
				else
				{
					localY = face.transform.localPosition.y ; 
					faceSpriteCircular.transform.localEulerAngles = new Vector3(0,0,90) ;
				}
				
				faceSprite.transform.localPosition = new Vector3(FaceReverseWidth,localY,0) ; 
				
			}
			else if(facePos.y < ScreenMinY)
			{
				float localX ; 
				
				if(face.transform.localPosition.x > FaceReverseWidth)
				{
					localX = FaceReverseWidth ; 	
					faceSpriteCircular.transform.localEulerAngles = new Vector3(0,0,45) ;
				}
				else if(
					face.transform.localPosition.x < FaceWidth
				)
				{
					localX = FaceWidth ; 
					faceSpriteCircular.transform.localEulerAngles = new Vector3(0,0,-45) ;
				}
				else
				{
					localX = face.transform.localPosition.x ; 
					faceSpriteCircular.transform.localEulerAngles = new Vector3(0,0,0) ;
				}
				
				faceSprite.transform.localPosition = new Vector3(localX,FaceHeight,0) ; 
				
			}
			else if(facePos.y > ScreenMaxY)
			{
				float localX ; 
				
				if(face.transform.localPosition.x > FaceReverseWidth)
				{
					localX = FaceReverseWidth ; 	
					faceSpriteCircular.transform.localEulerAngles = new Vector3(0,0,135) ;
				}
				else if(
					face.transform.localPosition.x < FaceWidth
				)
				{
					localX = FaceWidth ; 
					faceSpriteCircular.transform.localEulerAngles = new Vector3(0,0,-135) ;
				}
				else
				{
					localX = face.transform.localPosition.x ; 
					faceSpriteCircular.transform.localEulerAngles = new Vector3(0,0,180) ; 
				}
				
				faceSprite.transform.localPosition = new Vector3(localX,FaceReverseHeight,0) ; 
				
			}
				
		} 
		else
		{ 
			// On screen: the indicator is parked, the face is shown and the line gets the end
			// points computed above.
			switchFace(true) ; 
				
			// The bar shows curHp/maxHp, e.g. 30 of 120 gives 0.25; at zero or below the whole
			// face is deactivated.
			if(m_battleArmy.curHp > 0)
			{ 
				ProgressBar.SetActive(true) ; 
				ProgressBar.GetComponent<UIProgressBar>().value = (float)m_battleArmy.curHp / (float)m_battleArmy.maxHp;
			}
			else
			{
				face.SetActive(false) ; 
				ProgressBar.SetActive(false) ; 
			}
		
			// Either attack flag in the armyState bit mask turns the animator on with "attacking"
			// set; otherwise it is switched off only when the battle is no longer InBattle.
			if( (m_battleArmy.armyState & BattleArmy.ArmyState.Army_State_BeAttacked ) == BattleArmy.ArmyState.Army_State_BeAttacked || (m_battleArmy.armyState & BattleArmy.ArmyState.Army_State_NormalAttack) == BattleArmy.ArmyState.Army_State_NormalAttack ) 
			{
				faceAnim.enabled = true ;
				faceAnim.SetBool("attacking", true);
			}
			else
			{ 
				if((int)BattleController.GetInstance().battleState != (int)BattleController.BattleState.Battle_InBattle)
				{
					faceAnim.enabled = false;
				}
			}
			 
			// Every 30th frame, armies with an effect check for overlap and may move their face; a
			// random tween also needs the frame to divide by a random 100-149, e.g. frame 3000
			// with 120.
			if(Time.frameCount % 30 == 0)
			{
				if(m_battleArmy.armyEffect != BattleArmy.ArmyEffect.Army_Effect_None)
				{ 
					checkOverlapping(); 

					if(Time.frameCount % Random.Range(100, 150) == 0 && !m_battleArmy.armyIsAttacking )
					{
						faceTwPosition() ; 
					}
					
					// Friendly armies step faceLocation through 0..3 and back to 0; this only
					// picks the side for the next tween.
					if(Time.frameCount % Random.Range(100, 200) == 0 && m_battleArmy.side == BattleObject.ObjectSide.Object_Side_Self)
					{
						if(faceLocation >= 3) faceLocation = 0 ; else faceLocation ++ ; 
					}
				}
			}
		}
	}

	
	/// <summary>
	/// Two passes push this face aside: one against every other army's screen position (closer than
	/// 60 pixels), one against other armies' faces (closer than 50). A hit advances faceLocation,
	/// tweens over 2 seconds and locks further moves for 3 seconds through faceMoving.
	/// </summary>
	private void checkOverlapping()
	{
		if(battleController != null && !faceMoving)
		{  
			List<BattleArmy> armyArray = battleController.ArmyArray;
			for (var i = 0; i < armyArray.Count; i++)
			{	
			    BattleArmy battleObject = armyArray[i] as BattleArmy;
				
				if( battleObject.gameObject != gameObject)
				{ 
					// The other army is projected through the main camera and this face through
					// the NGUI camera, so both are compared in screen pixels.
					Vector3 	newObjBattlePos 		= mainCamera.camera.WorldToScreenPoint(battleObject.gameObject.transform.position); 
					Vector3 	myObjBattlePos 			= nguiCamera.camera.WorldToScreenPoint( faceMoveWidget.transform.position ) ; 
					 
					float distance = Vector3.Distance( newObjBattlePos, myObjBattlePos ) ;
					
      				if ( distance < 60 && !faceMoving)
					{
						faceLocation ++ ; 
						if(faceLocation > 3) 
						{
							faceLocation = 0 ; 
						}
						
						faceMoving = true ; 
						
						faceTwPosition(2);
						StartCoroutine( resetFaceMoving(3) );
					}
				}
			} 
		}
		
		if(!faceMoving )
		{
			// Faces are found by the "army_face" name that Start gives each face; hidden portraits
			// are skipped.
			foreach(Transform child in ArmyFaces.transform)
			{
				if(child.gameObject.name == "army_face" && child.gameObject != face)
				{
					GameObject faceChild = child.gameObject.transform.FindChild("face/face").gameObject ; 
					if(faceChild.activeInHierarchy)
					{
						Vector3 	childFace 		= nguiCamera.camera.WorldToScreenPoint(child.gameObject.transform.FindChild("face").transform.position); 
						Vector3 	myface 			= nguiCamera.camera.WorldToScreenPoint( faceMoveWidget.transform.position ) ; 
						 
						float distance = Vector3.Distance( childFace, myface ) ;
						
	      				if ( distance < 50 && !faceMoving)
						{
							faceLocation ++ ; 
							if(faceLocation > 3) 
							{
								faceLocation = 0 ; 
							}
							
							faceMoving = true ; 
							
							faceTwPosition(2);
							StartCoroutine( resetFaceMoving(3) );
						} 
					}
				}
			}
		}
		
		
	}
	
	/// <summary>
	/// Releases the lock set by checkOverlapping once the wait ends.
	/// </summary>
	public IEnumerator resetFaceMoving(float times)
    { 
        yield return new WaitForSeconds(times);
        
        faceMoving = false ; 
    }
	
	/// <summary>
	/// Hiding only zeroes the face's alpha, so it stays active and LateUpdate keeps moving it.
	/// </summary>
	private void switchFace(bool isFace)
	{
		if(isFace)
		{
			faceSprite.transform.localPosition = new Vector3(2000,2000,0) ; 
			face.GetComponent<UIWidget>().alpha = 1 ; 
			
			line.SetPosition(0,linePos1);
			line.SetPosition(1,linePos2);
		}
		else
		{
			face.GetComponent<UIWidget>().alpha = 0  ; 
		}
	}
	
	/// <summary>
	/// Tweens the face widget from where it is now to a random offset on the faceLocation side,
	/// over t seconds (5 by default); it does nothing while the face is missing or inactive.
	/// </summary>
	private void faceTwPosition(float t = 5)
	{
        if (!face || !face.activeSelf) return;
        TweenPosition twPos = NGUITools.AddMissingComponent<TweenPosition>(faceMoveWidget);

        float locationY = faceMoveWidget.transform.localPosition.y;
        float locationX = faceMoveWidget.transform.localPosition.x;

        Vector3 v;

		switch (faceLocation) 
		{
		    case 1: v = facePosLeft[Random.Range (0, 2)]; break;
		    case 2: v = facePosDown[Random.Range (0, 2)]; break;
		    case 3: v = facePosRight[Random.Range (0, 2)]; break;
		    default: v = facePosUp[Random.Range (0, 2)]; break;
		}

        twPos.to = v;
        twPos.from = new Vector3(locationX, locationY, 0);
        twPos.duration = t;

        // A one-shot callback removes the tween when it ends, so the next call adds a fresh
        // component.
        EventDelegate.Add(twPos.onFinished, new EventDelegate.Callback(DestoryFaceTwPosition), true);
        twPos.Play();
	} 
	
	/// <summary>
	/// Removing the finished tween keeps AddMissingComponent from reusing a tween whose settings
	/// are stale.
	/// </summary>
	private void DestoryFaceTwPosition()
	{
		TweenPosition twPos = faceMoveWidget.GetComponent(typeof (TweenPosition)) as TweenPosition ; 
		if(twPos != null) Destroy(twPos) ;  
	} 
	
	/// <summary>
	/// Rebuilds the pools from scratch by exact child name under ArmyFaces; other children are
	/// ignored.
	/// </summary>
	public static void InitBlloodTips()
	{
		ReleaseBloodTips();
		foreach(Transform child in ArmyFaces.transform)
		{ 
			if(child.gameObject.name == "BloodTips")
			{  
				mBloodTips.Enqueue(child.gameObject) ; 
			}
			else if(child.gameObject.name == "BloodTipsGreen")
			{ 
				mBloodGreenTips.Enqueue(child.gameObject) ; 
			}
			else if(child.gameObject.name == "BloodTipsRed")
			{ 
				mBloodRedTips.Enqueue(child.gameObject) ; 
			}
		} 
	}
	
	public static void ReleaseBloodTips()
	{ 
		mBloodTips.Clear();
		mBloodGreenTips.Clear();
		mBloodRedTips.Clear();
		
	}
	
	/// <summary>
	/// Healing (positive) uses the green pool; damage uses red for targets not on Self's side and
	/// the plain pool for Self. An empty pool, or an entry whose name does not match, gives null,
	/// and a mismatched entry is not put back.
	/// </summary>
	public static GameObject getBloodTip(int onceHp, BattleObject aObject)
	{ 
		GameObject blood = null ;
		string resPath = "" ; 
 		if (onceHp > 0)
		{
			blood = mBloodGreenTips.Count>0? mBloodGreenTips.Dequeue():null ;
			resPath = "BloodTipsGreen";
		}
		else
		{ 
			if(aObject.side != BattleObject.ObjectSide.Object_Side_Self)
			{
				resPath = "BloodTipsRed";
				blood = mBloodRedTips.Count > 0 ? mBloodRedTips.Dequeue() : null;
			}
			else
			{
				resPath = "BloodTips";
				blood = mBloodTips.Count > 0 ? mBloodTips.Dequeue() : null;
			}
		}
		

		if(blood != null && blood.name == resPath)
		{
			blood.transform.localPosition = new Vector3(0, 0, 0);
			// All eight digit slots are cleared so a short number does not show digits left over
			// from a longer one.
			for (int i = 1; i <= 8; i++)
			{ 
				blood.transform.FindChild("tip_"+i).transform.GetComponent<UISprite>().enabled = false;
			}
			return blood;
		}
		return null;
	}
	
	/// <summary>
	/// Shows one damage or heal number over aObject if number pops are enabled; zero changes and an
	/// empty pool show nothing.
	/// </summary>
	public static void popNumber(int onceHp, BattleObject aObject, BattleObject attacker, bool isBackAttack, bool isRestrain, bool isSkill = false)
	{
		if(Defines.isPopNumberApply)
		{

			if (onceHp == 0) return ;
			
			
			GameObject blood 							= getBloodTip(onceHp, aObject);
			if (blood == null) return ;
			
			
			blood.transform.localPosition 				= new Vector3(0, 0, 0);
			// Digits map to sprites by character: -1234 becomes "1234", filling tip_1..tip_4 with
			// sprites "1", "2", "3", "4".
			int absNum 									= Mathf.Abs(onceHp);

			string tips 								= absNum.ToString();

			for(int i = 0;i<tips.Length;i++)
			{
				// A ninth digit ends the method, so the animation and placement below are skipped.
				if(i+1 > 8) return ;
				GameObject obj							= blood.transform.FindChild("tip_"+(i+1)).gameObject ; 
				
				// Slots tip_5 to tip_8 are activated as well as enabled; the first four only need
				// their sprite enabled.
				if(i>3)
				{
					obj.SetActive(true) ; 
				}
				
			 
				UISprite sprite							= obj.transform.GetComponent<UISprite>() ; 
				sprite.spriteName 						= tips[i].ToString(); 

				sprite.enabled 							= true ; 
				sprite.MakePixelPerfect();
			}
			
			Animator anima = blood.transform.GetComponent(typeof(Animator)) as Animator ; 
			anima.enabled = true ; 
			anima.SetBool("isSkill",isSkill) ;
			anima.Play("Default") ; 

			numIdx = (numIdx + 1) % 2;


			Vector3 objPos 								= mainCamera.camera.WorldToScreenPoint(aObject.transform.position);
			objPos 										= nguiCamera.camera.ScreenToWorldPoint(objPos);
			objPos.z 									= 0;
			
			// Small random offsets with alternating signs: random 2 with numIdx 1 gives tmpx =
			// 0.06 * -1; tmpy is 0.09, 0.06 or 0.03 with the opposite sign.
			float tmpx 									= (Random.Range(0,5) * 3) / 100f * Mathf.Pow(-1,numIdx);
			float tmpy 									= (9-Random.Range(0,3) * 3) / 100f * Mathf.Pow(-1,(numIdx + 1));
			
			objPos.y 									-= tmpy; 
			objPos.x 									-= tmpx; 
			// The offsets and target go to AnimatorWidjet along with the number.
			AnimatorWidjet anim2 						= blood.transform.GetComponent(typeof(AnimatorWidjet)) as AnimatorWidjet ; 
			anim2.tmp_x 								= tmpx ; 
			anim2.tmp_y 								= tmpy ; 
			anim2.tmp_Battleobj 						= aObject ; 
			
			blood.transform.position 					= objPos;
			
			// Skill numbers keep their scale; back attacks and restraints are enlarged to 1.2,
			// other hits shrunk to 0.7.
			if(!isSkill)
			{
				if(isBackAttack || isRestrain)
				{
					blood.transform.localScale = new Vector3(1.2f,1.2f,1.2f);
					
					if(isBackAttack)
					{ 
						// Only one back-attack marker per attacker at a time; it is placed 0.15
						// NGUI units above the attacker.
						if( !hasPlayingBackAttackAnim(attacker) )
						{
							Vector3 attackerPos 		= mainCamera.camera.WorldToScreenPoint(attacker.transform.position);
							attackerPos 				= nguiCamera.camera.ScreenToWorldPoint(attackerPos);
							attackerPos.z 				= 0;
							
							attackerPos.y 				+= 0.15f ; 
							 
							GameObject backArr 			= NGUITools.AddChild(ArmyFaces ,Resources.Load("prefab/fight/backAttack") as GameObject ); 
							backArr.name 				= "backAttack" ; 
							
							
							backArr.transform.position 	= attackerPos ; 
							AnimatorWidjet anim	 		= backArr.transform.GetComponent(typeof(AnimatorWidjet)) as AnimatorWidjet ; 
							anim.tmp_Battleobj 			= attacker;
						}	
					}
				}
				else
				{
					blood.transform.localScale = new Vector3(0.7f,0.7f,0.7f);
				}
			}
			
			
		}
		
	}
	
	/// <summary>
	/// Looks for a "backAttack" child of ArmyFaces whose AnimatorWidjet target is this attacker; a
	/// null attacker always gives false.
	/// </summary>
	public static bool hasPlayingBackAttackAnim(BattleObject attacker)
	{
		if(attacker != null)
		{
			foreach(Transform child in ArmyFaces.transform)
			{  
				GameObject obj = child.gameObject ;
				if(obj.name == "backAttack")
				{
					AnimatorWidjet anim	 		= obj.transform.GetComponent(typeof(AnimatorWidjet)) as AnimatorWidjet ; 
					if(anim.tmp_Battleobj != null )
					{
						if( anim.tmp_Battleobj == attacker ) return true ; 
					}
				}
			} 
		}
		
		return  false; 
	}
	
	/// <summary>
	/// Maps a stat key and direction to a sprite name; unknown keys do nothing. Each call adds a
	/// new icon, so the same buff added twice shows two.
	/// </summary>
	public void addBuff(string buff, bool isDown)
	{
		if (grid == null) return ;
		
		
		
		string name ; 
		
		if( buff == "atk" )
		{
			if(isDown)
			{
				name = "buff_01_down" ;
			}
			else
			{
				name = "buff_01_up" ;
			}
		}
		else if( buff == "bra" )
		{
			if(isDown)
			{
				name = "buff_03_down" ;
			}
			else
			{
				name = "buff_03_up" ;
			}
		}
		else if( buff == "def" )
		{
			if(isDown)
			{
				name = "buff_02_down" ;
			}
			else
			{
				name = "buff_02_up" ;
			}
		}
		else if( buff == "speed" )
		{
			if(isDown)
			{
				name = "buff_04_down" ;
			}
			else
			{
				name = "buff_04_up" ;
			}
		}
		else
		{
			return ; 
		}
		
		GameObject obj 						= NGUITools.AddChild(grid,buffSprite) ;
		obj.GetComponent<UISprite>().spriteName = name ; 
		obj.name = name  ;
		
		// Asks the grid to lay out its icons again.
		grid.GetComponent<UIGrid>().repositionNow = true ;
	}
	
	public void removeBuff(string buff, bool isDown)
	{
		if (grid == null) return ;
		
		string name ; 
		
		if( buff == "atk" )
		{
			if(isDown)
			{
				name = "buff_01_down" ;
			}
			else
			{
				name = "buff_01_up" ;
			}
		}
		else if( buff == "bra" )
		{
			if(isDown)
			{
				name = "buff_03_down" ;
			}
			else
			{
				name = "buff_03_up" ;
			}
		}
		else if( buff == "def" )
		{
			if(isDown)
			{
				name = "buff_02_down" ;
			}
			else
			{
				name = "buff_02_up" ;
			}
		}
		else if( buff == "speed" )
		{
			if(isDown)
			{
				name = "buff_04_down" ;
			}
			else
			{
				name = "buff_04_up" ;
			}
		}
		else
		{ 
			return ; 
		}
		
		// FindChild returns the first matching icon, so each call removes at most one of any
		// duplicates.
		Transform child = grid.transform.FindChild(name) ; 
		if(child != null)
		{
			NGUITools.Destroy(child.gameObject) ; 
		} 
		
		grid.GetComponent<UIGrid>().repositionNow = true ;
	}
}
