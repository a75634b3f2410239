// Stand-in of the game server's mail handlers (player.msgHandler): the mail list and claiming every
// attachment at once; one attachment is claimed by player.msgHandler.fetchPrize (Routes.Shop.cs).
// The account's mails [{id, title, content, add_time, prize?, state 0 / 1 claimed}]; its red dot
// msg1 counts the attachments not claimed yet.
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;

namespace GameServer
{
    static partial class Routes
    {
        static readonly Dictionary<string, Func<Ctx, JsonObject, object>> MailRoutes = new Dictionary<string, Func<Ctx, JsonObject, object>>
        {
            { "player.msgHandler.list", (c, b) => Server.Copy(c.List("mails")) },
            { "player.msgHandler.fetchAllPrize", FetchAllPrize },
        };

        static IEnumerable<JsonObject> Claimable(Ctx c)
        {
            return c.List("mails").Cast<JsonObject>().Where(m => N(m, "state") == 0 && m.ContainsKey("prize") && m["prize"] is List<object> && ((List<object>)m["prize"]).Count > 0);
        }

        /// <summary>Sets the mail red dot to the attachments still to claim.</summary>
        static void MailUnread(Ctx c) { SetUnread(c, "msg1", Claimable(c).Count()); }

        /// <summary>player.msgHandler.fetchAllPrize: every attachment not claimed yet; answers the prizes.</summary>
        static object FetchAllPrize(Ctx c, JsonObject body)
        {
            List<JsonObject> mails = Claimable(c).ToList();
            if (mails.Count == 0) throw new Refused("没有可领取的附件");
            JsonArray prizes = new JsonArray();
            foreach (JsonObject m in mails)
            {
                m["state"] = 1;
                GivePrizes(c, (List<object>)m["prize"]);
                prizes.AddRange((List<object>)Server.Copy(m["prize"]));
            }
            MailUnread(c);
            return prizes;
        }
    }
}
