/*
 * Fills the battle result panel in Start according to battleMain.battleType. Clan battles show
 * damage and points from result. Plain PvE shows gold, exp and the star conditions. Pve_Wz shows a
 * resource, exp or default reward box chosen by the stage's bonus type. When player info applies,
 * each army in myTeamArmy gets a head showing the exp gain. For PvE battles one drop box per bonus
 * is built in the prize grid; playFinish opens the first and nextDropBox opens the one after a
 * given index.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;

public class BattleTranscript : View
{
    public BattleFightData data;
    public BattleMain battleMain;
    public BattleController battleController;
    Transform tran_sv;
    /// <summary>
    /// Drop box objects in grid order; a box's position in this list equals its DropBoxOpen.index.
    /// </summary>
    List<GameObject> boxes = new List<GameObject>();

    /// <summary>
    /// Cast to FightResultClanWar only for clan battles; if it stays null, the clan labels keep
    /// their prefab text.
    /// </summary>
    public object result;

    void Start()
    {
        Transform winBox = Find("winBox");
        Transform wujiang = Find("winBox/contentBox");
        Transform statusBox = null;
        Transform btn = null;
        Defines.BattleType type = battleMain.battleType;
        bool displayPlayerInfo = false, isStar = false;

        int dropExp = battleController.dropedExp;
        Player player = Player.instance();
        // Before the guide is finished, the gain shown on the exp box and heads is forced to 1;
        // the gold and exp labels still read dropedExp directly.
        if (!player.HasOverGuide)
            dropExp = 1;
        switch (type)
        {
            case Defines.BattleType.Battle_Type_Clan:
                displayPlayerInfo = false;
                isStar = false;
                btn = Find("btn", wujiang);
                break;
            case Defines.BattleType.Battle_Type_Pve:
                displayPlayerInfo = true;
                isStar = true;
                statusBox = winBox;
                btn = Find("btn", winBox);
                Find<UILabel>("winBox/gold/value").text = battleController.dropedMoney.ToString();
                Find<UILabel>("winBox/exp/value").text = battleController.dropedExp.ToString();
                break;
            case Defines.BattleType.Battle_Type_Pve_Wz:
                GameItemType _bonusType = battleMain.pve_data.bonusType;
                // Gem, Gold and Wood get their own icon and text. Any other resource type shows
                // the box with the prefab's icon and label unchanged.
                if (BattleFightBonus.isResource(_bonusType))
                {
                    Transform box = Find("resource", wujiang);
                    UISprite icon = Find<UISprite>("icon", box);
                    UILabel lab = FindLabel("Label", box);
                    if (_bonusType == GameItemType.Gem)
                    {
                        icon.spriteName = "icon_yu";
                        lab.text = string.Format("[705e40]获得 [ff0000][b]{0}[/b][-] 个元宝[-]", battleController.dropedMoney);
                    }
                    else if (_bonusType == GameItemType.Gold)
                    {
                        icon.spriteName = "icon_gold";
                        lab.text = string.Format("[705e40]获得 [ff0000][b]{0}[/b][-] 金币[-]", battleController.dropedMoney);
                    }
                    else if (_bonusType == GameItemType.Wood)
                    {
                        icon.spriteName = "icon_wood";
                        lab.text = string.Format("[705e40]获得 [ff0000][b]{0}[/b][-] 木材[-]", battleController.dropedMoney);
                    }

                    box.gameObject.SetActive(true);
                }
                else if (_bonusType == GameItemType.Exp)
                {
                    displayPlayerInfo = true;
                    Transform box = Find("exp", wujiang);
                    statusBox = box;

                    FindLabel("exp/value", box).text = string.Format("+{0}", dropExp);
                    box.gameObject.SetActive(true);
                }
                else if (_bonusType == GameItemType.None)
                {
                    displayPlayerInfo = true;
                    statusBox = winBox;
                    Find<UILabel>("winBox/gold/value").text = battleController.dropedMoney.ToString();
                    Find<UILabel>("winBox/exp/value").text = battleController.dropedExp.ToString();
                }

                btn = Find("btn", wujiang);
                break;
        }
        // Battle types outside the switch leave btn null and fall back to the button under winBox.
        if (btn == null)
        {
            btn = Find("btn", winBox);
        }
        if (isStar)
        {
            displayStar();
        }


        // The confirm button simply closes the view without an animation.
        EventDelegate.Add(btn.GetComponent<UIButton>().onClick, () =>
        {
            Close(AnimatorType.None, null, true);
        });

        if (displayPlayerInfo)
        {
            // statusBox is assigned in every case that sets displayPlayerInfo (Pve, Pve_Wz with
            // Exp or None), so the heads are found under the box that is actually shown.
            BattleWinHeads battleWinHeads = Find<BattleWinHeads>("wujiang", statusBox);
            battleMain.myTeamArmy.ForEach((BattleArmy army) =>
            {
                // Add returns the head it created, and its expAdded is set to the same dropExp
                // shown in the exp box.
                battleWinHeads.Add(army, battleMain.getTexture(army.generalModel, "small")).expAdded
 = dropExp;
            });
        }
        if (type == Defines.BattleType.Battle_Type_Clan) //军团战
        {
            if (result != null)
            {
                FightResultClanWar resClan = (FightResultClanWar)result;
                Util.Find<UILabel>(wujiang, "num1").text = resClan.hurt.ToString();
                Util.Find<UILabel>(wujiang, "num2").text = resClan.gamePoint.ToString();
            }
        }
        else if (battleMain.isPvEBattle()) //PVE
        {
          tran_sv = winBox.FindChild("PrizeWidget/ScrollView");
            Transform tran_grid = tran_sv.FindChild("Grid");
            GameObject go_grid = tran_grid.gameObject;
            GameObject BoxPrefab = winBox.FindChild("PrizeWidget/BoxPrefab").gameObject;
            int index = 0;
            battleMain.bonusGot.ForEach((BattleFightBonus b) =>
            {
                GameObject go = NGUITools.AddChild(go_grid, BoxPrefab);
                DropItem item = DropItem.Create(go, new DropItemModel(b.jsonData));
                item.labelColor = "785239";

                item.gameObject.name = "DropItem";
                // The drop item starts hidden inside its box, while the box itself is activated.
                item.gameObject.SetActive(false);

                // The post-increment numbers the boxes 0, 1, 2 … in creation order, matching their
                // positions in boxes.
                go.GetComponent<DropBoxOpen>().index = index++;
                go.SetActive(true);

                boxes.Add(go);

                //随机打开时间
                Util.Find<TweenRotation>(go.transform, "box/default").delay = Random.Range(0, 0.6f);
            });

            // The grid is repositioned once, after every box has been added, to lay them out.
            go_grid.GetComponent<UIGrid>().Reposition();
        }
    }

    /// <summary>
    /// Fills star1, star2 … in the order of the stage's required stars, using the win_star config
    /// keyed by star id for each caption. A star is lit when gotStars contains its id. Example:
    /// required [3, 7] and got [7] leaves star1 unlit with the text for "3" and lights star2.
    /// </summary>
    void displayStar()
    {
        GameObject go = Find("winBox/starBox").gameObject;
        JsonObject stars = Util.loadJson<JsonObject>("config/win_star");
        List<int> requiredStars = battleMain.pve_data.winStars;
        List<int> gotStars = battleController.gotStars;
        int i = 1; bool isTrue = false;
        requiredStars.ForEach((int star) =>
        {
            string desc = stars[star.ToString()].ToString();
            go.transform.FindChild("star" + i + "/Label").GetComponent<UILabel>().text = desc;

            UISprite sprStar = go.transform.FindChild("star" + i).GetComponent<UISprite>();
            isTrue = gotStars.Contains(star);
            if (isTrue)
            {
                sprStar.spriteName = "icon_fight_star_01";
            }
            else
            {
                sprStar.spriteName = "icon_fight_star_02";
            }
            i++;
        });
    }

     /// <summary>
    /// 当玩家点击当前位置以前的奖励箱时，轮到下一个奖励箱自动打开，并调用此方法
    /// </summary>
    public void nextDropBox(int idx)
    {
        // With more than five boxes, reaching index 4 springs the scroll view to x = -(count − 5)
        // × 85, y = -72. For example, 8 boxes scroll to x = -255. The box after idx is then
        // enabled, and the chain stops at the last box.
        int num = boxes.Count;
        int visibleNum = 5; //要用数字4，因为假设有5个，那点击4后，滚1个；
        int itemHeight = 85;
        if (idx == visibleNum - 1 && num > visibleNum)
        {
            Vector3 pos = tran_sv.localPosition;
            Vector3 dest = new Vector3(pos.x - 100, pos.y, 0);

            float yy = -(boxes.Count - visibleNum) * itemHeight;
            SpringPanel.Begin(tran_sv.gameObject, new Vector3(yy, -72, 0), 26); //再滚动到确定位置
        }

        if (idx < num - 1)
        {
            idx++;
            boxes[idx].GetComponent<DropBoxOpen>().enabled = true; // 打开下一个奖励箱
        }
    }

    /// <summary>
    /// 当扫荡弹出面板播放完毕时调用它，从0开始打开奖励箱
    /// </summary>
    public void playFinish()
    {
        // With no bonus the call does nothing.
        if (boxes.Count > 0)
        {
            boxes[0].GetComponent<DropBoxOpen>().enabled = true;
        }
    }

}
