/*
 * Animated highlight cursor that tweens from where it is to a target transform and resizes its
 * border to the target's size. It records when the border is clicked after arrival. MoveTo resets
 * the click flag and returns a coroutine that ends on arrival, after which callers poll clicked.
 * The finger object is hidden while moving and shown again on arrival.
 */
using System.Collections;
using UnityEngine;

public class GuideCursor : MonoBehaviour
{
    TweenPosition tweenPosition;
    TweenTransform tweenTransform;
    TweenHeight tweenHeight;
    TweenWidth tweenWidth;
    public GameObject finger;
    public UIWidget borderWidget;
    public bool clicked;
    public bool isMoving;
    bool mStarted;

    void Awake()
    {
        tweenPosition = NGUITools.AddMissingComponent<TweenPosition>(gameObject);
        tweenTransform = NGUITools.AddMissingComponent<TweenTransform>(gameObject);
        var border = transform.FindChild("border");
        tweenHeight = border.GetComponent<TweenHeight>();
        tweenWidth = border.GetComponent<TweenWidth>();
        tweenPosition.enabled = false;
        tweenTransform.enabled = false;
        UIEventListener.Get(border.gameObject).onClick += OnBorderClick;
    }

    void Start()
    {
        mStarted = true;
        if (borderWidget == null)
            borderWidget = transform.FindChild("border").GetComponent<UIWidget>();
    }

    void OnBorderClick(GameObject go)
    {
        // Clicks during a move are ignored, so only a click on the settled cursor counts.
        if (!isMoving)
            clicked = true;
    }

    public Coroutine MoveTo(Transform target, Vector2 size = default(Vector2))
    {
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        isMoving = true;
        clicked = false;
        return StartCoroutine(doMoveTo(target, size));
    }

    IEnumerator doMoveTo(Transform target, Vector2 size = default(Vector2))
    {
        SetFingerActive(false);

        // Waits for Start so borderWidget has been looked up before the size tweens use it.
        while (!mStarted)
            yield return null;

        tweenTransform.from = transform;
        tweenTransform.to = target;
        tweenTransform.duration = 0.5f;

        bool size_set = false;
        var w = target.GetComponent<UIWidget>();
        // Size comes first from the explicit argument, then from the target's UIWidget, then from
        // its BoxCollider x and y; otherwise the border keeps its current size.
        if (size != default(Vector2))
            size_set = true;
        else if (w != null)
        {
            size = w.localSize;
            size_set = true;
        }
        else
        {
            var box = target.GetComponent<BoxCollider>();
            if (box != null)
            {
                size = new Vector2(box.size.x, box.size.y);
                size_set = true;
            }
        }


        tweenTransform.ResetToBeginning();
        tweenTransform.PlayForward();
        if (size_set)
        {
            TweenWidth.Begin(borderWidget, 0.5f, (int)size.x);
            TweenHeight.Begin(borderWidget, 0.5f, (int)size.y);
        }

        // The tween is reset and played again after the size tweens begin; the one-shot onFinished
        // handler added next marks the arrival.
        tweenTransform.ResetToBeginning();
        bool arrived = false;
        EventDelegate.Add(tweenTransform.onFinished, () =>
        {
            arrived = true;
        }, true);
        tweenTransform.PlayForward();

        while (!arrived)
            yield return null;

        SetFingerActive(true);
        isMoving = false;
    }

    void SetFingerActive(bool active)
    {
        if (finger != null)
            finger.SetActive(active);
    }
}
