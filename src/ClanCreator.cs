/*
 * Clan creation form. Start moves the form to y = -330, shows the gem and blue-gem costs from
 * ServerCfg and hooks up the create button. A click checks the player's gems against the cost,
 * then doCreateClan sends the trimmed name. Any server error appears in the tips label, which
 * SetTips hides whenever its text is empty.
 */
using UnityEngine;
using System.Collections;
using System;
using SimpleJson;

public class ClanCreator : MonoBehaviour
{
    private UILabel errTips;
    private UILabel lbGemNeed;
    private UILabel lbGemBlueNeed;
    private UIInput inputName;
    private MyClan myClan;

    void Start()
    {
        Transform t = transform;
        Vector3 pos = t.localPosition;
        pos.y = -330;
        t.localPosition = pos;

        errTips = Util.Find<UILabel>(t, "Sprite/tips");
        lbGemNeed = Util.Find<UILabel>(t, "needBlue/num1");
        lbGemBlueNeed = Util.Find<UILabel>(t, "needBlue/num2");

        inputName = Util.Find<UIInput>(t, "Sprite/Input");
        lbGemNeed.text = ServerCfg.Instance.clan_create_cost.gem.ToString();
        lbGemBlueNeed.text = ServerCfg.Instance.clan_create_cost.gem_blue.ToString();
        SetTips(string.Empty);
        CreateClan();
        UIEventListener.Get(t.Find("creatBtn").gameObject).onClick = CreatOnClick;

    }
    void SetTips(string tips)
    {
        errTips.text = tips;
        // The label is visible only while it has text, so SetTips(string.Empty) both clears it and
        // hides it.
        errTips.gameObject.SetActive(!string.IsNullOrEmpty(tips));
    }
    private void CreatOnClick(GameObject s)
    {
        string name = inputName.value.Trim();
        Player p = Player.instance();
        ServerCfg.CostCfg create_cost = ServerCfg.Instance.clan_create_cost;
        // The sum of both gem kinds is compared with the gem_blue cost. If it is short, GemTips is
        // shown with the gem cost and no request is sent.
        if (p.gem_blue + p.gem < create_cost.gem_blue)
        {
            MessageBox.GemTips(create_cost.gem);
            return;
        }
        StartCoroutine(doCreateClan(name));
    }
    public void CreateClan()
    {
        string name = inputName.value.Trim();
        if (string.IsNullOrEmpty(name) || inputName.defaultText.Equals(name))
        {
            SetTips(string.Empty);
            return;
        }

    }

    IEnumerator doCreateClan(string name)
    {

        var req = Player.instance().CreateClan(name);
        while (!req.IsDone)
        {
            yield return null;
        }

        var resp = req.Response;
        // Nothing happens here on success; only an error reaches the tips label.
        if (!resp.IsOk)
        {
            SetTips(resp.getErr());
        }
    }
    public void OnClanNameInputSubmit()
    {
        inputName.RemoveFocus();
    }
    public void OnClanNameInputChange()
    {
        // Any edit to the name clears a previous error.
        SetTips(string.Empty);
    }
}
