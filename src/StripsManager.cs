/*
 * Spins the strips object about z each frame, slowly in menu style and fast in game style; until
 * EnableMenuStyle is called the speed is 0.
 */
using UnityEngine;

public class StripsManager : MonoBehaviour
{
	public GameObject strips;
	public float menuRotationSpeed = 10, gameRotationSpeed = 90;

	float rotationSpeed;

	public void EnableMenuStyle(bool enabled)
	{
		rotationSpeed = enabled ? menuRotationSpeed : gameRotationSpeed;
	}

	void Update()
	{
		strips.transform.localEulerAngles += new Vector3 (0, 0, rotationSpeed * Time.deltaTime);
	}
}
