/*
 * Keeps a centred row of clickable BattleHead portraits, one per added army, inside the child
 * "Grid". Add and Remove keep the heads list and the grid children in step and request a
 * reposition, and OnGridReposition then recentres the grid. Clicking a live head with skill
 * control on asks the battle controller to focus that army and open its skill popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleHeads : MonoBehaviour {
  private static GameObject _prefabHead;
  private GameObject prefabHead {
    get {
      if (_prefabHead == null) {
        _prefabHead = Resources.Load("prefab/fight/BattleArmyHead") as GameObject;
      }
      return _prefabHead;
    }
  }

  private UIGrid uiGrid;
  public List<BattleHead> heads = new List<BattleHead>();

  void Awake() {
    uiGrid = transform.FindChild("Grid").GetComponent<UIGrid>();
  }

  void Start() {
    uiGrid.onReposition += new UIGrid.OnReposition(OnGridReposition);
  }

  public bool skillCtrlEnabled {
    set {
      heads.ForEach(delegate(BattleHead h) {
        h.skillCtrlEnabled = value;
      });
    }
  }

  public bool Add(BattleArmy army) {
    var go = NGUITools.AddChild(uiGrid.gameObject, prefabHead);
    var head = go.GetComponent<BattleHead>();
    // One above this widget's depth, so each head draws over the container.
    go.GetComponent<UIWidget>().depth = GetComponent<UIWidget>().depth + 1;
    head.army = army;
    UIEventListener.Get(go).onClick += new UIEventListener.VoidDelegate(HeadClickHandler);
    heads.Add(head);
    uiGrid.repositionNow = true;
    return true;
  }

  public bool Remove(BattleArmy army) {
    // Matches by reference and removes only the first head found for that army.
    var head = heads.Find(delegate(BattleHead h){
      return h.army == army;
    });
    if (head != null) {
      heads.Remove(head);
      Destroy(head.gameObject);
      uiGrid.repositionNow = true;
      return true;
    }
    return false;
  }

  private void OnGridReposition() {
    Bounds b = NGUIMath.CalculateRelativeWidgetBounds(uiGrid.transform);
    Vector3 localPosition = uiGrid.transform.localPosition;
    // Shifts the grid left by half its content width. For example, bounds 300 wide with a
    // cellWidth of 100 give x = -150 + 50 - 10 = -110.
    localPosition.x = -b.size.x / 2 + uiGrid.cellWidth / 2 - 10f;
    uiGrid.transform.localPosition = localPosition;
  }

  private void HeadClickHandler(GameObject go) {
    BattleController con = BattleController.GetInstance();
    BattleHead head = go.GetComponent<BattleHead>();
    if (con != null && head != null
      && head.army != null && head.army.isAlive
      && head.skillCtrlEnabled) {
      con.FocusAndPopSkill(head.army, head.army.canCastskill());
    }
  }
}
