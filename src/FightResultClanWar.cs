using SimpleJson;

/// <summary>
/// 帮派战场战报。
/// </summary>
public class FightResultClanWar : Model
{
    public FightResultClanWar(JsonObject obj = null)
        : base(obj)
    { 
    }
    /// <summary>
    /// Zero until the base Model fills these from the JSON.
    /// </summary>
    public int gamePoint;   //胜利获得的帮派战积分
    public int hurt;        //攻击的伤害
}
