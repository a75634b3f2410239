using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows what a redeemed gift code gave: the pack's name and its items. DuihuanLiBao fills the
/// static LBname and list before Open.
/// </summary>
public class GetLiBao : PopupView
{
    public static string LBname = string.Empty;
    public static List<DropItemModel> list = new List<DropItemModel>();

    protected override void Start()
    {
        base.Start();
        FindLabel("Container/name").text = string.Format("恭喜您获得{0}", LBname);
        PrizeList prizeList = Find<PrizeList>("Container/PrizeList");
        prizeList.list = list != null ? new List<DropItemModel>(list) : new List<DropItemModel>();
        EventDelegate.Add(Find<UIButton>("Container/btnOk").onClick, OnOkClick);
    }

    void OnOkClick()
    {
        Close(AnimatorType.Scale);
    }

    public static GetLiBao Open()
    {
        GameObject prefab = Resources.Load<GameObject>("prefab2/mainActivity/GetLiBao");
        GameObject go = NGUITools.AddChild(GameApplication.instance.gameObject, prefab);
        GetLiBao view = NGUITools.AddMissingComponent<GetLiBao>(go);
        view.Show(AnimatorType.Scale);
        return view;
    }
}
