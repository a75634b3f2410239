/*
 * Holds the static mouse down and up events that map handlers subscribe to; because they are
 * static, all subscribers share them.
 */
using UnityEngine;

public class HomeMapEventDispatcher : MonoBehaviour
{
	public delegate void MouseDownEventHandler (GameObject e);
	public static event MouseDownEventHandler onMouseDownHandler;

	public delegate void MouseUpEventHandler (GameObject e);
	public static event MouseUpEventHandler onMouseUpHandler;
	void Start ()
	{
		Debug.Log (transform.gameObject.name + "HomeMapEventDispatcher.Start ()");
	}

	void Update ()
	{
	}
}
