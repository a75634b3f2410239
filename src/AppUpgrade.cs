using UnityEngine;

/// <summary>
/// "New version" dialog shown when the gate asks for an app upgrade. The upgrade button opens the
/// download url; the game can't be entered with the old version, so the other button quits.
/// </summary>
public class AppUpgrade : View
{
    public string url = string.Empty;
    public string text = string.Empty;

    void Start()
    {
        FindLabel("Container/text").text = text;
        EventDelegate.Add(Find<UIButton>("Container/btnUpgrade").onClick, OnUpgradeClick);
        EventDelegate.Add(Find<UIButton>("Container/btnQuit").onClick, OnQuitClick);
    }

    void OnUpgradeClick()
    {
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }

    void OnQuitClick()
    {
        Application.Quit();
    }

    /// <summary>
    /// Creates the dialog under the application object; the caller shows it.
    /// </summary>
    public static AppUpgrade Create(string url, string text)
    {
        GameObject prefab = Resources.Load<GameObject>("prefab2/welcome/AppUpgrade");
        GameObject go = NGUITools.AddChild(GameApplication.instance.gameObject, prefab);
        go.SetActive(false);
        AppUpgrade view = NGUITools.AddMissingComponent<AppUpgrade>(go);
        view.url = url;
        view.text = text;
        return view;
    }
}
