/*
 * Battle record list: Start requests the player's records, and each record becomes a row showing
 * the opponent's head, name, level, time, a result sprite, the looted gold and stock, and a
 * revenge button. Clicking revenge reads the record back, parses the target ids with GetTheFightId
 * and asks Player to start the fight. On success it starts a PvP battle with the returned data.
 */
using System.ComponentModel;
using System;
using SimpleJson;
using UnityEngine;

using System.Collections.Generic;

public class RankZhanji : View
{
    GameObject prefab;
    UIGrid uGrid;
    UIScrollView view;
    // Use this for initialization
    void Start()
    {
        prefab = Resources.Load("prefab/UI_common/item_zhanji") as GameObject;
        uGrid = this.Find<UIGrid>("Container/back_title/View/Grid");
        view = this.Find<UIScrollView>("Container/back_title/View");
        ReceiveInfo();
    }


    void ReceiveInfo()
    {
        NetworkManager.request("player.arena2Handler.my", (PomeloResponse cb) =>
        {

            if (cb.isOk())
            {
                List<JsonObject> list = cb.getList();
                // An empty list only shows the NoRecord marker; a failed request leaves the panel
                // unchanged.
                if (list.Count == 0)
                {
                    Find("NoRecord").gameObject.SetActive(true);
                }
                else
                {
                    Find("NoRecord").gameObject.SetActive(false);
                }
                list.ForEach(item =>
                {
                    AddItem(item);
                }
                );
                // Layout runs once, after all rows are added, and then the scroll view resets to
                // the new content.
                uGrid.Reposition();
                view.ResetPosition();

            }

        }
        );
    }

    void AddItem(SimpleJson.JsonObject js)
    {
        GameObject cheak = NGUITools.AddChild(uGrid.gameObject, prefab);

        GeneralHead head = this.Find<GeneralHead>("GeneralHead", cheak.transform);
        head.pic = js["gpic"].ToString();
        head.grow = Convert.ToInt32(js["grow"]);
        head.rate = GeneralModel.getRate(
            js["kind"].ToString(),
            Convert.ToInt32(js["evo"])
            );

        // Example: name X with place Y gives a blue X followed by a brown (Y); a missing or empty
        // place shows the name alone.
        if (js.ContainsKey("place") && !string.IsNullOrEmpty(js["place"].ToString()))
        {
            this.Find<UILabel>("name", cheak.transform).text = string.Format("[0070cf]{0}[-][78523a] ({1})[-]", js["name"], js["place"]);
        }
        else
        {
            this.Find<UILabel>("name", cheak.transform).text = string.Format("[0070cf]{0}[-]", js["name"]);
        }
        this.Find<UILabel>("level", cheak.transform).text = string.Format("国力: {0}", js["level"]);
        this.Find<UILabel>("time", cheak.transform).text = js["pass"].ToString();

        UISprite sp = this.Find<UISprite>("SpState", cheak.transform);
        UIButton btn = this.Find<UIButton>("fightBtn", cheak.transform);



        string setPid = js["pid"].ToString();
        bool IsFromMe = false;
        bool IsWin = false;
        string IsFrom = string.Empty;

        // A record whose pid matches the player's own is one the player started and is labeled as
        // a seizure; any other record is labeled as a loss.
        if (setPid == Player.instance().pid.ToString())
        {
            IsFromMe = true;
            IsFrom = "抢夺";
        }
        else
        {
            IsFromMe = false;
            IsFrom = "损失";
        }

        // A result of 1 is a win; the _02 sprites mark records the player started.
        if (Convert.ToInt32(js["result"]) == 1)
        {
            IsWin = true;
            sp.spriteName = IsFromMe ? "wz_win_02" : "wz_win";
        }
        else
        {
            IsWin = false;
            sp.spriteName = IsFromMe ? "wz_lose_02" : "wz_lose";
        }

        List<object> listObj = (List<object>)js["data"];
        string strInfo = string.Empty;
        // Only gold and stock entries with a known sprite name are added. Gold ends in a plus and
        // a comma, and stock ends in a plus alone; for example, gold with cnt 500 adds the sprite
        // name, then 500+, .
        foreach (object items in listObj)
        {
            SimpleJson.JsonObject obj = (SimpleJson.JsonObject)items;
            string spriteName = GameItemTools.getChineseSpriteName(GameItemTools.getItemType(obj["key"].ToString()));
            if (!string.IsNullOrEmpty(spriteName) && obj["key"].ToString() == "gold")
            {
                strInfo += string.Format(spriteName + Convert.ToInt32(obj["cnt"]) + "+, ");
            }
            else if (!string.IsNullOrEmpty(spriteName) && obj["key"].ToString() == "stock")
            {
                strInfo += string.Format(spriteName + Convert.ToInt32(obj["cnt"]) + "+");

            }
        }

        this.Find<UILabel>("getRes", cheak.transform).text = string.Format("[78523a]{0}[-][ab3e3e]{1}[-]",
            IsFrom, strInfo);

        int FightBack = Convert.ToInt32(js["war_back"]);
        // Revenge is offered only for a lost record that someone else started and whose war_back
        // is not 1.
        if (!IsFromMe && !IsWin && FightBack != 1)
        {
            btn.gameObject.SetActive(true);
        }
        else  //没有复仇
        {
            btn.gameObject.SetActive(false);
        }



        // The record is stored on the button so that FightPlayer can read it back.
        UIEventListener.Get(btn.gameObject).parameter = js;
        UIEventListener.Get(btn.gameObject).onClick += FightPlayer;
    }



    void FightPlayer(GameObject s)
    {
        var json = UIEventListener.Get(s).parameter as JsonObject;

        //有可能是npc  如果是npc string id给后台

        int pid;
        string extid = string.Empty;
        int id;
        // pid may be a plain number or a value containing a colon; only extid and id are passed on
        // to FightToPlayer.
        GetTheFightId(json["pid"], out pid, out extid);
        GetTheFightId(json["id"], out id);
        LoadingPanel loading = LoadingPanel.Create("正在发起战斗，请稍候...");
        loading.Show(View.AnimatorType.None, null, null, 0.2f, 0f);
        UnityEngine.Debug.LogError("pid: " + pid + "   /pid: " + id+"    /extid: "+extid);


        Player.instance().FightToPlayer(extid, id, resp =>
        {
            // The loading panel closes before the result is checked, so it goes away on both
            // success and failure.
            loading.Close(View.AnimatorType.None, null, true, 0.2f, 0f);
            if (!resp.isOk())
            {
                // The grain-shortage error text opens the food purchase window instead of showing
                // an alert.
                if (resp.getErr() == "粮草不足")
                {
                    BuyFood.Open();
                }
                else
                {
                    MessageBox.alert(resp.getErr());
                }
                return;
            }
            var data = resp.getData();
            app.StartBattle(Defines.BattleType.Battle_Type_Pvp,
                            data);
        });

    }



    /// <summary>
    /// 获取战斗ID
    /// </summary>
    /// <param name="json_val"></param>
    /// <param name="id_set"></param>
    /// <param name="ext_id"></param>
    void GetTheFightId(object json_val, out int id_set, out string  ext_id)
    {
        // Example: npc:12 gives an id_set of 12 and an ext_id of npc:12, while 345 gives an id_set
        // from Util.GetInt and an ext_id of 345. When there are several colons, only the part
        // between the first and the second is used.
        string temp = Util.GetString(json_val);
        string[] strSp = temp.Split(':');

        //如果如果是传递string

        if (strSp.Length > 1)
        {
            id_set = Util.GetInt(strSp[1]);
            ext_id = temp;
        }
        else
        {
            id_set = Util.GetInt(json_val);
            ext_id = Util.GetString(json_val);

        }
        
    }
    /// <summary>
    /// 获取战斗ID
    /// </summary>
    /// <param name="json_val"></param>
    /// <param name="id_set"></param>
    void GetTheFightId(object json_val, out int id_set)
    {
        // Uses the same split as the three-argument overload but does not keep the original
        // string.
        string temp = Util.GetString(json_val);
        string[] strSp = temp.Split(':');

        if (strSp.Length > 1)
        {
            id_set = Util.GetInt(strSp[1]);
        }
        else
        {
            id_set = Util.GetInt(json_val);

        }
        
    }


    public void ClosePanel()
    {
        this.Close(View.AnimatorType.None, null, true, 0.2f, 0f);
    }
}
