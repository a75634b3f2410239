/*
 * Button bar for the ranking area. Each direct child of Container opens a view chosen by the
 * child's name, btn1 to btn4. A new view is created only when its field is null, which includes
 * after that view is destroyed. btn1 carries a light that follows the unread war count: it is set
 * at Start and updated through Player.onChange until OnDestroy unsubscribes.
 */
using UnityEngine;

public class BtnPanel : View
{
	RankZhanji zhanji;
	RankBang rankBang;
	RankShuoming rankSm;
	RankShop rkShop;
	void Start()
	{

        var panel = Find("Container");

        var tagnotice = Find("Container/btn1/light");
        tagnotice.gameObject.SetActive(Player.instance().GetUnread(Player.UnreadMsgType.War) > 0);

        // In review mode btn3 is hidden, and btn2 and btn1 move to x -83 and -166 to close the
        // gap.
        if (Defines.InReview)
        {
            var trcrownRank = Find("Container/btn3");
            trcrownRank.gameObject.SetActive(false);
            var six = Find("Container/btn2");
            six.gameObject.transform.localPosition = new Vector3(-83, 0, 0);
            var seven = Find("Container/btn1");
            seven.gameObject.transform.localPosition = new Vector3(-166, 0, 0);
        }
        else
        {
            var trcrownRank = Find("Container/btn3");
            trcrownRank.gameObject.SetActive(true);
        }
        // Iterating a Transform visits only its direct children, so nested objects get no click
        // handler.
        foreach (Transform tran in panel)
		{
			UIEventListener.Get(tran.gameObject).onClick += BtnItemOnclik;
		}

        Player.instance().onChange += OnPlayerChange;
	}

    void OnPlayerChange(string key, object val)
    {
        if (key == "unread")
        {
            // The unread value is cast to a pair of message type and count. Types other than War
            // are ignored.
            var pair = (System.Collections.Generic.KeyValuePair<Player.UnreadMsgType, int>)val;
            switch (pair.Key)
            {
                case Player.UnreadMsgType.War:
                    var tagnotice = Find("Container/btn1/light");
                    tagnotice.gameObject.SetActive(pair.Value > 0);
                    break;
            }
        }
    }

    void OnDestroy()
    {
        Player.instance().onChange -= OnPlayerChange;
    }

    void BtnItemOnclik(GameObject s)
	{
		// Dispatch uses the GameObject name, so renaming a child in the prefab stops that button
		// from opening anything.
		switch (s.name) {
			case "btn1":
				OpenZhanji();
				break;
			case "btn2":
				OpenDuihuan();
				break;
			case "btn3":
				OpenShuoming();
				break;
			case "btn4":
				OpenPaiming();
				break;
		}
	}
	
	void OpenZhanji()
	{
		if (zhanji == null)
        {
            zhanji = Util.CreateView<RankZhanji>();
        }
	}

	void OpenPaiming()
	{
		if (rankBang == null)
        {
            rankBang = Util.CreateView<RankBang>();
        }
    }

	void OpenShuoming()
	{
		if (rankSm == null)
        {
            rankSm = Util.CreateView<RankShuoming>();
        }
	}

	void OpenDuihuan()
	{
		if (rkShop == null)
        {
            rkShop = Util.CreateView<RankShop>();
        }
	}

    static System.Collections.Generic.Dictionary<string, int> acd;
}
