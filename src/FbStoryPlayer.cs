using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;

/// <summary>
/// Full-screen story player for dungeon and activity chapters. PlayStory loads the story's lines
/// from the server (NetworkManager.StoryDetail) and shows them one tap at a time in a StoryDialog
/// on the story-player prefab; the skip button ends it early. onEnd runs when it is over, also when
/// the story can't be loaded.
/// </summary>
public class FbStoryPlayer : MonoBehaviour
{
    public int storyId;
    public Action onEnd;

    private StoryDialog dialog;
    private bool tapped = false;

    /// <summary>
    /// Lines already fetched, by story id, so a replayed story is not requested again.
    /// </summary>
    private static Dictionary<int, List<JsonObject>> cache = new Dictionary<int, List<JsonObject>>();

    /// <summary>
    /// Instantiates the story-player prefab (BtnPanel/SkipBg, ViewContainer/StoryPic/...) under the
    /// application object. The caller attaches the StoryDialog.
    /// </summary>
    public static GameObject createPlayer()
    {
        GameObject prefab = Resources.Load<GameObject>("prefab2/fb/FbStoryPlayer");
        return NGUITools.AddChild(GameApplication.instance.gameObject, prefab);
    }

    public static void PlayStory(int storyId, Action onEnd)
    {
        GameObject go = createPlayer();
        go.SetActive(false);
        StoryDialog dialog = go.AddComponent<StoryDialog>();
        dialog.pic_path = "ViewContainer/StoryPic/Role";
        dialog.text_path = "ViewContainer/StoryPic/Border/TitleBg/DialogContent";
        dialog.name_path = "ViewContainer/StoryPic/Border/TitleBg/Label";
        FbStoryPlayer player = go.AddComponent<FbStoryPlayer>();
        player.storyId = storyId;
        player.onEnd = onEnd;
        player.dialog = dialog;
        dialog.Show(View.AnimatorType.None);
    }

    IEnumerator Start()
    {
        // The whole screen takes the taps that turn the lines.
        dialog.IsShowMask = true;
        dialog.onclick = OnTap;
        UIEventListener.Get(dialog.mask.gameObject).onClick = (GameObject g) => OnTap();

        List<JsonObject> lines = null;
        if (!cache.TryGetValue(storyId, out lines))
        {
            PomeloRequest req = NetworkManager.instance.StoryDetail(storyId);
            while (!req.IsDone)
            {
                yield return null;
            }
            PomeloResponse resp = req.Response;
            if (resp.IsOk)
            {
                JsonObject data = resp.getData();
                if (data != null && data.ContainsKey("list"))
                {
                    lines = Util.JsonArrayToList(data["list"]);
                    cache[storyId] = lines;
                }
            }
            else
            {
                Debug.LogWarning("story " + storyId + " not loaded: " + resp.getErr());
            }
        }

        if (lines != null)
        {
            foreach (JsonObject line in lines)
            {
                ShowLine(line);
                tapped = false;
                while (!tapped && !dialog.skiped)
                {
                    yield return null;
                }
                if (dialog.skiped)
                {
                    break;
                }
            }
        }
        Finish();
    }

    void ShowLine(JsonObject line)
    {
        string name = line.ContainsKey("name") ? Convert.ToString(line["name"]) : string.Empty;
        string pic = line.ContainsKey("pic") ? Convert.ToString(line["pic"]) : string.Empty;
        dialog.setName(name);
        // A line without a picture is the narrator's; the text then takes the whole width.
        dialog.setPic(string.IsNullOrEmpty(pic) ? null : Resources.Load<Texture2D>("images/png/" + pic));
        dialog.setText(line.ContainsKey("text") ? Convert.ToString(line["text"]) : string.Empty);
        dialog.setTextPositionAndSize(new Vector3(300f, -58f), 560, 171);
    }

    void OnTap()
    {
        tapped = true;
    }

    void Finish()
    {
        Action cb = onEnd;
        onEnd = null;
        Destroy(gameObject);
        if (cb != null)
        {
            cb();
        }
    }
}
