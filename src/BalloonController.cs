using UnityEngine;

/// <summary>
/// Forwards mouse clicks on a balloon's collider to a single replaceable callback.
/// </summary>
public class BalloonController : MonoBehaviour
{
		public delegate void OnClickListener();

		public OnClickListener clickListener = null;

		public void resetListener() {
			clickListener = null;
		}

		// Use this for initialization
		void Start ()
		{
	
		}
	
		// Update is called once per frame
		void Update ()
		{
	
		}

		/// <summary>
		/// OnMouseUp fires only for objects with a collider under the mouse release.
		/// </summary>
		void OnMouseUp() {
			if (clickListener != null) {
				clickListener();
			}
		}

		/// <summary>
		/// Drops the callback so a destroyed balloon keeps no reference to its listener.
		/// </summary>
		void OnDestroy() {
			resetListener ();
		}
}
