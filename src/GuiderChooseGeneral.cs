/*
 * Offers three generals for the player to pick one. Awake requests info for gids 1020, 1021 and
 * 1019. On reply, each model fills slots kuang1 to kuang3 in reply order. A click on a slot fills
 * the attribute panel, large texture and highlight, and binds the confirm button to that model.
 * Confirm stores the model in chooseModel, closes the view and sets hasChoose, both public for
 * outside code to read.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuiderChooseGeneral : View
{
    List<GeneralModel> model = new List<GeneralModel>();
    /// <summary>
    /// Slot objects in the order SetGeneral ran, so index 0 is kuang1.
    /// </summary>
    List<GameObject> objs = new List<GameObject>();
    /// <summary>
    /// Set by the first ShowShuxing, so ShowPanel auto-selects only when nothing is selected yet.
    /// </summary>
    bool showBool;
    /// <summary>
    /// Model now on display; clicking the same slot again is ignored through it.
    /// </summary>
    GeneralModel thisModel;
    public GeneralModel chooseModel;
    public bool hasChoose = false;
    void Start()
    {
    }

    protected override void Awake()
    {
        base.Awake();
        ReceiveNetMessage();
    }

    void ReceiveNetMessage()
    {
        string path = "player.generalHandler.ginfo";
        SimpleJson.JsonObject data = new SimpleJson.JsonObject();
        data.Add("gid", "1020,1021,1019");
        NetworkManager.request(path, data, cb =>
        {
            // Models are appended in reply order, so slot numbering follows the server's list
            // rather than the order of the gid string.
            if (cb.isOk() && this != null)
            {
                cb.getData<List<object>>().ForEach(d => model.Add(new GeneralModel((SimpleJson.JsonObject)d)));
                ShowPanel();
            }
        });
    }

    void ShowPanel()
    {
        for (int i = 0; i < model.Count; i++)
        {
            // Slot names are 1-based, so model 0 goes to kuang1.
            SetGeneral(model[i], i + 1);
        }
        if (!showBool)
        {
            // Integer Random.Range excludes its maximum, so this picks objs[0] or objs[1] (kuang1
            // or kuang2). It needs at least two models.
            GameObject o = objs[Random.Range(0, 2)];
            ShowShuxing(o);
        }


    }

    void SetGeneral(GeneralModel m, int i)
    {
        this.Find<UISprite>("Container/bg/kuang" + i).spriteName = m.border;
        this.Find<UILabel>("Container/bg/kuang" + i + "/name").text = m.name;
        GameObject go = Find("Container/bg/kuang" + i).gameObject;
        objs.Add(go);
        // The callback captures the parameter i, so each late texture lands in its own slot.
        GeneralTextureManager.getTexture(m, "small", tex =>
        {
            if (this == null || tex == null)
            {
                return;
            }

            this.Find<UITexture>("Container/bg/kuang" + i + "/Texture").mainTexture = tex;

        });
        // The model rides on the slot's listener so ShowShuxing can read it back from the clicked
        // object.
        UIEventListener.Get(go).parameter = m;
        UIEventListener.Get(go).onClick += ShowShuxing;

    }

    void ShowShuxing(GameObject s)
    {
        GeneralModel thisM = UIEventListener.Get(s).parameter as GeneralModel;
        // Reference comparison: a repeat click on the shown general skips the relabel, texture
        // load and rebinding.
        if (thisModel == thisM)
        {
            return;
        }
        this.Find<UILabel>("Container/bg/shuxing/atk/number").text = thisM.wuli.ToString();
        this.Find<UILabel>("Container/bg/shuxing/hp/number").text = thisM.tipo.ToString();
        this.Find<UILabel>("Container/bg/shuxing/mp/number").text = thisM.zhili.ToString();
        this.Find<UILabel>("Container/bg/shuxing/skill/number").text = thisM.skill.name;
        this.Find<UISprite>("Container/bg/shuxing/leixing").spriteName = thisM.armySpriteName;
        this.Find<UILabel>("Container/bg/shuxing/leixing/name").text = thisM.armyChineseName;
        // An army type outside these three cases leaves the previous text. Likewise the gid switch
        // below only covers the three requested gids.
        switch (thisM.armyType)
        {
            case ArmyTypes.ARCHER:
                this.Find<UILabel>("Container/bg/shuxing/leixing/Label").text = "远程攻击, 克制枪兵";
                break;
            case ArmyTypes.CAVALRY:
                this.Find<UILabel>("Container/bg/shuxing/leixing/Label").text = "擅长速度, 克制弓兵";
                break;
            case ArmyTypes.PIKE:
                this.Find<UILabel>("Container/bg/shuxing/leixing/Label").text = "擅长防御, 克制骑兵";
                break;
        }
        switch (thisM.gid)
        {
            case 1020:
                this.Find<UILabel>("Container/bg/shuxing/desc/Label").text = "可千里奔袭, 斩敌于马下. 其技能可以对全屏所有敌人造成伤害. ";
                break;
            case 1021:
                this.Find<UILabel>("Container/bg/shuxing/desc/Label").text = "有一夫当关万夫莫开之勇. 其技能可以对全屏所有敌人造成伤害. ";
                break;
            case 1019:
                this.Find<UILabel>("Container/bg/shuxing/desc/Label").text = "其技能可以治疗我军单位, 十分稀有哦";
                break;

        }

        GeneralTextureManager.getTexture(thisM, "png", tex =>
        {
            if (this == null || tex == null)
            {
                return;
            }

            this.Find<UITexture>("Container/bg/bg_1/choose_tex").mainTexture = tex;

        });

        // The highlight is chosen by the clicked object's name, which must be kuang1 to kuang3.
        ShowChoose(s.name);

        showBool = true;
        thisModel = thisM;
        GameObject go = Find("Container/bg/btn").gameObject;
        // The confirm button's parameter is replaced on each selection, so SendTrue reads the
        // latest shown general.
        UIEventListener.Get(go).parameter = thisM;
        UIEventListener.Get(go).onClick += SendTrue;

    }
    /// <summary>
    /// chooseModel is set before Close, and hasChoose only after it.
    /// </summary>
    void SendTrue(GameObject s)
    {
        chooseModel = UIEventListener.Get(s).parameter as GeneralModel;
        Close(View.AnimatorType.None, null, true, 0.2f, 0);
        hasChoose = true;
    }
    /// <summary>
    /// Turns on only the named slot's xuanzhong marker and turns off the other two. Any other name
    /// changes nothing.
    /// </summary>
    void ShowChoose(string OnName)
    {
        switch (OnName)
        {
            case "kuang1":
                Find("Container/bg/kuang1/xuanzhong").gameObject.SetActive(true);
                Find("Container/bg/kuang2/xuanzhong").gameObject.SetActive(false);
                Find("Container/bg/kuang3/xuanzhong").gameObject.SetActive(false);
                break;
            case "kuang2":
                Find("Container/bg/kuang1/xuanzhong").gameObject.SetActive(false);
                Find("Container/bg/kuang2/xuanzhong").gameObject.SetActive(true);
                Find("Container/bg/kuang3/xuanzhong").gameObject.SetActive(false);
                break;
            case "kuang3":
                Find("Container/bg/kuang1/xuanzhong").gameObject.SetActive(false);
                Find("Container/bg/kuang2/xuanzhong").gameObject.SetActive(false);
                Find("Container/bg/kuang3/xuanzhong").gameObject.SetActive(true);
                break;
            default:
                break;
        }
    }
}
