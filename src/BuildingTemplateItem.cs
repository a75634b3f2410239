/*
 * Fills one build-list row from its buildingTemplate in Start: name, description, gold and wood
 * costs, and icon. The template must be assigned before Start, and a null template leaves the row
 * unfilled.
 */
using UnityEngine;
public class BuildingTemplateItem : View {
	public BuildingTemplate buildingTemplate;
	private void Start () {
		Show();
	}
    private void Show()
    {
        if(buildingTemplate==null) return;
        UILabel lbName = Find<UILabel>("name_label");
        // Kept templates carry a real level, which is appended to the name, for example "(Lv.4)".
        if(buildingTemplate.isKeep)
        {
            lbName.text = buildingTemplate.name+string.Format("(Lv.{0})",buildingTemplate.level);
        }
        else
            lbName.text = buildingTemplate.name;

        Find<UILabel>("name_label/name_shuoming").text = buildingTemplate.desc;
        Find<UILabel>("need1_sprite/need1_number").text = buildingTemplate.gold.ToString();
        Find<UILabel>("need2_sprite/need2_number").text = buildingTemplate.wood.ToString();
        var iconSp = Find<UI2DSprite>("kuang/Sprite");
        // A pic of 0 is treated as picture 1.
        iconSp.sprite2D = global::BuildingSpriteCache.LoadSprite((int)buildingTemplate.type, buildingTemplate.pic == 0? 1: buildingTemplate.pic);
        iconSp.MakePixelPerfect();
        // Icons wider than 135 are scaled uniformly to 135 wide; for example, a width of 270 gives
        // f = 0.5.
        if (iconSp.width > 135)
        {
            float f = 135f / iconSp.width;
            iconSp.transform.localScale = new Vector3(f, f, 1);
        }
        iconSp.enabled = true;
    }
}
