using UnityEngine;

/// <summary>
/// Debug control: pressing Space sets the animator "speed" parameter to 5, and nothing ever sets it
/// back.
/// </summary>
public class RoleController : MonoBehaviour {

	private Animator animator;

	// Use this for initialization
	void Start () {
		animator = gameObject.GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown(KeyCode.Space)) {
			animator.SetFloat("speed", 5);
		}
	}
}
