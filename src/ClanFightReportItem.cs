/*
 * Shows one clan fight report row and, when its log button is clicked, opens a fightInfo view for
 * the row model's tpid.
 */
using UnityEngine;

public class ClanFightReportItem : ClanFightPlayerItem<ClanFightPlayerModel>
{
    private UIButton btnLog;
    private fightInfo info;

    void Start()
    {
        btnLog = Util.Find<UIButton>(transform, "btnLog");
        base.Start();
        UpdateContent();
        EventDelegate.Add(btnLog.onClick, delegate() {
            BtnOnClick();
        });
        btnLog.gameObject.SetActive(true);
    }

    private void BtnOnClick()
    {
        // The view is created once, and later clicks do nothing while info holds it.
        if (this.info == null)
        {
            this.info = Util.CreateView<fightInfo>("");
            this.info.tpid = this.model.tpid;
        }
    }
}
