using UnityEngine;

// Marks the city map's terrain layer (BackgroundLayer); HomeController only looks it up.
public class BackgroundController : MonoBehaviour
{
}
