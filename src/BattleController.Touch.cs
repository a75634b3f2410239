using UnityEngine;

public partial class BattleController {
    // The positions and phase of the two pinch touches.
    // Began or Ended on either finger wins; otherwise Moved if either finger moved, else Stationary.
    TouchPhase GetTouchPositions(out Vector2 pos1, out Vector2 pos2)
    {
        Touch[] touches = Input.touches;
        Touch t1 = touches[0];
        Touch t2 = touches[1];
        pos1 = t1.position;
        pos2 = t2.position;

        if (t1.phase == TouchPhase.Began || t2.phase == TouchPhase.Began) {
            return TouchPhase.Began;
        }
        if (t1.phase == TouchPhase.Ended || t2.phase == TouchPhase.Ended
            || t1.phase == TouchPhase.Canceled || t2.phase == TouchPhase.Canceled) {
            return TouchPhase.Ended;
        }
        if (t1.phase == TouchPhase.Moved || t2.phase == TouchPhase.Moved) {
            return TouchPhase.Moved;
        }
        return TouchPhase.Stationary;
    }
}
