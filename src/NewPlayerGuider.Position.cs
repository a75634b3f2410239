using UnityEngine;

public partial class NewPlayerGuider {
    // The centre and size of target in the cursor's parent space, for the guide cursor to frame a
    // building: the box around the building's origin and its PolygonCollider2D points (the diamond
    // that BuildingController sets), each projected by InversePoint.
    private void getRelatePosition(Camera uiCamera, Camera worldCamera, Transform target, Transform cursor, out Vector3 pos, out Vector2 size) {
        Vector3 min = InversePoint(uiCamera, worldCamera, cursor, target.position);
        Vector3 max = min;
        PolygonCollider2D poly = target.GetComponent<PolygonCollider2D>();
        if (poly != null) {
            foreach (Vector2 p in poly.points) {
                Vector3 v = InversePoint(uiCamera, worldCamera, cursor, target.TransformPoint(p));
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
        }
        // The cursor stays on the UI plane.
        pos = new Vector3((min.x + max.x) / 2f, (min.y + max.y) / 2f, 0f);
        size = new Vector2(max.x - min.x, max.y - min.y);
    }
}
