/*
 * Moves the player along z at a fixed speed each frame and turns it between the eight sides on
 * arrow presses. After each move it checks, in order, for the level's end outside endless mode,
 * then for an obstacle or a missing floor under the player. It reports each outcome to
 * OctagonManager and GUIManager, and otherwise updates the score and the camera.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
	public OctagonManager octagonManager;
	public float speed = 10;

	int side;
	float z, time;

	public void ResetPlayer()
	{
		side = 0;
		z = 0;
		time = 0;
		transform.position = Vector3.zero;
		transform.eulerAngles = Vector3.zero;
		GetComponent<LensManager> ().fountainLensParticleSystem.Play ();
	}

	void Update()
	{
		if (Input.GetKeyDown (KeyCode.LeftArrow)) {
			// Adding 7 and taking mod 8 steps back one side, wrapping from 0 to 7.
			side = (side + 7) % 8;
		}

		if (Input.GetKeyDown (KeyCode.RightArrow)) {
			side = (side + 1) % 8;
		}

		z += speed * Time.deltaTime;
		transform.position = new Vector3 (0, 0, z);
		transform.eulerAngles = new Vector3 (0, 0, 45 * side);
		time += Time.deltaTime;

		// The finish is checked before collisions, so reaching the end over a gap still counts as
		// finished.
		if (!octagonManager.IsEndlessMode () && z >= octagonManager.GetLevelLength ()) {
			octagonManager.UpdateFinishedLevelIndex (octagonManager.GetCurrentLevelIndex ());
			GUIManager.Instance.ShowFinish ();
			return;
		}

		if (HasPart (side, z, true) || !HasPart (side, z, false)) {
			if (octagonManager.IsEndlessMode ()) {
				octagonManager.UpdateLevelTime (time);
			} else {
				octagonManager.UpdateLevelDistance (z);
			}

			GUIManager.Instance.ShowGameOver (time, z);
			return;
		}

		GUIManager.Instance.UpdateScoreLabel (time, z);
		octagonManager.UpdateCameraZPos (z);
	}

	public static bool HasPart(int side, float z, bool obstacle)
	{
		// Scans every OctagonPart in the scene on each call; a part covers z from its start up to,
		// but not including, its end.
		foreach (OctagonPart part in FindObjectsOfType<OctagonPart> ()) {
			if (part.GetSide () == side && part.IsObstacle () == obstacle && part.GetFromPos () <= z && z < part.GetToPos ()) {
				return true;
			}
		}

		return false;
	}

	public void ShowGameplayObjects()
	{
		renderer.enabled = true;
	}

	public void HideGameplayObjects()
	{
		renderer.enabled = false;
	}

	public void HideFountainLensParticleSystem()
	{
		GetComponent<LensManager> ().fountainLensParticleSystem.Stop ();
	}
}
