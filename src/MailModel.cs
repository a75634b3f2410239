/*
 * Parses one mail row without the Model base. Each key is checked first, so missing fields keep
 * their defaults, and the prize list is built from the prize array.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJson;

public class MailModel{

    public int id;
    public int type = 1;
    public string title = string.Empty;
    public string content = string.Empty;
    public DateTime time;
    public List<DropItemModel> prizes = new List<DropItemModel>();
    /// <summary>
    /// Stays -1 until the row supplies a state. canFetch needs state 0 and at least one parsed
    /// prize.
    /// </summary>
    public int state = -1;

    public MailModel(JsonObject mail)
    {
        if(mail.ContainsKey("id"))
        {
            id = Convert.ToInt32(mail["id"]);
        }
        if (mail.ContainsKey("title"))
        {
            title = Convert.ToString(mail["title"]);
        }
        if (mail.ContainsKey("content"))
        {
            content = Convert.ToString(mail["content"]);
        }
        // Without add_time, the time is the timestamp-0 value rather than an unset DateTime.
        if (mail.ContainsKey("add_time"))
        {
            time = Util.TimestampToDateTime(Convert.ToDouble(mail["add_time"]));
        }
        else
        {
            time = Util.TimestampToDateTime(0);
        }

        if(mail.ContainsKey("prize") && mail["prize"] is List<object>)
        {
            List<object> ls = mail["prize"] as List<object>;
            if (ls != null)
            {
                // Each prize is parsed on its own; a bad entry is logged and skipped, so the mail
                // keeps the rest.
                ls.ForEach(p =>
                {
                    try
                    {
                        DropItemModel item = new DropItemModel((JsonObject)p);
                        prizes.Add(item);
                    }
                    catch(Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                });
            }
        }

        if(mail.ContainsKey("state"))
        {
            state = Convert.ToInt32(mail["state"]);
        }
    }

    public bool canFetch { get { return state == 0 && prizes.Count>0; } }
}
