using UnityEngine;

/// <summary>
/// Controller for the user info test scene; both Unity callbacks are empty.
/// </summary>
public class UserInfoCtrl : Controller
{	
	// Use this for initialization
	void Start () {	
	}
	
	// Update is called once per frame
	void Update () {		
	}
}
