/*
 * Exposes a public method that destroys the GameObject carrying this component.
 */
using UnityEngine;

public class DestoryEvent : MonoBehaviour {

	public void DestorySelf(){
		Destroy(gameObject);
	}
}
