// Stand-in of HUD Text's UIFollowTarget: each frame it puts the UI object where the target shows on the game
// camera (through the UI camera), hiding its children while the target is off screen if disableIfInvisible.
using UnityEngine;

public class UIFollowTarget : MonoBehaviour
{
	public Transform target;
	public Camera gameCamera;

	Camera uiCamera;
	[SerializeField] bool disableIfInvisible = true;

	bool mIsVisible = true;

	protected void Start()
	{
		if (target == null)
		{
			enabled = false;
			return;
		}
		if (gameCamera == null) gameCamera = NGUITools.FindCameraForLayer(target.gameObject.layer);
		if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
	}

	protected void Update()
	{
		if (target == null || gameCamera == null || uiCamera == null) return;
		Vector3 pos = gameCamera.WorldToViewportPoint(target.position);
		bool visible = (gameCamera.orthographic || pos.z > 0f) &&
			(!disableIfInvisible || (pos.x > 0f && pos.x < 1f && pos.y > 0f && pos.y < 1f));
		if (visible != mIsVisible)
		{
			mIsVisible = visible;
			for (int i = 0; i < transform.childCount; ++i) transform.GetChild(i).gameObject.SetActive(visible);
		}
		if (!visible) return;
		transform.position = uiCamera.ViewportToWorldPoint(pos);
		Vector3 lp = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.FloorToInt(lp.x), Mathf.FloorToInt(lp.y), 0f);
	}
}
