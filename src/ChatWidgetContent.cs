/*
 * Holds the ticker's lines. Add moves a label under the table, activates it, trims the older rows
 * and repositions the table.
 */
using UnityEngine;

public class ChatWidgetContent : MonoBehaviour
{
    private UIPanel mPanel;
    private ChatWidgetContentTable mTable;
    private Transform mTranTable;
    private bool mStarted = false;

    Transform tranCached;

    void Start()
    {
        mStarted = true;

        tranCached = transform;

        mPanel = GetComponent<UIPanel>();
        mTable = Util.Find<ChatWidgetContentTable>(tranCached, "Table");
        mTranTable = mTable.transform;
    }

    void UpdateTable()
    {
        //清除过多内容
        for (int i = mTranTable.childCount; i > 1; --i)
        {
            // Runs childCount-1 times and always takes index 0; with three children, the two at
            // the front are destroyed and the one just added remains.
            Transform t = mTranTable.GetChild(0);
            NGUITools.Destroy(t.gameObject);
        }

        mTable.Reposition();
    }

    public void Add(GameObject child)
    {
        child.transform.parent = mTranTable;
        child.SetActive(true);
        UpdateTable();
    }
}
