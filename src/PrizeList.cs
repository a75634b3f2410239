/*
 * Builds one DropItem child per DropItemModel in list and lays them out with the UIGrid on the
 * same object. Setting list before Start only stores it, and Start builds from it; setting it
 * afterwards destroys the old items and builds new ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrizeList : View
{
    private GameObject prefabItem;
    private UIGrid grid;
    private UIWidget widget;
    private List<DropItemModel> _list = new List<DropItemModel>();
    public List<DropItemModel> list {
        get {
            return _list;
        }
        set {
            _list = value;
            if(mStarted) {
                RefreshItems();
            }
        }
    }
    private List<DropItem> items = new List<DropItem>();
    public bool missBool = false;

    private bool mStarted = false;

    // Use this for initialization
    void Start()
    {
        prefabItem = UnityEngine.Resources.Load<UnityEngine.GameObject>("prefab2/common/PrizeItem");
        widget = GetComponent<UIWidget>();
        grid = GetComponent<UIGrid>();
        RefreshItems();
        mStarted = true;
    }

    private void RefreshItems() {
        if(mStarted && items.Count > 0) {
            items.ForEach(delegate(DropItem it) {
                // Detaching before Destroy removes the item from the grid at once, because Destroy
                // only takes effect at the end of the frame.
                it.transform.parent = null;
                GameObject.Destroy(it.gameObject);
            });
            items.Clear();
        }
        list.ForEach(delegate(DropItemModel p)
        {
            createItem(p);
        });
        grid.repositionNow = true;
    }

    private void createItem(DropItemModel prize)
    {
        var drop = DropItem.Create(gameObject, prize);
        if (!missBool)
        {
            drop.labelColor = "543b18";
        }
        items.Add(drop);
    }
}
