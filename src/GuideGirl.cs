/*
 * Helper character with a count badge and an expanding speech box that shows queued messages and
 * falls back to random built-in tips. Messages persist as a JSON string array in a Player
 * preference. AddMsg appends to that stored list and makes the live instance reload it. Each time
 * the box finishes opening, the first message is shown, removed and the rest saved back. Clicking
 * the icon toggles the box, and losing selection closes it.
 */
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

public class GuideGirl : MonoBehaviour
{
    public TweenWidth tweenWidth;
    public GameObject box;
    public GameObject num;
    public UILabel numLabel;
    public UILabel label;

    bool opened;
    bool mStarted;

    List<string> msgs = new List<string>();

    /// <summary>
    /// Hint strings with NGUI color tags, picked at random when no message is queued.
    /// </summary>
    private static string[] tips = new string[]{
        "[ffd974]跨服战场[-]开启了，主公快去看看吧。",
        "主公，[ffd974]跨服战场[-]胜利后可以领取武魂，强化石哦。",
        "在[ffd974]跨服战场[-]中，占领的城池越多，奖励越丰厚哦。",
        "[ffd974]跨服战场[-]的对手越强，获得的奖励也就越多。",
        "[ffd974]跨服战场[-]可以获得[ffd974]声望[-]，可以兑换神将神装。",

        "只要加入[ffd974]军团[-]，就可以抢[ffd974]红包[-]哦。",
        "听说在[ffd974]军团商店[-]中可以兑换不少好东西呢。",
        "开启[ffd974]红包[-]可以获得[ffd974]礼金[-]，[ffd974]礼金[-]可以到商城买东西哦。",
        "经常发[ffd974]红包[-]不但可以被其他军团成员敬仰，也可以获得[ffd974]军团贡献点[-]。",
        "充值可以获得大量的[ffd974]红包[-]。",
        "充值获得的红包无法自己打开，可以通过军团的[ffd974]红包[-]系统发给其他成员。",

        "[ffd974]军团战[-]每晚9点开启，胜利后可以获得丰富的奖励哦",
        "[ffd974]军团战[-]十分注重团队实力的，快去叫小伙伴们都来参加吧。",

        "可以通过[ffd974]神将招募[-]来获取强力武将。",
        "[ffd974]资质[-]越高的武将，成长潜力也就越高哦。",
        "[ffd974]武将进阶[-]可以大幅度提升武将的战斗力。",
        "武将升级，除了通过攻打副本，也可以使用[ffd974]经验丹[-]来升级。",

        "[ffd974]后发制人[-]可以造成三倍伤害。",
        "从敌人的背后或者侧面攻击，可以触发[ffd974]后发制人[-]。",

        "[ffd974]兵种相克[-]可以造成两倍伤害。",
        "[ffd974]骑兵[-]克制[ffd974]弓兵[-]，[ffd974]弓兵[-]克制[ffd974]枪兵[-]，[ffd974]枪兵[-]克制[ffd974]骑兵[-]",
        "[ffd974]骑兵[-]拥有较高的机动性，可以跑的更快，更容易绕后攻击。",
        "[ffd974]枪兵[-]防御力较高，适合顶在最前方。",
        "[ffd974]弓兵[-]可以远程攻击，可以有效的集火目标。",

        "每个武将可以穿戴四件[ffd974]装备[-]，[ffd974]装备[-]可以有效提高战斗力",
        "[ffd974]装备强化[-]可以提升装备等级，增加装备属性。",

        "[ffd974]武魂[-]可以通过分解武将获得。",
        "[ffd974]强化石[-]可以通过分解装备获得。"
    };

    /// <summary>
    /// Set in Awake, so AddMsg reloads whichever GuideGirl awakened last.
    /// </summary>
    public static GuideGirl instance;

    public static void AddMsg(object msgs)
    {
        // Only a List<object> is stored, and any other argument just triggers a reload; each
        // element goes through Util.GetString and is appended after the saved ones.
        if (msgs is List<object>)
        {
            var p_ls = new List<string>();
            ((List<object>)msgs).ForEach(o => p_ls.Add(Util.GetString(o)));
            var ls = GetListFromLocal();
            ls.AddRange(p_ls);
            SaveListToDisk(ls);
        }
        if (instance != null)
            instance.ReloadData();
    }


    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        mStarted = true;
        LoadData();
        var icon = transform.FindChild("icon").gameObject;
        UIEventListener.Get(icon).onSelect += OnSelect;
        UIEventListener.Get(icon).onClick += go => AutoToggle();
        EventDelegate.Add(tweenWidth.onFinished, OnTweenDone);
    }

    void OnSelect(GameObject go, bool isSelected)
    {
        if (!isSelected)
        {
            Toggle(0);
        }
    }

    void TestAdd()
    {
        var a = new List<object>();
        a.Add("1111");
        a.Add("2222");
        a.Add("3333");
        AddMsg(a);
    }

    void LoadData()
    {
        var ls = GetListFromLocal();
        // The saved list holds every pending message, so the live list is replaced by it.
        msgs.Clear();
        msgs.AddRange(ls);
        UpdateNum();
    }

    /// <summary>
    /// Returns an empty list when there is no player, nothing is saved, the text fails to parse or
    /// the JSON is not an array.
    /// </summary>
    static List<string> GetListFromLocal()
    {
        var ls = new List<string>();
        var p = Player.instance();
        if (p != null)
        {
            var local_str = p[Defines.PlayerPrefType.GuideGrilTips];
            object local_ls = null;
            if (!string.IsNullOrEmpty(local_str) && SimpleJson.SimpleJson.TryDeserializeObject(local_str, out local_ls))
            {
                var js = local_ls as JsonArray;
                if (js != null)
                {
                    js.ForEach(o => ls.Add(Util.GetString(o)));
                }
            }
        }
        return ls;
    }

    static void SaveListToDisk(List<string> ls)
    {
        var p = Player.instance();
        if (p == null || ls == null)
            return;
        // Overwrites the stored list with the whole given list, so callers pass every message
        // still pending.
        var js_arr = new JsonArray();
        ls.ForEach(str => js_arr.Add(str));
        p[Defines.PlayerPrefType.GuideGrilTips] = js_arr.ToString();
    }

    void ReloadData()
    {
        if (!mStarted)
            return;
        LoadData();
    }

    void UpdateNum()
    {
        if (numLabel != null)
        {
            int n = msgs.Count;
            numLabel.text = n.ToString();
            num.SetActive(n > 0);
        }
    }

    public void AutoToggle()
    {
        Toggle(-1);
    }

    /// <summary>
    /// force 0 only closes and is ignored while the box is already closed; any other value flips
    /// the state, so -1 from AutoToggle opens a closed box and closes an open one.
    /// </summary>
    public void Toggle(int force)
    {
        if (!mStarted)
            return;

        if (force == 0 && !opened)
            return;

        // The label is cleared at once; its text is filled in by OnTweenDone after the open tween
        // ends.
        label.text = string.Empty;

        if (!opened)
        {
            box.SetActive(true);
            tweenWidth.PlayForward();
        }
        else
        {
            tweenWidth.PlayReverse();
        }
        // opened changes now, so OnTweenDone sees the new state when the tween finishes.
        opened = !opened;
    }

    public void OnTweenDone()
    {
        if (!opened)
        {
            box.SetActive(opened);
        }
        else
        {
            string str = string.Empty;
            if (msgs.Count > 0)
            {
                // The oldest message is shown first, and removing and saving it here means each
                // stored message is shown once, even across restarts.
                str = msgs[0];
                msgs.RemoveAt(0);
                SaveListToDisk(msgs);
                UpdateNum();
            }
            else
            {
                str = GetRandTip();
            }
            label.text = str;
        }
    }

    static string GetRandTip()
    {
        int len = tips.Length;
        // Random.Range with ints excludes the upper bound, so any index from 0 to len-1 can come
        // out.
        return tips[Random.Range(0, len)];
    }
}
