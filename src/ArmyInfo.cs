/*
 * Drives one army's head-up display: a blood progress bar, name, background, general portrait, a
 * frame icon for army type and side, and a row of buff icons under "Container/buff". Awake caches
 * the progress bar and the buff grid, and Start moves the container up for enemy armies if army is
 * already assigned. RefreshBuff rebuilds the whole buff row from a list. Each setter looks up its
 * child by path and writes one widget property. The buff sprite prefab is kept in a static field,
 * so all instances share one loaded copy.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArmyInfo : MonoBehaviour {
  /// <summary>
  /// Start reads this only once, so the enemy offset applies only if army is assigned before the
  /// object's first frame.
  /// </summary>
  private BattleArmy _army;                    // 主公
  public BattleArmy army {
    get {
      return _army;
    }
    set {
      if (_army != value) {
        _army = value;
      }
    }
  }

  private bool updateNow = false;//update Now

  private UIProgressBar bloodProgress;

  private Transform tranBuff;
  private UIGrid buff;
  /// <summary>
  /// Static, so every ArmyInfo shares it; the getter loads it again only while it is null.
  /// </summary>
  private static GameObject _buffPrefab;

  void Awake() {
    bloodProgress = GetComponent<UIProgressBar>();
    tranBuff = transform.FindChild("Container/buff");
    if (tranBuff != null) {
      buff = tranBuff.GetComponent<UIGrid>();
    }
  }

  void Start() {
    if (army != null) {
      Transform tran = transform.FindChild("Container");
      //敌方，低阶头像调整之
      if (army.isEnermy()) {
        //判断是不是boss
        if (army.isBossPrefab) {
          // Boss enemies raise the container to y=120 and other enemies to y=60, while own-side
          // armies keep the prefab's position.
          tran.localPosition = new Vector3(0, 120, 0);
        }
        else {
          tran.localPosition = new Vector3(0, 60, 0);
        }
      }
    }
  }

  private static GameObject buffPrefab {
    get {
      if (_buffPrefab == null) {
        _buffPrefab = Resources.Load("prefab/fight/buffSprite") as GameObject;
      }
      return _buffPrefab;
    }
  }

  private Transform getBuff(string name) {
    return buff.transform.FindChild(name);
  }

  /// <summary>
  /// The digit pair groups the stat (01 attack, 02 defence, 03 BRA, 04 speed) and the suffix gives
  /// the direction; any other buff type gets an empty sprite name.
  /// </summary>
  private string getBuffSpriteName(BattleArmy.BuffType buffType) {
    switch (buffType) {
      case BattleArmy.BuffType.ATK_UP:
        return "buff_01_up";
      case BattleArmy.BuffType.ATK_DOWN:
        return "buff_01_down";
      case BattleArmy.BuffType.BRA_UP:
        return "buff_03_up";
      case BattleArmy.BuffType.BRA_DOWN:
        return "buff_03_down";
      case BattleArmy.BuffType.DEF_UP:
        return "buff_02_up";
      case BattleArmy.BuffType.DEF_DOWN:
        return "buff_02_down";
      case BattleArmy.BuffType.SPEED_UP:
        return "buff_04_up";
      case BattleArmy.BuffType.SPEED_DOWN:
        return "buff_04_down";
      default:
        return string.Empty;
    }
  }

  /// <summary>
  /// All existing icons are destroyed first, so passing the same list twice does not stack icons,
  /// and an empty list leaves the row empty.
  /// </summary>
  public void RefreshBuff(List<BattleArmy.ArmyBuff> buffs) {
    Clear();
    buffs.ForEach(delegate(BattleArmy.ArmyBuff b) {
      AddBuff(b.type);
    });
  }

  private void Clear() {
    Util.DestroyTransformChilds(tranBuff);
  }
  /// <summary>
  /// The child is named after the enum value so RemoveBuff can find it by name. If two buffs share
  /// a type, both children carry the same name, and RemoveBuff removes only the one FindChild
  /// returns first.
  /// </summary>
  private void AddBuff(BattleArmy.BuffType buffType) {
    var name = buffType.ToString();
    var buffGo = NGUITools.AddChild(tranBuff.gameObject, buffPrefab);
    var buffSp = buffGo.GetComponent<UISprite>();
    buffSp.spriteName = getBuffSpriteName(buffType);
    buffGo.name = name;
    // Asks the grid to lay out its children again so the new icon takes its slot.
    buff.repositionNow = true;
  }

  private void RemoveBuff(BattleArmy.BuffType buffType) {
    var tran = getBuff(buffType.ToString());
    if (tran != null) {
      Destroy(tran.gameObject);
      buff.repositionNow = true;
    }
  }

  /// <summary>
  /// 设置名字
  /// </summary>
  /// <param name="name">Name.</param>
  public void setName(string name) {
    Transform tran = transform.FindChild("Container");
    Transform nameTran = tran.FindChild("name");
    if (nameTran != null) {
      nameTran.GetComponent<UILabel>().text = name;
    }
  }

  /// <summary>
  /// 设置背景
  /// </summary>
  public void setBg(string bgSprite) {
    Transform tran = transform.FindChild("Container");
    tran.FindChild("bg").GetComponent<UISprite>().spriteName = bgSprite;
  }

  /// <summary>
  /// 设置将军头像
  /// </summary>
  /// <param name="generalModel">General model.</param>
  public void setFace(GeneralModel generalModel) {
    Transform faceTran = transform.FindChild("Container/face");
    // The texture arrives through a callback, so the null general is rejected before any request
    // is made.
    if (generalModel == null)
      return;
    GeneralTextureManager.getTexture(generalModel, "small", (Texture2D tex) => {
      // By the time the callback runs the component may have been destroyed, and Unity's
      // overloaded == then reports this as null, so nothing is written.
      if (this == null || tex == null)
        return;
      if (faceTran.gameObject == null || tex == null) {
        return;
      }
      faceTran.GetComponent<UITexture>().mainTexture = tex;
    });
  }

  /// <summary>
  /// 设置头像边框
  /// </summary>
  public void setIcon(BattleArmy.ArmyType type, BattleObject.ObjectSide side) {
    Transform iconTran = transform.FindChild("Container/icon");
    if (iconTran == null) {
      return;
    }

    // The format takes the colour first and the type code second. For example, a bow army on the
    // own side gives "icon_fight_blue_02", and an unlisted type on the enemy side gives
    // "icon_fight_red_".
    string spName = "icon_fight_{0}_{1}";

    string str = string.Empty;
    string ss = string.Empty;
    switch (type) {
      case BattleArmy.ArmyType.Army_Type_Spear:
        ss = "01";
        break;
      case BattleArmy.ArmyType.Army_Type_Bow:
        ss = "02";
        break;
      case BattleArmy.ArmyType.Army_Type_Horse:
        ss = "03";
        break;
    }

    if (side == BattleObject.ObjectSide.Object_Side_Self) {
      str = "blue";
    }
    else {
      str = "red";
    }
    iconTran.GetComponent<UISprite>().spriteName = string.Format(spName, str, ss);
  }

  /// <summary>
  /// 设置血值颜色
  /// </summary>
  public void setBloodColor(Color color) {
    Transform tran = transform.FindChild("Container");
    tran.FindChild("blood_value").GetComponent<UISprite>().color = color;
  }

  /// <summary>
  /// 设置血值
  /// </summary>
  public void setBlood(float val) {
    // Does nothing when this object has no UIProgressBar of its own.
    if (bloodProgress != null)
      bloodProgress.value = val;
  }
}
