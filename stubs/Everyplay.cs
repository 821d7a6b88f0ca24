// Stand-in for the video recorder: there is no recorder here, so it is not supported; each call is logged.
using UnityEngine;

public static class Everyplay
{
	public static bool IsSupported() { Debug.Log("recorder IsSupported"); return false; }
	public static void Show() { Debug.Log("recorder Show"); }
	public static void ShowSharingModal() { Debug.Log("recorder ShowSharingModal"); }
	public static void SetMetadata(string key, object value) { Debug.Log("recorder SetMetadata " + key + " = " + value); }
	public static void StartRecording() { Debug.Log("recorder StartRecording"); }
	public static void StopRecording() { Debug.Log("recorder StopRecording"); }
	public static void PauseRecording() { Debug.Log("recorder PauseRecording"); }
	public static void ResumeRecording() { Debug.Log("recorder ResumeRecording"); }
}
