/*
 * Base popup for clan screens that loads clan data in coroutines. GetMembers asks the server for
 * the members of model.id and passes each row to the model as a JSON object. IsMembersLoaded is
 * set only on a successful reply, so after a failure the next call asks again, and after a success
 * it returns at once.
 */
using System.Collections;
using SimpleJson;
using UnityEngine;

public class Clan : PopupView {
    public Clan() {
    }
    public ClanModel model { get; set; }
    public bool IsMembersLoaded { get; private set; }
    protected IEnumerator GetMembers() {
        if (IsMembersLoaded) {
            yield break;
        }

        var nm = NetworkManager.instance;
        string url = "player.clanHandler.member";
        var data = new JsonObject();
        data.Add("clan_id", model.id);
        var request = nm.Request(url, data);
        // Polls once per frame until the network request has finished.
        while (!request.IsDone) {
            yield return null;
        }
        var response = request.Response;
        if (response.IsOk) {
            var json = response.getData();
            var member_list = new System.Collections.Generic.List<JsonObject>();
            foreach (object row in (System.Collections.Generic.List<object>)json["list"]) {
                member_list.Add(row as JsonObject);
            }
            model.SetMembers(member_list);
            IsMembersLoaded = true;
        }
    }
    protected IEnumerator doShowMembers() {
        yield return null;
    }
    protected IEnumerator GetApplyList() {
        var request = Player.instance().QueryClanApplyList(null);
        while (!request.IsDone) {
            yield return null;
        }
    }
}
