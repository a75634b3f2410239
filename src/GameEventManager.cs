/*
 * Static event sink: Notify forwards each event to the most recently awakened instance, which
 * dispatches it by type. Starting a stage or activity battle records its name, and ending one
 * clears it again. Gem changes are passed to the TDGAVirtualCurrency and TDGAItem analytics calls
 * as a reward or a purchase. The other event types have no effect.
 */
using SimpleJson;
using UnityEngine;

public class GameEventManager : MonoBehaviour {
  public enum GameEventType {
    Player_Prop_Change,   //玩家属性发生改变
    Fb_Start, //副本关卡战斗开始
    Fb_End, //副本关卡战斗结束
    Enlist_SIMPLE, //招兵－普通招募
    Enlist_SPECIAL, //招兵－高级招募
    Enlist10,	//招兵￣十连招
    NEW_GENERAL, //得到新的武将
    BUY_FARMER, //购买农田
    BUY_TIME, //重置副本时间次数
    BUY_FOOD, //购买士兵粮食
    WAR_CONTINUE, //增加副本战次数
    BUY_PVPFIGHT_COUNT, //重置竞技场挑战次数
    GOT_GEM, //获取金币
    GEM_CHANGE_NOFITY, //龙玉变化通知
  }

  private string mCurrentWarName = string.Empty;
  private string mCurrentWarDetailName = string.Empty;
  /// <summary>
  /// Awake overwrites this each time, and Notify drops events while it is still null.
  /// </summary>
  private static GameEventManager instance = null;

  /// <summary>
  /// 设置
  /// </summary>
  private void Awake() {
    instance = this;
  }

  /// <summary>
  /// 监听数据
  /// </summary>
  public static void Notify(GameEventType type, object obj = null) {
    if (instance != null) {
      instance.OnEventPappened(type, obj);
    }
  }
  /// <summary>
  /// 数值变化
  /// </summary>
  private void OnEventPappened(GameEventType type, object obj = null) {

    switch (type) {
    case GameEventType.Fb_Start:
      // A null payload is ignored, so any previously recorded war name is kept.
      if (obj == null) {
        return;
      }
      OnWarStart(obj);
      break;
    case GameEventType.Fb_End:
      OnWarEnd(obj); //战斗结束
      break;
    case GameEventType.Player_Prop_Change:
      OnPlayerPropChange(obj);
      break;
    case GameEventType.Enlist_SIMPLE:
    case GameEventType.Enlist_SPECIAL:
    case GameEventType.Enlist10:
      break;
    case GameEventType.NEW_GENERAL:
      //武将开启
      GotGeneral(obj);
      break;
    case GameEventType.BUY_FARMER:
      break;
    case GameEventType.BUY_TIME:
      break;
    case GameEventType.BUY_FOOD:
      break;
    case GameEventType.WAR_CONTINUE:
      break;
    case GameEventType.BUY_PVPFIGHT_COUNT:
      break;
    case GameEventType.GOT_GEM:
      break;
    case GameEventType.GEM_CHANGE_NOFITY:
      OnGemChangeNotify(obj as JsonObject);
      break;
    default:
      break;
    }
  }

  /// <summary>
  /// Reports only when both cnt and amount are non-zero, and missing keys count as 0. For example,
  /// amount 50 is a reward of 50.0 with note as the reason. Amount -30 with cnt 2 and type "x" is a
  /// purchase of item "x", count 2, price 30. If type is missing, note is used as the item.
  /// </summary>
  private void OnGemChangeNotify(JsonObject obj) {
    if(obj == null)
      return;
    int cnt = 0;
    int amount = 0;
    string note = string.Empty;
    if (obj.ContainsKey("amount")) {
      amount = System.Convert.ToInt32(obj["amount"]);
    }
    if (obj.ContainsKey("cnt")) {
      cnt = System.Convert.ToInt32(obj["cnt"]);
    }
    if (obj.ContainsKey("note")) {
      note = System.Convert.ToString(obj["note"]);
    }
    if (cnt != 0 && amount != 0) {
      if (amount > 0) {
        TDGAVirtualCurrency.OnReward(System.Convert.ToDouble(amount), note);
      }
      else {
        string item = note;
        if (obj.ContainsKey("type")) {
          item = System.Convert.ToString(obj["type"]);
        }
        TDGAItem.OnPurchase(item, cnt, Mathf.Abs(amount));
      }
    }
  }

  private void OnGotGem(object val) {
  }

  private void OnBuyPvpFightCount() {
  }

  private void OnWarContinue() {
  }

  private void OnBuyFood() {
  }

  private void OnBuyFarmer(object obj) {
    JsonObject jb = obj as JsonObject;
    if (jb == null || !jb.ContainsKey("gem_cost")) { return; }
  }

  private void OnBuyTime(object obj) {
    JsonObject jb = obj as JsonObject;
    if (jb == null || !jb.ContainsKey("gem_cost")) { return; }
  }

  private void OnPay(int longyuCount, int amount) {
  }


  /// <summary>
  /// 招兵统计
  /// </summary>
  private void OnEnlist(GameEventType type, object pFree) {
    bool free = System.Convert.ToBoolean(pFree);
    if (free) {
      return;
    }
  }

  /// <summary>
  /// 得到新将领
  /// </summary>
  private void GotGeneral(object obj) {
    var e = obj as Player.PlayerEventNewGenerals;
    Player player = e.player;
  }

  /// <summary>
  /// 玩家属性值变化
  /// </summary>
  /// <param name="obj">Object.</param>
  private void OnPlayerPropChange(object obj = null) {
    if (obj is Player.PlayerEventLevelInfo) {
      //玩家等级变化处理
      var ite = obj as Player.PlayerEventLevelInfo;
    }
  }

  /// <summary>
  /// 战斗开始
  /// </summary>
  /// <param name="obj">Object.</param>
  private void OnWarStart(object obj) {
    // Any other payload type leaves name empty, so the earlier record stays.
    var name = string.Empty;
    var nameDetail = string.Empty;
    if (obj is FbPanel.FbInfo) {
      var args = obj as FbPanel.FbInfo;
      name = string.Format("fb-{0}", args.id);
      nameDetail = args.name;
    }
    else if (obj is ActivityPanel.WzInfo) {
      var args = obj as ActivityPanel.WzInfo;
      name = string.Format("wz-{0}-{1}", args.node.name, args.id);
      nameDetail = args.node.name;
    }
    if (string.IsNullOrEmpty(name))
      return;
    mCurrentWarName = name;
    mCurrentWarDetailName = nameDetail;

  }

  /// <summary>
  /// 战斗结束
  /// </summary>
  /// <param name="obj">Object.</param>
  private void OnWarEnd(object obj) {
    // An end with no recorded start is ignored before obj is unboxed. obj must box an int, since
    // unboxing it to int fails for any other type.
    if (string.IsNullOrEmpty(mCurrentWarName))
      return;
    BattleController.BattleResult result = (BattleController.BattleResult)(int)obj;
    mCurrentWarName = string.Empty;
    mCurrentWarDetailName = string.Empty;
  }
}
