/*
 * One search result. Start shows the model's head and name, and OnBtnHandler hands the model to
 * the nearest ChatSearch ancestor to add a private chat entry.
 */
using UnityEngine;

public class SearchPersonItem : MonoBehaviour {

    /// <summary>
    /// Must be set before Start, which reads its name.
    /// </summary>
    public BasePlayerModel model { get; set; }
    // Use this for initialization
    void Start () {
        GeneralHead head = Util.Find<GeneralHead>(transform, "GeneralHead");
        head.playerModel = model;
        UILabel personName = Util.Find<UILabel>(transform, "Label");
        personName.text = model.name;
        UIButton btn = GetComponent<UIButton>();
    }


    public void OnBtnHandler()
    {
        ChatSearch parent = NGUITools.FindInParents<ChatSearch>(gameObject);
        if (parent != null)
        {
            parent.SendAddPrivateItem(model);
        }
    }
}
