/*
 * Switches between menu and level music, plays one-shot clips on the effects source, and keeps the
 * sound on/off setting in PlayerPrefs. Awake records the single instance for Instance and applies
 * the saved setting by muting or unmuting all three sources.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
	static AudioManager instance;

	public AudioSource menuMusicSource, levelMusicSource, effectsSource;
	public AudioClip gameOverClip, finishClip;

	bool isSoundEnabled;

	void Awake()
	{
		instance = this;

		// A missing key counts as enabled, so a first run starts with sound.
		SetSoundEnabled (!PlayerPrefs.HasKey ("isSoundEnabled") || PlayerPrefs.GetInt ("isSoundEnabled") != 0);
	}

	public void EnterMainMenu()
	{
		levelMusicSource.Stop ();
		menuMusicSource.Play ();
	}

	public void StartLevel()
	{
		menuMusicSource.Stop ();
		levelMusicSource.Play ();
	}

	public void PauseGame()
	{
		levelMusicSource.Pause ();
	}

	public void ResumeGame()
	{
		levelMusicSource.UnPause ();
	}

	public void GameOver()
	{
		levelMusicSource.Stop ();
		effectsSource.clip = gameOverClip;
		effectsSource.Play ();
	}

	public void Finish()
	{
		levelMusicSource.Stop ();
		effectsSource.clip = finishClip;
		effectsSource.Play ();
	}

	public void PauseMusic()
	{
		menuMusicSource.Pause ();
		levelMusicSource.Pause ();
	}

	public void ResumeMusic()
	{
		menuMusicSource.UnPause ();
		levelMusicSource.UnPause ();
	}

	public bool IsSoundEnabled()
	{
		return isSoundEnabled;
	}

	public void SetSoundEnabled(bool enabled)
	{
		isSoundEnabled = enabled;
		PlayerPrefs.SetInt ("isSoundEnabled", isSoundEnabled ? 1 : 0);

		// Muting leaves the play state untouched, so switching sound back on does not restart the
		// music.
		menuMusicSource.mute = levelMusicSource.mute = effectsSource.mute = !isSoundEnabled;
	}

	public static AudioManager Instance {
		get {
			return instance;
		}
	}
}
