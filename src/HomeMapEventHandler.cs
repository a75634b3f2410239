/*
 * Base for components that react to map presses: subclasses call AddListener and RemoveListener to
 * hook the virtual handlers into the dispatcher's static events, and override the handlers.
 */
using UnityEngine;

public class HomeMapEventHandler : MonoBehaviour
{
	void Start()
	{
		Debug.Log ("HomeMapEventHandler.Start");
	}
	
	protected void AddListener()
	{
		HomeMapEventDispatcher.onMouseDownHandler+= HandlerOnMouseDown;
		HomeMapEventDispatcher.onMouseUpHandler += HandlerOnMouseUp;
		Debug.Log ("add listener");
	}
	
	/// <summary>
	/// Static events keep a reference to each subscriber, so this must pair with AddListener.
	/// </summary>
	protected void RemoveListener()
	{
		HomeMapEventDispatcher.onMouseDownHandler -= HandlerOnMouseDown;
		HomeMapEventDispatcher.onMouseUpHandler -= HandlerOnMouseUp;
		Debug.Log ("remove listener");
	}
	
	protected virtual void HandlerOnMouseDown(GameObject target)
	{
	}
	
	protected virtual void HandlerOnMouseUp(GameObject target)
	{
	}
	
}
