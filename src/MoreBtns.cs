using UnityEngine;

// Marks the main screen's side-button panel (Container/MoreBtns); UIMain looks it up and joins its game-menu button (CaiDanButton).
public class MoreBtns : MonoBehaviour
{
}
