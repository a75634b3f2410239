using UnityEngine;

/// <summary>
/// Removes the completion effect once its animation ends.
/// </summary>
public class BuildingCompleteAnimController : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	/// <summary>
	/// Meant to be called from an animation event at the clip's end.
	/// </summary>
	public void OnFinish() {
		print("OnFinish");
		Destroy(this.gameObject);
	}
}
