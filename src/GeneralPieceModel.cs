using UnityEngine;
using System;
using SimpleJson;

using Object = System.Object;


/// <summary>
/// Represents an item.
/// </summary>
public class GeneralPieceModel : BaseGeneralModel
{

    public int cnt;
    public string item_id;
    public int mline;

    public GeneralPieceModel()
    {

    }

    /// <summary>
    /// Initializes a new instance with values defined in config.
    /// </summary>
    /// <param name="cfg">The JSON Object of an item defined in config.</param>
    public GeneralPieceModel(JsonObject cfg)
        : base(cfg)
    {
        cnt = GetInt("cnt");
        item_id = GetString("item_id");
        mline = GetInt("mline");
    }

    /// <summary>
    /// Fraction of the required pieces held. For example, cnt 30 with mline 50 gives 0.6, and cnt
    /// 60 gives 1.2, as the value is not capped. It is 0 when mline is zero or negative, which
    /// avoids dividing by zero.
    /// </summary>
    public float Count
    {
        get
        {
            if (mline > 0)
            {

                return (float)cnt / (float)mline;
            }
            return 0;
        }

    }

}
