/*
 * Friend detail popup: the caller passes the list row and grid through setItem and the friend's
 * JSON through setData. setData fills the labels with placeholders, loads the portrait and
 * requests the friend's stats to replace them. Confirm sends a delete request with friendData id;
 * on success it destroys the row, asks the grid to re-lay out and closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;

public class FriendDetail : View {

    private static Dictionary<String , int> adr = new Dictionary<string , int>();
    private JsonObject friendData;

    private GameObject item;
    private GameObject grid;

	protected override void Awake () {
		base.Awake ();
        // Both buttons share one listener that dispatches on the clicked object's name.
        UIEventListener.Get(Find("btnClose").gameObject).onClick = this.ButtonClickListener;
        UIEventListener.Get(Find("btnConfirm").gameObject).onClick = this.ButtonClickListener;
	}

	void Start ()
	{
	}


    private void ButtonClickListener(GameObject btn) {
        switch (btn.name) {
            case "btnConfirm":
                this.tryDelete();
                break;
            case "btnClose":
                this.Close();
                break;
        }
    }

    /// <summary>
    /// Needs setData first for friendData, and setItem for the row and grid that are removed on
    /// success.
    /// </summary>
    void tryDelete() {
        JsonObject jsonData = new JsonObject();
        jsonData["id"] = Convert.ToInt32(this.friendData["id"]);

        NetworkManager.request("player.friendHandler.del" , jsonData , resp =>{
            // Skips the callback if the popup was destroyed before the reply arrived.
            if (this == null) { return; }
            if (resp.isOk()) {
                NGUITools.Destroy(this.item);
                // repositionNow makes the UIGrid close the gap left by the destroyed row on its
                // next update.
                this.grid.GetComponent<UIGrid>().repositionNow = true;
                this.Close();
            } else {
                MessageBox.alert("删除好友失败，请重试！", 2f, null);
            }   
        });
    }

    public void setItem(GameObject _item ,  GameObject parnet_grid) {
        this.item = _item;
        this.grid = parnet_grid;
    }

    public void setData(JsonObject data) {

        this.friendData = data;

        this.gameObject.transform.FindChild("titleSprite/Label").GetComponent<UILabel>().text = data["name"].ToString();
        this.gameObject.transform.FindChild("contentSprite/content/level/Value").GetComponent<UILabel>().text = data["level"].ToString();
        // These three fields show placeholders until the player.playerHandler.show reply fills
        // them.
        this.gameObject.transform.FindChild("contentSprite/content/friend_total/Value").GetComponent<UILabel>().text = "-";
        this.gameObject.transform.FindChild("contentSprite/content/winner_total/Value").GetComponent<UILabel>().text = "-";
        this.gameObject.transform.FindChild("contentSprite/content/winner_p/Value").GetComponent<UILabel>().text = "-";

        GeneralTextureManager.getTexture(data["gpic"].ToString() , "big" , false ,tex =>{
            // A null texture leaves the face texture's current image in place.
            if (this == null || tex == null) { return; }
            this.gameObject.transform.FindChild("contentSprite/faceSprite").GetComponent<UITexture>().mainTexture = tex;
        });

        JsonObject jsonData = new JsonObject();
        jsonData["pid"] = data["pid"];
        jsonData["type"] = 0;

        NetworkManager.request("player.playerHandler.show" , jsonData , resp =>{
            if (this == null) { return; }

            if (resp.isOk()) {
                
                JsonObject data2 = resp.getData<JsonObject>();

                double war_win = Convert.ToDouble(data2["war_win"]);
                double war_cnt = Convert.ToDouble(data2["war_cnt"]);

                // Win rate: 3 wins in 4 battles gives p = 0.75, shown as a percentage; with 0 wins
                // and 0 battles the division yields NaN, which fails p > 0, so "-" is shown.
                double p = war_win / war_cnt;
                String p2 = "";
                if (p > 0) {
                    p2 = p.ToString("P");
                } else {
                    p2 = "-";
                }

                // Friend count is shown as friend_cnt/max_fri, for example 12/50.
                this.gameObject.transform.FindChild("contentSprite/content/friend_total/Value").GetComponent<UILabel>().text = data2["friend_cnt"].ToString() + "/" + data2["max_fri"].ToString();
                this.gameObject.transform.FindChild("contentSprite/content/winner_total/Value").GetComponent<UILabel>().text = data2["war_win"].ToString();
                this.gameObject.transform.FindChild("contentSprite/content/winner_p/Value").GetComponent<UILabel>().text = p2;
            }


        });

    }


}
