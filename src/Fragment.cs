using UnityEngine;

/// <summary>
/// Empty MonoBehaviour; attaching it adds no behaviour.
/// </summary>
public class Fragment : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
