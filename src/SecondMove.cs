using UnityEngine;

/// <summary>
/// Empty view; it adds no behaviour of its own on top of View.
/// </summary>
public class SecondMove : View
{
}
