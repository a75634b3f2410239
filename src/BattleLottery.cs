/*
 * Card-flip reward after a battle. The player picks one card under "winBox/cards/Grid". That card
 * gets the bonus flagged isDrop, and the other cards are dealt the remaining bonuses in random
 * order before all cards turn face up. opened blocks any further pick, and finished becomes true
 * 1.5 seconds after the pick.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BattleLottery : View {

  private List<Transform> cards = new List<Transform>();

  public List<BattleFightBonus> droplist; //道具列表
  public bool opened = false;
  public bool finished = false;

  private Vector2 size = new Vector2(110f, 154f);

  void Start() {
    // init cards
    foreach (Transform tran in Find("winBox/cards/Grid")) {
      cards.Add(tran);
      UIEventListener.Get(tran.gameObject).onClick += cardClickHandle;
    }
    // add resize
    Find<UISprite>("bg").SetAnchor(NGUITools.FindInParents<UIPanel>(this.gameObject).transform);
  }

  private void cardClickHandle(GameObject go) {
    if (!opened) {
      SetItems(go);
      DisplayLottery(go);
      opened = true;

      // Started by name, so the string must match the coroutine method's name.
      StartCoroutine("OnContinueClicked");
    }
  }

  private IEnumerator OnContinueClicked() {
    yield return new WaitForSeconds(1.5f);
    finished = true;
  }

  void SetItems(GameObject goClicked) {
    // Only the first bonus flagged isDrop goes to the clicked card; every other entry, including
    // any further flagged one, goes into the shuffle.
    var bonusTaken = droplist.Find(b => b.isDrop);
    var bonusOther = new List<BattleFightBonus>(droplist);
    bonusOther.Remove(bonusTaken);

    // random
    var rand = new System.Random();
    // Ordering by a fresh random key for each item shuffles the list.
    bonusOther = bonusOther.OrderBy(item => rand.Next()).ToList();

    // init drop item
    initItem(goClicked, bonusTaken);

    var otherCards = new List<Transform>(cards);
    otherCards.Remove(goClicked.transform);

    // Each other card takes the next bonus until the list runs out. For example, 5 cards and 3
    // bonuses leave the last two other cards without an item.
    otherCards.ForEach((card) => {
      var bn = bonusOther.FirstOrDefault();
      if (bn != null) {
        initItem(card.gameObject, bn);
        bonusOther.Remove(bn);
      }
    });
            
  }

  void initItem(GameObject go, BattleFightBonus bonus) {
    var p = new DropItemModel(bonus.jsonData);
    // Fragments are always shown with a count of 1, whatever the data says.
    if (p.type == GameItemType.GeneralFragment) {
      p.num = 1;
    }
    var dropItem = DropItem.Create(go, p, size);
    dropItem.labelSize = 20;
    dropItem.labelColor = "543b18";
  }

  #region lottery logic

  // 是否展示翻牌
  private void DisplayLottery(GameObject cardClicked) {
    foreach (Transform tran in cards) {
      // The clicked card gets the "selected" highlight and every other card gets the "mask".
      this.openCard(tran.gameObject, cardClicked == tran.gameObject);
    }
  }

  // 翻牌
  private void openCard(GameObject go, bool focus = false) {
    var tran = go.transform;
    go.GetComponent<UISprite>().spriteName = "fight_win_card_01";
    if (focus) {
      Find("selected", tran).gameObject.SetActive(true);
    }
    else {
      Find("mask", tran).gameObject.SetActive(true);
    }
    Find("wenhao", tran).gameObject.SetActive(false);
  }

  #endregion
}
