/*
 * Drives an NGUI title widget for a battle army, made of a progress bar for remaining health and a
 * "Container" child that holds a type-icon sprite, a name label and health-bar sprites. Start
 * caches the UIProgressBar on the same object, so setBlood does nothing before Start has run. Each
 * setter looks its children up by path on every call and throws if "Container" or the named child
 * is missing. ArmyChanged derives the icon, bar colour and label from the assigned army and writes
 * them into those children.
 */
using UnityEngine;

public class ArmyTitle : MonoBehaviour
{
    private BattleArmy _army = null;
    private bool updateNow = false;


    private UIProgressBar bloodProgress = null;


    public BattleArmy army
    {
        get { return _army; }
        set
        {
            // Assigning only stores the reference; the widget is redrawn by ArmyChanged or the
            // public setters, not here.
            if (_army != value)
            {
                _army = value;
            }
        }
    }

    void Start()
    {
        bloodProgress = GetComponent<UIProgressBar>();
    }

    /// <summary>
    /// 兵种改变
    /// </summary>
    private void ArmyChanged()
    {
        updateNow = false;
        string name = string.Empty;
        string bgSprite = string.Empty;
        // With no army assigned, nothing is changed and the widget keeps its old content.
        if (_army != null)
        {
            // An army type outside these three cases leaves bgSprite empty, which clears the icon
            // sprite name.
            switch (_army.armyType)
            {
                case BattleArmy.ArmyType.Army_Type_Horse:
                    bgSprite = "icon_fight_arms_03";
                    break;
                case BattleArmy.ArmyType.Army_Type_Spear:
                    bgSprite = "icon_fight_arms_01";
                    break;
                case BattleArmy.ArmyType.Army_Type_Bow:
                    bgSprite = "icon_fight_arms_02";
                    break;
            }

            Color bloodColor;
            if (_army.side == BattleObject.ObjectSide.Object_Side_Self)
            {
                // The own side gets a green of RGB (98, 232, 0) out of 255; every other side gets
                // red.
                bloodColor = new Color(98f / 255f, 232f / 255f, 0);
            }
            else
            {
                bloodColor = Color.red;
            }

            // A general's name takes precedence; otherwise a fixed label per army type is used,
            // and an unmatched type gives an empty name.
            if (_army.generalModel != null)
            {
                name = _army.generalModel.name;
            }
            else
            {
                switch (_army.armyType)
                {
                    case BattleArmy.ArmyType.Army_Type_Horse:
                        name = "骑兵";
                        break;
                    case BattleArmy.ArmyType.Army_Type_Spear:
                        name = "枪兵";
                        break;
                    case BattleArmy.ArmyType.Army_Type_Bow:
                        name = "弓兵";
                        break;
                }
            }

            Transform container = transform.FindChild("Container");
            container.FindChild("bg").GetComponent<UISprite>().spriteName = bgSprite;
            container.FindChild("blood").GetComponent<UISprite>().color = bloodColor;
            setName(name);
        }
    }


    public void setName(string name)
    {
        Transform container = transform.FindChild("Container");
        container.FindChild("name").GetComponent<UILabel>().text = name;
    }

    public void setBg(string bgSprite)
    {
        Transform container = transform.FindChild("Container");
        container.FindChild("bg").GetComponent<UISprite>().spriteName = bgSprite;
    }

    public void setBloodColor(Color color)
    {
        Transform container = transform.FindChild("Container");
        container.FindChild("blood_value").GetComponent<UISprite>().color = color;
    }

    public void setBlood(float val)
    {
        // Guarded because bloodProgress is set only in Start; val is the fraction the bar shows,
        // e.g. 0.25 for a quarter of health.
        if (this.bloodProgress != null)
        {
            this.bloodProgress.value = val;
        }
    }
}
