// Stand-in of FingerGestures (touch gesture recognizers): the gesture events that the game's OnTap,
// OnDrag and OnSwipe message handlers receive. There is no touch input here, so nothing raises them;
// they hold where the gesture happened and, for a swipe, its direction.
using UnityEngine;

public static class FingerGestures
{
    public enum SwipeDirection
    {
        Right,
        Left,
        Up,
        Down,
        UpperLeftDiagonal,
        UpperRightDiagonal,
        LowerRightDiagonal,
        LowerLeftDiagonal,
    }
}

public class TapGesture
{
    /// <summary>Screen position of the tap.</summary>
    public Vector2 Position { get; set; }
}

public class DragGesture
{
    /// <summary>Current screen position of the dragging finger.</summary>
    public Vector2 Position { get; set; }
}

public class SwipeGesture
{
    public FingerGestures.SwipeDirection Direction { get; set; }
}
