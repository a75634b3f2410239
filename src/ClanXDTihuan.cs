/*
 * A confirmation popup that shows generalFrom and generalTo side by side and records in
 * isOkClicked whether OK closed it. Callers read that flag after the popup closes.
 */
using UnityEngine;
using SimpleJson;

public class ClanXDTihuan : PopupView {
    private UILabel lb1;
    /// <summary>
    /// generalFrom and generalTo must be set before Start, because UpdateContent reads their names.
    /// </summary>
    public GeneralModel generalFrom;
    public GeneralModel generalTo;
    private UIButton btn;

    public bool isOkClicked;

    private void Start()
    {
        base.Start();
        this.lb1 = Util.Find<UILabel>(this.cacheTran, "Container/tip1");
        this.btn = Util.Find<UIButton>(this.cacheTran, "Container/btn");

        this.UpdateContent();

        EventDelegate.Add(this.btn.onClick, this.OnOkClick);
    }

    private void UpdateContent()
    {
        this.lb1.text = string.Format("[000000]您已经将[ab3e3e]{0}[-]分享给该玩家，是否替换？[-]", generalFrom.name);

        Transform node = this.cacheTran.FindChild("Container/shouhuo");
        Util.Find<GeneralHead>(node, "GeneralHeadFrom").general = generalFrom;
        Util.Find<GeneralHead>(node, "GeneralHeadTo").general = generalTo;
        Util.Find<UILabel>(node, "FromName").text = generalFrom.name;
        Util.Find<UILabel>(node, "ToName").text = generalTo.name;
    }

    private void OnOkClick()
    {
        // The flag is set before Close so that a close listener can already read it.
        this.isOkClicked = true;
        this.Close(View.AnimatorType.None, null, true, 0.2f, 0f);
    }
}
