/*
 * Shows a popup that compares the player's team with an enemy team. The two lists and the enemy
 * name come from the intent extras when there is an intent, otherwise from the public fields. If
 * either list is null or empty, Start stops early and nothing is filled or wired, not even the
 * close button. The header shows each side's name and the small texture of its first general. Each
 * general then fills the slot "mineN" or "enemyN" under the Team child that Awake found. Textures
 * arrive through callbacks, so pictures can appear after Start has returned.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeamCompare : PopupView
{
    public List<GeneralModel> myList;
    public List<GeneralModel> enemyList;
    public string enemyName;
    private Transform team;
    void Start()
    {
        if (intent != null)
        {
            this.myList = intent.getExtra<List<GeneralModel>>("team");
            this.enemyList = intent.getExtra<List<GeneralModel>>("enemies");
            this.enemyName = intent.getExtra<string>("enemy_name");
        }

        // Later lines index both lists at 0, which this check makes possible.
        if (this.myList == null || this.myList.Count == 0 || this.enemyList == null || this.enemyList.Count == 0) {
            return;
        }

        this.Find<UILabel>("Container/title/Sprite/mine/name").text = Player.instance().name;
        GeneralTextureManager.getTexture(this.myList[0], "small", delegate (Texture2D cb) {
            this.Find<UITexture>("Container/title/Sprite/mine/Texture").mainTexture = cb;
        });
        this.Find<UILabel>("Container/title/Sprite/enemy/name").text = this.enemyName;
        GeneralTextureManager.getTexture(this.enemyList[0], "small", delegate (Texture2D cb) {
            this.Find<UITexture>("Container/title/Sprite/enemy/Texture").mainTexture = cb;
        });

        EventDelegate.Add(this.Find<UIButton>("Container/title/btnClose").onClick, delegate
        {
            this.Hide();
        });
        this.ShowMyTips();
        this.ShowOtherTips();
    }

    protected override void Awake()
    {
        this.team = this.Find("Container/title/Team");
    }

    private void ShowMyTips()
    {
        int num = 0;
        foreach (GeneralModel current in this.myList)
        {
            // The slot comes from the position in the list, so the third general fills "mine2".
            // That child must exist under Team, because Find's result is used directly.
            string name = string.Format("mine{0}", num);
            GameObject gameObject = this.Find(name, this.team).gameObject;
            gameObject.SetActive(true);
            this.ShowItem(gameObject, current, true);
            num++;
        }
    }

    private void ShowOtherTips()
    {
        int num = 0;
        foreach (GeneralModel current in this.enemyList)
        {
            string name = string.Format("enemy{0}", num);
            GameObject gameObject = this.Find(name, this.team).gameObject;
            gameObject.SetActive(true);
            this.ShowOtherItem(gameObject, current, false);
            num++;
        }
    }

    private void ShowItem(GameObject a, GeneralModel model, bool campbool)
    {
        this.Find<UISprite>("border", a.transform).spriteName = model.border;
        this.Find<UILabel>("name", a.transform).text = model.colorName;
        this.Find<UILabel>("power", a.transform).text = model.power.ToString();
        this.Find<UISprite>("type", a.transform).spriteName = model.armySpriteName;
        // Going through double and back to int gives the same integer as casting model.rate to int
        // directly.
        double rate = (int)model.rate;
        // The rate's number picks the sprite name, for example R (2) gives "outbox_head_+2";
        // N (0) leaves the kind badge as the prefab has it.
        int num = (int)rate;
        bool flag = num != 0;
        if (flag)
        {
            this.Find<UISprite>("kind", a.transform).spriteName = string.Format("outbox_head_+{0}", num);
            this.Find("kind", a.transform).gameObject.SetActive(true);
        }
        this.Find<UILabel>("level", a.transform).text = string.Format("Lv.{0}", model.level.ToString());
        this.Find("level", a.transform).gameObject.SetActive(true);
        // The callback captures the slot object and looks up its "pic" texture only when the
        // texture arrives.
        GeneralTextureManager.getTexture(model, "small", delegate (Texture2D cb) {
            this.Find<UITexture>("pic", a.transform).mainTexture = cb;
        });
    }

    private void ShowOtherItem(GameObject a, GeneralModel model, bool campbool)
    {
        this.Find<UISprite>("border", a.transform).spriteName = model.border;
        this.Find<UILabel>("name", a.transform).text = model.colorName;
        this.Find<UILabel>("power", a.transform).text = model.power.ToString();
        this.Find<UISprite>("type", a.transform).spriteName = model.armySpriteName;
        double rate = (int)model.rate;
        int num = (int)rate;
        bool flag = num != 0;
        if (flag)
        {
            this.Find<UISprite>("kind", a.transform).spriteName = string.Format("outbox_head_+{0}", num);
            this.Find("kind", a.transform).gameObject.SetActive(true);
        }
        this.Find<UILabel>("level", a.transform).text = string.Format("Lv.{0}", model.level.ToString());
        this.Find("level", a.transform).gameObject.SetActive(true);
        GeneralTextureManager.getTexture(model, "small", delegate (Texture2D cb) {
            this.Find<UITexture>("pic", a.transform).mainTexture = cb;
        });
    }
}
