/*
 * Announces an unlocked feature in a panel. Create instantiates the prefab under the application
 * object, attaches it to the current controller, and stores the lock type and ext that Start reads
 * later. Start fills either a grid of building entries or a single icon-and-label block, and the
 * button closes the panel. For BuildingSpace, ext must convert to an int count; for Building it
 * must be a List<BuildTypes>; other types ignore it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnlockPanel : View
{
    #region 控件
    UIWidget wBuildings;
    UIGrid gridBuild;
    UILabel lbTitle;
    UIButton btn;

    #endregion

    #region 成员
    /// <summary>
    /// Set in Awake to the most recently awakened panel.
    /// </summary>
    public static UnlockPanel instance;
    Player.LockType type;
    object ext;

    /// <summary>
    /// The template row is the first child of the buildings widget; each entry is cloned from it.
    /// </summary>
    private GameObject buildPrefab
    {
        get
        {
            if (wBuildings != null)
                return wBuildings.transform.GetChild(0).gameObject;
            return null;
        }
    }
    #endregion
    void Start()
    {
        lbTitle = FindLabel("Container/title", null);

        // Building and BuildingSpace use the grid layout; every other lock type goes to showOther.
        if (type == Player.LockType.Building || type == Player.LockType.BuildingSpace)
        {
            wBuildings = Find<UIWidget>("Container/buildings", null);
            gridBuild = Find<UIGrid>("Grid", wBuildings.transform);
            gridBuild.onReposition = OnGridReposition;
            showBuildings();
        }
        else
        {
            showOther();
        }

        btn = Find<UIButton>("Container/btn", null);
        EventDelegate.Add(btn.onClick, OnBtnClick);
    }

    #region 回调

    private void OnGridReposition()
    {
        Bounds gbounds = NGUIMath.CalculateRelativeWidgetBounds(gridBuild.transform);
    }

    void Awake()
    {
        instance = this;
    }

    public void OnBtnClick()
    {
        Close(View.AnimatorType.Scale);
    }
    #endregion

    #region 私有
    void showOther()
    {
        lbTitle.text = "功能解锁";

        Transform parent = Find("Container/styleCommon", null);
        GameObject cnode = parent.gameObject;
        UILabel label = FindLabel("Label", parent);

        string icoName = string.Empty;

        // Lock types with no case leave icoName empty and the label text as it was.
        switch (type)
        {
            case Player.LockType.TeamLimit:
                icoName = "icon_lock_01";
                label.text = "武将上阵数量增加";
                break;

            case Player.LockType.GeneralMerge:
                icoName = "icon_lock_02";
                label.text = "进阶功能开启,\n可较大提升武将战斗力!";
                break;

            case Player.LockType.Fight_PvP:
                icoName = "icon_lock_04";
                label.text = "决战功能开启";
                break;

            case Player.LockType.Acitvity_Normal:
                icoName = "icon_lock_07";
                label.text = "史实活动开启";
                break;

            case Player.LockType.Activity_Merge_Material:
                icoName = "icon_lock_06";
                label.text = "神将之魂活动开启";
                break;

            case Player.LockType.Activity_Exp:
                icoName = "icon_lock_05";
                label.text = "经验活动开启";
                break;

            case Player.LockType.Activity_Resource:
                icoName = "icon_lock_03";
                label.text = "资源活动开启";
                break;
        }

        UISprite icon = Find<UISprite>("Container/styleCommon/icon", null);

        icon.spriteName = icoName;
        // Resizes the sprite to its atlas size, since icons can differ in size.
        icon.MakePixelPerfect();

        cnode.SetActive(true);
    }

    void showBuildings()
    {
        GameObject go = null;
        Transform tran = null;
        UI2DSprite sprite = null;

        // BuildingSpace adds a single entry with a count label; for example ext 3 shows X3.
        if (type == Player.LockType.BuildingSpace)
        {
            lbTitle.text = "空地解锁";

            //容器ext
            int num = Convert.ToInt32(ext);

            go = NGUITools.AddChild(gridBuild.gameObject, buildPrefab);
            tran = go.transform;
            sprite = Find<UI2DSprite>("sprite", tran);
            sprite.sprite2D = BuildingSpriteCache.LoadSprite(0, 1);
            FindLabel("label", tran).text = string.Format("空地 X{0}", num);
            FindLabel("shuoming", tran).text = "用于建造设施。可通过提升国力来增加空地数量。";

            go.SetActive(true);
        }
        else
        {
            lbTitle.text = "新建筑解锁";

            //容器
            List<BuildTypes> ary = (List<BuildTypes>)ext;

            // One entry per building type; from the second entry on, each one grows the background
            // by 135, so three buildings add 270.
            ary.ForEach(id =>
            {
                go = NGUITools.AddChild(gridBuild.gameObject, buildPrefab);
                tran = go.transform;
                sprite = Find<UI2DSprite>("sprite", tran);
                sprite.sprite2D = BuildingSpriteCache.LoadSprite((int)id, 1);
                FindLabel("label", tran).text = string.Format("{0}", BuildingTemplate.getTemplate(id).name);
                FindLabel("shuoming", tran).text = string.Format("{0}", BuildingTemplate.getTemplate(id).desc);
                go.SetActive(true);
                int childCount = gridBuild.gameObject.transform.childCount;
                if (childCount > 1)
                {
                    Find<UISprite>("Container/bg", null).height += 135;
                }
            });
        }

        // Asks the grid to lay out the entries that were just added.
        gridBuild.repositionNow = true;
        wBuildings.gameObject.SetActive(true);
    }
    #endregion

    #region 静态

    /// <summary>
    /// Awake runs inside AddChild, but Start comes later, so the type and ext set here are in place
    /// when Start reads them.
    /// </summary>
    public static UnlockPanel Create(Player.LockType lockType, object ext = null)
    {
        GameApplication app = GameApplication.instance;
        GameObject prefab = Resources.Load<GameObject>("prefab2/common/UnlockPanel");
        GameObject go = NGUITools.AddChild(app.gameObject, prefab);
        app.CurrentController.AttachObject(go);
        UnlockPanel unpan = go.GetComponent<UnlockPanel>();
        unpan.type = lockType;
        unpan.ext = ext;
        return unpan;

    }

    #endregion
}
