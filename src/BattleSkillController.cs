/*
 * Handles skill targeting and execution for a selected BattleArmy. Detect shows a range area
 * (circle, line or full quad) that the player moves by tapping or dragging, and the area's trigger
 * callbacks add or remove armies in a shared target list. AIExecute and ManualExecute instead pick
 * the nearest valid target, enable colliders on the candidate side, and place a hidden range on
 * that target before starting the Execute coroutine. Execute turns the caster, moves the camera
 * with iTween, and spawns the effect prefab that a JSON config names for the skill id. It then
 * raises damage and executed events from the effect's SkillTimer, restores the camera and clears
 * the targets. mArmy, mSkill and mCenter must be set by HasTarget, Detect, AIExecute or the
 * two-argument ManualExecute before any range, target or execute code runs.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;

/*
 * SKILL
 */
public class BattleSkillController : MonoBehaviour
{
    /// <summary>
    /// Maps skill ids, written as strings, to effect prefab names. It is loaded once in Awake and
    /// read in Execute.
    /// </summary>
    SimpleJson.JsonObject effectJsonConfig;
    /// <summary>
    /// Cache of effect prefabs keyed by resource name, filled by LoadEffectPrefab. A name whose
    /// load returned null is cached as null and is not loaded again.
    /// </summary>
    private Dictionary<string, GameObject> effectPrefabs = new Dictionary<string, GameObject>();
    public delegate void OnSkillDamageEvent(BattleArmy from, List<BattleArmy> targets);
    public delegate void OnSkillExecutedEvent(BattleArmy from, List<BattleArmy> targets);
    public delegate void OnSkillTriggerChangeEvent(bool isTrigger);
    /// <summary>
    /// While true, the trigger callbacks leave mTargets unchanged and OnTap and OnDrag ignore
    /// input. Detect, AIExecute and the two-argument ManualExecute set it back to false.
    /// </summary>
    private bool mIsLock = false;
    public bool isLock
    {
        get { return mIsLock; }
        set { mIsLock = value; }
    }

    /// <summary>
    /// True while a ChangeCamera tween is running, and cleared by CameraUnlock once the tween time
    /// has passed. Execute skips the camera shake while it is set.
    /// </summary>
    private bool mCameraLocked = false;
    public bool cameraLocked
    {
        get { return mCameraLocked; }
    }

    public OnSkillTriggerChangeEvent skillTriggerChangeEvent;
    public OnSkillExecutedEvent skillExecutedEvent;
    public OnSkillDamageEvent skillDamageEvent;

    private Camera uiCamera;
    /// <summary>
    /// Camera pose saved before a skill moves the camera, and restored by CameraReset. Cancel and
    /// the effect's disappear handler set the position to (-1,-1,-1), which Cancel reads as
    /// "nothing to restore".
    /// </summary>
    private Vector3 mMainCameraLastPostion;
    private Quaternion mMainCameraLastRotation;

    /// <summary>
    /// Caster, its skill and its position at setup time. Range placement, targeting, effect spawn
    /// points and hit delays all read these three.
    /// </summary>
    private BattleArmy mArmy;
    private BattleSkill mSkill;
    private Vector3 mCenter;

    /// <summary>
    /// Current targets. AddToTargets checks for duplicates, and RemoveAllTargets hides each
    /// target's icon before clearing the list.
    /// </summary>
    private List<BattleArmy> mTargets = new List<BattleArmy>();
    /// <summary>
    /// Armies whose skillCollider was turned on by enableEnemyCollider, kept so that
    /// disableEnemyCollider can turn exactly those off again.
    /// </summary>
    private List<BattleArmy> mEnemys = new List<BattleArmy>();
    private Dictionary<BattleArmy, int> colliderRefCount = new Dictionary<BattleArmy, int>();

    //RANGE
    private GameObject circleArea;
    private GameObject rectArea;
    private GameObject quadArea;

    /// <summary>
    /// Transform of the area chosen by InitRange. It is null until then and is set back to null at
    /// the end of Execute, and OnTap and OnDrag ignore input while it is null.
    /// </summary>
    private Transform range;
    private BattleSkillRange skillRange;
    /// <summary>
    /// OnTap ignores taps until this turns true, at least 0.01 s after each enable. OnDrag does not
    /// check it.
    /// </summary>
    private bool isReady = false;
    private bool isAI = false;// AI call release skill

    /// <summary>
    /// Singleton slot that Awake sets, so the most recent instance to wake is the one returned.
    /// </summary>
    private static BattleSkillController mInstance;

    /// <summary>
    /// Returns null until an instance has run Awake.
    /// </summary>
    public static BattleSkillController getInstance()
    {
        return mInstance;
    }

    void Awake()
    {
        mInstance = this;
        // UI camera taken from the GameApplication child named "Camera". OnTap uses it to detect
        // taps that land on UI colliders.
        uiCamera = GameApplication.instance.transform.FindChild("Camera").camera;

        // The three area children must exist under this object, otherwise FindChild returns null
        // and reading .gameObject throws.
        circleArea = transform.FindChild("CircleArea").gameObject;
        rectArea = transform.FindChild("RectArea").gameObject;
        quadArea = transform.FindChild("QuadArea").gameObject;

        effectJsonConfig = Util.loadJson<SimpleJson.JsonObject>("skill_effects_config");
    }

    /// <summary>
    /// Each enable starts with no targets and with taps blocked until DelayReady completes.
    /// </summary>
    void OnEnable()
    {
        mTargets.Clear();
        colliderRefCount.Clear();
        StartCoroutine(DelayReady());
    }

    /// <summary>
    /// Hides all three areas so that the next InitRange starts with at most one of them visible.
    /// </summary>
    void OnDisable()
    {
        isReady = false;
        circleArea.SetActive(false);
        rectArea.SetActive(false);
        quadArea.SetActive(false);
    }

    IEnumerator DelayReady()
    {
        yield return new WaitForSeconds(0.01f);
        isReady = true;
    }

    #region trigger&touch event

    /// <summary>
    /// Receives BattleSkillRange.triggerEnterEvent. A collider counts only if it carries a
    /// BattleArmy that passes CanBeTarget against the current caster and is listed in
    /// BattleController's ArmyArray.
    /// </summary>
    void OnTriggerIn(Collider other)
    {
        if (isLock)
            return;

        BattleArmy army = other.GetComponent<BattleArmy>();
        if (army != null )
        {
            if (CanBeTarget(mArmy, army))
            {
                if (BattleController.GetInstance().ArmyArray != null && BattleController.GetInstance().ArmyArray.Contains(army))
                {
                    if (!mTargets.Contains(army))
                    {
                        AddToTargets(army);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirror of OnTriggerIn for the exit callback: a qualifying army that is currently targeted is
    /// removed, and its icon is hidden.
    /// </summary>
    void OnTriggerOut(Collider other)
    {
        if (isLock)
            return;

        BattleArmy army = other.GetComponent<BattleArmy>();
        if (army != null )
        {
            if(CanBeTarget(mArmy, army))
            {
                if (BattleController.GetInstance().ArmyArray != null && BattleController.GetInstance().ArmyArray.Contains(army))
                {
                    if (mTargets.Contains(army))
                    {
                        RemoveTargets(army);
                    }
                }
            }          
        }
    }

    void OnTap(TapGesture gesture)
    {
        // Taps count only while a range exists, the controller is ready and unlocked, and the
        // skill is not an AI skill.
        if (range != null && isReady && !mIsLock && !isAI)
        {
            //ray 判断
            Ray ray = uiCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            //击中 ui 控件 后返回
            if (Physics.Raycast(ray, out hit))
            {
                return;
            }

            print("OnTap");
            Apply(gesture.Position);
        }
    }

    /// <summary>
    /// Drags move the range under the same conditions as taps, except that there is no isReady
    /// delay and no UI hit test.
    /// </summary>
    void OnDrag(DragGesture gesture)
    {
        if (range != null && !mIsLock && !isAI)
        {
            Apply(gesture.Position);
        }
    }

    #endregion


    #region range

    /// <summary>
    /// calc dags from center to world position
    /// </summary>
    private float CalculateDegrees(Vector3 worldPosition)
    {
        // Vector3.Angle gives an unsigned 0 to 180 degrees from +X over the whole 3D vector, and
        // the sign of z turns it into -180 to 180. For example, a point at mCenter+(1,0,1) gives
        // 45, and one at mCenter+(0,0,-1) gives -90.
        Vector3 v = worldPosition - mCenter;

        float radian = Vector3.Angle(v, Vector3.right);
        if (v.z >= 0)
        {
            return radian;
        }
        else
        {
            return -radian;
        }
    }


    /// <summary>
    /// Projects a screen point through the main camera onto whatever collider it hits first. If the
    /// ray hits nothing, the range keeps its current position.
    /// </summary>
    private void Apply(Vector2 screenPosition)
    {
        Ray ray = Camera.main.ScreenPointToRay(screenPosition);
        RaycastHit hit;
        Vector3 worldPosition;
        if (Physics.Raycast(ray, out hit))
        {
            worldPosition = hit.point;
        }
        else
        {
            return;
        }

        MoveRange(worldPosition);
    }

    /// <summary>
    /// Activates the single area that matches mSkill.rangeFigure and sizes it. A circle of radius 3
    /// gets scale (6,6,1), All and All2 use a fixed 20 by 28 quad, and a line gets (-length,
    /// width).
    /// </summary>
    private void InitRange()
    {
        switch (mSkill.rangeFigure)
        {
            case BattleSkill.RangeFigure.Circle:
                
                quadArea.SetActive(false);
                rectArea.SetActive(false);
                circleArea.SetActive(true);
                range = circleArea.transform;
                range.localScale = new Vector3(mSkill.radius*2, mSkill.radius*2, 1);
                Debug.Log("InitRange:" + mSkill.rangeFigure);

                break;
            case BattleSkill.RangeFigure.All:
            case BattleSkill.RangeFigure.All2:
                quadArea.SetActive(true);
                rectArea.SetActive(false);
                circleArea.SetActive(false);
                range = quadArea.transform;
                range.localScale = new Vector3(20, 28, 1);

                break;
            case BattleSkill.RangeFigure.Line:
                
                quadArea.SetActive(false);
                rectArea.SetActive(true);
                circleArea.SetActive(false);
                range = rectArea.transform;
                range.localScale = new Vector3(-mSkill.length, mSkill.width, 1);//rect go is swap w/h

                break;
        }

        // Trigger callbacks are wired for every figure except All. Detect collects All targets
        // directly through FindTargets, while All2 still receives the trigger callbacks.
        if (mSkill.rangeFigure != BattleSkill.RangeFigure.All)
        {
            skillRange = range.GetComponent<BattleSkillRange>();
            skillRange.triggerEnterEvent = OnTriggerIn;
            skillRange.triggerExitEvent = OnTriggerOut;
        }
    }

    /// <summary>
    /// Circle areas sit on the pointed world position. Line areas stay on the caster, 0.15 above
    /// it, and turn toward the point. The localEulerAngles (90, -degrees, 0) lay the area flat and
    /// swing it around the vertical axis.
    /// </summary>
    private void MoveRange(Vector3 worldPosition)
    {
        Debug.Log("MoveRange");
        switch (mSkill.rangeFigure)
        {
            case BattleSkill.RangeFigure.Circle:
                float degrees = CalculateDegrees(worldPosition);

                float endX = mSkill.length * Mathf.Cos(degrees * Mathf.Deg2Rad);
                float endY = mCenter.y + 0.15f;
                float endZ = mSkill.length * Mathf.Sin(degrees * Mathf.Deg2Rad);

                float rayDist = Vector3.Distance(worldPosition, mCenter);

                range.transform.position = worldPosition;
                range.transform.localEulerAngles = new Vector3(90, -degrees, 0);

                break;
            case BattleSkill.RangeFigure.Line:
                float degrees2 = CalculateDegrees(worldPosition);
                range.transform.position = mCenter + Vector3.up * 0.15f;
                range.transform.localEulerAngles = new Vector3(90, -degrees2, 0);
                break;
            case BattleSkill.RangeFigure.All:
            case BattleSkill.RangeFigure.All2:
                range.transform.position = mCenter + Vector3.up * 0.15f;
                break;
        }
    }

    #endregion


    #region effect
    /// <summary>
    /// Loads a prefab from Resources under "Effects/prefab/" and caches the result by name, so each
    /// name hits Resources.Load at most once.
    /// </summary>
    private GameObject LoadEffectPrefab(string name)
    {
        GameObject prefab = null;
        if (effectPrefabs.ContainsKey(name))
        {
            prefab = effectPrefabs [name];
        }
        else
        {
            prefab = Resources.Load ("Effects/prefab/"+name) as GameObject;
            effectPrefabs [name] = prefab;
        }
        return prefab;
    }
    #endregion

    #region utils

    /// <summary>
    /// Arithmetic mean of the points: (0,0,0) and (2,0,4) give (1,0,2). Execute calls it only with
    /// at least one point.
    /// </summary>
    private Vector3 CalculateCenter(params Vector3[] points)
    {
        Vector3 center = Vector3.zero;
        int num = points.Length;
        for (int i = 0; i < num; i++)
        {
            center += points[i];
        }

        center /= num;
        return center;
    }

    /// <summary>
    /// Null is ignored. ShowTargetIcon(false) is called even when the army is already a target, but
    /// the list never gets a second copy.
    /// </summary>
    private void AddToTargets(BattleArmy item)
    {
        if (item == null)
            return;

        item.ShowTargetIcon(false);
        if (!mTargets.Contains(item))
        {
            mTargets.Add(item);
            print("add targets");
        }
    }

    private void AddToTargets(List<BattleArmy> targets)
    {
        for (int i = 0; i < targets.Count; i ++ )
        {
            BattleArmy item = targets[i];
            AddToTargets(item);
        }
    }

    /// <summary>
    /// Hides the icon, then removes the army. List.Remove leaves the list unchanged when the army
    /// is absent.
    /// </summary>
    private void RemoveTargets(BattleArmy item)
    {
        item.HideTargetIcon();
        mTargets.Remove(item);
        print("remove targets");
    }

    /// <summary>
    /// Hides every target's icon before clearing, so no icon outlives the target list.
    /// </summary>
    private void RemoveAllTargets()
    {
        for (int i = 0; i < mTargets.Count; i ++)
        {
            BattleArmy item = mTargets[i];
            item.HideTargetIcon();
            print("remove targets");
        }

        mTargets.Clear();
    }

    /// <summary>
    /// check if can be target
    /// </summary>
    /// <param name="from">their skill</param>
    /// <param name="to">their belongs</param>
    private bool CanBeTarget(BattleArmy from, BattleArmy to)
    {
        bool canBeTarget = true;
        BattleSkill skill = from.battleSkill;

        if(skill.type == BattleSkill.Type.Recovery || skill.type == BattleSkill.Type.StatusUp)
        {
            if (from.side != to.side)
            {
                canBeTarget = false;
            }
        }
        if(skill.type != BattleSkill.Type.Recovery && skill.type != BattleSkill.Type.StatusUp)
        {
            if (from.side == to.side)
            {
                canBeTarget = false;
            }
        }

        return canBeTarget;
    }


    /// <summary>
    /// Nearest valid candidate to the caster, or null when FindTargets returns nothing.
    /// </summary>
    private BattleArmy FindTarget(BattleArmy selectArmy, List<BattleArmy> armys)
    {
        List<BattleArmy> sortTargets = FindTargets(selectArmy, armys);
        if(sortTargets.Count>0)
        {
            return NearstTarget(selectArmy.transform.position, sortTargets);
        }

        return null;
    }

    /// <summary>
    /// For Circle and Line, a caster whose targetObject is set, has objectType 0 and passes
    /// CanBeTarget yields only that object. Otherwise, and for All and All2, the result is every
    /// army that passes CanBeTarget and has inArea set. The figure is read from mSkill, not from
    /// selectArmy.
    /// </summary>
    private List<BattleArmy> FindTargets(BattleArmy selectArmy, List<BattleArmy> armys)
    {
        List<BattleArmy> sortTargets = new List<BattleArmy>();
        switch (mSkill.rangeFigure)
        {
            case BattleSkill.RangeFigure.Circle:
                if(selectArmy.targetObject!=null && selectArmy.targetObject.objectType == 0 && CanBeTarget(selectArmy, ((BattleArmy)selectArmy.targetObject)))
                {
                    sortTargets.Add((BattleArmy)selectArmy.targetObject);
                    break;
                }
                foreach (var army in armys)
                {
                    if (!CanBeTarget(selectArmy, army))
                    {
                        continue;
                    }

                    if (army.inArea)
                    {
                        sortTargets.Add(army);
                    }
                }
                break;
            case BattleSkill.RangeFigure.Line:
                if (selectArmy.targetObject != null && selectArmy.targetObject.objectType == 0 && CanBeTarget(selectArmy, ((BattleArmy)selectArmy.targetObject)))
                {
                    sortTargets.Add((BattleArmy)selectArmy.targetObject);
                    break;
                }

                foreach(var army in armys)
                {
                    if (!CanBeTarget(selectArmy, army))
                    {
                        continue;
                    }

                    if (army.inArea)
                    {
                        sortTargets.Add(army);
                    }
                }
                break;
            case BattleSkill.RangeFigure.All:
            case BattleSkill.RangeFigure.All2:
                
                foreach (var army in armys)
                {
                    if (!CanBeTarget(selectArmy, army))
                    {
                        continue;
                    }

                    if (army.inArea)
                    {
                        sortTargets.Add(army);
                    }
                }
                break;
        }

        return sortTargets;
    }


    /// <summary>
    /// Uses a strict comparison, so on equal distances the earliest army in list order wins. An
    /// empty list returns null.
    /// </summary>
    private BattleArmy NearstTarget(Vector3 center, List<BattleArmy> targets)
    {
        BattleArmy fitter = null;
        float distan = float.MaxValue;
        foreach (BattleArmy army in targets)
        {
            float dis = Vector3.Distance(center, army.transform.position);
            if (dis < distan)
            {
                fitter = army;
                distan = dis;
            }
        }

        return fitter;
    }

    /// <summary>
    /// Also stores the caster, its skill and its position as the controller's current state, which
    /// later range and execute calls then use.
    /// </summary>
    public bool HasTarget(BattleArmy selectArmy, List<BattleArmy> armys)
    {
        mArmy = selectArmy;
        mSkill = mArmy.battleSkill;
        mCenter = mArmy.transform.position;

        bool hasTarget = FindTarget(selectArmy, armys) != null;
        if (hasTarget)
        {
            Log(selectArmy, armys, "HasTarget");
        }
        return hasTarget;
    }

    #endregion

    /// <summary>
    /// Player-driven setup. It shows the range, gathers All targets at once, places any other
    /// figure on the nearest target or one unit toward +Z from the caster, and tweens the camera
    /// over the caster.
    /// </summary>
    public void Detect(BattleArmy selectArmy, List<BattleArmy> armys)
    {
        mArmy = selectArmy;
        mSkill = mArmy.battleSkill;
        mCenter = selectArmy.transform.position;
        mTargets.Clear(); 
        isLock = false;
        print("skill:" + mSkill.ToString());

        // range must be non-null after InitRange for the renderer lookup below to work.
        InitRange();
        range.GetComponent<MeshRenderer>().enabled = true;

        if(mSkill.rangeFigure == BattleSkill.RangeFigure.All)
        {
            List<BattleArmy> sortTargets = FindTargets(selectArmy, armys);//全体技能检测
            AddToTargets(sortTargets);
            if(sortTargets.Count>0)
            {
                // Signals that an All skill already has targets, because All receives no trigger
                // callbacks that could report them later.
                skillTriggerChangeEvent(true);
            }
        }

        // The pose is saved before ChangeCamera so that Cancel or CameraReset can return to it.
        mMainCameraLastPostion = Camera.main.transform.position;
        mMainCameraLastRotation = Camera.main.transform.rotation;
        Debug.Log("mMainCameraLastRotation:" + mMainCameraLastRotation);
        // Camera goal is 28 up and 18 toward -Z from the caster, pitched 60 degrees over 1 s. A
        // caster at (5,0,10) puts the camera at (5,28,-8).
        Vector3 focus = mCenter + new Vector3(0, 28, -18);
        if (mSkill.rangeFigure == BattleSkill.RangeFigure.All)
        {
            print("focus:" + focus);
        }
        else
        {
            BattleArmy defaultTarget = FindTarget(selectArmy, armys);
            if (defaultTarget != null)
            {
                MoveRange(defaultTarget.transform.position);
            }
            else
            {
                MoveRange(mCenter + Vector3.forward);
            }
        }

        ChangeCamera(focus, new Vector3(60, 0, 0), 1f);

        isAI = false;
    }

    private void Log(BattleArmy selectArmy, List<BattleArmy> armys, string tag = "")
    {
    }

    /// <summary>
    /// AI path. All and All2 replace mTargets with a fresh FindTargets list. Other figures target
    /// the nearest candidate, turn on candidate colliders, and place a hidden range on that target.
    /// Execute then waits one fixed update before reading the targets.
    /// </summary>
    public void AIExecute(BattleArmy selectArmy, List<BattleArmy> armys)
    {
        mArmy = selectArmy;
        mSkill = mArmy.battleSkill;
        mCenter = selectArmy.transform.position;
        mTargets.Clear();
        isLock = false;
        isAI = true;
        Log(selectArmy, armys, "AIExecute");

        if(mSkill.rangeFigure == BattleSkill.RangeFigure.All || mSkill.rangeFigure == BattleSkill.RangeFigure.All2)
        {
            mTargets = FindTargets(selectArmy, armys);//全体技能检测
        }
        else
        {
            BattleArmy defaultTarget = FindTarget(selectArmy, armys);
            // AddToTargets ignores null, so when no target is found mTargets stays empty and
            // Execute spawns nothing.
            AddToTargets(defaultTarget);
            if (defaultTarget != null)
            {
                enableEnemyCollider(selectArmy, armys);

                InitRange();
                range.GetComponent<MeshRenderer>().enabled = false;
                MoveRange(defaultTarget.transform.position);
            }
            else
            {
                Debug.LogError("error: AI no find target");
            }
        }

        // Colliders were only needed so the range trigger could see the targets; Execute turns
        // them off again after one physics step. This also runs on the All path, where the list
        // is empty.
        mMainCameraLastPostion = Camera.main.transform.position;
        mMainCameraLastRotation = Camera.main.transform.rotation;

        StartCoroutine(Execute());
    }

    /// <summary>
    /// Runs the player's pending skill with the state left by Detect and by the player's taps or
    /// drags. It skips the fixed-update wait because the trigger callbacks have already filled the
    /// targets.
    /// </summary>
    public void ManualExecute()
    {
        isAI = false;
        StartCoroutine(Execute(false));
    }

    /// <summary>
    /// Same targeting as AIExecute, but with isAI false. A Circle skill is therefore aimed at the
    /// range position rather than the first target, and Execute does not disable the colliders
    /// enabled here.
    /// </summary>
    public void ManualExecute(BattleArmy selectArmy, List<BattleArmy> armys)
    {
        mArmy = selectArmy;
        mSkill = mArmy.battleSkill;
        mCenter = selectArmy.transform.position;
        mTargets.Clear();
        isLock = false;
        isAI = false;

        mMainCameraLastPostion = Camera.main.transform.position;
        mMainCameraLastRotation = Camera.main.transform.rotation;

        if (mSkill.rangeFigure == BattleSkill.RangeFigure.All || mSkill.rangeFigure == BattleSkill.RangeFigure.All2)
        {
            mTargets = FindTargets(selectArmy, armys);//全体技能检测
        }
        else
        {
            BattleArmy defaultTarget = FindTarget(selectArmy, armys);
            AddToTargets(defaultTarget);
            
            if (defaultTarget != null)
            {
                enableEnemyCollider(selectArmy, armys);

                InitRange();
                MoveRange(defaultTarget.transform.position);
                range.GetComponent<MeshRenderer>().enabled = false;
            }
            else
            {
                Debug.LogError("error: AI no find target");
            }
        }
        StartCoroutine(Execute());
    }

    IEnumerator Execute(bool needToWait = true)
    {
        Debug.Log("Execute");
        // The wait lets one physics step run after the range moves, so its trigger callbacks can
        // fill mTargets.
        if (needToWait)
        {
            yield return new WaitForFixedUpdate();//wait for formula ok. so fast..
        }

        // Only the AI path turns off the colliders that enableEnemyCollider enabled.
        if (isAI)
        {
            disableEnemyCollider();
        }

        // With no targets, no effect, event or camera restore happens here. The range is still
        // hidden and cleared at the end.
        if (mTargets.Count > 0) 
        { 
            Vector3 focus = Vector3.zero;
            switch (mSkill.rangeFigure)
            {
                case BattleSkill.RangeFigure.Circle:
                    if (isAI)
                    {
                        focus = mTargets[0].transform.position;
                    }
                    else
                    {
                        // The player's Circle focus is the range position lowered by 0.15.
                        focus = range.position - Vector3.up * 0.15f;
                    }

                    if(!mSkill.isRecovery)
                    {
                        mArmy.transform.LookAt(focus);
                    }
                    // Frames the focus from an offset of (8, 6.96, -13.88) with rotation
                    // (20,-30,0) over 0.8 s. Recovery circles do not turn the caster.
                    ChangeCamera(new Vector3(8, 6.96f, -13.88f) + focus, new Vector3(20, -30, 0), 0.8f);
                    break;
                case BattleSkill.RangeFigure.All:
                case BattleSkill.RangeFigure.All2:
                    // All figures turn the caster toward the mean target position and leave the
                    // camera where Detect put it.
                    List<Vector3> targetsPostions = new List<Vector3>();
                    for(int i = 0; i < mTargets.Count; i ++)
                    {
                        targetsPostions.Add(mTargets[i].transform.position);
                    }
                    focus = CalculateCenter(targetsPostions.ToArray());

                    mArmy.transform.LookAt(focus);
                    break;
                case BattleSkill.RangeFigure.Line:
                    Vector3[] positions = new Vector3[mTargets.Count];
                    for (int i = 0; i < mTargets.Count; i++)
                    {
                        positions[i] = mTargets[i].transform.position;
                    }
                    focus = CalculateCenter(positions);
                    mArmy.transform.LookAt(focus);
                    // The camera frames the midpoint between the target mean and the caster. A
                    // focus of (4,0,0) and a caster at the origin give a center of (2,0,0) and a
                    // camera at (11.2,6.7,-16).
                    Vector3 center = CalculateCenter(focus, mArmy.transform.position);
                    ChangeCamera(new Vector3(9.2f, 6.7f, -16) + center, new Vector3(15, -30, 0), 0.8f);
                    break;
            }

            if (range != null)
            {
                range.gameObject.SetActive(false);
            }

            // Effects spawn 0.6 s after aiming starts.
            yield return new WaitForSeconds(0.6f);

            bool needToShake = false;
            GameObject effect = null;
            string effectName = Convert.ToString(effectJsonConfig[mSkill.id.ToString()]);
            print("skill ID:" + mSkill.id + "    " + effectName);
            GameObject effectPrefab = LoadEffectPrefab(effectName);
            // Circle spawns one effect at the first target (AI) or at the range, All2 spawns one
            // at the first target, and Line parents one to the caster with the prefab's local
            // pose. All spawns one per target, each parented to that target. `effect` ends up
            // holding the last instance created, and its SkillTimer drives the events below.
            switch (mSkill.rangeFigure)
            {
                case BattleSkill.RangeFigure.Circle:
                    if(isAI)
                    {
                        effect = Instantiate(effectPrefab, mTargets[0].transform.position, Quaternion.identity) as GameObject;
                        focus = mTargets[0].transform.position;
                    }
                    else
                    {
                        effect = Instantiate(effectPrefab, range.position, Quaternion.identity) as GameObject;
                        focus = range.position - Vector3.up * 0.15f;
                    }
                    // Shake is requested for non-Recovery Circle, All2 and Line skills, and never
                    // for All.
                    if (mSkill.type != BattleSkill.Type.Recovery)
                    {
                        needToShake = true;
                    }
                    break;
                case BattleSkill.RangeFigure.All:
                    for (int i = 0; i < mTargets.Count; i++)
                    {
                        effect = Instantiate(effectPrefab, mTargets[i].transform.position, Quaternion.identity) as GameObject;
                        effect.transform.parent = mTargets[i].transform;
                        effect.transform.localPosition = effectPrefab.transform.localPosition;
                    }
                    break;
                case BattleSkill.RangeFigure.All2:
                        effect = Instantiate(effectPrefab, mTargets[0].transform.position, Quaternion.identity) as GameObject;
                        focus = mTargets[0].transform.position;
                        if (mSkill.type != BattleSkill.Type.Recovery)
                        {
                            needToShake = true;
                        }
                    break;
                case BattleSkill.RangeFigure.Line:
                    effect = Instantiate(effectPrefab, mCenter, Quaternion.identity) as GameObject;
                    effect.transform.parent = mArmy.transform;
                    effect.transform.localPosition = effectPrefab.transform.localPosition;
                    effect.transform.localRotation = effectPrefab.transform.localRotation;
                    if (mSkill.type != BattleSkill.Type.Recovery)
                    {
                        needToShake = true;
                    }
                    break;
            }

            //无论是进攻还是灵气都play attack
            //将该攻击格式设置掉，
            if (!mSkill.isRecovery)
            {
                // Non-recovery skills switch the caster's positionFormat to the attack format for
                // its army type.
                BattleArmy battleArmy = mArmy.GetComponent<BattleArmy>();
                battleArmy.positionFormat = BattleGlobal.GetFormat(battleArmy.armyType, BattleArmy.ArmyFormat.Format_Attack);
            }

            //添加其他摄像机限制
            Transform c1 = effect.transform.FindChild("Camera1") as Transform;
            Transform c2 = effect.transform.FindChild("Camera2") as Transform;

            if (c1)
                c1.gameObject.SetActive(false);

            if (c2)
                c2.gameObject.SetActive(false);


            // The effect must carry a SkillTimer. Its speed, hit effect name and highTime decide
            // when damage is reported.
            SkillTimer timer = effect.GetComponent<SkillTimer>();
            float skillMoveSpeed = timer.speed;
            string hitEffectName = timer.effects;
            if (hitEffectName != null && !hitEffectName.Equals(string.Empty))
            {
                for (int i = 0; i < mTargets.Count; i++)
                {
                    float dis = Vector3.Magnitude(mCenter - mTargets[i].transform.position);
                    // Per-target hit delay is distance / speed + highTime, or highTime alone when
                    // the speed is 0. A target 10 away with speed 5 and highTime 0.3 is hit after
                    // 2.3 s.
                    float delayTime = skillMoveSpeed == 0 ? timer.highTime : dis / skillMoveSpeed + timer.highTime;
                    StartCoroutine(PlayHitEffect(mTargets[i], hitEffectName, delayTime));
                }
            }
            else
            {
                // Without a hit effect, damage for all targets is reported at once on the timer's
                // high event. The shake is skipped while a camera tween holds the lock.
                timer.highEvent += () =>
                {
                    if(needToShake)
                    {
                        if (!mCameraLocked)
                        {
                            iTween.ShakePosition(Camera.main.camera.gameObject, iTween.Hash("amount", new Vector3(0.2f, 0.2f, 0.2f), "time", 0.4f));
                        }
                    }
                    
                    if (skillDamageEvent != null)
                    {
                        skillDamageEvent(mArmy, mTargets);
                    }
                };
            }

            // When the effect disappears, the executed event fires, the camera eases back, the
            // saved pose is marked as used, and the targets and their icons are cleared.
            timer.disappearEvent += () =>
            {
                print("timer.disappearEvent");
                if (skillExecutedEvent != null)
                {
                    skillExecutedEvent(mArmy, mTargets);
                }
                CameraReset();
                mMainCameraLastPostion = Vector3.one * -1;
                RemoveAllTargets();
            };
        }
        else
        {
            print("no targets!!!!!");
        }

        // Clearing range makes OnTap and OnDrag ignore input until the next InitRange.
        if (range != null)
        {
            range.gameObject.SetActive(false);
            range = null;
        }
    }

    /// <summary>
    /// The null check after the wait also catches a target destroyed meanwhile, because Unity
    /// compares destroyed objects equal to null. Damage is reported for that single target.
    /// </summary>
    IEnumerator PlayHitEffect(BattleArmy target, string effectName, float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        Debug.Log("PlayHitEffect");
        if (target != null)
        {
            GameObject prefab = LoadEffectPrefab(effectName);
            GameObject effect = Instantiate(prefab, target.transform.position, Quaternion.identity) as GameObject;
            effect.transform.parent = target.transform;
            effect.transform.localPosition = prefab.transform.localPosition;
            if (skillDamageEvent != null && target != null)
            {
                List<BattleArmy> targets = new List<BattleArmy>();
                targets.Add(target);
                skillDamageEvent(mArmy, targets);
            }
        }
    }

    private void CameraLookBehind(Transform target)
    {
        // Moves the camera to a point 4 up and 6 behind the target in its local space, facing the
        // target's yaw at a 25 degree pitch.
        Vector3 targetPostion = target.TransformPoint(new Vector3(0, 4, -6));
        iTween.MoveTo(Camera.main.gameObject, iTween.Hash("position", targetPostion, "time", 0.8f));
        iTween.RotateTo(Camera.main.gameObject, iTween.Hash("rotation", new Vector3(25, target.eulerAngles.y, target.eulerAngles.z), "time", 0.8f));
    }

    /// <summary>
    /// Locks the camera flag, tweens position and rotation over the same time, and schedules
    /// CameraUnlock for when that time has passed.
    /// </summary>
    private void ChangeCamera(Vector3 pos, Vector3 rotate, float time)
    {
        Debug.Log("ChangeCamera");
        mCameraLocked = true;
        iTween.MoveTo(Camera.main.gameObject, iTween.Hash("position", pos, "time", time));
        iTween.RotateTo(Camera.main.gameObject, iTween.Hash("rotation", rotate, "time", time));
        Invoke("CameraUnlock", time);
    }

    /// <summary>
    /// Eases back to the saved pose over 0.6 s.
    /// </summary>
    private void CameraReset()
    {
        Debug.Log("CameraReset----mMainCameraLastPostion：" + mMainCameraLastPostion + ",mMainCameraLastRotation:" + mMainCameraLastRotation.eulerAngles);
        ChangeCamera(mMainCameraLastPostion, mMainCameraLastRotation.eulerAngles, 0.6f);
    }

    private void CameraUnlock()
    {
        Debug.Log("CameraUnlock");
        mCameraLocked = false;
    }

    /// <summary>
    /// Restores the camera only when a pose is saved. Test mode snaps it back at once, and other
    /// modes tween it. Targets and icons are cleared either way.
    /// </summary>
    public void Cancel()
    {
        print("Cancel");
        if (mMainCameraLastPostion != Vector3.one * -1)
        {
            if (Defines.isSkillTestMode)
            {
                Camera.main.transform.position = mMainCameraLastPostion;
                Camera.main.transform.rotation = mMainCameraLastRotation;
            }
            else
            {
                CameraReset();
            }
            mMainCameraLastPostion = Vector3.one * -1;
        }
        RemoveAllTargets();
    }

    /// <summary>
    /// Drops all subscribers so that a new battle setup can attach its own handlers.
    /// </summary>
    public void ResetSkillEvent()
    {
        skillTriggerChangeEvent = null;
        skillExecutedEvent = null;
        skillDamageEvent = null;
    }

    //address enemy army issues
    private void enableEnemyCollider(BattleArmy from, List<BattleArmy> armyList)
    {
        mEnemys.Clear();

        // Same side for recovery skills, opposite side otherwise. This rule reads
        // mSkill.isRecovery, whereas CanBeTarget reads the skill type.
        bool fromRecovery = mSkill.isRecovery;

        foreach (BattleArmy army in armyList)
        {
            if ((fromRecovery && (from.side == army.side)) || (!fromRecovery && (from.side != army.side)))
            {
                mEnemys.Add(army);

                army.skillCollider.enabled = true;

            }

        }
    }

    /// <summary>
    /// Skips armies that have been destroyed or have no collider, then forgets the whole list.
    /// </summary>
    private void disableEnemyCollider()
    {
        foreach (BattleArmy army in mEnemys)
        {
            if (army == null || army.skillCollider == null)
            {
                continue;
            }

            army.skillCollider.enabled = false;
        }

        mEnemys.Clear();
    }


}
