/*
 * Builds the floating title for a battle unit in Start. It instantiates the "ArmyInfo" prefab
 * under the unit's UI "Container", fills in the icon, health-bar colour and name, and makes the
 * title follow the unit's transform. Update refreshes the health fraction every fifth frame, and
 * enabling or disabling this component toggles the follow component. Everything after
 * instantiation runs only when the object type is army; otherwise the title keeps the prefab's
 * content and gets no follow target. The title object is destroyed together with this one.
 */
using UnityEngine;

public class BattleArmyTitle : MonoBehaviour
{
    private GameObject goArmyTitle;
    private ArmyInfo   armyTitle;
    private BattleObject bo;
    private Transform container;
    private GameObject goContainer;

    void Start()
    {
        // Requires a BattleArmy component whose uiContainer has a "Container" child; Start throws
        // otherwise.
        container = this.GetComponent<BattleArmy>().uiContainer.transform.FindChild("Container");
        goContainer = container.gameObject;
        bo = this.GetComponent<BattleObject>();
        GameObject tmpGo = BattleMain.instance.getPrefab("ArmyInfo");
        goArmyTitle = NGUITools.AddChild(goContainer, tmpGo);
        goArmyTitle.SetActive(true);
        armyTitle = goArmyTitle.GetComponent<ArmyInfo>();
        // Default icon for an army type not matched below.
        string bgSprite = "icon_fight_arms_01";
        if (bo.objectType == BattleObject.ObjectType.Object_Type_Army)
        {
            BattleArmy tempArmy = (BattleArmy)bo;
            switch (tempArmy.armyType)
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

            armyTitle.setBg(bgSprite);

            // Green RGB (98, 232, 0) is used for any side except the enemy, which gets red.
            Color bloodColor = new Color(98f/255f, 232f/255f, 0f/255f);
            if (tempArmy.side == BattleObject.ObjectSide.Object_Side_Enemy)
            {
                bloodColor = Color.red;
            }
            armyTitle.setBloodColor(bloodColor);

            string name = string.Empty;
            // Name priority: the general's name, then armyName for armies with the important or
            // normal effect, then a fixed label per army type.
            if (tempArmy.generalModel != null)
            {
                name = tempArmy.generalModel.name;
            }
            else if (tempArmy.armyEffect == BattleArmy.ArmyEffect.Army_Effect_Important ||
                     tempArmy.armyEffect == BattleArmy.ArmyEffect.Army_Effect_Normal)
            {
                name = tempArmy.armyName;
            }
            else
            {
                switch (tempArmy.armyType)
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

            armyTitle.setName(name);

            UIFollowTarget followTarget = goArmyTitle.GetComponent<UIFollowTarget>();
            followTarget.target = this.transform;
            followTarget.enabled = true;
        }
    }

    void Update()
    {
        // Throttled to every fifth frame; curHp/maxHp gives e.g. 0.4 for 40 of 100.
        if (Time.frameCount % 5 == 0 && armyTitle != null)
        {
            armyTitle.setBlood((float)bo.curHp / (float)bo.maxHp);
        }
    }

    /// <summary>
    /// On the first enable Start has not run yet and goArmyTitle is null, so only later re-enables
    /// reach the follow component.
    /// </summary>
    void OnEnable()
    {
        if (goArmyTitle != null)
            goArmyTitle.GetComponent<UIFollowTarget>().enabled = true;
    }

    void OnDisable()
    {
        if (goArmyTitle != null)
            goArmyTitle.GetComponent<UIFollowTarget>().enabled = false;
    }

    void OnDestroy()
    {
        Destroy(goArmyTitle);
    }
}
