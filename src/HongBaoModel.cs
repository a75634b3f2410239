/*
 * Parses one HongBao entry and derives its claim status from the state code, the remaining count
 * and the is_my flag.
 */
using UnityEngine;
using SimpleJson;

public class HongBaoModel : BasePlayerModel {

    public bool is_my = false;

	public HongBaoModel(){}

    public HongBaoModel(JsonObject obj) : base(obj)
    {
        state = GetInt("state");
        content = GetString("content");
        content2 = GetString("content2");
        count = GetInt("cnt");
        left_count = GetInt("left");
        is_my = GetBool("is_my");
        left_time = GetInt("left_time");
    }

    /// <summary>
    /// 内容
    /// </summary>
    public string content { get; protected set; }

    public int state { get; protected set; }

    public int count { get; protected set; }

    public int left_count { get; protected set; }

    /// <summary>
    /// The flags can overlap: state 1 with left 0 and is_my false is both grabable and is_empty.
    /// </summary>
    public bool grabable { get { return state == 1 && !is_my; } }

    public bool is_empty { get { return state == 2 || left_count == 0; } }

    public bool has_got { get { return state == 3; } }

    public int left_time { get; protected set; }

    public string content2 { get; protected set; }
}
