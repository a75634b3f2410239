/*
 * When the nearest parent widget is wider than 640, sets the grid's cell width to fixedWidth and
 * lays the grid out again.
 */
using UnityEngine;

public class GridFixedSize : MonoBehaviour {
    public int fixedWidth = 245;
    // Use this for initialization
    void Start() {
        var parentW = NGUITools.FindInParents<UIWidget>(this.transform);
        var grid = this.GetComponent<UIGrid>();

        if (parentW.width > 640)
        {
            grid.cellWidth = fixedWidth;
            grid.Reposition();
        }
    }
}
