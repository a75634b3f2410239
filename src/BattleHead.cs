/*
 * Keeps a general's portrait panel in step with its assigned army. Assigning a different army sets
 * a refresh flag, and the next LateUpdate loads the portrait texture and frame sprite. Every
 * LateUpdate then sets the health and skill-gauge bars, shows a mask while the army is dead, and
 * shows the skill indicator only when skill control is enabled and the army can cast and is alive.
 */
using UnityEngine;

public class BattleHead : MonoBehaviour
{

    private BattleArmy _army = null;
    private bool updateNow = false;



    private UIProgressBar bloodBar;

    private UIProgressBar skillBar;


    private GameObject goMask;
    private GameObject goSkill;
    public bool skillCtrlEnabled = true;

    public BattleArmy army
    {
        get { return _army; }
        set
        {
            // Re-assigning the same army does not trigger a reload.
            if (_army != value)
            {
                _army = value;
                updateNow = true;
            }
        }
    }

    void Start()
    {
        bloodBar = transform.FindChild("progressBar/bloodBar").GetComponent<UIProgressBar>();
        skillBar = transform.FindChild("progressBar/skillBar").GetComponent<UIProgressBar>();

        goMask = transform.FindChild("mask").gameObject;
        goSkill = transform.FindChild("skill").gameObject;
    }

    private void UpdateHead()
    {
        updateNow = false;

        // Without a general model, the portrait and frame stay as they were; the flag is already
        // cleared, so this is not retried.
        if (army.generalModel == null)
            return;

        GeneralTextureManager.getTexture(army.generalModel, "small", delegate(Texture2D tex) {

            // Guards against the callback arriving after this object is destroyed, which Unity's
            // null comparison on this detects.
            if (this == null || tex == null)
                return;

            transform.FindChild("head_sprite").GetComponent<UITexture>().mainTexture = tex;
        });

        UISprite frame = transform.FindChild("head_frame").GetComponent<UISprite>();
        frame.spriteName = _army.generalModel.border;

    }

    void LateUpdate()
    {
        if (updateNow)
        {
            UpdateHead();
        }

        if (_army != null)
        {
            bloodBar.value = (float)_army.curHp / (float)_army.maxHp;
            setEnable(_army.isAlive);
            // Gauge as a fraction of the skill's cost; e.g. 30 against a cost of 60 fills half the
            // bar.
            skillBar.value = _army.playerSkillGuage / (float)_army.battleSkill.cost;
        }

        if (skillCtrlEnabled && _army != null && _army.canCastskill() && _army.isAlive)
        {
            setSkill(true);
        }
        else
        {
            setSkill(false);
        }
    }

    private void setSkill(bool isActive)
    {
        goSkill.SetActive(isActive);
    }

    void setEnable(bool isEnabled)
    {
        goMask.SetActive(!isEnabled);
    }
}
