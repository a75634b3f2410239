/// <summary>
/// A popup with no logic of its own; it only runs the PopupView Awake.
/// </summary>
public class ClanXDShuoming : PopupView {
    void Awake()
    {
        base.Awake();
    }
}
