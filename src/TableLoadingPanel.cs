/*
 * Create instantiates the loading prefab under the given parent or the application root, without
 * showing it. Start sets the panel depth to the next unused one, so the panel draws above the
 * panels that exist when Start runs.
 */
using UnityEngine;

public class TableLoadingPanel : View {
    bool mInited = false;
    UIPanel panel;

    void Start() {
        Init();
    }

    void Init() {
        if (mInited) return;
        panel = this.GetComponent<UIPanel>();
        panel.depth = UIPanel.nextUnusedDepth;
        
        mInited = true;
    }

    public static TableLoadingPanel Create(GameObject parent = null) {
        GameObject prefab = Resources.Load("prefab2/common/tableLoadingPanel") as GameObject;
        if (parent == null) {
            parent = GameApplication.instance.gameObject;
        }
        GameObject go = NGUITools.AddChild(parent, prefab);
        TableLoadingPanel view = go.GetComponent<TableLoadingPanel>();
        return view;
    }
}
