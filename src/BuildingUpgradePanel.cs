/*
 * Upgrade dialog for a Building. It shows the current and next level, the description, the upgrade
 * time and the gold and wood cost, plus one row per property comparing the current value with the
 * next level's. Start runs Init to wire the buttons, widgetTk to grow the container to fit the row
 * count, and MessageShow to fill it, so building must be set before Start. The three buttons share
 * btnClickHandle, which closes the dialog or starts a normal or fast upgrade through CityUIPanel,
 * closing the dialog first in each case.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class BuildingUpgradePanel : CityView
{
    public Building building;
    public GameObject itembuildUp;
    private bool mInited = false;
    private void Start()
    {
        Init();
        widgetTk();
        MessageShow();
    }
    protected override void Awake()
    {
        base.Awake();
        // Row prefab, loaded once per instance and cloned for each property in MessageShow.
        itembuildUp = Resources.Load("prefab2/main/item_buildUp") as GameObject;
    }

    private void Init()
    {
        if (mInited) return;
        EventDelegate.Add(Find<UIButton>("bg/close").onClick, new EventDelegate.Callback(btnClickHandle));
        EventDelegate.Add(Find<UIButton>("need/Button").onClick, new EventDelegate.Callback(btnClickHandle));
        EventDelegate.Add(Find<UIButton>("need/fastBtn").onClick, new EventDelegate.Callback(btnClickHandle));

        mInited = true;
    }

    private void widgetTk()
    {
        //建筑升级和建造
        if (building != null)
        {
            Vector3 widgetPos = Find("widget").transform.localPosition;
            // The base layout fits one row; each extra row adds 50 to the widget height and raises
            // it by 20. For example, 3 properties give 100 more height and 40 more y.
            if (building.property.list.Count > 0)
            {
                int count = building.property.list.Count;
                this.Find<UIWidget>("widget").height += 50 * (count - 1);
                widgetPos.y += 20 * (count - 1);
                Find("widget").transform.localPosition = widgetPos;
            }
        }
    }

    private void MessageShow()
    {
        if (building != null)
        {
            UILabel lbName = Find<UILabel>("bg/name_label");
            lbName.text = building.name;


            Find<UILabel>("bg/name_label/name_number1").text = string.Format("Lv.{0}", building.level);
            Find<UILabel>("bg/name_label/name_number2").text = string.Format("Lv.{0}", building.level + 1);


            Find<UILabel>("shuoming/shuoming_label").text = building.desc;
            Find<UILabel>("shuoming/time_label").text = Util.TimeSpanToStr(building.upgrade_time);

            Find<UILabel>("need/need1/Label").text = building.upgradeGold.ToString();
            Find<UILabel>("need/need2/Label").text = building.upgradeWood.ToString();
            // The name label moves right as the name gets longer: x is -45 for up to two
            // characters, -35 for three and -20 for more.
            if (building.name.Length <= 2)
            {
                lbName.transform.localPosition = new Vector3(-45, -15, 0);
            }
            else if (building.name.Length == 3)
            {
                lbName.transform.localPosition = new Vector3(-35, -15, 0);
            }
            else
                lbName.transform.localPosition = new Vector3(-20, -15, 0);
            var btn = Find<UI2DSprite>("shuoming/2D Sprite");
            btn.sprite2D = global::BuildingSpriteCache.LoadSprite((int)building.type, building.pic);
            btn.MakePixelPerfect();
            if (btn.width > 200)
            {
                float f = 180f / btn.width;
                btn.transform.localScale = new Vector3(f,f,1);
            }
            btn.enabled = true;

            int count = building.property.list.Count;
            int num = 1;
            // Rows are named 1 to count so the loop below can find each one by position with
            // FindChild.
            for (int i = 0; i < count; i++)
            {
                GameObject go = NGUITools.AddChild(Find("widget").gameObject, itembuildUp);
                go.name = num.ToString();
                num++;
            }
            Transform btnUpgrade = cacheTran.FindChild("widget");
            Dictionary<string, float> nextData = building.next_property.list;
            int flag = 1;
            Transform tran = null;
            // flag advances in step with the dictionary's enumeration order, pairing the Nth
            // property with row N; if a row is missing, that property is skipped but flag still
            // advances.
            foreach (var kv in building.property.list)
            {
                tran = btnUpgrade.FindChild(flag.ToString());
                flag++;
                if (tran == null) continue;
                Util.Find<UILabel>(tran, "Label_1").text = BuildingProperty.PropertyNames[kv.Key];
                Util.Find<UILabel>(tran, "Sprite/Label1").text = BuildingProperty.FormatPropertyValue(kv.Key, kv.Value);
                // A property missing from next_property shows "?" as its next-level value.
                if (nextData.ContainsKey(kv.Key))
                {
                    Util.Find<UILabel>(tran, "Sprite/Label2").text = BuildingProperty.FormatPropertyValue(kv.Key, (nextData[kv.Key]));
                }
                else
                {
                    Util.Find<UILabel>(tran, "Sprite/Label2").text = "?";
                }
            }
        }
    }

    public void doUpgrade()
    {
        Close(View.AnimatorType.Move, Vector3.down);
        try
        {
            CityUIPanel.instance.doBuildingUpgrade();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Closes the dialog first, then returns the result of CityUIPanel.doFastUpgrade;
    /// btnClickHandle ignores the returned value.
    /// </summary>
    public FastUpgrade FastFinish(Building build)
    {
        Close(View.AnimatorType.Move, Vector3.down);
        return CityUIPanel.instance.doFastUpgrade();
    }

    private void btnClickHandle()
    {
        UIButton btn = UIButton.current;
        // Dispatches on GameObject names: "close", "Button" and "fastBtn" are the three buttons
        // wired in Init.
        switch (btn.name)
        {
            case "close":
                Close(View.AnimatorType.Move, Vector3.down);
                break;
            case "Button":
                doUpgrade();
                break;
            case "fastBtn":
                FastFinish(building);
                break;
            default:
                break;
        }
    }
}
