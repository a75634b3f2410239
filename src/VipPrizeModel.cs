/*
 * VipPrizeModel holds one prize as a key and count. VipTequanModel holds a privilege note and,
 * when "prize" exists, a day-prize model built from the same object.
 */
using System.Collections.Generic;
using SimpleJson;

public class VipPrizeModel : Model
{
    public int cnt {
        get;
        private set;
    }

    public string key {
        get;
        private set;
    }

    public VipPrizeModel()
    { }

    public VipPrizeModel(JsonObject info) : base(info)
    {
        cnt = GetInt("cnt");
        key = GetString("key");
    }
}

public class VipTequanModel : Model {
    public string note
    {
        get;
        private set;
    }

    DayPrizeView.DayPrizeModel mPrize;
    public DayPrizeView.DayPrizeModel prize
    {
        get { return mPrize; }
    }

    public VipTequanModel() { }

    public VipTequanModel(JsonObject info) : base(info)
    {
        note = GetString("note");
        object prize;
        // When "prize" is absent mPrize stays null, so callers of prize must allow for null.
        if (info.TryGetValue("prize", out prize))
        {
            List<object> pw = prize as List<object>;
            // The whole info object, not the prize list, is passed on together with the value 1.
            mPrize = new DayPrizeView.DayPrizeModel(1, info);
        }
    }
}
