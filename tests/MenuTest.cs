/*
 * Drives the menu screens through the host's key, click, drag and call commands. Each test starts
 * from emptied saved values and checks the printed screen text, the saved values and the captured
 * log. Between them the facts cover the mode wheel, level select, controls, sound, reset, quit,
 * pages, shares and premium, and check that saved state survives a fresh scene load.
 */
using UnityEngine;
using Xunit;

public class MenuTest : GameTest
{
	[Fact] // job 3
	public void DraggingTheMenuWheelChoosesAndSavesTheMode()
	{
		// A drag from y 100 to y 500 turns the wheel to endless, and the reverse drag below turns
		// it back to classic; each choice is saved as 1 or 0.
		Run("drag 568 100 568 500");
		Assert.True(Gui.mainMenuScreenEndlessPanel.IsVisible && !Gui.mainMenuScreenClassicPanel.IsVisible);
		Assert.Equal(1, PlayerPrefs.GetInt("isEndlessMode"));
		// The start screen header shows the best time in endless mode and the finished count in
		// classic; both are zero with emptied saved values.
		Assert.Contains("startGameScreenHeaderLabel: BEST TIME 0.00 sec\n", Run("key Return"));
		// Escape first returns to the main menu, where the wheel can be dragged.
		Run("key Escape", "drag 568 500 568 100");
		Assert.True(Gui.mainMenuScreenClassicPanel.IsVisible && !Gui.mainMenuScreenEndlessPanel.IsVisible);
		Assert.Equal(0, PlayerPrefs.GetInt("isEndlessMode"));
		Assert.Contains("startGameScreenHeaderLabel: LEVELS FINISHED 0\n", Run("key Return"));
	}

	[Fact] // job 11
	public void TheSelectWheelPicksAFinishedLevelToPlay()
	{
		// A highest finished index of 1 means two levels are finished, so the header counts 2
		// while the wheel begins on label 1.
		Cloud(1);
		string screen = Run("call ShowSelectLevel");
		Assert.Contains("selectLevelScreenHeaderLabel: LEVELS FINISHED 2\n", screen);
		Assert.Contains("selectLevelScreenLevelLabel: 1\n", screen);
		// After the wheel turns to label 2, a click starts that level, which is index 1, since
		// labels are the index plus one.
		Assert.Contains("selectLevelScreenLevelLabel: 2\n", Run("drag 568 100 568 460"));
		Assert.StartsWith("screen: gameScreen\n", Run("click 500 300"));
		Assert.Equal(1, Manager.GetCurrentLevelIndex());
	}

	[Fact] // job 12
	public void CreditsAndTheControlsSetting()
	{
		Assert.StartsWith("screen: creditsScreen\n", Run("call ShowCredits"));
		// Each control setting is checked both in the manager and in its saved 0 or 1.
		Run("call SetTapControl");
		Assert.False(Manager.IsSwipeControls());
		Assert.Equal(0, PlayerPrefs.GetInt("isSwipeControls"));
		Run("call SetSwipeControl");
		Assert.True(Manager.IsSwipeControls());
		Assert.Equal(1, PlayerPrefs.GetInt("isSwipeControls"));
	}

	[Fact] // job 13
	public void SoundTogglesItsSpriteSettingAndMute()
	{
		// Each toggle flips the speaker sprite and the saved flag. Muting is checked on both music
		// sources, unmuting only on the menu source.
		Assert.Contains("mainMenuScreenSoundButton: [wSBSpeakerOff_r]\n", Run("call ToggleSound"));
		Assert.Equal(0, PlayerPrefs.GetInt("isSoundEnabled"));
		Assert.True(AudioManager.Instance.menuMusicSource.mute && AudioManager.Instance.levelMusicSource.mute);
		Assert.Contains("mainMenuScreenSoundButton: [wSBSpeakerOn_r]\n", Run("call ToggleSound"));
		Assert.Equal(1, PlayerPrefs.GetInt("isSoundEnabled"));
		Assert.False(AudioManager.Instance.menuMusicSource.mute);
	}

	[Fact] // job 14
	public void ResetAsksThenResetsOnlyOnReturn()
	{
		// Progress and a best time are set first, so the reset has something to clear.
		Cloud(3);
		Run("call OctagonManager.UpdateLevelTime 12.5");
		Assert.Contains("alert: RESET GAME | Do you really want to reset your game? All progress will be lost. | no | yes\n", Run("call AskToReset"));
		// Escape answers the alert with no, and the highest finished index stays 3.
		Assert.DoesNotContain("alert:", Run("key Escape"));
		Assert.Equal(3, Manager.GetHighestFinishedLevelIndex());
		// Return confirms: the highest index is saved as -1, meaning none, and the best time as 0,
		// so the start screen counts 0 finished.
		Assert.DoesNotContain("alert:", Run("call AskToReset", "key Return"));
		Assert.Equal(-1, PlayerPrefs.GetInt("highestFinishedLevelIndex"));
		Assert.Equal(0, PlayerPrefs.GetFloat("longestTime"));
		Assert.Contains("LEVELS FINISHED 0\n", Run("key Return"));
	}

	[Fact] // job 15
	public void QuitAsksThenEndsOrEscapeEndsFromTheMenu()
	{
		Assert.Contains("alert: QUIT GAME | Do you really want to quit a game? | no | quit\n", Run("call AskToQuitApplication"));
		// Escape declines the quit and the application keeps running; Return then quits, which is
		// logged.
		Run("key Escape");
		Assert.True(Application.isPlaying);
		Run("call AskToQuitApplication", "key Return");
		Assert.Contains("log: quit\n", log.ToString());
		Assert.False(Application.isPlaying);
		// After a fresh load, Escape on the main menu quits straight away, with no alert.
		Scene.Load();
		Run("key Escape");
		Assert.False(Application.isPlaying);
	}

	[Fact] // job 16
	public void PagesOpenEscapedAndFeedbackIsAMailtoUrl()
	{
		// The argument holds an apostrophe and a backslash. The logged page script escapes the
		// apostrophe as \' and doubles the backslash, so the quoted string stays whole.
		Run("call ShowFlowWebPage", "call OpenWebPage it's\\here", "call AskForFeedback");
		Assert.Contains("log: page script window.open('http://studio.example','_top')\n", log.ToString());
		Assert.Contains(@"log: page script window.open('it\'s\\here','_top')" + "\n", log.ToString());
		// The feedback link percent-encodes its subject and body (%20 for spaces, %2C for the
		// comma) and puts version 1.2.3 in the body.
		Assert.Matches(@"log: open mailto:support@studio\.example\?subject=Octagon%20feedback&body=\*\*\*%20\S+%2C%20v\.%201\.2\.3%20\*\*\*\n", log.ToString());
	}

	[Fact] // job 17
	public void SharesOpenAnEscapedMessage()
	{
		// A best time of 9 is set first, so the endless share can quote it as 9.00 sec.
		Run("call OctagonManager.UpdateLevelTime 9", "call ShowGeneralShare", "call ShowFinishedLevelShare", "call ShowEndlessLevelTimeShare");
		string share = "log: page script window.open('https://twitter.com/intent/tweet?text=";
		// Each of the three share messages ends with the same percent-encoded store link and
		// hashtag.
		string url = "%20https%3A%2F%2Fplay.google.com%2Fstore%2Fapps%2Fdetails%3Fid%3Dcom.example.octagonfull%20%23octagongame','_top')\n";
		Assert.Contains(share + "You%20will%20both%20love%26hate%20this%20game!%20Octagon%20-%20A%20Minimal%20Arcade%20Game%20with%20Maximum%20Challenge%20-" + url, log.ToString());
		// No level is finished (highest index -1), so the finished share reports level 0.
		Assert.Contains(share + "I%20reached%20level%200%20in%20Octagon!%20Dare%20to%20beat%20me%3F" + url, log.ToString());
		Assert.Contains(share + "I%20last%209.00%20sec%20in%20Octagon!%20Dare%20to%20beat%20me%3F" + url, log.ToString());
	}

	[Fact] // job 18
	public void PremiumGoesBackToTheScreenBefore()
	{
		Run("key Return");
		// Premium opened from the start screen closes back to the start screen, not to the main
		// menu.
		Assert.StartsWith("screen: premiumScreen\n", Run("call ShowPremium"));
		Assert.StartsWith("screen: startGameScreen\n", Run("call HidePremium"));
	}

	[Fact] // job 20
	public void ProgressAndSettingsComeBackOnTheNextStart()
	{
		Cloud(3);
		// Sets each saved item. Scene.Load then rebuilds the game without emptying saved values,
		// so each item must come back from storage.
		Run("call OctagonManager.SetCurrentLevelIndex 2", "call OctagonManager.UpdateLevelTime 12.5", "call SetTapControl", "call ToggleSound", "call OctagonManager.SetEndlessMode True");
		Scene.Load();
		Assert.Equal(3, Manager.GetHighestFinishedLevelIndex());
		Assert.Equal(2, Manager.GetCurrentLevelIndex());
		Assert.Equal(12.5f, Manager.GetLongestTime());
		Assert.False(Manager.IsSwipeControls());
		Assert.False(AudioManager.Instance.IsSoundEnabled());
		// The sound button's sprite comes back too, not only the setting.
		Assert.Contains("mainMenuScreenSoundButton: [wSBSpeakerOff_r]\n", Scene.Print());
		Assert.True(Manager.IsEndlessMode() && Gui.mainMenuScreenEndlessPanel.IsVisible);
	}
}
