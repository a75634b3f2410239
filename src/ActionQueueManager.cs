/*
 * Keeps a priority-sorted queue of guide actions and runs them one at a time as ActionGuide
 * components on this game object. AddAction builds or accepts an ActionData, drops it if an equal
 * entry is already queued, sorts the list and enables the component outside fights. Enabling leads
 * to doNextAction, which after one frame pops the front entry and attaches the guide type mapped
 * to its action type. FinishAction destroys the running guide and starts the next entry, or clears
 * guides and disables the component when the queue is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

public class ActionQueueManager : MonoBehaviour
{
    List<ActionData> actions = new List<ActionData>();
    GameApplication app;
    ActionGuide mCurrentAction;
    bool mStarted;

    /// <summary>
    /// doAction looks action types up here directly, so every type that gets queued needs an entry.
    /// </summary>
    private static Dictionary<ActionData.ActionType, Type> ActionGuider;
    /// <summary>
    /// Chooses the ActionData subclass that AddAction(JsonObject) constructs; types not listed fall
    /// back to plain ActionData.
    /// </summary>
    private static Dictionary<ActionData.ActionType, Type> ActionDataTypes;

    static ActionQueueManager()
    {
        ActionGuider = new Dictionary<ActionData.ActionType, Type>() {
			{ActionData.ActionType.UpGeneral,typeof(ActionGuideUpGeneral)},
			{ActionData.ActionType.ChangeGeneral,typeof(ActionGuideChangeGeneral)},
			{ActionData.ActionType.EvoGeneral,typeof(ActionGuideEvoGeneral)},
			{ActionData.ActionType.UpgradeGeneral,typeof(ActionGuideUpgradeGeneral)},
			{ActionData.ActionType.EnlistGeneral,typeof(ActionGuideEnlistGeneral)},
			{ActionData.ActionType.WearEquipment,typeof(ActionGuideWearEquipment)},
			{ActionData.ActionType.ChangeEquipment,typeof(ActionGuideChangeEquipment)},
			{ActionData.ActionType.UpgradeEquipment,typeof(ActionGuideUpgradeEquipment)},
			{ActionData.ActionType.BuyEquipment,typeof(ActionGuideBuyEquipment)},
			{ActionData.ActionType.BuildCity,typeof(ActionGuideBuildCity)},
			{ActionData.ActionType.FreeEnlist,typeof(ActionGuideFreeEnlist)},
			{ActionData.ActionType.ShowPopup,typeof(ActionGuideShowPopup)},
            {ActionData.ActionType.TeamLimit,typeof(ActionGuideTeamLimit)},
            {ActionData.ActionType.PVPFight,typeof(ActionGuidePvpFight)}
		};

        ActionDataTypes = new Dictionary<ActionData.ActionType, Type>() {
			{ActionData.ActionType.UpGeneral,typeof(ActionDataUpGeneral)},
			{ActionData.ActionType.ChangeGeneral,typeof(ActionData)},
			{ActionData.ActionType.WearEquipment,typeof(ActionDataGeneral)},
			{ActionData.ActionType.ChangeEquipment,typeof(ActionDataGeneral)},
			{ActionData.ActionType.UpgradeEquipment,typeof(ActionDataEquipment)},
			{ActionData.ActionType.ShowPopup,typeof(ActionDataPopup)},
            {ActionData.ActionType.EvoGeneral,typeof(ActionDataGeneral)}
		};
    }

    public bool hasAction
    {
        get
        {
            if (mCurrentAction != null)
                return true;
            return actions.Count > 0;
        }
    }

    public bool inProgress { get { return mCurrentAction != null; } }

    /// <summary>
    /// Sorts by ascending priority, so the entry with the lowest priority value runs first.
    /// </summary>
    public static int ActionCompare(ActionData x, ActionData y)
    {
        return x.priority.CompareTo(y.priority);
    }

    public ActionGuide CurrentAction
    {
        get { return mCurrentAction; }
    }

    void Awake()
    {
        app = GetComponent<GameApplication>();
    }

    void Start()
    {
        mStarted = true;
        doNextAction();
    }

    public ActionData AddAction(JsonObject data, int priority = 1)
    {
        var t = (ActionData.ActionType)Util.GetInt(data["type"]);
        // Activator picks the constructor that takes a JsonObject, so each mapped type needs one.
        var action = (ActionData)Activator.CreateInstance(ActionDataTypes.ContainsKey(t) ? ActionDataTypes[t] : typeof(ActionData), data);
        action.priority = priority;
        if (action != null)
            AddAction(action);
        return action;
    }

    void OnEnable()
    {
        if (mStarted)
            doNextAction();
    }

    void OnDisable()
    {
        // Disabling the manager ends the running guide, while queued entries stay for the next
        // enable.
        if (mCurrentAction != null)
            FinishAction(mCurrentAction);
        ActionGuide.Clear();
    }

    public void AddAction(ActionData data)
    {
        // IsSame is checked only against queued entries, not against the running guide.
        if (actions.Exists((a) => { return a.IsSame(data); }))
            return;

        actions.Add(data);
        actions.Sort(ActionCompare);

        // During a fight the component is not enabled here, so queued actions wait until something
        // enables it and OnEnable starts the next one.
        if (app.CurrentCtrlId != ControllerId.Fight)
            enabled = true;
    }

    public bool HasAction(ActionData.ActionType atype)
    {
        if (mCurrentAction != null && mCurrentAction.data.actionType == atype)
            return true;
        return actions.Exists((d) => d.actionType == atype);
    }

    public void FinishAction(ActionGuide action)
    {
        Destroy(mCurrentAction);
        mCurrentAction = null;
        // With entries left, the next one starts only while enabled; otherwise OnEnable resumes
        // the queue later.
        if (actions.Count > 0)
        {
            if (enabled)
                doNextAction();
        }
        else
            OnAllActionFinish();
    }

    void OnAllActionFinish()
    {
        ActionGuide.Clear();
        this.enabled = false;
    }

    void doNextAction()
    {
        StartCoroutine(startDoNextAction());
    }

    IEnumerator startDoNextAction()
    {
        // The one-frame wait lets a just-destroyed guide go away, and the checks below then keep a
        // single guide running even if several calls came in the same frame.
        yield return null;
        if (!enabled || mCurrentAction != null)
            yield break;
        if(actions.Count==0)
        {
            this.enabled = false;
            yield break;
        }
        lock (actions)
        {
            var data = actions[0];
            actions.RemoveAt(0);
            doAction(data);
        }
    }

    void doAction(ActionData data)
    {
        var guider_type = ActionGuider[data.actionType];
        // The guide is added first and receives its data and manager right after, so they are set
        // before its Start runs but not during its Awake.
        var guider = (ActionGuide)gameObject.AddComponent(guider_type);
        guider.data = data;
        guider.manager = this;
        mCurrentAction = guider;
    }
}
