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
