/*
 * Read-only detail panel for one general. CreatPanel fills the level and stats box, the skill box
 * and the header from the given model straight away, then fetches the large texture in the
 * background and hides the spinner when it arrives. The close button is wired in Awake and closes
 * without animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class GeneralXiangxi : View
{
    public static GeneralXiangxi instance;
    //获得的武将数据
    private GeneralModel thismodel;
    //进化按钮
    private GameObject AdvanceBtn;
    //武将进化类
    private GeneralAdvance advance;
    //武将名字
    private UILabel name;
    //evo标志
    private UISprite evoName;

    //武将队列
    private Dictionary<int, GeneralModel> generals = new Dictionary<int, GeneralModel>();
    
    void Start()
    {
     
    }
    void Update()
    {
    }

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        EventDelegate.Add(Find<UIButton>("Container/mainPanel/close_button").onClick, closePanel);
    }

    public void CreatPanel(GeneralModel model, Dictionary<int, GeneralModel> list = null)
    {

        Find("Container/mainPanel/loading").gameObject.SetActive(true);
        // Clear empties the dictionary passed on the previous call, not a copy, and the field then
        // takes the new list, which may be null.
        if (generals != null && generals.Count > 0)
        {
            generals.Clear();
        }
        generals = list;
        Transform info1 = Find("Container/mainPanel/List_Panel/box1");
        // Shows "level / max", e.g. "12 / 40".
        this.Find<UILabel>("levelBg/level", info1).text = string.Format("{0} / {1}", model.level, model.maxLevel);
        this.Find<UILabel>("attr/atk/value", info1).text = model.atk.ToString();
        this.Find<UILabel>("attr/bra/value", info1).text = model.bra.ToString();
        this.Find<UILabel>("attr/hp/value", info1).text = model.hp.ToString();
        this.Find<UILabel>("attr/speed/value", info1).text = model.speed.ToString();
        this.Find<UILabel>("sanwei/wuli/num", info1).text = model.wuli.ToString();
        this.Find<UILabel>("sanwei/zhili/num", info1).text = model.zhili.ToString();
        this.Find<UILabel>("sanwei/tipo/num", info1).text = model.tipo.ToString();
		
        Transform info2 = Find("Container/mainPanel/List_Panel/box2");
        
        name = this.Find<UILabel>("attr/nameBg/name", info2);
        name.text = model.skill.name;
        this.Find<UILabel>("attr/descBg/desc", info2).text = model.skill.desc;
        this.Find<UILabel>("attr/hurt", info2).text = model.skill.effectdescName;
        this.Find<UILabel>("attr/hurt/value", info2).text = model.skill.effectdescValue;
        this.Find<UILabel>("attr/speed/value", info2).text = model.skill.spelldesc;
        this.Find<UILabel>("attr/type/value", info2).text = model.skill.typedesc;
        this.Find<UILabel>("attr/attr/value", info2).text = model.skill.propertydesc;

        Transform trans1 = Find("Container/mainPanel/List_Panel/soloBorder");
        this.Find<UISprite>("army", trans1).spriteName = model.armySpriteName;
        this.Find<UISprite>("country/Sprite", trans1).spriteName = model.countrySpriteName;
        this.Find<UILabel>("name", trans1).text = model.colorNameTwo;
        evoName = this.Find<UISprite>("name/evo", trans1);
        evoName.spriteName = model.starSpriteName;
        // The evo sprite sits after the name, so its x offset depends on name length: 3 characters
        // gives 65, 4 gives 80, and any other length 55.
        if (model.name.Length == 3)
        {
            evoName.transform.localPosition = new Vector3(65f, 1.0f);
        } else if (model.name.Length == 4) {
            evoName.transform.localPosition = new Vector3(80f, 2.0f);
        } else{
            evoName.transform.localPosition = new Vector3(55f, 2.0f);
        }

        evoName.gameObject.SetActive(true);
        //模型数据
        GeneralTextureManager.getTexture(model, "big", (Texture2D text) =>
        {
           
            // Unity's null check drops a texture that arrives after the panel is destroyed; a null
            // texture leaves the spinner showing.
            if (this == null || text == null)
            {
                return;
            }
            
            Find<UITexture>("bg/pic", trans1).mainTexture = text;
            Find("Container/mainPanel/loading").gameObject.SetActive(false);

        });

    }

    void closePanel()
    {
        Close(AnimatorType.None);
    }
    
}
