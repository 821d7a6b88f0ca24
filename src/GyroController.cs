/*
 * Each frame aims the object along a direction tilted toward the mouse when EnableRotation is set,
 * and straight ahead otherwise, recording the mouse's distance from centre in tiltFactor.
 */
using UnityEngine;

public class GyroController : MonoBehaviour
{
	public bool EnableRotation;
	public Vector3 cameraForwardDir = Vector3.forward;
	public float tiltFactor;

	void Update()
	{
		if (EnableRotation) {
			// Mouse offset from the screen centre, in half screen heights.
			Vector3 offset = (Input.mousePosition - new Vector3 (Screen.width, Screen.height, 0) / 2) / (Screen.height / 2f);
			cameraForwardDir = new Vector3 (offset.x * 0.2f, offset.y * 0.2f, 1).normalized;
			tiltFactor = Mathf.Clamp01 (offset.magnitude);
		} else {
			cameraForwardDir = Vector3.forward;
			tiltFactor = 0;
		}

		transform.localRotation = Quaternion.LookRotation (cameraForwardDir, Vector3.up);
	}
}
