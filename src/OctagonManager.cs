/*
 * Holds level progress, control settings and records in one scene object that the static Instance
 * exposes. Awake loads these values from PlayerPrefs, and every setter writes its change back at
 * once. Current and last played indexes never exceed highestFinishedLevelIndex + 1, which Awake,
 * SetCurrentLevelIndex and CutLevelProgress all enforce. New records go to Kongregate, or wait for
 * its connect event if it is not connected yet. CreateNewLevel has octagonGenerator fill the parts
 * list and parents everything under one container, so ShowOctagon and HideOctagon toggle the whole
 * level.
 */
using UnityEngine;
using System.Collections.Generic;

public class OctagonManager : MonoBehaviour
{
	/// <summary>
	/// Gates endless mode: Awake clears isEndlessMode whenever this is false.
	/// </summary>
	private bool isPremium = true;
	/// <summary>
	/// Awake sets this and OnDestroy clears it; if two managers exist, Instance returns the one
	/// that woke last.
	/// </summary>
	static OctagonManager instance;
	public OctagonGenerator octagonGenerator;
	public Material octagonMaterial, obstacleMaterial;

	public GameObject finishPrefab;

	public BatchManager batch;
	public KongregateAPI kongregate;

	/// <summary>
	/// Pieces of the current level; CreateNewLevel destroys them all and lets the generator refill
	/// the list.
	/// </summary>
	List<OctagonPart> parts;
	GameObject finish;

	int currentLevelIndex = 0;
	int lastPlayedLevelIndex = 0;
	bool isEndlessMode = false;
	/// <summary>
	/// -1 means no level is finished yet, so the first playable index, highest + 1, is 0.
	/// </summary>
	int highestFinishedLevelIndex = -1;
	/// <summary>
	/// Z coordinate where the level ends; CreateNewLevel replaces it with the generator's return
	/// value and places the finish there.
	/// </summary>
	float levelLength = 10;

	float lastLevelTime = 0;
	float longestTime = 0;
	/// <summary>
	/// Kept only in memory: it is never saved to PlayerPrefs, and UpdateFinishedLevelIndex resets
	/// it to 0.
	/// </summary>
	float longestDistance = 0;

	/// <summary>
	/// Created empty in Awake; it is the parent of all parts and the finish.
	/// </summary>
	GameObject octagonContainer;

	bool isSwipeControls = true;
	/// <summary>
	/// SetSwipeControls sets this on every call, even with an unchanged value, and only
	/// SetControlsAsUnchanged clears it; it starts true, so a first launch counts as changed.
	/// </summary>
	bool isControlsChanged = true;
	int controlsHelpShownCount = 0;

	void Awake()
	{
		instance = this;

		// Defaults are set before loading, so a key missing from PlayerPrefs leaves its default in
		// place.
		lastLevelTime = 0;
		levelLength = 10;
		currentLevelIndex = 0;
		lastPlayedLevelIndex = 0;
		highestFinishedLevelIndex = -1;
		longestDistance = 0;
		isEndlessMode = false;

		isSwipeControls = true;
		isControlsChanged = true;
		controlsHelpShownCount = 0;

		isPremium = true;

		if (PlayerPrefs.HasKey ("controlsHelpShownCount")) {
			controlsHelpShownCount = PlayerPrefs.GetInt ("controlsHelpShownCount");
		}

		if (PlayerPrefs.HasKey ("currentLevelIndex")) {
			currentLevelIndex = PlayerPrefs.GetInt ("currentLevelIndex");
		}

		if (PlayerPrefs.HasKey ("lastPlayedLevelIndex")) {
			lastPlayedLevelIndex = PlayerPrefs.GetInt ("lastPlayedLevelIndex");
		}

		if (PlayerPrefs.HasKey ("highestFinishedLevelIndex")) {
			highestFinishedLevelIndex = PlayerPrefs.GetInt ("highestFinishedLevelIndex");
		}

		if (PlayerPrefs.HasKey ("longestTime")) {
			longestTime = PlayerPrefs.GetFloat ("longestTime");
		}

		if (PlayerPrefs.HasKey ("isEndlessMode")) {
			isEndlessMode = PlayerPrefs.GetInt ("isEndlessMode") != 0;
		}

		if (PlayerPrefs.HasKey ("isSwipeControls")) {
			isSwipeControls = PlayerPrefs.GetInt ("isSwipeControls") != 0;
		}

		if (PlayerPrefs.HasKey ("isControlsChanged")) {
			isControlsChanged = PlayerPrefs.GetInt ("isControlsChanged") != 0;
		}

		// Clamp persisted indexes to the next unfinished level; e.g. a highest of 2 with a stored
		// current of 7 gives current 3.
		if (currentLevelIndex > highestFinishedLevelIndex + 1) {
			currentLevelIndex = highestFinishedLevelIndex + 1;
		}

		if (lastPlayedLevelIndex > highestFinishedLevelIndex + 1) {
			lastPlayedLevelIndex = highestFinishedLevelIndex + 1;
		}

		if (!isPremium) {
			isEndlessMode = false;
		}

		parts = new List<OctagonPart> ();
		octagonContainer = new GameObject ();

		// Connecting at startup lets later submits usually take the connected path.
		kongregate.Connect ();
	}

	void Start()
	{
		// Runs in Start, after every object's Awake has run.
		batch.Init ();
	}

	void Update()
	{
		
	}

	void OnDestroy()
	{
		instance = null;

		// The materials are shared assets, so their shader properties are zeroed on teardown
		// rather than left at the last camera position.
		octagonMaterial.SetFloat ("_GradientLinePos", 0);
		octagonMaterial.SetFloat ("_CameraZPos", 0);

		obstacleMaterial.SetFloat ("_GradientLinePos", 0);
		obstacleMaterial.SetFloat ("_CameraZPos", 0);
	}

	void OnApplicationPause(bool pauseStatus) 
	{
		if (!pauseStatus) {
		}
	}

	// Play Services

	public void PlayServicesSubmitScoreSucceeded( string param1, Dictionary<string, object> param2 )
	{
		Debug.Log( "PlayServicesSubmitScoreSucceeded" );
	}

	public void PlayServicesSubmitScoreFailed( string param1, string param2 )
	{
		Debug.Log( "PlayServicesSubmitScoreFailed" );
	}

	public void PlayServicesLoadCloudDataForKeySucceeded( int key, string data )
	{
		// The cloud value must be a decimal integer string; no stored value (null) counts as no
		// finished level, while any other non-numeric text throws here and nothing is merged.
		int dataValue = data == null ? -1 : System.Convert.ToInt32 (data);

		// The higher cloud value wins and is stored locally; a lower one calls
		// UpdateFinishedLevelIndex with the local value, which leaves the index as is but resets
		// longestDistance and submits to Kongregate.
		if (dataValue > highestFinishedLevelIndex) {
			highestFinishedLevelIndex = dataValue;
			PlayerPrefs.SetInt ("highestFinishedLevelIndex", highestFinishedLevelIndex);
		} else if (dataValue < highestFinishedLevelIndex) {
			UpdateFinishedLevelIndex (highestFinishedLevelIndex);
		}
	}

	// End of Play Services

	public int GetCurrentLevelIndex()
	{
		return currentLevelIndex;
	}

	public void SetCurrentLevelIndex(int levelIndex)
	{
		// Clamp to 0..highest + 1; e.g. with highest 3, a request of 7 gives 4 and -2 gives 0;
		// with highest -1, only 0 is possible.
		levelIndex = System.Math.Min (System.Math.Max (0, levelIndex), highestFinishedLevelIndex + 1);

		if (levelIndex != currentLevelIndex) {
			currentLevelIndex = levelIndex;
			PlayerPrefs.SetInt ("currentLevelIndex", currentLevelIndex);
			Debug.Log ("Setting Current Level Index to " + currentLevelIndex);
		}
	}

	public void CheckCurrentLevelIndex()
	{
		// Re-applies the clamp to the current value, e.g. after highestFinishedLevelIndex has been
		// lowered.
		SetCurrentLevelIndex (currentLevelIndex);
	}

	public bool IsEndlessMode()
	{
		return isEndlessMode;
	}

	public void SetEndlessMode(bool enabled)
	{
		if (isEndlessMode != enabled) {
			isEndlessMode = enabled;
			// Stored as 1 or 0, which Awake reads back with != 0.
			PlayerPrefs.SetInt ("isEndlessMode", isEndlessMode ? 1 : 0);
		}
	}

	public void SetSwipeControls(bool enabled)
	{
		isSwipeControls = enabled;
		PlayerPrefs.SetInt ("isSwipeControls", isSwipeControls ? 1 : 0);
		isControlsChanged = true;
		PlayerPrefs.SetInt ("isControlsChanged", 1);
	}

	public bool IsSwipeControls()
	{
		return isSwipeControls;
	}

	public int GetControlsHelpShownCount()
	{
		return controlsHelpShownCount;
	}

	public void SetControlsHelpShownCount(int count)
	{
		controlsHelpShownCount = count;
		PlayerPrefs.SetInt ("controlsHelpShownCount", controlsHelpShownCount);
	}

	public void SetControlsAsUnchanged()
	{
		isControlsChanged = false;
		PlayerPrefs.SetInt ("isControlsChanged", 0);
	}

	public bool IsControlsChanged()
	{
		return isControlsChanged;
	}

	public bool IsPremium()
	{
		return isPremium;
	}

	public void SetPremium()
	{
		isPremium = true;
		PlayerPrefs.SetInt ("isPremium", 1);
	}

	public float GetLevelLength()
	{
		return levelLength;
	}

	public float GetLongestTime()
	{
		return longestTime;
	}

	public float GetLongestDistance()
	{
		return longestDistance;
	}

	public int GetHighestFinishedLevelIndex()
	{
		return highestFinishedLevelIndex;
	}

	public int GetLastPlayedLevelIndex()
	{
		return lastPlayedLevelIndex;
	}

	public float GetLastLevelTime()
	{
		return lastLevelTime;
	}

	public void UpdateLevelTime(float time)
	{
		lastLevelTime = time;

		// Only a new record is saved and submitted, in whole milliseconds; e.g. 12.3456 s
		// truncates to 12345.
		if (longestTime < time) {
			longestTime = time;
			PlayerPrefs.SetFloat ("longestTime", longestTime);

			if (KongregateAPI.Connected) {
				KongregateAPI.Submit("longestTimeMillis", (int)(time * 1000));
			} else {
				// The handler waits on OnAPIConnect, then unsubscribes itself and submits the
				// record held at that moment.
				KongregateAPI.OnAPIConnect += OnKongregateLongestConnect;
			}
		}
	}

	void OnKongregateLongestConnect() {
		KongregateAPI.OnAPIConnect -= OnKongregateLongestConnect;

		// Submits longestTime as it stands when the event fires, which may be higher than the time
		// that caused the subscription.
		KongregateAPI.Submit ("longestTimeMillis", System.Convert.ToInt32(System.Math.Floor(longestTime * 1000)));
	}

	public void UpdateLevelDistance(float distance)
	{
		// Keeps the maximum distance since the last finished level.
		if (longestDistance < distance) {
			longestDistance = distance;
		}
	}

	public void UpdateFinishedLevelIndex(int levelIndex)
	{
		Debug.Log ("Update level finished: " + levelIndex);
		// The distance record restarts on every call, whether or not the index rises.
		longestDistance = 0;

		if (highestFinishedLevelIndex < levelIndex) {
			highestFinishedLevelIndex = levelIndex;
			PlayerPrefs.SetInt ("highestFinishedLevelIndex", highestFinishedLevelIndex);

			// Finishing level n moves play on to n + 1; the clamp allows this because highest is
			// now n.
			SetCurrentLevelIndex (levelIndex + 1);

			GA.API.Design.NewEvent ("highestFinishedLevelIndex:" + highestFinishedLevelIndex);
		}

		// Kongregate

		if (KongregateAPI.Connected) {
			// Submits the count of finished levels, e.g. index 4 sends 5; the deferred path sends
			// highestFinishedLevelIndex + 1 instead.
			KongregateAPI.Submit ("levelFinished", levelIndex + 1);
		} else {
			KongregateAPI.OnAPIConnect += OnKongregateConnect;
			kongregate.Connect ();
		}
	}

	void OnKongregateConnect() {
		KongregateAPI.OnAPIConnect -= OnKongregateConnect;

		KongregateAPI.Submit ("levelFinished", highestFinishedLevelIndex + 1);
	}

	public void CreateNewLevel()
	{
		foreach (OctagonPart part in parts) {
			Destroy (part.gameObject);
		}

		parts.Clear ();

		int eulerAnglesZ = 0;
		Vector2 finishPosition = new Vector2 (0, 0);

		// The generator fills parts and writes the finish's 2D position and rotation step through
		// the ref arguments; the returned length becomes the finish's z.
		levelLength = octagonGenerator.GenerateLevel (currentLevelIndex, isEndlessMode, parts, ref finishPosition, ref eulerAnglesZ);

		foreach (OctagonPart part in parts) {
			part.transform.parent = octagonContainer.transform;
		}

		// The finish is created once and reused by later levels; only its rotation and position
		// change.
		if (!finish) {
			finish = (GameObject)Instantiate (finishPrefab);

			// Side length of a regular octagon whose centre-to-side distance is octagonRadius,
			// 2·tan(22.5°)·r; e.g. r = 1 gives about 0.828.
			float width = Mathf.Tan (Mathf.PI / 8) * octagonGenerator.octagonRadius * 2;

			finish.transform.localScale = new Vector3(width, octagonGenerator.octagonRadius, width);
			finish.transform.parent = octagonContainer.transform;
		}

		// Each rotation step is one octagon side, 45 degrees; e.g. a step of 2 gives 90.
		finish.transform.eulerAngles = new Vector3 (0, 0, 45 * eulerAnglesZ);
		finish.transform.position = new Vector3 (finishPosition.x, finishPosition.y, levelLength);
	}

	public void RegenerateLevel()
	{
		// Records the index being played before building it.
		lastPlayedLevelIndex = currentLevelIndex;
		CreateNewLevel ();
	}

	public void UpdateCameraZPos(float cameraZPos)
	{
		octagonMaterial.SetFloat ("_CameraZPos", cameraZPos);
		obstacleMaterial.SetFloat ("_CameraZPos", cameraZPos);
	}

	public void ShowOctagon()
	{
		octagonContainer.SetActive (true);
	}

	public void HideOctagon()
	{
		octagonContainer.SetActive (false);
	}

	public void ResetProgress()
	{
		currentLevelIndex = 0;
		lastPlayedLevelIndex = 0;
		highestFinishedLevelIndex = -1;
		longestTime = 0;

		Debug.Log ("Progress did reset");

		PlayerPrefs.SetInt ("currentLevelIndex", currentLevelIndex);
		PlayerPrefs.SetInt ("lastPlayedLevelIndex", lastPlayedLevelIndex);
		PlayerPrefs.SetInt ("highestFinishedLevelIndex", highestFinishedLevelIndex);
		PlayerPrefs.SetFloat ("longestTime", longestTime);
	}

	public void CutLevelProgress(int cutLevelsCount)
	{
		// E.g. highest 5 cut by 3 gives 2, and current 6 then clamps to 3; any cut that goes below
		// -1 stops at -1.
		highestFinishedLevelIndex -= cutLevelsCount;

		if (highestFinishedLevelIndex < -1) {
			highestFinishedLevelIndex = -1;
		}

		if (currentLevelIndex > highestFinishedLevelIndex + 1) {
			currentLevelIndex = highestFinishedLevelIndex + 1;
		}

		if (lastPlayedLevelIndex > highestFinishedLevelIndex + 1) {
			lastPlayedLevelIndex = highestFinishedLevelIndex + 1;
		}

		// All three indexes are written; longestTime is left unchanged.
		PlayerPrefs.SetInt ("currentLevelIndex", currentLevelIndex);
		PlayerPrefs.SetInt ("lastPlayedLevelIndex", lastPlayedLevelIndex);
		PlayerPrefs.SetInt ("highestFinishedLevelIndex", highestFinishedLevelIndex);
	}

	public static OctagonManager Instance {
		get {
			return instance;
		}
	}
}
