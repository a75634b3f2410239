/*
 * List row that, on Start, finds its three labels and fills them once from model, so later model
 * changes aren't redrawn.
 */
using UnityEngine;


public class ClanGiveRankingItem : ListItem<ClanGiveRankingModel>
{
    UILabel lbRanking;
    UILabel lbName;
    UILabel lbText;

    void Start()
    {
        var tra = transform;
        lbRanking = Util.Find<UILabel>(tra, "ranking");
        lbName = Util.Find<UILabel>(tra, "name");
        lbText = Util.Find<UILabel>(tra, "content");

        // Ranks 1 to 9 get padding spaces around the number, while 10 and up use the format
        // without them.
        lbRanking.text = string.Format(model.ranking > 9 ? "第{0}名" : "第 {0} 名", model.ranking);
        lbName.text = model.name;
        string content = model.is_give ? "共存入[d43dd7]礼金{0}[-]" : "共抢到[d43dd7]礼金{0}[-]";
        lbText.text = string.Format(content, model.total);
    }
}
