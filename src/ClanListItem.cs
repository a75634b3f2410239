/*
 * Fills one row of a clan list from its ClanModel and drives the row's apply control. Start looks
 * up the labels and the apply, applied and loading objects, writes the model into the labels, then
 * picks an apply state from the player's own clan and the model's is_applying flag. A click is
 * passed up to the nearest ClanList ancestor, which can later call the public SetButton to show
 * loading or the applied mark.
 */
using UnityEngine;

public class ClanListItem : ListItem<ClanModel>
{

    /// <summary>
    /// States for the apply control; SetButton handles None and any unlisted value the same way, by
    /// hiding all three objects.
    /// </summary>
    public enum ApplyState {
        None, CanApply, Applying, Applyed
    }
    UILabel lbRanking;
    UILabel lbName;
    UILabel lbPsdName;
    UILabel lbPsdLevel;
    UILabel lbMemeberCount;
    UILabel lbPower;
    UILabel lbHas_cnt;
    GameObject goApply;
    GameObject goApplyed;
    UIButton btnApply;
    GameObject goLoading;
    // Use this for initialization
    void Start() {
        var cacheTran = this.transform;
        lbRanking = Util.Find<UILabel>(cacheTran, "lbRanking");
        lbName = Util.Find<UILabel>(cacheTran, "name");
        lbPsdName = Util.Find<UILabel>(cacheTran, "row1/value");
        lbPsdLevel = Util.Find<UILabel>(cacheTran, "row1/level");
        lbMemeberCount = Util.Find<UILabel>(cacheTran, "row2/value");
        lbPower = Util.Find<UILabel>(cacheTran, "row3/value");
        lbHas_cnt = Util.Find<UILabel>(cacheTran, "row4/Label");
        goApply = cacheTran.FindChild("btnApply").gameObject;
        goApplyed = cacheTran.FindChild("spApply").gameObject;
        btnApply = goApply.GetComponent<UIButton>();
        goLoading = cacheTran.FindChild("loading").gameObject;
        // The lookups above must come first, since both update calls write through these fields.
        UpdateContent();
        UpdateApplyBtn();
        
        EventDelegate.Add(btnApply.onClick, OnApplyClick);
    }
    void OnApplyClick() {
        // With no ClanList above this row, the click does nothing.
        var list = NGUITools.FindInParents<ClanList>(transform);
        if (list != null) {
            list.ApplyJoinClan(this );
        }
    }
    void UpdateContent() {
        lbRanking.text = model.ranking.ToString();
        lbName.text = model.name;
        lbPsdName.text = model.president.name;
        lbPsdLevel.text = string.Format("Lv.{0}", model.president.level);
        lbMemeberCount.text = string.Format("{0} / {1}", model.member_count, model.member_limit); 
        lbPower.text = model.power.ToString();

        // In review mode the gift-money line keeps whatever text the prefab holds.
        if (!Defines.InReview)
        {
            lbHas_cnt.text = string.Format("已发红包[FFF100]{0}礼金[-], 未发红包[FFF100]{1}礼金[-]", model.has_cnt, model.not_cnt); 

        }
    }

    void UpdateApplyBtn() {
        var playerClanId = Player.instance().clan_id;
        // A player already in a clan (clan_id above zero) gets no apply controls. A player without
        // one sees the applied mark if the server flagged this clan as applied to, and the button
        // otherwise.
        if (playerClanId > 0 || playerClanId == model.id) {
            SetButton(ApplyState.None);
        } else if (model.is_applying) {
            SetButton(ApplyState.Applyed);
        } else {
            SetButton(ApplyState.CanApply);
        }
    }

    public void SetButton(ApplyState state, bool useAni = false) {
        switch (state) {
            // The CanApply and Applying cases don't touch the applied mark, so its visibility
            // stays as it was.
            case ApplyState.CanApply:
                btnApply.gameObject.SetActive(true);
                goLoading.SetActive(false);
                break;
            case ApplyState.Applying:
                btnApply.gameObject.SetActive(false);
                goLoading.SetActive(true);
                break;
            case ApplyState.Applyed:
                // The scale tween is enabled before the mark is shown, so the mark animates as it
                // appears; without useAni it simply appears.
                if (useAni) {
                    goApplyed.GetComponent<TweenScale>().enabled = true;
                }
                goApplyed.SetActive(true);
                goLoading.SetActive(false);
                btnApply.gameObject.SetActive(false);
                break;
            default:
                goApplyed.SetActive(false);
                goLoading.SetActive(false);
                btnApply.gameObject.SetActive(false);
                break;
        }
    }
}
