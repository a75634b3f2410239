/*
 * Sends a NavMesh agent to the point where a mouse click hits a collider, and each frame turns the
 * object to one of fixed rotations chosen by which way the next path corner lies.
 */
using UnityEngine;

public class TestSphereNavi : MonoBehaviour {

	public NavMeshAgent agent;
	public Camera mainCamera;
	Quaternion targetAngle;
	bool m_bIsRotate;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetMouseButtonDown(0)) {
			Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
			
			RaycastHit hit;
			
			if (Physics.Raycast(ray, out hit)) {
				Vector3 target = hit.point;
				agent.SetDestination(target);
			}
		}

		NavMeshPath path = agent.path;

		if (path != null)
		{
		Vector3[] points = path.corners;
			Debug.Log ("corners length" + points.Length);

			if (points.Length > 1)
			{
			// Index 0 is the path start, so index 1 is the next corner. Example: at (0,0,0) with
			// the next corner at (2,0,3), z and x are both larger, giving Euler(0,90,90); an equal
			// z falls to the down branch.
			Vector3 point = points[1];
			Debug.Log (point);
			if(point.z > transform.position.z){
				if(point.x > transform.position.x)
				{
					Debug.Log ("up-right");
					targetAngle = Quaternion.Euler(0,90, 90);
											}
				else if (point.x < transform.position.x)
				{
					targetAngle = Quaternion.Euler(0,-90, -90);
					Debug.Log ("up-left");
				}
				else
				{
					targetAngle = Quaternion.Euler(90,0, 0);
					Debug.Log ("up");
				}

			}
			else
			{
				if(point.x > transform.position.x)
				{
					targetAngle = Quaternion.Euler(0,90, 90);
					Debug.Log ("down-right");
				}
				else if (point.x < transform.position.x)
				{
					
					targetAngle = Quaternion.Euler(0,-90, -90);
					Debug.Log ("down-left");
				}
				else
				{
					targetAngle = Quaternion.Euler(-90,90.0f, 90.0f);
					Debug.Log ("down");
				}

			}
				m_bIsRotate = true;
			}


			// Applied every frame, so with fewer than two corners the last chosen rotation is
			// reapplied.
			transform.localRotation = targetAngle;
		}
	}
}
