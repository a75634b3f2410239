/*
 * Popup that shows one Building's name, level, description and picture, followed by either its
 * resource production or its property list. Awake caches the child widgets, and Start fills them
 * once from building, so building must be assigned before Start runs. Farms also start a
 * once-per-second timer for food refill times, and resource buildings start a timer that refreshes
 * the produced amount. Buildings other than the home that are in the normal state get a remove
 * button, which closes this popup and opens CityUIPanel.showBuildingRemove.
 */
using UnityEngine;
public class BuildingDetail : CityView
{
    public Building building;
    Transform container;
    UILabel lbName;
    UILabel lbLevel;
    UILabel lbDesc;
    UIGrid grid;
    UI2DSprite pic;

    UILabel lbProducted;
    UILabel lbProduct;
    GameObject Sptime;
    UILabel lbTime1;
    UILabel lbTime2;
    void Awake()
    {
        container = Find("Container");

        lbName = FindLabel("name_label", container);
        // The level label is a child of the name label, so moving the name label below also moves
        // the level.
        lbLevel = FindLabel("name_number", lbName.transform);
        lbDesc = FindLabel("shuoming/shuoming_label", container);
        grid = Find<UIGrid>("Grid", container);
        pic = Find<UI2DSprite>("shuoming/SpriteContainer/2DSprite", container);

        lbProducted = FindLabel("Label_2", container);
        lbProduct = FindLabel("Label_2_1", container);

        Sptime = Find("Container/LbTime").gameObject;
        lbTime1 = Find<UILabel>("Label1/time",Sptime.transform);
        lbTime2 = Find<UILabel>("Label2/time",Sptime.transform);
        Sptime.SetActive(false);
        EventDelegate.Add(Find<UIButton>("btnClose", container).onClick, btnClickHandle);

    }

    void btnClickHandle()
    {
        Close(View.AnimatorType.Move, Vector3.down);
    }
    void Start()
    {
        showInfo();
    }
    private void showInfo()
    {
        if (building == null) return;
        lbName.text = building.name;
        // The name label shifts right as the name gets longer: x is 0 for up to two characters, 15
        // for three and 20 for more, with y fixed at 223.
        if (building.name.Length <= 2)
        {
            lbName.transform.localPosition = new Vector3(0, 223, 0);
        }
        else if (building.name.Length == 3)
        {
            lbName.transform.localPosition = new Vector3(15, 223, 0);
        }
        else
            lbName.transform.localPosition = new Vector3(20, 223, 0);
        lbLevel.text = string.Format("Lv.{0}",building.level);
        lbDesc.text = building.desc;

        // While isBuilding is true, the sprite is looked up by target instead of by type.
        if (building.isBuilding())
        {
            pic.sprite2D = global::BuildingSpriteCache.LoadSprite((int)building.target, building.pic);
        }
        else
            pic.sprite2D = global::BuildingSpriteCache.LoadSprite((int)building.type, building.pic);
        // Sizes the picture to its parent widget's local size.
        Util.MakeUITextureSizeFixed(pic, pic.transform.parent.GetComponent<UIWidget>().localSize);
        BuildingProperty property = building.property;
        // The "label" child is the template cloned for each property row, and each clone is
        // activated explicitly.
        GameObject item = Find("label", container).gameObject;
        GameObject go;
        Transform tran;
        var resType = building.resourceType();
        if (building.type == BuildTypes.FARM)
        {
            Sptime.SetActive(true);
            // RefrushTime first runs after one second, then repeats every second until it cancels
            // itself when food is full.
            InvokeRepeating("RefrushTime",1,1);
        }
        else
        {
            Sptime.SetActive(false);
        }
        // A resourceType above zero selects the production view: 1 means gold and any other
        // positive value means wood. Otherwise the property rows are built.
        if (resType > 0)
        {
            //1:金币田 2:木材田
            if (resType == 1)
            {
                lbProducted.text = "金币产量";
                lbProduct.text = "金币生产量:";
            }
            else
            {
                lbProducted.text = "木材产量";
                lbProduct.text = "木材生产量:";
            }
            FindLabel("speed", lbProduct.transform).text = string.Format("{0}/小时",building.productSpeed);
            // Shows produced against the maximum, starting immediately and repeating every second.
            InvokeRepeating("UpdateProducted", 0, 1);
            lbProduct.gameObject.SetActive(true);
            lbProducted.gameObject.SetActive(true);
        }
        else
        {
            foreach (var kv in property.list)
            {
                go = NGUITools.AddChild(grid.gameObject, item);
                tran = go.transform;
                tran.GetComponent<UILabel>().text = BuildingProperty.PropertyNames[kv.Key];
                FindLabel("Label", tran).text = BuildingProperty.FormatPropertyValue(kv.Key, kv.Value);
                go.SetActive(true);
            }
            grid.gameObject.SetActive(true);
        }
        var btn = transform.FindChild("Container/RemoveButton");
        if(building.type != BuildTypes.HOME && building.state == Building.State.Normal){
            btn.gameObject.SetActive(true);
            var btnRemove = btn.GetComponent<UIButton>();
            EventDelegate.Add(btnRemove.onClick, () =>
                {
                    Close(View.AnimatorType.None, null, true);
                    CityUIPanel.instance.showBuildingRemove();
                }
            );
        }else{
            btn.gameObject.SetActive(false);
        }
    }
    void RefrushTime(){
        Player player = Player.instance();
        if (player.isFoodFull())
        {
            // When food is full, both labels show a fixed text and the timer stops.
            lbTime1.text = "无";
            lbTime2.text ="无";
            CancelInvoke("RefrushTime");
        }
        else
        {
            lbTime1.text = Util.ClearTimeSpanToStr(player.reFoodRestTime);
            lbTime2.text = Util.ClearTimeSpanToStr(player.foodFullRemainTime);
        }
    }
    private void UpdateProducted()
    {
        UILabel lbNumber = FindLabel("Sprite/Label2", lbProducted.transform);
        lbNumber.text = string.Format("{0} / {1}",building.producted, building.productMax);
    }
}
