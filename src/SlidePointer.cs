/*
 * Draws a pointer between two objects on the UI layer. Point converts both positions into the UI
 * camera, stretches and rotates the angle widget to span them, then tweens the finger along it.
 */
using UnityEngine;

public class SlidePointer : MonoBehaviour
{
    UIWidget mWidget;
    public Transform TransformAngle;
    public Transform TransformFinger;

    // Use this for initialization
    void Start()
    {
        mWidget = GetComponent<UIWidget>();
    }

    void SetFinger(Vector3 to)
    {
        TweenPosition tp = Util.Find<TweenPosition>(transform, "finger");
        tp.from = Vector3.zero;
        tp.to = to;
        tp.ResetToBeginning();
        tp.Play();
    }

    public void Point(GameObject go_from, GameObject go_to, Camera camera_go)
    {
        Transform tran = transform;

        Camera camera_ui = NGUITools.FindCameraForLayer(gameObject.layer);
        Vector3 from = Util.GetPositionInOtherCamera(camera_go, go_from.transform, camera_ui);
        Vector3 to = Util.GetPositionInOtherCamera(camera_go, go_to.transform, camera_ui);

        tran.position = from;

        Vector3 pos1 = tran.localPosition;
        Vector3 pos2 = tran.parent.InverseTransformPoint(to);

        UIWidget widget = TransformAngle.GetComponent<UIWidget>();

        // The height equals the local distance, so the widget reaches exactly from start to
        // target.
        widget.height = Mathf.RoundToInt(Vector3.Distance(pos1, pos2));

        Vector2 dif = pos2 - pos1;
        float angle = Vector3.Angle(Vector2.up, dif);
        // Vector3.Angle is unsigned, from 0 to 180, so targets to the right get a negative z
        // rotation. Example: dif (1,1) gives 45, which becomes -45 and tilts the up-pointing
        // widget right.
        if (dif.x > 0)
            angle = -angle;
        TransformAngle.localEulerAngles = new Vector3(0, 0, angle);

        gameObject.SetActive(true);

        // GetSides lists left, top, right, bottom, so index 1 is the top edge, the far end where
        // the finger stops.
        SetFinger(widget.GetSides(tran)[1]);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
