/*
 * Plays runs through the host commands and checks the game screen, moves, losing, retrying,
 * finishing, endless records and pausing. Runs end through the base class's helpers: Crash steers
 * into a gap or obstacle, and Drive follows a clear path to the finish. Layout and Z let a test
 * compare the tunnel and the player's depth before and after a step.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class PlayTest : GameTest
{
	/// <summary>
	/// Picks the progress ring by the red part of its colour. In the loss test, ring 251 holds the
	/// last run's share and ring 19 the best.
	/// </summary>
	float Ring(byte red) { return Object.FindObjectsOfType<RadialSprite>().First(r => r.RadialSpriteColor.r == red / 255f).RadialSpriteProgress; }

	[Fact] // job 4
	public void PlayMakesANewLevelWithHelpThreeTimesAndARisingHud()
	{
		// Opens the start screen once; each pass then plays from it and returns to it.
		Run("key Return");
		string layout = null;
		// The first three plays show the controls help, each closed by a different key. The fourth
		// play, in endless mode, shows none.
		foreach (string close in new[] { "Return", "Space", "Escape", null }) {
			if (close == null)
				Manager.SetEndlessMode(true);
			string screen = Run("key Return");
			Assert.StartsWith("screen: gameScreen\n", screen);
			Assert.Equal(close != null, screen.Contains("help: standaloneControlsScreen\n"));
			// The old layout is read before the assignment, so each play's tunnel must differ from
			// the one before it.
			Assert.NotEqual(layout, layout = Layout());
			Transform finish = Object.FindObjectsOfType<Transform>().Single(t => t.gameObject.name == "finishPrefab(Clone)");
			// The finish piece sits exactly at the level's length.
			Assert.Equal(Manager.GetLevelLength(), finish.position.z);
			if (close != null)
				Assert.DoesNotContain("help:", Run("key " + close));
			screen = Run("wait 0.2");
			// The hud shows a percent in classic mode and seconds in endless; either must grow
			// between two 0.2 s waits.
			Assert.Matches(close == null ? @"hud: \d\.\d\ds\n" : @"hud: \d\.\d\d%\n", screen);
			Assert.True(Hud(Run("wait 0.2")) > Hud(screen));
			Assert.StartsWith("screen: startGameScreen\n", Run("key Escape", "key Return"));
		}
	}

	[Fact] // job 5
	public void ArrowsMoveThePlayerOneSideAround()
	{
		Play();
		// Moving left from side 0 wraps round to side 7.
		Assert.Contains("tunnel: side 7 ", Run("key LeftArrow"));
		Assert.Contains("tunnel: side 0 ", Run("key RightArrow"));
		Assert.Contains("tunnel: side 1 ", Run("key RightArrow"));
	}

	[Fact] // job 6
	public void LosingShowsLastAndBestWithTheRings()
	{
		Play();
		// Running into the latest obstacle makes this first loss a long one, so it is both the
		// last and the best.
		string screen = Crash(late: true);
		// Best is a fraction of the level: 12.5 reached of 50 gives 0.25, shown as 25.00%.
		float best = Manager.GetLongestDistance() / Manager.GetLevelLength();
		Assert.StartsWith("screen: gameOverScreen\n", screen);
		Assert.Contains("gameOverScreenHeaderLabel: LEVEL 1\n", screen);
		Assert.Contains($"gameOverScreenResultsLastLabel: LAST {best * 100:0.00}%\n", screen);
		Assert.Contains("gameOverScreenResultsNewBestLabel: NEW BEST\n", screen);
		Assert.Equal(best, Ring(251));
		Run("key Return", "key Return");
		// The earliest obstacle makes the second run shorter, so the best stays and the last ring
		// falls below it.
		screen = Crash();
		Assert.Contains($"gameOverScreenResultsBestLabel: BEST {best * 100:0.00}%\n", screen);
		Assert.DoesNotContain("NEW BEST", screen);
		Assert.Equal(best, Ring(19));
		Assert.True(Ring(251) < best);
	}

	[Fact] // job 7
	public void RetryKeepsTheLayoutAndTheSidebarMakesANewOne()
	{
		Play();
		string layout = Layout();
		Crash();
		// The regenerate hint shows while that help hasn't been seen.
		Assert.True(Gui.gameOverScreenRegenerateButtonHelp.IsVisible);
		Assert.StartsWith("screen: gameScreen\n", Run("key Return", "key Return"));
		// Two Returns from the game over screen retry the same tunnel.
		Assert.Equal(layout, Layout());
		Crash();
		Assert.StartsWith("screen: gameScreen\n", Run("call RegenerateAndRestartLevelFromSidebar", "key Return"));
		Assert.NotEqual(layout, Layout());
		// Regenerating from the sidebar builds a new tunnel and saves that its help was shown, so
		// the hint stays hidden after the next loss.
		Assert.Equal(1, PlayerPrefs.GetInt("regenerateLevelHelpShown"));
		Crash();
		Assert.False(Gui.gameOverScreenRegenerateButtonHelp.IsVisible);
		Assert.StartsWith("screen: startGameScreen\n", Run("key Escape"));
	}

	[Fact] // job 8
	public void FinishingALevelSavesItAndPlaysTheNextOrPractises()
	{
		Play();
		string screen = Drive();
		Assert.StartsWith("screen: finishScreen\n", screen);
		Assert.Contains("finishScreenHeaderLabel: LEVEL 1\n", screen);
		Assert.Matches(@"finishScreenCongratzLabel: [A-Z' ]+!\n", screen);
		// The clip on the effects source must be the finish clip, and it must be playing.
		Assert.True(AudioManager.Instance.effectsSource.clip == AudioManager.Instance.finishClip && AudioManager.Instance.effectsSource.isPlaying);
		Assert.Contains("finishScreenFooterLabel: PRESS ENTER TO PLAY NEXT\n", screen);
		Assert.Equal(0, PlayerPrefs.GetInt("highestFinishedLevelIndex"));
		// The leaderboard gets the level number, which is index 0 plus one.
		Assert.Contains("log: leaderboard levelFinished = 1\n", log.ToString());
		Assert.Contains("log: analytics highestFinishedLevelIndex:0\n", log.ToString());
		Assert.StartsWith("screen: gameScreen\n", Run("key Return"));
		Assert.Equal(1, Manager.GetCurrentLevelIndex());
		// Replaying the finished level 0 makes it practice: the screen says so, and the highest
		// index stays 0.
		Run("key Escape", "key Return", "call OctagonManager.SetCurrentLevelIndex 0", "key Return");
		screen = Drive();
		Assert.Contains("finishScreenHeaderLabel: PRACTICE LEVEL 1\n", screen);
		Assert.Contains("finishScreenFooterLabel: PRESS ENTER TO PRACTICE NEXT\n", screen);
		Assert.Equal(0, PlayerPrefs.GetInt("highestFinishedLevelIndex"));
	}

	[Fact] // job 9
	public void AnEndlessRecordIsSavedAndSubmitted()
	{
		Run("drag 568 100 568 500");
		Play();
		// In endless mode a loss reports a time, and the game over screen has no level header.
		string screen = Crash();
		float time = Manager.GetLongestTime();
		Assert.StartsWith("screen: gameOverScreen\n", screen);
		Assert.Contains("gameOverScreenResultsNewBestLabel: NEW BEST\n", screen);
		Assert.Contains($"gameOverScreenResultsLastLabel: LAST {time:0.00} sec\n", screen);
		Assert.DoesNotContain("gameOverScreenHeaderLabel", screen);
		Assert.Equal(time, PlayerPrefs.GetFloat("longestTime"));
		// The submitted value is milliseconds cut to an int: 3.4567 s gives 3456.
		Assert.Contains($"log: leaderboard longestTimeMillis = {(int)(time * 1000)}\n", log.ToString());
	}

	[Fact] // job 10
	public void PauseResumesOrQuitsTheRun()
	{
		Play();
		Assert.Contains("pauseScreenHeaderLabel: LEVEL 1\n", Run("key Space"));
		// A paused run keeps its depth over a 0.2 s wait; once resumed, it moves on.
		float z = Z;
		Run("wait 0.2");
		Assert.Equal(z, Z);
		Assert.StartsWith("screen: gameScreen\n", Run("key Space", "wait 0.2"));
		Assert.True(Z > z);
		Assert.StartsWith("screen: startGameScreen\n", Run("key Escape", "key Return"));
		// With level 0 finished, the next play of it is practice, and Escape during that run
		// pauses it under the practice header.
		Cloud(0);
		Assert.Contains("pauseScreenHeaderLabel: PRACTICE LEVEL 1\n", Run("key Return", "key Return", "key Escape"));
		Assert.StartsWith("screen: startGameScreen\n", Run("call QuitGame"));
		// Quitting the run stops the fountain particles on the player.
		Assert.False(Gui.player.GetComponent<LensManager>().fountainLensParticleSystem.isPlaying);
	}
}
