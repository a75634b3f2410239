/*
 * Guide overlay that pairs a full-screen click catcher with the GuideCursor. BlockInput shows the
 * catcher to swallow clicks, and BlockInput(false) releases it and hides the cursor.
 * MoveCursorAndWaitClick blocks input, moves the cursor to a target, waits for a click on the
 * cursor border and can forward OnClick to the target.
 */
using System.Collections;
using UnityEngine;

public class GuiderPanel : View
{
    public GuideCursor cursor;
    public UISprite mask;
    public UIWidget fullScreenWidget;
    bool clicked;
    bool cursorMoveFinished;

    protected override void Awake()
    {
        base.Awake();
        UIEventListener.Get(fullScreenWidget.gameObject).onClick = OnFullScreenClick;
    }

    void OnFullScreenClick(GameObject go)
    {
        clicked = true;
    }

    /// <summary>
    /// clicked is reset first so an earlier click does not end the wait; pass false to keep the
    /// catcher shown afterwards.
    /// </summary>
    public IEnumerator ListenClick(bool disableOnReturn = true)
    {
        clicked = false;
        fullScreenWidget.gameObject.SetActive(true);
        while (!clicked)
            yield return null;

        if (disableOnReturn)
            fullScreenWidget.gameObject.SetActive(false);
    }

    public void HideCursor()
    {
        cursor.gameObject.SetActive(false);
    }

    public Coroutine MoveCursor(Transform target, Vector2 size = default(Vector2))
    {
        return cursor.MoveTo(target, size);   
    }

    public Coroutine MoveCursorAndWaitClick(Transform target, Vector2 size = default(Vector2),bool sendClickMessage = false  )
    {
        return StartCoroutine(doMoveCursorAndWaitClick(target, size, sendClickMessage));
    }

    public void BlockInput(bool block = true)
    {
        fullScreenWidget.gameObject.SetActive(block);
        if (!block)
            cursor.gameObject.SetActive(false);
    }

    public void SetCursorActive(bool active = true)
    {
        cursor.gameObject.SetActive(active);
    }

    IEnumerator doMoveCursorAndWaitClick(Transform target, Vector2 size = default(Vector2), bool sendClickMessage = false)
    {
        BlockInput();
        yield return cursor.MoveTo(target, size);
        // Waits on cursor.clicked, which only border clicks after the move set, not on the
        // full-screen catcher.
        yield return StartCoroutine(doWaitClick());
        if (sendClickMessage)
        {
            // The real click landed on the cursor border, so the target's own OnClick handlers run
            // only through this message.
            target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            SetCursorActive(false);
        }
    }

    IEnumerator doWaitClick()
    {
        while (!cursor.clicked)
        {
            yield return null;
        }
    }

    public IEnumerator moveCursorTo(Transform target, Vector2 size = default(Vector2))
    {
        yield return cursor.MoveTo(target, size);
    }
}
