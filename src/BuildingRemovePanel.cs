/*
 * Confirmation popup for removing a Building. Start fills in the rebuild time, the gold and wood
 * amounts from the type's template, and the building picture, then wires the remove and close
 * buttons. Confirming closes the popup and calls Player.KeepBuild for the building, showing the
 * server's error text if the response is not ok.
 */
using UnityEngine;
public class BuildingRemovePanel : CityView {
    public Building building;
    private void Start()
    {
        BuildingTemplate template = BuildingTemplate.getTemplate(building.type);
        Find<UILabel>("shuoming/time_label").text = Util.TimeSpanToStr(building.rebuild_time);
        Find<UILabel>("need/need1/Label").text = template.gold.ToString();
        Find<UILabel>("need/need2/Label").text = template.wood.ToString();

        var 图片 = Find<UI2DSprite>("shuoming/2D Sprite");
        图片.sprite2D = BuildingSpriteCache.LoadSprite((int)building.type,building.pic);
        图片.MakePixelPerfect();
        // After MakePixelPerfect, pictures wider than 200 are scaled to 180 wide; for example, a
        // width of 240 gives f = 0.75.
        if (图片.width > 200)
        {
            float f = 180f / 图片.width;
            图片.transform.localScale = new Vector3(f,f,1);
        }
        图片.enabled = true;
        UIButton btnRemove = Util.Find<UIButton>(transform, "need/Button");
        EventDelegate.Add(btnRemove.onClick, new EventDelegate.Callback(RemoveBtnClick));
        EventDelegate.Add(Find<UIButton>("bg/close").onClick, () =>
        {
            Close(View.AnimatorType.Move, Vector3.down);
        });
    }

    protected override void Awake()
    {
    }

    public void RemoveBtnClick()
    {
        Close(View.AnimatorType.Move, Vector3.down);
        Player.instance().KeepBuild(building,(PomeloResponse rep) =>
        {
            if(!rep.isOk())
            {
                MessageBox.alert(rep.getErr());
            }
        });
    }


}
