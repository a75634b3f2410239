/*
 * Drives the battle camera: dragging pans it over the ground, pinching moves it along a ray toward
 * a touch point, and Focus and moveTo glide it to a spot through iTween. m_pos is the shared
 * target position that every move and zoom method writes before or as it moves the transform. Zoom
 * calls ChangeLimit after each height change, so the pan bounds that MovePosition clamps to shrink
 * or grow with the camera height. Start must run before MovePosition, since it caches the Camera
 * and m_cameraHeight that the pan scaling needs.
 */
using UnityEngine;

/// <summary>
/// 战斗主镜头.
/// </summary>
public class BattleMainCamera : MonoBehaviour
{
    public enum ShakeType{
        Shake_None,
        Shake_Small,
        Shake_Middle,
        Shake_Large
    }
    
    private Camera m_camera;                  //视口
    
    /// <summary>
    /// Set once in Start from the pose the object has before RotationOnStart: the ground depth in z
    /// between where the lower and upper edges of the vertical field of view meet the y = 0 plane.
    /// MovePosition uses it to turn a drag in pixels into world units.
    /// </summary>
    private float m_cameraHeight;             //镜头高度
    private float m_cameraExtendX = 10;       //镜头居中显示偏差x
    private float m_cameraExtendY = 10;       //镜头居中显示偏差y
    
    /// <summary>
    /// Pan bounds that MovePosition clamps m_pos to. ChangeLimit rewrites all four after every
    /// zoom, so these starting values hold only until the first zoom.
    /// </summary>
    private float m_limitMinX = -7;           //场景X轴最小值
    private float m_limitMaxX = 7;            //场景X轴最大值
    
    private float m_limitMinZ = -30;          //场景Z轴最小值
    private float m_limitMaxZ = -13;          //场景Z轴最大值
    
    private float m_scaleFactor = 1.0f;
    
    private Vector3 m_pos;
    
    private Vector2 m_lastTouchPos1;
    private Vector2 m_lastTouchPos2;
    
    private static Vector3 RotationOnStart = new Vector3(30, -30, 0);

    private float m_yMinScaleLimit = 1.5f;
    private float m_yMaxScaleLimit = 4f;

    /// <summary>
    /// Pan bounds at the lowest zoom height (pinchZoomMin). The ByMaxY set below holds at
    /// pinchZoomMax, and ChangeLimit blends between the two by height.
    /// </summary>
    private float m_LimitMinXByMinY = -8f;
    private float m_LimitMaxXByMinY = 8f;

    private float m_LimitMinZByMinY = -23f;
    private float m_LimitMaxZByMinY = 4f;

    private float m_LimitMinXByMaxY = -8.2f;
    private float m_LimitMaxXByMaxY = 8.2f;

    private float m_LimitMinZByMaxY = -35.5f;
    private float m_LimitMaxZByMaxY = -16.5f;

    /// <summary>
    /// The pinch value range
    /// </summary>
    private readonly float pinchZoomMin = 8f;
    /// <summary>
    /// Allowed camera height in world units. Zoom clamps m_pos.y to this range, and zoomPercent
    /// maps it to 0..1.
    /// </summary>
    private readonly float pinchZoomMax = 20f;

    private Transform mTran;
    
    private void Awake()
    {
        mTran = transform;
    }
    
    // Use this for initialization
    void Start ()
    {
        // The legacy camera shortcut property gives this object's Camera component.
        m_camera = camera;
        m_pos = mTran.position;

        //计算大镜头和小镜头时镜头高度
        float dis1 = m_pos.y / Mathf.Tan((mTran.localEulerAngles.x + m_camera.fieldOfView / 2) * Mathf.PI / 180.0f) + m_pos.z;
        // Each term is the camera height divided by the tangent of one field-of-view edge's
        // downward angle, which gives the horizontal distance to where that edge meets the ground.
        // Both terms then have the camera's z added.
        float dis2 = m_pos.y / Mathf.Tan((mTran.localEulerAngles.x - m_camera.fieldOfView / 2) * Mathf.PI / 180.0f) + m_pos.z;
        m_cameraHeight = dis2 - dis1;
        // The rotation is overwritten only after m_cameraHeight is measured, so the measurement
        // uses the pose set in the scene.
        mTran.eulerAngles = RotationOnStart;
    }

    /// <summary>
    ///  镜头缩放
    /// </summary>
    /// <param name="centerPos">touch中点</param>
    /// <param name="rate">缩放比率</param>
    public void Zoom(Vector3 centerPos, float rate)
    {
        var camera_direction = centerPos - m_pos;
        // The camera moves along the unit ray toward the touch point, so rate is a distance along
        // that ray and not a change in height.
        var camera_normalize = camera_direction.normalized;
        var height = m_pos.y + (camera_normalize.y * rate);

        // If the step would leave the height range, rate is solved again so that the height lands
        // exactly on the limit. Example: y = 10, ray y = -0.5, rate 6 gives height 7; rate becomes
        // (8 - 10) / -0.5 = 4, and y ends at 8.
        if (height < pinchZoomMin) {
            rate = (pinchZoomMin - m_pos.y) / camera_normalize.y;
        }
        if(height > pinchZoomMax) {
            rate = (pinchZoomMax - m_pos.y) / camera_normalize.y;
        }
        m_pos += camera_normalize * rate;
        transform.position = m_pos;

        // Keeps the zoom height in PlayerPrefs under this key.
        PlayerPrefs.SetFloat("mainCameraHeight", m_pos.y);

        //随镜头缩放调整区域限制
        ChangeLimit();
    }

    //视角移动
    public void MovePosition(float screenX, float screenY, bool isArmyMove = false)
    {
        // Panning is skipped while more than one finger is down, which leaves multi-touch to the
        // pinch zoom.
        if (Input.touchCount <= 1)
        {
            // These are Euler angles in degrees, later converted to radians.
            Vector3 q = transform.eulerAngles;
            // Rotates the screen drag by the camera yaw, so a drag moves the camera along its own
            // heading on the ground. At yaw 0, diffX is screenX and diffZ is screenY.
            float diffXTmp = screenX * Mathf.Cos(q.y * Mathf.PI / 180) + screenY * Mathf.Sin(q.y * Mathf.PI / 180);
            float diffZTmp = (-screenX) * Mathf.Sin(q.y * Mathf.PI / 180) + screenY * Mathf.Cos(q.y * Mathf.PI / 180);

            // The pixelWidth terms cancel, so both axes move by drag × (-m_cameraHeight) /
            // pixelHeight. The minus sign moves the camera against the drag, which makes the scene
            // follow the finger.
            m_pos.x += diffXTmp / m_camera.pixelWidth * (-m_cameraHeight) * m_camera.pixelWidth / m_camera.pixelHeight;
            m_pos.z += diffZTmp / m_camera.pixelHeight * (-m_cameraHeight) * m_camera.pixelWidth / m_camera.pixelHeight;

            // Each axis is clamped on its own to the bounds that ChangeLimit last set.
            if (m_pos.x < m_limitMinX)
                m_pos.x = m_limitMinX;
            else if (m_pos.x > m_limitMaxX)
                m_pos.x = m_limitMaxX;
            if (m_pos.z < m_limitMinZ)
                m_pos.z = m_limitMinZ;
            else if (m_pos.z > m_limitMaxZ)
                m_pos.z = m_limitMaxZ;
            gameObject.transform.position = m_pos;
        }
    }

    //允许最大绘制区域
    private Rect allowDrawRect
    {
        get
        {
            // The area runs from the origin to the controller's map maximum plus the extend
            // margins. It is empty when no BattleController instance exists.
            var battleController = BattleController.GetInstance();
            if (battleController != null) {
                return new Rect(0, 0, battleController.mapLimitMaxX + m_cameraExtendX, battleController.mapLimitMaxZ + m_cameraExtendY);
            }
            else {
                return new Rect(0, 0, 0, 0);
            }
        }
    }

    public float limitMinX
    {
        get
        {
            return m_limitMinX;
        }
    }
    public float limitMaxX
    {
        get
        {
            return m_limitMaxX;
        }
    }
    public float limitMinZ
    {
        get
        {
            return m_limitMinZ;
        }
    }
    public float limitMaxZ
    {
        get
        {
            return m_limitMaxZ;
        }
    }
    
    public float cameraHeight
    {
        get
        {
            return m_cameraHeight;
        }
    }

    public float limitMinScaleY {
        get {
            return m_yMinScaleLimit;
        }
    }
    
    public float limitMaxScaleY {
        get {
            return m_yMaxScaleLimit;
        }
    }
    
    public Vector3 pos
    {
        get
        {
            return m_pos;
        }
        set
        {
            m_pos = value;
        }
    }

    //镜头缩放后，调整镜头的移动区域
    public void ChangeLimit()
    {
        //镜头高度调整比例
        float ratio = 12.0f;

        //y从最小值增到最大值，x,z两轴边界的改变量
        float z1 = -(m_LimitMinZByMaxY-m_LimitMinZByMinY);
        float z2 = -(m_LimitMaxZByMaxY-m_LimitMaxZByMinY);

        float x1 = m_LimitMinXByMaxY - m_LimitMinXByMinY;
        float x2 = -(m_LimitMaxXByMaxY-m_LimitMaxXByMinY);

        float height = transform.position.y;
        // ratio1 is 0 at height 8 and 1 at height 20, the ends of the pinch range, so each bound
        // moves linearly from its ByMinY value to its ByMaxY value. Heights outside that range
        // extrapolate past both ends.
        float ratio1 = (height - 8.0f) / ratio;

        float v1 = z1 * ratio1;
        float v2 = z2 * ratio1;
        float v3 = x1 * ratio1;
        float v4 = x2 * ratio1;

        // Example at height 14 (ratio1 = 0.5): z1 = 12.5 and z2 = 20.5, so min z = -23 - 6.25 =
        // -29.25 and max z = 4 - 10.25 = -6.25. x1 = x2 = -0.2, so x runs from -8.1 to 8.1.
        m_limitMinZ = m_LimitMinZByMinY - v1;
        m_limitMaxZ = m_LimitMaxZByMinY - v2;

        m_limitMinX = m_LimitMinXByMinY + v3;
        m_limitMaxX = m_LimitMaxXByMinY - v4;
    }

    //是否是放大手势
    public bool isEnlarge(Vector2 lastTouchPos1, Vector2 lastTouchPos2, Vector2 thisTouchPos1, Vector2 thisTouchPos2)
    {
        //计算手指间距离
        float lastDistance = (lastTouchPos1 - lastTouchPos2).sqrMagnitude;
        // Squared lengths are enough to compare finger spacing. Equal spacing counts as not
        // enlarging.
        float thisDistance = (thisTouchPos1 - thisTouchPos2).sqrMagnitude;

        if (lastDistance < thisDistance)
            return true;

        return false;
    }

    /// <summary>
    /// Shake_None, and any value not listed here, starts no shake. A larger shake has both a wider
    /// amplitude and a longer duration.
    /// </summary>
    public void ShakeByType(ShakeType shakeType) {
        if (shakeType == ShakeType.Shake_Small) {
            iTween.ShakePosition(this.gameObject, new Vector3(0.15f, 0.15f, 0.15f), 0.3f);
        }
        else if (shakeType == ShakeType.Shake_Middle) {
            iTween.ShakePosition(this.gameObject, new Vector3(0.35f, 0.35f, 0.35f), 0.5f);
        }
        else if (shakeType == ShakeType.Shake_Large) {
            iTween.ShakePosition(this.gameObject, new Vector3(0.55f, 0.55f, 0.55f), 0.7f);
        }
    }

    public Vector2 m_centerFieldPos;

    //镜头居中，获取往屏幕中心点视线交汇于Y=0平面上的点
    private void UpdateCenterFieldPos()
    {
        Vector3 pos = mTran.position;
        Vector3 euler = mTran.localEulerAngles;
        // This is the horizontal distance from the camera to where its forward ray meets y = 0,
        // taken from the pitch. Example: y = 10 at pitch 30 gives about 17.32.
        float l = pos.y / Mathf.Tan(euler.x * Mathf.PI / 180);
        float h = euler.y * Mathf.PI / 180;
        // Splits that distance by the yaw into x and z offsets on the ground. At yaw -30 with l =
        // 17.32, that gives x ≈ -8.66 and z ≈ 15.0. The result is stored as (world x, world z).
        float x = Mathf.Sin(h) * l;
        float y = Mathf.Cos(h) * l;
        m_centerFieldPos = new Vector2(x + pos.x, y + pos.z);
    }    

    public void Focus(Vector2 pos)
    {
        UpdateCenterFieldPos();
                
        // The camera keeps its height and shifts on the ground by the gap between the point it now
        // looks at and the requested point.
        Vector2 direct = pos - m_centerFieldPos;
        // The pitch's sine and cosine form a unit vector that lifts the destination and moves it
        // toward -z. It ignores yaw.
        Vector3 back = new Vector3(0, Mathf.Sin(mTran.eulerAngles.x * Mathf.PI / 180), -Mathf.Cos(mTran.eulerAngles.x * Mathf.PI / 180));
        Vector3 move = mTran.position + new Vector3(direct.x, 0, direct.y);
        move += back;
        
        iTween.MoveTo(this.gameObject, move, 1f);
        
        // m_pos takes the destination at once, while the tween is still running, so a later pan or
        // zoom starts from the target.
        m_pos = move;
    }

    public Vector3 moveToPos;

    public bool endOpenAnimator = false;

    public void onCameraReset()
    {
        GetComponent<Animator>().enabled = false;
    }

    //镜头位置移动
    public void moveTo(Vector3 newPos, float time)
    {
        moveToPos = newPos;
        moveTo(time);
    }

    //镜头位置移动
    public void moveTo(float time)
    {
        // m_pos is updated first, so both the instant path and the tweened path leave it at the
        // destination.
        m_pos = moveToPos;
        // A time of zero or less snaps into place, and the view centre is then left unrefreshed.
        if (time <= 0)
        {
            gameObject.transform.position = moveToPos;
            return;
        }
        else
        {
            // When the tween ends, iTween calls UpdateCenterFieldPos by name on this object, which
            // refreshes m_centerFieldPos for the new position.
            iTween.MoveTo(gameObject,
                iTween.Hash("position", moveToPos, "time", time,
                "oncomplete", "UpdateCenterFieldPos", "oncompletetarget", gameObject));
        }

    }

    /// <summary>
    /// Sets endOpenAnimator and then turns off the Animator, so the animation stops driving the
    /// transform.
    /// </summary>
    public void onCameraResetDone()
    {
        endOpenAnimator = true;
        onCameraReset();
    }

    #region 缩放系数
    /// <summary>
    /// Gives 0 at pinchZoomMin and 1 at pinchZoomMax. Example: height 14 gives (14 - 8) / 12 = 0.5.
    /// </summary>
    public float zoomPercent(){
        return (m_pos.y-pinchZoomMin)/(pinchZoomMax-pinchZoomMin);
    }
    #endregion
}
