using UnityEngine;

/// <summary>
/// Unity component with empty lifecycle methods.
/// </summary>
public class ClanRankingModel : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
