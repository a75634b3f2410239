using UnityEngine;

/// <summary>
/// Hero row base: finds the standard row widgets (head, name, level, stats) and draws the model's
/// common hero fields. Widgets a row prefab lacks are skipped.
/// </summary>
public class GeneralItem<T> : ListItem<T> where T : BaseGeneralModel
{
    protected GeneralHead head;
    protected UILabel lbName;
    protected UILabel lbLevel;
    protected UILabel lbWuli;
    protected UILabel lbZhili;
    protected UILabel lbTipo;
    protected UILabel lbGrow;
    protected bool started;

    /// <summary>
    /// Subclasses find their own widgets before calling this, because the first draw happens here
    /// and runs their UpdateContent override.
    /// </summary>
    protected void Start()
    {
        Transform t = transform;
        head = Util.Find<GeneralHead>(t, "GeneralHead");
        lbName = Util.Find<UILabel>(t, "name_label");
        lbLevel = Util.Find<UILabel>(t, "level_label/level_number");
        lbWuli = Util.Find<UILabel>(t, "wuli/num");
        lbZhili = Util.Find<UILabel>(t, "zhili/num");
        lbTipo = Util.Find<UILabel>(t, "tipo/num");
        lbGrow = Util.Find<UILabel>(t, "grow/num");
        started = true;
        UpdateContent();
        if (model != null) UpdateVersion();
    }

    public override void UpdateContent()
    {
        // A change of model before Start is drawn by Start itself.
        if (!started || model == null) return;
        if (head != null) head.general = model as GeneralModel;
        if (lbName != null) lbName.text = model.colorName;
        if (lbWuli != null) lbWuli.text = model.wuli.ToString();
        if (lbZhili != null) lbZhili.text = model.zhili.ToString();
        if (lbTipo != null) lbTipo.text = model.tipo.ToString();
        if (lbGrow != null) lbGrow.text = model.grow.ToString();
    }
}

/// <summary>
/// Row of the hero list. In Select mode (breakdown) it shows a check box; heroes in the team can't
/// be checked. Every change of the check is reported to the GeneralList that holds the row.
/// </summary>
public class GeneralItem : GeneralItem<GeneralModel>
{
    public enum ActionMode
    {
        None,
        Select,
    }

    private UILabel lbPower;
    private GameObject goInTeam;
    private UIToggle toggleCheck;
    private ActionMode mMode = ActionMode.None;
    private bool mInTeam;
    private bool mCheck;

    public bool InTeam
    {
        get { return mInTeam; }
        set
        {
            mInTeam = value;
            if (mInTeam) isCheck = false;
            UpdateModeState();
        }
    }

    public bool isCheck
    {
        get { return mCheck; }
        set
        {
            // A team member is never selected for breakdown.
            bool v = value && !mInTeam && mMode == ActionMode.Select;
            if (mCheck == v) return;
            mCheck = v;
            if (toggleCheck != null && toggleCheck.value != v)
            {
                toggleCheck.value = v;
            }
            GeneralList list = NGUITools.FindInParents<GeneralList>(transform);
            if (list != null)
            {
                list.OnItemSelect(this, v);
            }
        }
    }

    void Start()
    {
        Transform t = transform;
        lbPower = Util.Find<UILabel>(t, "shuxing1_sprite/wood_number");
        Transform tranTeam = t.FindChild("inTeam");
        if (tranTeam != null) goInTeam = tranTeam.gameObject;
        toggleCheck = Util.Find<UIToggle>(t, "checkbox");
        if (toggleCheck != null)
        {
            toggleCheck.value = mCheck;
            EventDelegate.Add(toggleCheck.onChange, OnToggleChange);
        }
        UIEventListener.Get(gameObject).onClick += OnRowClick;
        base.Start();
        UpdateModeState();
    }

    public override void UpdateContent()
    {
        base.UpdateContent();
        if (!started || model == null) return;
        if (lbLevel != null) lbLevel.text = model.level.ToString();
        if (lbPower != null) lbPower.text = model.power.ToString();
    }

    public void SetActionMode(ActionMode mode)
    {
        mMode = mode;
        // Leaving Select mode drops the check, so the list forgets the selection too.
        if (mMode != ActionMode.Select) isCheck = false;
        UpdateModeState();
    }

    void UpdateModeState()
    {
        if (toggleCheck != null)
        {
            toggleCheck.gameObject.SetActive(mMode == ActionMode.Select && !mInTeam);
        }
        if (goInTeam != null)
        {
            goInTeam.SetActive(mInTeam);
        }
    }

    void OnToggleChange()
    {
        isCheck = toggleCheck.value;
        // The toggle is turned back when the check was refused (team member).
        if (toggleCheck.value != mCheck) toggleCheck.value = mCheck;
    }

    /// <summary>
    /// In Select mode a tap anywhere on the row flips the check.
    /// </summary>
    void OnRowClick(GameObject go)
    {
        if (mMode == ActionMode.Select)
        {
            isCheck = !mCheck;
        }
    }
}
