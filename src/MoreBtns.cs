using UnityEngine;

// Marks the main screen's side-button panel (Container/MoreBtns); its buttons are wired in the prefab, UIMain only looks it up.
public class MoreBtns : MonoBehaviour
{
}
