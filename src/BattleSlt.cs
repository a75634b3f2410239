/*
 * Drives a minimap overlay: it keeps a rectangle sized and placed to match the ground area the
 * main camera sees, and spawns thumbnail icons and timed warning markers under itself. Every fifth
 * frame it raycasts from the screen centre and two opposite corners, scales those ground hits from
 * map units to background units, and clips the rectangle to the background bounds. Start must run
 * before Update or showWarning, because it fills the camera, template and sprite references they
 * use. The static instance is set in Awake and cleared in OnDestroy only if it still points to
 * this object.
 */
using UnityEngine;

public class BattleSlt : MonoBehaviour
{
    private const float MAP_WIDTH = 18f;
    private const float MAP_HEIGHT = 32f;
    private const float BG_WIDTH = 146f;
    private const float BG_HEIGHT = 206f;

    private const float OFFSET_TOP = 18f;
    private const float OFFSET_LEFT = 0f;

    private Camera m_cameraMain;

    private Transform mViewRect;

    private BattleMainCamera battleMainCamera;

    private BattleController battleController;
    private UISprite mRectSprite;

    public static BattleSlt instance = null;

    /// <summary>
    /// Centred on the origin and shrunk by 4 on each axis (142 by 206 minus 4 gives 202), so the
    /// clipped rectangle stays 2 units inside each background edge.
    /// </summary>
    private Bounds mapBounds = new Bounds(Vector3.zero, new Vector3(BG_WIDTH - 4, BG_HEIGHT - 4, 1));
    private GameObject warningPrefab;

    void Awake()
    {
        BattleSlt.instance = this;
    }

    void Start()
    {
        warningPrefab = transform.FindChild("warning").gameObject;
        m_cameraMain = GameObject.Find("Main Camera").camera;
        battleMainCamera = ((BattleMainCamera)m_cameraMain.GetComponent("BattleMainCamera"));
        mViewRect = transform.FindChild("view_area");
        battleController = BattleController.GetInstance();
        mRectSprite = mViewRect.GetComponent<UISprite>();
    }

    void Update()
    {
        // Only frames whose count divides by 5 refresh the rectangle.
        if (Time.frameCount % 5 == 0)
        {
            UpdateSLTRect();
        }
    }

    void UpdateSLTRect()
    {
        //按照地板中心算, 地形中心,和地板中心不一样
        Ray ray1 = battleMainCamera.camera.ScreenPointToRay(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
        RaycastHit hit1;

        if (Physics.Raycast(ray1, out hit1))
        {
            // Scales a world hit into background units, e.g. x = 9 gives 9 * 146 / 18 = 73; z is
            // scaled by 206 / 32 and then shifted up by OFFSET_TOP.
            float xxxx = (hit1.point.x * BG_WIDTH) / MAP_WIDTH;
            float yyyy = (hit1.point.z * BG_HEIGHT) / MAP_HEIGHT + OFFSET_TOP;
            Vector3 center = new Vector3(xxxx, yyyy, 0);

            //点击四个角拿到正交区域左下角, 右上角点
            Ray leftBottomRay = battleMainCamera.camera.ScreenPointToRay(new Vector2(0, 0));
            Ray rightTopRay = battleMainCamera.camera.ScreenPointToRay(new Vector2(Screen.width, Screen.height));

            RaycastHit hit2;
            RaycastHit hit3;

            if (Physics.Raycast(leftBottomRay, out hit2) && Physics.Raycast(rightTopRay, out hit3))
            {
                // Abs makes the span independent of which corner hit lies further along the axis;
                // a span of 9 on x gives 9 / 18 = 0.5, so the rectangle is 73 wide.
                float xlen = Mathf.Abs(hit3.point.x - hit2.point.x);
                float zlen = Mathf.Abs(hit3.point.z - hit2.point.z);

                float wwww = xlen / MAP_WIDTH;
                float hhhh = zlen / MAP_HEIGHT;

                Bounds viewBounds = new Bounds(center, new Vector3(BG_WIDTH * wwww, BG_HEIGHT * hhhh, 1));

                Bounds intersect = Util.calcIntersectBounds(viewBounds, mapBounds);

                // Only an intersection with positive width and height updates the sprite;
                // otherwise it keeps its last size and position.
                if (intersect.size.x > 0)
                {
                    if (intersect.size.y > 0)
                    {
                        // Floored because widget sizes are integers.
                        mRectSprite.width = Mathf.FloorToInt(intersect.size.x);
                        mRectSprite.height = Mathf.FloorToInt(intersect.size.y);
                        mRectSprite.transform.localPosition = intersect.center;
                    }
                }
            }
        }
    }

    public GameObject createThumb(int type)
    {
        GameObject thumbObj = NGUITools.AddChild(gameObject, BattleMain.instance.getPrefab("miniMap/thumb_" + type));
        return thumbObj;
    }

    private GameObject getWarning(Vector3 pos, int colorType = 1)
    {
        GameObject warning = NGUITools.AddChild(gameObject, warningPrefab);

        UISprite sprite = warning.GetComponent<UISprite> ();
        // Any colorType other than 1 gets the second sprite.
        sprite.spriteName = (colorType == 1 ? "icon_smallmap_redpoint" : "icon_smallmap_bluepoint"); 
        return warning;
    }

    public void showWarning(Vector3 pos, int colorType = 1, float duration = 3.0f)
    {
        GameObject warning = getWarning(pos,colorType);
        warning.transform.localPosition = toPosition(pos);
        warning.SetActive(true);
        // The delayed Destroy removes the marker after duration seconds, so callers need not keep
        // a reference.
        Destroy(warning, duration);
    }

    private Vector3 toPosition(Vector3 worldPosition)
    {
        UIWidget mBgSprite = GetComponent<UIWidget>();

        Vector2 mBgWidget = new Vector2(mBgSprite.width, mBgSprite.height);

        BattleController battle = BattleController.GetInstance();
        // Maps world x from [mapLimitMinX, mapLimitMaxX] linearly onto [-width/2, width/2] of this
        // widget; e.g. limits 0 to 100 and width 200 turn x = 75 into 0.75 * 200 - 100 = 50, and z
        // maps onto the height the same way.
        return new Vector3((worldPosition.x - battle.mapLimitMinX) / ((float)(battle.mapLimitMaxX - battle.mapLimitMinX)) * (float)mBgWidget.x - ((float)mBgWidget.x / 2.0f),
                           (worldPosition.z - battle.mapLimitMinZ) / ((float)(battle.mapLimitMaxZ - battle.mapLimitMinZ)) * (float)mBgWidget.y - ((float)mBgWidget.y / 2.0f),
                             0);
    }

    void OnDestroy()
    {
        // The check keeps a newer instance, registered in its own Awake, from being cleared.
        if (BattleSlt.instance == this)
        {
            BattleSlt.instance = null;
        }
    }
}
