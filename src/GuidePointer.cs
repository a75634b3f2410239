/*
 * Speech-bubble pointer placed beside a target widget, where the direction picks the side and how
 * the sprite, label and bob tween are arranged. Create loads the prefab under a shared panel drawn
 * above the target's panel and attaches it to the current controller. Start lays the pointer out
 * and takes selection, so deselecting it closes it. Clicking the pointer forwards OnClick to the
 * target's collider and closes it.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuidePointer : View
{
    public enum Direction
    {
        Auto,
        Left,
        Up,
        Right,
        Down
    }

    public Transform target;
    public string text = string.Empty;
    public Vector3 offset = new Vector3();
    public Direction direction;
    UILabel label;
    UISprite sprite;
    Direction currDirection;

    void Start()
    {
        label = FindLabel("Sprite/Label");
        sprite = Find<UISprite>("Sprite");
        updateView();
        UICamera.selectedObject = gameObject;
    }

    void OnSelect(bool isSelected)
    {
        if (!isSelected)
            Close(View.AnimatorType.None, null, true, 0.2f);
    }

    /// <summary>
    /// Lists only enabled pointers; DestroyAll closes a copy so that removals from OnDisable during
    /// closing do not disturb the loop.
    /// </summary>
    static List<View> instances = new List<View>();

    void OnEnable()
    {
        instances.Add(this);
    }

    void OnDisable()
    {
        instances.Remove(this);
    }

    /// <summary>
    /// Counts pointers made by Create; OnDestroy decrements it and removes the shared panel once it
    /// reaches zero.
    /// </summary>
    static int instanceCount = 0;

    public static void DestroyAll()
    {
        var copy = new List<View>(instances);
        copy.ForEach(v => v.Close(View.AnimatorType.None, null, true, 0.2f));
    }

    void OnClick()
    {
        if (target == null)
            return;
        var coll = NGUITools.FindInParents<BoxCollider>(target);
        if (coll != null)
        {
            coll.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            Close(View.AnimatorType.None, null, true, 0.2f);
        }
    }

    protected override void OnShow()
    {
        base.OnShow();
        UICamera.selectedObject = gameObject;
    }

    void updateView()
    {
        currDirection = direction;
        var widget = GetComponent<UIWidget>();
        label.text = text;
        // Only vertical directions resize the widget and swap the sprite; Auto and horizontal
        // directions keep the prefab's own.
        switch (currDirection)
        {
            case Direction.Left:
            case Direction.Right:
                break;
            case Direction.Up:
            case Direction.Down:
                widget.SetDimensions(214, 140);
                sprite.spriteName = "bg_all_guide_02";
                break;
        }

        var tWidget = target.GetComponent<UIWidget>();
        // NGUI GetSides gives the target's left, top, right and bottom edge midpoints in this
        // transform's space, indexed 0 to 3.
        var sides = tWidget.GetSides(transform);
        var pos = new Vector3();
        var tween = sprite.GetComponent<TweenPosition>();
        switch (currDirection)
        {
            // Left sits outside the target's right edge and Right outside its left edge, each
            // shifted by half this widget's width so the bubble ends at the edge; Right also flips
            // the sprite.
            case Direction.Left:
                pos = sides[2];
                pos.x += widget.width / 2f;
                break;
            case Direction.Right:
                pos = sides[0];
                pos.x -= widget.width / 2f;
                sprite.flip = UIBasicSprite.Flip.Horizontally;
                label.transform.localPosition = new Vector3(-14, 0);
                break;
            // Up sits below the bottom edge and Down above the top edge, each half the widget's
            // height away, with the tween bobbing 10 units toward the target.
            case Direction.Up:
                pos = sides[3];
                pos.y -= widget.height / 2f;
                sprite.flip = UIBasicSprite.Flip.Vertically;
                tween.from = new Vector3(0, -10, 0);
                tween.to = new Vector3(0, 0, 0);
                label.transform.localPosition = new Vector3(0, -22);
                break;
            case Direction.Down:
                pos = sides[1];
                pos.y += widget.height / 2f;
                tween.from = new Vector3(0, 10, 0);
                tween.to = new Vector3(0, 0, 0);
                label.transform.localPosition = new Vector3(0, 16);
                break;
        }
        if (offset != default(Vector3))
            pos += offset;
        this.transform.localPosition = pos;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        instanceCount--;
        if (instanceCount <= 0)
            Destroy(panel.gameObject);
    }

    static UIPanel panel = null;

    /// <summary>
    /// The panel is created once under the application object, and depth applies only then, so
    /// later calls keep the first depth.
    /// </summary>
    static UIPanel getPanel(int depth = 20)
    {
        if (panel == null)
        {
            panel = NGUITools.AddChild<UIPanel>(GameApplication.instance.gameObject);
            panel.depth = depth;
        }
        return panel;
    }

    public static GuidePointer Create(Transform target, Direction direction, string text = "", Vector3 v3 = default(Vector3))
    {
        int depth = 20; 
        // The pointer is drawn two above the target's panel, or at 20 when the target has none;
        // for example, a panel at depth 5 gives 7.
        var panel = NGUITools.FindInParents<UIPanel>(target);
        if (panel != null)
            depth = panel.depth + 2;
        var go = NGUITools.AddChild(getPanel(depth).gameObject, Resources.Load<GameObject>("prefab2/guide/GuidePointer"));
        var gp = go.GetComponent<GuidePointer>();
        gp.target = target;
        gp.direction = direction;
        gp.text = text;
        gp.offset = v3;

        GameApplication.instance.CurrentController.AttachObject(go);
        GameApplication.instance.CurrentController.AttachObject(go);
        instanceCount++;
        return gp;
    }
}
