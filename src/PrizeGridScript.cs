using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grid of drop-item icons for one prize row (data.prizes). Setting data before Start draws it in
/// Start; later changes are drawn by UpdateContent. Item names are drawn dark unless ColorResert
/// gives them back the label's own colour.
/// </summary>
public class PrizeGridScript : MonoBehaviour
{
    public DayPrizeView.DayPrizeModel data;

    private List<DropItem> items = new List<DropItem>();
    private UIGrid grid;

    void Start()
    {
        grid = GetComponent<UIGrid>();
        if (data != null && items.Count == 0)
        {
            UpdateContent();
        }
    }

    public void UpdateContent()
    {
        if (grid == null)
        {
            grid = GetComponent<UIGrid>();
        }
        // Detached before Destroy so the reposition below skips the dying items.
        items.ForEach(it =>
        {
            it.transform.parent = null;
            Destroy(it.gameObject);
        });
        items.Clear();
        if (data == null)
        {
            return;
        }
        data.prizes.ForEach(prize =>
        {
            DropItem drop = DropItem.Create(gameObject, new DropItemModel(prize));
            drop.labelColor = "543b18";
            items.Add(drop);
        });
        if (grid != null)
        {
            grid.repositionNow = true;
        }
    }

    public void ColorResert()
    {
        items.ForEach(it =>
        {
            it.labelColor = string.Empty;
            // An item already started shows its name now; one not started reads the colour in its
            // Start.
            UILabel lb = it.FindLabel("Label");
            if (lb != null && !string.IsNullOrEmpty(lb.text))
            {
                lb.text = it.getLabelText();
            }
        });
    }
}
