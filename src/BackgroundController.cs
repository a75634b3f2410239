using UnityEngine;

// Marks the city map's terrain layer (BackgroundLayer); HomeController looks it up. A tap on the bare
// map goes to the map's handler (it clears the selected building).
public class BackgroundController : MonoBehaviour
{
    void OnClick()
    {
        transform.parent.FindChild("HomeController").GetComponent<HomeController>().OnMapTap(Vector2.zero);
    }
}
