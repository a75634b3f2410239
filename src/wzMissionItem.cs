/*
 * Item view that loads a stage picture for its info entry. UpdateInfo runs once, at Start. When
 * info is set, it reads id and pic and requests the image through NetworkResourceLoader. The
 * texture goes to the wzlist widget only if the view still exists and a texture arrived.
 */
using UnityEngine;
using System;
using SimpleJson;

public class wzMissionItem : View {

    public ActivityPanel.WzNode wzNode;

    public JsonObject info;
    void Start()
    {
        UpdateInfo();
    }

    void UpdateInfo()
    {
        // Without info nothing is requested, and info assigned after Start is not picked up here.
        if (info!=null)
        {
            int id = Convert.ToInt32(info["id"]);

            string image=info["pic"].ToString();
            NetworkResourceLoader.Instance.GetWzPic(image, "stage", id, (t) =>
            {
                if (this == null) {
                    return;
                }
                    
                if (t != null)
                {
                     this.Find<UITexture>("wzlist", gameObject.transform).mainTexture = t;
                   
                }
            });
        }
    }


}
