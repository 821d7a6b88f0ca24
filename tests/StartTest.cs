/*
 * Checks the first screens: the main menu's version, sound sprite, classic panel and menu music,
 * and the logged start of the offers plug-in. It then moves between the menu and the start screen
 * with Return, Escape and a click.
 */
using UnityEngine;
using Xunit;

public class StartTest : GameTest
{
	[Fact] // job 1, job 22
	public void StartsOnTheMainMenuWithMusicAndTheOffersPlugIn()
	{
		string screen = Scene.Print();
		Assert.StartsWith("screen: mainMenuScreen\n", screen);
		Assert.Contains("versionLabel: 1.2.3\n", screen);
		Assert.Contains("mainMenuScreenSoundButton: [wSBSpeakerOn_r]\n", screen);
		Assert.True(Gui.mainMenuScreenClassicPanel.IsVisible && !Gui.mainMenuScreenEndlessPanel.IsVisible);
		Assert.True(AudioManager.Instance.menuMusicSource.isPlaying && !AudioManager.Instance.levelMusicSource.isPlaying);
		Assert.Contains("log: offers plug-in started with key YOUR_BATCH_ANDROID_API_KEY\n", log.ToString());
	}

	[Fact] // job 2
	public void ReturnOrClickOpensTheStartScreenAndEscapeGoesBack()
	{
		Assert.Contains("startGameScreenHeaderLabel: LEVELS FINISHED 0", Run("key Return"));
		Assert.StartsWith("screen: mainMenuScreen\n", Run("key Escape"));
		// With level 0 finished, the start screen shows practice of level 1 in place of the
		// finished count.
		Cloud(0);
		string screen = Run("click 500 300");
		Assert.StartsWith("screen: startGameScreen\n", screen);
		Assert.Contains("startGameScreenHeaderPracticeLabel: PRACTICE LEVEL 1\n", screen);
		Assert.DoesNotContain("LEVELS FINISHED", screen);
	}
}
