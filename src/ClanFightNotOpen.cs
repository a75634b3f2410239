/*
 * Sign-up part of the clan war screen, shown before the war opens. Start finds the apply button,
 * sets its text and enabled state from applyed and the player's ClanAdmin level, and hooks it to
 * doJoinClanFight. That coroutine sends a cwarHandler.sign request with the clan id and, on
 * success, sets applyed and refreshes the button. SetPrizes turns JSON prize entries into
 * DropItemModel objects, and UpdatePrizes creates one DropItem per model under the grid. OnDestroy
 * removes the bomb and fire effect objects if they exist.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using SimpleJson;

public class ClanFightNotOpen : MonoBehaviour
{
    public DateTime OpenTime;
    /// <summary>
    /// Set by ClanFight.LoadInfo from the server state and read by UpdateApplyBtnState.
    /// </summary>
    public bool applyed;
    private UIButton btnApply;
    private Player player;
    private UISprite flashSprite;
    private ClanFightPanel clanFightPanel;

    private GameObject f_bomb;
    private GameObject f_fire;
    private GameObject f_smoke;

    List<DropItemModel> prizes = new List<DropItemModel> ();
    void Start()
    {

        var t = transform;

        btnApply = Util.Find<UIButton>(t, "bottom/btnApply");
        player = Player.instance();
        UpdateApplyBtnState();

        EventDelegate.Add(btnApply.onClick, JoinClanFight);

        clanFightPanel = NGUITools.FindInParents<ClanFightPanel>(t);

    }

    void UpdateApplyBtnState()
	{
        var txtlabel = Util.Find<UILabel>(btnApply.transform, "Label");
		if (applyed) {
			btnApply.isEnabled = false;
			txtlabel.text = "已报名";
		} else {
			// For a clan that has not applied, only a player with ClanAdmin above 0 gets an
			// enabled button. Everyone else sees it disabled along with the sign-up tips label.
			if (player.ClanAdmin > 0) {
				//报名按钮
				btnApply.isEnabled = true;
				txtlabel.text = "立即报名";
			} else {
				//报名按钮
				btnApply.isEnabled = false;
				txtlabel.text = "未报名";

				transform.FindChild("bottom/LabelApplyTips").gameObject.SetActive(true);
			}
		}
    }
    void JoinClanFight()
    {
        StartCoroutine(doJoinClanFight());
    }
    IEnumerator doJoinClanFight()
    {
        var req = NetworkManager.instance.Request("player.cwarHandler.sign", new JsonObject() {{"clan_id", player.clan_id}});
        while (!req.IsDone)
        {
            yield return null;
        }
        var resp = req.Response;
        if (!resp.IsOk)
        {
            // The error text is matched exactly to pick a more specific 2-second message. Any
            // other error shows its own text for 1 second.
            if (resp.getErr() == "人数不够") {
                MessageBox.alert("军团人数不足5人,不能报名", 2, null);
            } else {
                MessageBox.alert(resp.getErr(), 1, null);
            }
            yield break;
        }
        applyed = true;
        UpdateApplyBtnState();
    }
    public void SetPrizes(List<JsonObject> pData)
    {

        prizes.Clear ();
        pData.ForEach (p => {
            // A malformed entry is logged and skipped, so the rest still load.
            try {
                prizes.Add(new DropItemModel(p));
            }
            catch (Exception ex) {
                Util.LogException(ex);
            }
        });

    }

    void UpdatePrizes()
    {
        var r = transform.FindChild ("bottom/Container/bg2");
        var ctn = r.gameObject;
        prizes.ForEach (p => {
            DropItem.Create (ctn, p);
        });
        
        // Reposition lays out the newly created items straight away.
        ctn.GetComponent<UIGrid> ().Reposition ();
    }

    IEnumerator OnlyFlash()
    {
        yield return new WaitForSeconds(1f);//战斗准备阶段

        if(f_bomb == null)
        {
            var f_bombprefab =  Resources.Load("prefab2/flash/f_bomb") as GameObject;
            // The effect is created at a fixed world position and not under this object, so
            // OnDestroy has to destroy it separately.
            f_bomb = Instantiate(f_bombprefab, new Vector3(10f, -19.9f, 0f), Quaternion.identity) as GameObject;
        }
    }



    

    void Update()
    {
        float dt = UnityEngine.Random.value;

    }

    protected virtual void OnDestroy()
    {
        if(f_bomb != null)
        {
            GameObject.Destroy(f_bomb);
        }
        if(f_fire != null)
        {
            GameObject.Destroy(f_fire);
        }
        
    }

}
