/*
 * Lists the VIP rewards of a DropItemModel as rows in a scrolling grid, one row per entry in
 * model.vip_get. Start finds the scroll view and grid and loads the row prefab. It then builds the
 * rows only if model was assigned before Start ran.
 */
using UnityEngine;

using SimpleJson;

public class VipDetail : View {

    /// <summary>
    /// Must be set before Start runs; rows are not built later.
    /// </summary>
    public DropItemModel model;

    UIScrollView view;
    UIGrid grid;
    GameObject prefab;

	// Use this for initialization
	void Start () {
        view = this.Find<UIScrollView>("view");
        grid = this.Find<UIGrid>("view/Grid");
        prefab = Resources.Load("prefab2/shop/VipDeItem") as GameObject;
        if (model != null)
        {
            ShowInfo();
        }
	}

    void ShowInfo() {
        // With no entries the grid is left untouched and not repositioned.
        if (this.model.vip_get.Count == 0)
        {
            return;
        }
        // Each entry is a JsonObject turned into its own DropItemModel for one row.
        this.model.vip_get.ForEach((item) => {
            JsonObject data = item as JsonObject;
            GameObject obj = NGUITools.AddChild(grid.gameObject, prefab);
            DropItemModel model = new DropItemModel(data);
            // The icon goes under the row's item child at 100 by 100, offset 12 down, with its
            // name and count hidden.
            DropItem drop_item = DropItem.Create(Find("item", obj.transform).gameObject, model, new Vector2(100, 100), new Vector2(0, -12));
            drop_item.name_enabled = false;
            drop_item.num_enabled = false;
            drop_item.depth = 1;
            GameItemIntroduction introd = null;
            Defines.item_desc.TryGetValue(model.type, out introd);
            // Equipment, generals and their pieces use the item's own desc; other types prefer the
            // shared item_desc entry and fall back to the item's desc.
            if (model.type == GameItemType.Equip || model.type == GameItemType.EquipPiece || model.type == GameItemType.General || model.type == GameItemType.GeneralFragment)
            {
                this.Find<UILabel>("desc", obj.transform).text = model.desc;
            }
            else {
                this.Find<UILabel>("desc", obj.transform).text = introd != null ? introd.desc : model.desc;
            }
            // A name in the entry wins; otherwise the item_desc name is used, or an empty label
            // when there is none.
            if (data.ContainsKey("name"))
            {
                this.Find<UILabel>("name", obj.transform).text = data["name"].ToString();
            }
            else {
                this.Find<UILabel>("name", obj.transform).text = introd != null ? introd.name : string.Empty;
            }
        });
        // Relayout and scroll reset come after all rows are added, so both see the full list.
        grid.Reposition ();
        view.ResetPosition();
    }

    public void ClosePanel()
    {
        // Closes without animation.
        this.Close(View.AnimatorType.None, null, true, 0.2f, 0);
    }
}
