/*
 * Base for city popups that keeps every open instance in a static list so CloseAll can dismiss
 * them together.
 */
using System.Collections.Generic;
public class CityView : PopupView {

    [System.NonSerialized]
    public CityUIPanel cityUI;

    protected bool DontDestroyOnClose = false;

    static List<CityView> viewListOpened = new List<CityView>();


    public static void CloseAll()
    {
        // Iterates a copy so that views removed from viewListOpened during the loop do not disturb
        // the iteration.
        List<CityView> views = new List<CityView>(viewListOpened);
        views.ForEach((CityView v) =>
        {
            // Views flagged DontDestroyOnClose are hidden instead of closed, so they can be shown
            // again.
            if (v.DontDestroyOnClose)
                v.Hide(View.AnimatorType.None, null);
            else
                v.Close(View.AnimatorType.None, null, true);
        });
    }

    protected override void BeforeShow()
    {
        base.BeforeShow();
        viewListOpened.Add(this);
    }

    protected override void BeforeClose()
    {
        base.BeforeClose();
        viewListOpened.Remove(this);
    }

    /// <summary>
    /// Also removes the view on destroy, covering views destroyed without passing through
    /// BeforeClose.
    /// </summary>
    protected virtual void OnDestroy()
    {
        viewListOpened.Remove(this);
    }
}
