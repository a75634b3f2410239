/*
 * Carries one broadcast's content text and the guild id it belongs to, both read from one row with
 * an empty string or 0 as defaults.
 */
using UnityEngine;
using SimpleJson;

public class HongBaoBroadcastModel : Model {

	public HongBaoBroadcastModel(){}

    public HongBaoBroadcastModel(JsonObject obj) : base(obj)
    {
        clan_id = GetInt("clan_id");
        content = GetString("content");
    }

    public int clan_id { get; protected set; }

    /// <summary>
    /// 内容
    /// </summary>
    public string content { get; protected set; }
}
