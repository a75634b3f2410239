/*
 * Shows the result of a sweep from a JSON object. Open instantiates the prefab, stores the data
 * and shows it with a scale animation. Start, which runs after Open has returned, calls Init and
 * fills the hero heads. Init writes gold and exp, adds the optional "drop" item, wires the button
 * to Close and finds the heads container; mInited keeps it to a single run. The data must hold
 * "gold", "exp" and "team".
 */
using UnityEngine;
using System;

public class Sweep : View {
    BattleWinHeads heads;
    bool mInited = false;
    SimpleJson.JsonObject mData;

    void Start() {
        Init();
        var teams = Util.JsonArrayToList(mData["team"]);
        int exp_add = Util.GetInt(mData["exp"]);
        teams.ForEach(gen => {
            var gm = heads.Add(new GeneralModel(gen));
            // Every team entry is given the same whole "exp" value.
            gm.expAdded = exp_add;
        });
    }

    void Init() {
        if (mInited) return;

        var winbox = Find("sweep/winBox");
        var btn = Find("btn", winbox);
        EventDelegate.Add(btn.GetComponent<UIButton>().onClick, () => {
            Close();
        });

        FindLabel("sweep/winBox/gold/value").text = Convert.ToInt32(mData["gold"]).ToString();
        FindLabel("sweep/winBox/exp/value").text = Convert.ToInt32(mData["exp"]).ToString();

        if (mData.ContainsKey("drop"))
        {
            var drop = (SimpleJson.JsonObject)mData["drop"];
            var item = new DropItemModel(drop);
            if (item.type == GameItemType.GeneralFragment)
            {
                // A general fragment drop is always shown with a count of 1, whatever amount the
                // data holds.
                item.num = 1;
            }
            var compo = DropItem.Create(Find("sweep/winBox/got/grid").gameObject, item, default(Vector2), default(Vector2));
            compo.labelColor = "000000";
            compo.GetComponent<UIWidget>().depth = 30;
        }

        var parent = winbox;
        heads = Util.Find<BattleWinHeads>(parent, "wujiang");

        mInited = true;
    }

    void ClosePanel() {
        Close(AnimatorType.Scale);
    }

    public static Sweep Open(SimpleJson.JsonObject data, System.Action onclosed = null) {
        GameObject prefab = Resources.Load("prefab2/common/sweep") as GameObject;
        GameObject parent = GameApplication.instance.gameObject;
        GameObject go = NGUITools.AddChild(parent, prefab);
        Sweep view = go.GetComponent<Sweep>();
        view.mData = data;
        view.Show(AnimatorType.Scale);
        if (onclosed != null) {
            // onClosed is assigned, not added to, and the isHide flag it receives is ignored.
            view.onClosed = (isHide) => {
                onclosed();
            };
        }
        return view;
    }

}
