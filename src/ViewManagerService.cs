/*
 * Exposes a generic Open entry point, limited to View subclasses, that takes a prefab.
 */
using UnityEngine;

public class ViewManagerService
{
    public void Open<T>(GameObject prefab) where T : View
    {

    }
}
