/*
 * Controller with only an empty parameterless constructor.
 */
using UnityEngine;

public class MainUICtrl : Controller
{
    public MainUICtrl()
    {
    }
}
