/*
 * Shows the player's resources, level, name, VIP level and avatar in a top bar, and animates an
 * experience bar. Init caches child widgets once and subscribes to Player.onChange; Start,
 * refreshContent and OnPlayerChange all call it, so whichever runs first does the lookup.
 * Experience targets pass through expQueue: showExp queues values, playExpTween tweens toward the
 * queue head, and OnProgressTweenFinished dequeues it and starts the next. Clicks on the face, VIP
 * label and gem open a personal panel, a VIP description fetched from the server, or the shop.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;

public class TopUserInfo : View
{
    /// <summary>
    /// Pending bar targets; an entry of 1 stands for a full bar that is reset to zero once reached,
    /// before the tween toward the next value.
    /// </summary>
    private Queue<float> expQueue = new Queue<float>();
    private Player player;
    /// <summary>
    /// Guards Init so the widget lookup and the onChange subscription happen only once.
    /// </summary>
    private bool mInited = false;

    #region 属性

    private Transform tranFace;
    private UILabel lbFood;
    private UILabel lbGem;
    private UILabel lbLijin;
    private UILabel lbGold;
    private UILabel lbLevel;
    private UILabel lbName;
    private UILabel lbPower;
    private UILabel lbWood;
    private UILabel vipLabel;
    private UISprite vipLevel;
    private UIProgressBar expProgress;
    private TweenProgress twProgress;
    private VipTequanDesc tequanDesc;

    #endregion

    void Start()
    {
        Init();
        if (player != null)
        {
            refreshContent();
            // Animates only when the bar differs from a positive progress; a progress of zero
            // leaves the bar at the 0 set in Init.
            if (expProgress.value != player.upProgress && player.upProgress > 0)
                showExp(player.upProgress);
            UpdateAvatar();
        }

        UIEventListener.Get(Find("face", null).gameObject).onClick += CreatPersonPanel;
        UIEventListener.Get(Find("vipLabel", null).gameObject).onClick += OpenVipTequanDesc;
        UIEventListener.Get(Find("gem", null).gameObject).onClick += ChangeToShop;
    }

    private void Init()
    {
        if (mInited) return;

        player = Player.instance();
        tranFace = Find("face", null);
        lbFood = FindLabel("food", null);
        lbLijin = FindLabel("lijin", null);
        lbGem = FindLabel("gem", null);
        lbGold = FindLabel("gold", null);
        lbLevel = FindLabel("level", null);
        lbName = FindLabel("name", null);
        lbPower = FindLabel("power", null);
        lbWood = FindLabel("wood", null);
        vipLabel = FindLabel("vipLabel", null);
        vipLevel = Find<UISprite>("vipLevel", null); vipLevel.gameObject.SetActive(false);
        expProgress = Find<UIProgressBar>("exp", null);
        // The bar starts empty, so the first showExp tweens up from zero.
        expProgress.value = 0;
        twProgress = Find<TweenProgress>("exp", null);
        // Tween completion drives the queue; without this hook only the first queued value would
        // ever play.
        EventDelegate.Add(twProgress.onFinished, OnProgressTweenFinished);

        player.onChange += OnPlayerChange;
        mInited = true;
    }

    void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribes only if Init subscribed, so Player stops calling into a destroyed view.
        if (mInited && player != null)
            player.onChange -= OnPlayerChange;
    }

    private void refreshContent()
    {
        Init();
        lbFood.text = string.Format("{0}/{1}", player.food, player.maxFood);
        lbGem.text = player.gem.ToString();
        lbLijin.text = player.gem_blue.ToString();
        lbGold.text = player.gold.ToString();
        lbLevel.text = string.Format("Lv.{0}", player.level);
        lbName.text = player.name.ToString();
        lbPower.text = player.power.ToString();
        lbWood.text = player.wood.ToString();
        // In review mode the VIP label is hidden entirely; otherwise it shows the level, or 0 when
        // the player has none.
        if (player.vip > 0 && !Defines.InReview)
        {
            vipLabel.text = "VIP " + player.vip;
        }
        else if (Defines.InReview)
        {
            vipLabel.gameObject.SetActive(false);
        }
        else
        {
            vipLabel.text = "VIP 0";
        }
    }

    private void showExp(float val)
    {
        // A target not above the bar's current value, or not above the value still at the queue
        // head, means progress wrapped past a level, so 1 is queued first to fill the bar. The &&
        // pair is evaluated before the ||. Example: bar at 0.8 and new value 0.3 queues 1 then
        // 0.3.
        if (expQueue.Count > 0 && expQueue.Peek() >= val || expProgress.value >= val)
            expQueue.Enqueue(1);
        expQueue.Enqueue(val);
        playExpTween();
    }

    private void playExpTween()
    {
        // While a tween runs, its finish callback starts the next value, so nothing is started
        // here in the meantime.
        if (twProgress.enabled) return;

        // Peeks rather than dequeues: the value stays at the head until the tween ends, which lets
        // showExp compare against it.
        float val = expQueue.Peek();
        twProgress.from = expProgress.value;
        twProgress.to = val;
        twProgress.duration = 1;
        twProgress.delay = 0.5f;
        twProgress.Play(true);
    }

    void OnProgressTweenFinished()
    {
        if (expQueue.Count > 0)
        {
            // Example: queue [1, 0.3]; the tween to 1 finishes, 1 is dequeued and the bar drops to
            // 0, then 0 to 0.3 plays.
            float val = expQueue.Dequeue();
            if (val == 1)
                expProgress.value = 0;

            if (expQueue.Count > 0)
                playExpTween();
        }
    }

    private void OnPlayerChange(string type, object value)
    {
        Init();
        if (player == null) return;
        switch (type)
        {
            case "level":
                refreshContent();
                break;

            case "exp":
                // The raw value goes through Convert.ToInt32, so it must be numeric; values above
                // nextLevelExp leave the bar untouched.
                if (Convert.ToInt32(value) > player.nextLevelExp) return;
                showExp(player.upProgress);
                break;

            case "food":
            case "maxFood":
            case "gold":
            case "wood":
            case "gem":
            case "power":
            case "vip":
            case "name":
            case "gem_blue":
                refreshContent();
                break;
            case "avatar":
                UpdateAvatar((string)value);
                break;
        }
    }


    void ChangeToShop(GameObject s)
    {
        // Sets the shop's default tab to 2 before the controller switch, so the shop opens on that
        // tab.
        Shop_Jiuguan.defaultTab = 2;
        GameApplication.instance.SetController(ControllerId.Shop, false, true);
    }

    void OpenVipTequanDesc(GameObject s)
    {
        // The collider stays off during the request so repeated clicks send nothing more; both
        // response branches turn it back on.
        s.GetComponent<BoxCollider>().enabled = false;
        NetworkManager.request("player.shopHandler.purList", new JsonObject { { "pur_flag", "gemIOS" } },
            delegate(PomeloResponse cb)
            {
                if (cb.isOk())
                {
                    s.GetComponent<BoxCollider>().enabled = true;
                    // The view can be destroyed while the request is in flight; Unity's overloaded
                    // == reports a destroyed object as null.
                    if (this == null) return;
                    JsonObject ret = cb.getData<JsonObject>();
                    JsonObject vipData = (JsonObject)ret["vip"];
                    // The description view is created only while tequanDesc is null, meaning never
                    // made or destroyed.
                    if (vipData != null && tequanDesc == null)
                    {
                        tequanDesc = Util.CreateListView<VipTequanDesc>();
                        tequanDesc.displayVipProperty(vipData);
                    }
                }
                else
                {
                    s.GetComponent<BoxCollider>().enabled = true;
                }
            }
        );
    }

    private PersonalData personal;
    void CreatPersonPanel(GameObject s)
    {
        // The prefab is instantiated under the UIRoot once and then reused on later clicks.
        if (personal == null)
        {
            GameObject gopersonal = Resources.Load("prefab2/common/PersonalData") as GameObject;
            GameObject temppersonal = NGUITools.AddChild(NGUITools.FindInParents<UIRoot>(gameObject).gameObject, gopersonal);
            personal = temppersonal.GetComponent<PersonalData>();
        }
        personal.Show(View.AnimatorType.Scale);

    }

    void doUpdateAvatar(Texture2D tex)
    {
        if (tex != null && this.gameObject != null)
        {
            if (this == null || tex == null) return;
            tranFace.GetComponent<UITexture>().mainTexture = tex;
        }
    }

    /// <summary>
    /// lic is not read; the texture comes from the player's main general picture id and is applied
    /// through the doUpdateAvatar callback.
    /// </summary>
    void UpdateAvatar(string lic = "")
    {
        if (player != null && !string.IsNullOrEmpty(player.mainGeneralPicId))
            GeneralTextureManager.getTexture(player.mainGeneralPicId, "small", player.isMainGeneralMaxLevel, doUpdateAvatar);
    }
}
