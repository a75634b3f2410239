/*
 * Fills a general's detail card from a GeneralModel: stat labels, frame sprites tinted by rarity,
 * country and army icons, and a large portrait loaded asynchronously. Assigning general only
 * raises a flag, and LateUpdate rebuilds the card on a later frame, so several assignments in one
 * frame cost one refresh. Awake caches the container transforms and wires the portrait click.
 * Start then fills the card, sets the protect button text, anchors the panel and positions the
 * info block. When space is short, the info block gets a disabled slide tween that portrait clicks
 * play forward and back.
 */
using UnityEngine;

public class GeneralDetailCardScript : MonoBehaviour {
    public bool showBtn = true;
    /// <summary>
    /// The setter compares references, so reassigning the same model after changing its fields does
    /// not schedule a refresh.
    /// </summary>
    public GeneralModel general {
        get {
            return mGeneral;
        }
        set {
            if (mGeneral != value) {
                mGeneral = value;
                isChanged = true;
            }
        }
    }

    private Transform bg;
    private Transform infoContainer;
    private Transform picContainer;
    private Transform btnProtect;
    private GameObject goBtnProtect;
    private GameObject goBtnMix;
    private UITexture sp;
    /// <summary>
    /// True means the next portrait click plays the tweens forward; it flips after every click.
    /// </summary>
    private bool isToggled = true;

    private GeneralModel mGeneral;
    private bool isChanged = false;

    /// <summary>
    /// Written only in the short-panel branch of InitInfoContainerPosition; otherwise it stays 0.
    /// </summary>
    private int infoContentInitY;

    /// <summary>
    /// Reads the panel's final clip region, so Start calls it after anchoring the panel. If the
    /// visible height fits the picture plus the 185-unit bottom area, the info block sits right
    /// under the picture. Otherwise it is raised so that exactly 185 units show. Example: clip
    /// height 600 and picture 500 give 600 &lt; 685, so y = -(600 - 185) = -415.
    /// </summary>
    private void InitInfoContainerPosition() {
        const int bottomHeight = 185;
        int topHeight = picContainer.GetComponent<UIWidget>().height;
        Vector4 clipRegion = transform.FindChild("Panel").GetComponent<UIPanel>().finalClipRegion;

        Vector3 ipos = this.infoContainer.localPosition;

        if (clipRegion.w >= topHeight + bottomHeight) {
            ipos.y = -topHeight;
        } else {
            ipos.y = Mathf.RoundToInt(-(clipRegion.w - bottomHeight));
            infoContentInitY = Mathf.RoundToInt(ipos.y);
            // The tween is created disabled so it does not run on its own; toggleView plays it
            // forward to y -774 and back to the start position.
            TweenPosition tp = infoContainer.gameObject.AddComponent<TweenPosition>();
            tp.from = ipos;
            tp.to = new Vector3(tp.from.x, -774, tp.from.z);
            tp.duration = 0.25f;
            tp.enabled = false;
        }

        this.infoContainer.localPosition = ipos;
    }

    private void SetProtectText(bool isProtected) {
        UILabel lbl = this.btnProtect.FindChild("Label").GetComponent<UILabel>();
        lbl.text = isProtected ? "解除保护" : "保护武将";
    }

    /// <summary>
    /// The label is set from general.isProtected right after protect returns, with no callback
    /// passed, so it shows whatever state the model holds at that moment.
    /// </summary>
    public void ToggleGeneralProtect() {
        if (general != null) {
            general.protect(!general.isProtected, null);
            SetProtectText(general.isProtected);
        }
    }

    private void Start() {
        // btnProtect was resolved in Awake, so its GameObject can be cached here.
        goBtnProtect = btnProtect.gameObject;
        goBtnMix = this.infoContainer.FindChild("btnMix").gameObject;

        // Called directly so the card is filled before the first frame; it also clears isChanged,
        // so LateUpdate does not repeat it.
        RefreshGeneral();
        if (general != null) {
            SetProtectText(general.isProtected);
        }

        transform.FindChild("Panel").GetComponent<UIPanel>()
            .SetAnchor(NGUITools.FindInParents<UIPanel>(gameObject).transform);

        InitInfoContainerPosition();
    }

    /// <summary>
    /// Resolves the transforms that Start, RefreshGeneral and the click handler rely on; all paths
    /// must exist in the prefab.
    /// </summary>
    void Awake() {
        this.infoContainer = transform.FindChild("Panel/Container/infoContainer");
        this.picContainer = transform.FindChild("Panel/Container/picContainer");
        this.btnProtect = this.infoContainer.FindChild("btnProtect");
        UIEventListener.Get(picContainer.FindChild("pic").gameObject).onClick += toggleView;
        sp = picContainer.FindChild("pic").GetComponent<UITexture>();
    }

    /// <summary>
    /// Trace from the start: the first click plays forward, and the one-shot finish callback then
    /// hides the border pieces. The second click shows them first, then plays in reverse. The
    /// borders are therefore hidden only while the info block is slid away.
    /// </summary>
    private void toggleView(GameObject btn) {
        Debug.Log("ToggleView");
        if (!isToggled)
            setBorderActive(true);

        TweenPosition[] tps = this.GetComponentsInChildren<TweenPosition>();
        foreach (TweenPosition tp in tps) {
            tp.Play(isToggled);
        }

        // The third argument makes the callback one-shot, so it does not pile up across clicks;
        // only the first tween's finish is observed.
        if (tps.Length > 0)
            EventDelegate.Add(tps[0].onFinished, OnTweenFinished, true);

        isToggled = !isToggled;
    }

    void OnTweenFinished() {
        Debug.Log("Tween Position finished");
        if (!isToggled)
            setBorderActive(false);
    }

    private void setBorderActive(bool isActive) {
        Transform rate = picContainer.FindChild("rate"),
            cost = picContainer.FindChild("cost"),
            country = infoContainer.FindChild("country"),
            army = infoContainer.FindChild("army");

        NGUITools.SetActive(rate.gameObject, isActive);
        NGUITools.SetActive(cost.gameObject, isActive);
        NGUITools.SetActive(country.gameObject, isActive);
        NGUITools.SetActive(army.gameObject, isActive);
    }

    /// <summary>
    /// With no general, the labels show "0" or empty text and the sprites use the "n" defaults.
    /// Sprite names are built from prefix plus suffix: rate R and country 1 give the frame
    /// "r_leftBottom" and the value "zi_wu". Enum or country values not listed keep their defaults.
    /// </summary>
    private void RefreshGeneral() {
        string level = "0", maxLevel = "0", hp = "0",
               atk = "0",
               bra = "0",
               speed = "0";
        string name = string.Empty, title = string.Empty, skillName = string.Empty, skillDesc = string.Empty;
        string cost = "0";

        string spRate = "_leftTop", spCost = "_rightTop", spCou = "_leftBottom", spArm = "_rightBottom";
        string armySpriteName = "1", rateName = "n", couName = "han";

        if (general != null) {
            Debug.LogError("aaa:" + general.id);
            level = general.level.ToString();
            maxLevel = general.maxLevel.ToString();
            hp = general.hp.ToString();
            atk = general.atk.ToString();

            bra = general.bra.ToString();
            speed = general.speed.ToString();

            name = general.name;
            title = general.title;
            skillName = general.skill.name;
            skillDesc = general.skill.desc;

            cost = general.cost.ToString();

            switch (general.rate) {
                case GeneralRate.N:
                    rateName = "n";
                    break;
                case GeneralRate.R:
                    rateName = "r";
                    break;
                case GeneralRate.SR:
                    rateName = "s";
                    break;
            }

            switch (general.country) {
                case 0:
                    couName = "wei";
                    break;
                case 1:
                    couName = "wu";
                    break;
                case 2:
                    couName = "shu";
                    break;
                case 3:
                    couName = "han";
                    break;
            }

            switch (general.armyType) {
                case ArmyTypes.ARCHER:
                    armySpriteName = "3";
                    break;
                case ArmyTypes.CAVALRY:
                    armySpriteName = "2";
                    break;
                case ArmyTypes.PIKE:
                    armySpriteName = "1";
                    break;
            }

            // The texture arrives through OnSpriteLoaded, possibly after this card is gone.
            GeneralTextureManager.getTexture(general, "big", OnSpriteLoaded);
        }

        spRate = rateName + spRate;
        spCost = rateName + spCost;
        spCou = rateName + spCou;
        spArm = rateName + spArm;

        armySpriteName = "type_" + armySpriteName;
        couName = "zi_" + couName;

        setLabel("lv/level", level);
        setLabel("lv/maxLevel", maxLevel);
        setLabel("bgInfo/atk/value", atk);
        setLabel("bgInfo/hp/value", hp);
        setLabel("bgInfo/bra/value", bra);
        setLabel("bgInfo/speed/value", speed);
        setLabel("name/value", name);
        setLabel("name/title", title);
        setLabel("skillName", skillName);
        setLabel("skillDesc", skillDesc);

        picContainer.FindChild("rate").GetComponent<UISprite>().spriteName = spRate;
        picContainer.FindChild("cost").GetComponent<UISprite>().spriteName = spCost;
        picContainer.FindChild("cost/value").GetComponent<UILabel>().text = cost;

        infoContainer.FindChild("country").GetComponent<UISprite>().spriteName = spCou;
        infoContainer.FindChild("country/value").GetComponent<UISprite>().spriteName = couName;

        infoContainer.FindChild("army").GetComponent<UISprite>().spriteName = spArm;
        infoContainer.FindChild("army/value").GetComponent<UISprite>().spriteName = armySpriteName;

        // Resizes the four frame sprites to their new sprite's native size after their names
        // change.
        UpdateBorderPosition();

        isChanged = false;
    }

    private void UpdateBorderPosition() {
        Transform rate = picContainer.FindChild("rate"),
            cost = picContainer.FindChild("cost"),
            country = infoContainer.FindChild("country"),
            army = infoContainer.FindChild("army");

        rate.GetComponent<UISprite>().MakePixelPerfect();
        cost.GetComponent<UISprite>().MakePixelPerfect();
        country.GetComponent<UISprite>().MakePixelPerfect();
        army.GetComponent<UISprite>().MakePixelPerfect();
    }

    private void OnSpriteLoaded(Texture2D obj) {
        // Unity's overloaded null check catches a card destroyed before the asynchronous load
        // completed.
        if (this == null || obj == null) return;
        if (obj != null) {
            // The previous portrait is destroyed as an asset before the new one replaces it, so
            // repeated refreshes do not keep old textures alive.
            if (sp.mainTexture != null) {
                Texture tex = sp.mainTexture;
                sp.mainTexture = null;
                DestroyImmediate(tex, true);
            }

            sp.mainTexture = obj;
        }
    }

    /// <summary>
    /// Paths are relative to infoContainer; a missing child or label is skipped without error.
    /// </summary>
    private void setLabel(string path, string value) {
        Transform trf = infoContainer.FindChild(path);
        if (trf != null) {
            UILabel lbl = trf.GetComponent<UILabel>();
            if (lbl != null) {
                lbl.text = value;
            }
        }
    }

    /// <summary>
    /// Refreshes after every Update of the frame. Both buttons follow showBtn, but the check
    /// compares only against the protect button's active state.
    /// </summary>
    void LateUpdate() {
        if (isChanged) {
            RefreshGeneral();
        }

        if (this.showBtn != this.goBtnProtect.activeSelf) {
            this.goBtnProtect.SetActive(showBtn);
            this.goBtnMix.SetActive(showBtn);
        }
    }

    /// <summary>
    /// Tries to unload the portrait as a resource first and falls back to Destroy if Unity throws;
    /// each failure is logged.
    /// </summary>
    void OnDestroy() {
        if (sp.mainTexture != null) {
            try {
                Resources.UnloadAsset(sp.mainTexture);
            } catch (UnityException ex) {
                Debug.LogException(ex);

                try {
                    Destroy(sp.mainTexture);
                } catch (UnityException ex2) {
                    Debug.LogException(ex2);
                }
            }
        }
    }
}
