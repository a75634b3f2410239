/*
 * Edge-of-screen indicator for a battle army outside the game camera's view. refresh projects the
 * army's world position into viewport space. For armies whose isEnermy() returns true, it
 * activates the indicator when the point leaves the 0–1 viewport and deactivates it when the point
 * returns. While shown, updateArrowPosition turns the arrow toward the point, shrinks the icon
 * with distance and pins it to the matching screen edge inside a padding. init caches components
 * and screen size once and is called from each entry point, so the setters work before Start.
 */
using UnityEngine;

[ExecuteInEditMode]
public class OutSideFace : MonoBehaviour {

    [SerializeField]
	public BattleArmy _army;
	public BattleArmy army
	{
		get{
			return _army;
		}
		set{
			if(_army!=value){
				_army = value;
			}
		}
	}
	[SerializeField]
	public float angle = 360f;
	/// <summary>
	/// Scales at the centre and at the far end; updateArrowPosition interpolates between them.
	/// </summary>
	static Vector3 normalSize = new Vector3(0.7f,0.7f,1f);
	static Vector3 minSize = new Vector3(0.45f,0.45f,1f);
	[SerializeField]
	public Camera gameCamera;
	[SerializeField]
	public Camera uiCamera;

	private UITexture texture;
	private Transform arrow;
	
	
	private bool isVisible = false;
	private bool mInited = false;
	private float pxAdjust = 1f;
	private int screenWidth = 100;
	private int screenHeight = 100;
	private static Color enemyColor = new Color(0.8156863f, 0.08627451f, 0.011764706f);
	private static Color selfColor = new Color(0f, 0.5254902f, 1f);
	private Vector3 pos;
	private Vector3 size = Vector3.one;
	private Vector3 arrowViewportPosition = Vector3.zero;
	private Vector3 mAngle;
	/// <summary>
	/// Edge margin in pixels before scaling; at scale 0.7 it becomes floor(56) = 56.
	/// </summary>
	private Vector2 padding = new Vector2(80f, 80f);
	public BattleMain battleMain;
	void Start () {
		init();
		setVisible(false);
	}

	/// <summary>
	/// Guarded by mInited, so calls after the first return at once.
	/// </summary>
	void init(){
		if(mInited){
			return;
		}
		texture = (UITexture)GetComponent<UITexture>();
		arrow = transform.FindChild("circular");
		mAngle = arrow.localEulerAngles;
		pxAdjust = UIRoot.GetPixelSizeAdjustment(gameObject);
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		mInited = true;

	}
	private void updateArrowPosition()
    {
        // Distance of the viewport point from the centre (0.5, 0.5). Mathf.Lerp clamps distance -
        // 0.5 to 0–1, so distance 1.0 gives t 0.5 and scale 0.575, while anything at 0.5 or less
        // keeps 0.7.
        float distance = Vector2.Distance(Vector2.zero, new Vector2(pos.y - 0.5f, pos.x - 0.5f));
        size.x = Mathf.Lerp(normalSize.x, minSize.x, distance - 0.5f);
        size.y = size.x;
        if( transform.localScale != size){
            transform.localScale = size;
        }
        // Angle of the point around the centre in degrees (57.29578 converts from radians), plus
        // 90 so the arrow sprite faces it.
        angle = Mathf.Atan2(pos.y - 0.5f, pos.x - 0.5f) * 57.29578f + 90f;
        mAngle.z = angle;
		
		arrow.localEulerAngles = mAngle;
        // angle + 90 is split into 45-degree sectors (num) and a remainder within its 90-degree
        // quarter; each sector picks an edge and the tangent (0.017453292 converts degrees to
        // radians) slides along it. Example: a point straight right of centre gives atan2 0, angle
        // 90, angleT 180, num 4, remainder 0, so x = 1 and y = 0.5.
        float angleT = angle + 90f;
        int num = (int)angleT / 45;
        angleT %= 90f;
        switch (num)
        {
            case 1:
                arrowViewportPosition.y = 0f;
                arrowViewportPosition.x = 0.5f - Mathf.Tan(0.017453292f * (90f - angleT)) * 0.5f;
                break;

            case 2:
                arrowViewportPosition.y = 0f;
                arrowViewportPosition.x = 0.5f + Mathf.Tan(0.017453292f * angleT) * 0.5f;
                break;

            case 4:
                arrowViewportPosition.x = 1f;
                arrowViewportPosition.y = 0.5f + Mathf.Tan(0.017453292f * angleT) * 0.5f;
                break;

            case 3:
                arrowViewportPosition.x = 1f;
                arrowViewportPosition.y = 0.5f - Mathf.Tan(0.017453292f * (90f - angleT)) * 0.5f;
                break;

            case 5:
                arrowViewportPosition.y = 1f;
                arrowViewportPosition.x = 0.5f + Mathf.Tan(0.017453292f * (90f - angleT)) * 0.5f;
                break;

            case 6:
                arrowViewportPosition.y = 1f;
                arrowViewportPosition.x = 0.5f - Mathf.Tan(0.017453292f * angleT) * 0.5f;
                break;

            case 7:
                arrowViewportPosition.x = 0f;
                arrowViewportPosition.y = 0.5f + Mathf.Tan(0.017453292f * (90f - angleT)) * 0.5f;
                break;

            case 0:
                arrowViewportPosition.x = 0f;
                arrowViewportPosition.y = 0.5f - Mathf.Tan(0.017453292f * angleT) * 0.5f;
                break;
        }
        Vector3 screenPos = this.uiCamera.ViewportToScreenPoint(arrowViewportPosition);
        int num1 = Mathf.FloorToInt(size.x * padding.x);
        int num2 = Mathf.FloorToInt(size.y * padding.y);

        // Clamps the screen point so the scaled icon stays inside the padding; the bottom margin
        // gets an extra 150 pixels.
        if (screenPos.x < num1)
        {
			screenPos.x = num1;
        }
        else if (screenPos.x > this.screenWidth - num1)
        {
            screenPos.x = this.screenWidth - num1;
        }
		
        if (screenPos.y < num2 + 150)
        {
			screenPos.y = num2 + 150;
        }
        else if (screenPos.y > this.screenHeight - num2)
        {
            screenPos.y = this.screenHeight - num2;
        }
		transform.position = uiCamera.ScreenToWorldPoint(screenPos);
	}

	/// <summary>
	/// Toggles the whole GameObject, and isVisible records that state so refresh can detect the
	/// next change.
	/// </summary>
	void setVisible(bool visible){
		init();
		isVisible = visible;
		gameObject.SetActive(isVisible);
		visibleChanged = false;
	}
	public void setCircleColor(BattleObject.ObjectSide side){
		init();
		UISprite arrowSprite = arrow.GetComponent<UISprite>();
		UISprite faceSprite = arrow.FindChild("Sprite").GetComponent<UISprite>();
		if(side == BattleObject.ObjectSide.Object_Side_Enemy){
			arrowSprite.color = enemyColor;
			faceSprite.color = enemyColor;
		}else{
			arrowSprite.color = selfColor;
			faceSprite.color = selfColor;
		}
	}
	public void setFace(BattleArmy.ArmyType type){
		// An unlisted type leaves faceName empty; setFace(Texture2D) ignores a null texture and
		// keeps the current one.
		string faceName = string.Empty;
		switch(type){
		case BattleArmy.ArmyType.Army_Type_Bow:
			faceName = "face1";
			break;
		case BattleArmy.ArmyType.Army_Type_Horse:
			faceName = "face3";
			break;
		case BattleArmy.ArmyType.Army_Type_Spear:
			faceName = "face2";
			break;
		}
		init ();
		setFace (Resources.Load ("battlefield/Texture2D/" + faceName) as Texture2D);
	}
	public void setFace(Texture2D tex){
		if (tex != null)
		{
			init();
			texture.mainTexture = tex;
		}
	}

	bool visibleChanged	= false;
	public void OnClick()
	{
		BattleController battleController = BattleController.GetInstance();
		// Nothing happens until an army is assigned, or while no BattleController instance exists.
		if (army != null && battleController != null)
		{
			
			battleController.FocusAndPopSkill(army, false);
		}
	}
	public void refresh(Vector3 position){
		bool is_visible = false;
		pos = gameCamera.WorldToViewportPoint(position);
		// is_visible is true when the point lies outside the viewport, which is when the indicator
		// should appear.
		is_visible = !(pos.x > 0f && pos.x < 1f && pos.y > 0f && pos.y < 1f);

		visibleChanged = isVisible != is_visible;
		// Only armies whose isEnermy() returns true show or move the indicator; for the others it
		// stays as setVisible last left it.
		bool is_self = _army.isEnermy();
		if (visibleChanged && is_self)
		{
			setVisible(is_visible);
		}
		if (isVisible && is_self)
		{
			updateArrowPosition();
		}
	}

}
