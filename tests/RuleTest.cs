/*
 * Checks the manager's rules directly: clamping and cutting of progress, best-only records, cloud
 * merging, time texts, wheel limits, level generation, piece meshes and what ends a run. The level
 * tests read the tunnel through the base class's Clear and Paths, in rows 2.5 long. Track replaces
 * the level with hand-made pieces, so a run meets a gap or obstacle at a known depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class RuleTest : GameTest
{
	[Fact]
	public void ProgressIsClampedCutAndKeptAtItsBest()
	{
		// With no level finished the highest index is -1, so the current index is clamped to 0.
		Manager.SetCurrentLevelIndex(5);
		Assert.Equal(0, Manager.GetCurrentLevelIndex());
		Cloud(4);
		// With a highest index of 4, the current index ranges from 0 to 5, the next unfinished
		// level: 9 becomes 5 and -3 becomes 0.
		Manager.SetCurrentLevelIndex(9);
		Assert.Equal(5, Manager.GetCurrentLevelIndex());
		Manager.SetCurrentLevelIndex(-3);
		Assert.Equal(0, Manager.GetCurrentLevelIndex());
		PlayerPrefs.SetInt("currentLevelIndex", 9);
		PlayerPrefs.SetInt("lastPlayedLevelIndex", 9);
		// Values written straight into storage are clamped the same way on load.
		Scene.Load();
		Assert.Equal(5, Manager.GetCurrentLevelIndex());
		Assert.Equal(5, Manager.GetLastPlayedLevelIndex());
		// A cut of 2 takes the highest index from 4 to 2 and moves current and last played to 3,
		// the next level, which is saved.
		Manager.CutLevelProgress(2);
		Assert.Equal((2, 3, 3), (Manager.GetHighestFinishedLevelIndex(), Manager.GetCurrentLevelIndex(), Manager.GetLastPlayedLevelIndex()));
		Assert.Equal(3, PlayerPrefs.GetInt("currentLevelIndex"));
		// A cut larger than the progress stops at -1, none finished, with both indexes at 0.
		Manager.CutLevelProgress(10);
		Assert.Equal((-1, 0, 0), (Manager.GetHighestFinishedLevelIndex(), Manager.GetCurrentLevelIndex(), Manager.GetLastPlayedLevelIndex()));
		Assert.Equal(-1, PlayerPrefs.GetInt("highestFinishedLevelIndex"));
		Cloud(4);
		Manager.UpdateLevelDistance(20);
		// A lower finished index leaves the highest at 4, yet the longest distance goes from 20 to
		// 0 and a submission of 2 (index 1 plus one) is logged.
		Manager.UpdateFinishedLevelIndex(1);
		Assert.Equal((4, 0f), (Manager.GetHighestFinishedLevelIndex(), Manager.GetLongestDistance()));
		Assert.Contains("log: leaderboard levelFinished = 2\n", log.ToString());
		Manager.UpdateLevelTime(10);
		Manager.UpdateLevelTime(5);
		// Only a longer time replaces the best, while the last time always follows the newest
		// call.
		Assert.Equal((10f, 5f), (Manager.GetLongestTime(), Manager.GetLastLevelTime()));
		Manager.UpdateLevelTime(12);
		Assert.Equal(12f, PlayerPrefs.GetFloat("longestTime"));
	}

	[Fact] // job 19
	public void CloudProgressIsTakenWhenHigherResubmittedWhenLower()
	{
		// A cloud index of 4, above the local -1, is taken and saved.
		Cloud(4);
		Assert.Equal(4, PlayerPrefs.GetInt("highestFinishedLevelIndex"));
		Assert.Contains("startGameScreenHeaderLabel: LEVELS FINISHED 5\n", Run("call OctagonManager.SetCurrentLevelIndex 5", "key Return"));
		int logged = log.ToString().Length;
		// An equal cloud value submits nothing. A lower one keeps the local 4 and resubmits it as
		// 5.
		Cloud(4);
		Assert.DoesNotContain("leaderboard", log.ToString().Substring(logged));
		Cloud(2);
		Assert.Contains("log: leaderboard levelFinished = 5\n", log.ToString().Substring(logged));
		Assert.Equal(4, Manager.GetHighestFinishedLevelIndex());
		// A non-number throws FormatException, and the saved index stays 4.
		Assert.Throws<FormatException>(() => Run("call OctagonManager.PlayServicesLoadCloudDataForKeySucceeded 0 nine"));
		Assert.Equal(4, PlayerPrefs.GetInt("highestFinishedLevelIndex"));
	}

	[Fact]
	public void TimeTextsAndTheFullClassicHud()
	{
		Play();
		Manager.SetEndlessMode(true);
		// Endless time texts show seconds under a minute. From a minute up they show minutes plus
		// seconds padded to two digits: 75.5 gives 1 min 15.50, 65 gives 1 min 05.00.
		Gui.UpdateScoreLabel(9, 0);
		Assert.Contains("pauseScreenHeaderLabel: TIME 9.00 sec\n", Run("call ShowPauseGame"));
		Gui.UpdateScoreLabel(75.5f, 0);
		Assert.Contains("pauseScreenHeaderLabel: TIME 1 min 15.50 sec\n", Run("call ShowPauseGame"));
		Gui.UpdateScoreLabel(65, 0);
		Assert.Contains("pauseScreenHeaderLabel: TIME 1 min 05.00 sec\n", Run("call ShowPauseGame"));
		Manager.SetEndlessMode(false);
		Run("call ResumeGame");
		// At the full level length the classic hud text is empty.
		Gui.UpdateScoreLabel(1, Manager.GetLevelLength());
		Assert.Contains("hud: \n", Scene.Print());
	}

	[Fact]
	public void WheelsPickEndlessPast90AndNeverPastTheNextLevel()
	{
		// The drag alone leaves classic mode; endless appears only after a further 0.02 s step.
		Run("drag 568 100 568 270");
		Assert.False(Manager.IsEndlessMode());
		Run("wait 0.02");
		Assert.True(Manager.IsEndlessMode());
		Manager.SetEndlessMode(false);
		Cloud(1);
		Run("call ShowSelectLevel");
		// Dragging far either way stops at level 1 and at NEW, the first unfinished level (index
		// 2), and never goes past them.
		Assert.Contains("selectLevelScreenLevelLabel: 1\n", Run("drag 568 600 568 0 2", "wait 1"));
		Assert.Contains("selectLevelScreenLevelLabel: NEW\n", Run("drag 568 0 568 600 2", "wait 1"));
		Run("key Return");
		Assert.Equal(2, Manager.GetCurrentLevelIndex());
	}

	[Fact]
	public void LevelsStartOpenKeepAPathJoinTheirObstaclesAndGrow()
	{
		float length = 0;
		// Each index gets a fresh level, whose length must exceed the one before.
		foreach (int index in new[] { 0, 3, 6 }) {
			foreach (OctagonPart old in Object.FindObjectsOfType<OctagonPart>())
				Object.Destroy(old.gameObject);
			List<OctagonPart> parts = new List<OctagonPart>();
			Vector2 finish = default;
			int side = -1;
			float next = OctagonGenerator.Instance.GenerateLevel(index, false, parts, ref finish, ref side);
			Assert.True(next > length);
			length = next;
			int rows = (int)(length / 2.5f);
			// The first 4 rows, 32 cells, are clear on all 8 sides.
			Assert.All(Enumerable.Range(0, 32), cell => Assert.True(Clear(cell % 8, cell / 8)));
			// A path must lead from side 0 at the start to the end, and the returned side must be
			// clear in the last row.
			Assert.True(Paths(rows)[0, 0]);
			Assert.True(Clear(side, rows - 1));
			foreach (OctagonPart part in parts.Where(p => p.IsObstacle())) {
				float z = part.GetFromPos() + 1.25f;
				// Bit 1 marks an obstacle on the side before and bit 2 one on the side after, and
				// the mesh name must match: side 3 with an obstacle on side 2 only gives join 1.
				int join = (Player.HasPart((part.GetSide() + 7) % 8, z, true) ? 1 : 0) + (Player.HasPart((part.GetSide() + 1) % 8, z, true) ? 2 : 0);
				Assert.Equal("ObstacleMesh" + (OctagonPart.ObstacleJoinType)join, part.GetComponent<MeshFilter>().sharedMesh.name);
			}
		}
	}

	[Fact] // job 21
	public void PiecesShareOneMeshOfEachKindAndFitTheirPlace()
	{
		Play();
		OctagonPart[] parts = Object.FindObjectsOfType<OctagonPart>();
		foreach (OctagonPart part in parts) {
			// Material, position, length scale and the 45-degree turn per side are checked on
			// every piece.
			Assert.Same(part.IsObstacle() ? Manager.obstacleMaterial : Manager.octagonMaterial, part.renderer.material);
			Assert.Equal(new Vector3(0, 0, part.GetFromPos()), part.transform.position);
			Assert.Equal(part.GetToPos() - part.GetFromPos(), part.transform.localScale.z);
			Assert.Equal(45f * part.GetSide(), part.transform.eulerAngles.z);
		}
		// All floor pieces share one mesh of 30 vertices.
		Mesh floor = Assert.Single(parts.Where(p => !p.IsObstacle()).Select(p => p.GetComponent<MeshFilter>().sharedMesh).Distinct());
		Assert.Equal(30, floor.vertices.Length);
		int[] vertices = { 24, 33, 33, 42 };
		for (int join = 0; join < 4; join++) {
			// Two fresh obstacles with the same join share one mesh, whose vertex count depends on
			// the join.
			OctagonPart a = Part(0, 2.5f), b = Part(2.5f, 5);
			a.SetAsObstacle((OctagonPart.ObstacleJoinType)join);
			b.SetAsObstacle((OctagonPart.ObstacleJoinType)join);
			Assert.Same(a.GetComponent<MeshFilter>().sharedMesh, b.GetComponent<MeshFilter>().sharedMesh);
			Assert.Equal(vertices[join], a.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
		}
		OctagonPart longer = Part(5, 7.5f);
		// Moving the end stretches the scale to the new length, 20 - 5 = 15, while the piece stays
		// at 5.
		longer.SetToPos(20);
		Assert.Equal((5f, 20f, 15f, 5f), (longer.GetFromPos(), longer.GetToPos(), longer.transform.localScale.z, longer.transform.position.z));
	}

	/// <summary>Replaces the level with floor on side 0 from 0 to the given z, and an obstacle row at the other if given.</summary>
	static void Track(float to, float obstacle = 0)
	{
		// Old pieces are removed, so only the hand-made track counts.
		foreach (OctagonPart part in Object.FindObjectsOfType<OctagonPart>())
			Object.Destroy(part.gameObject);
		Part(0, to).SetAsOctagonPart();
		if (obstacle > 0)
			Part(obstacle, obstacle + 2.5f).SetAsObstacle(OctagonPart.ObstacleJoinType.None);
	}

	[Fact]
	public void ARunEndsAtAGapOrObstacleAndOnlyClassicFinishes()
	{
		Play();
		Track(5);
		// A floor ending at 5 ends the run within 0.2 past the gap.
		Assert.StartsWith("screen: gameOverScreen\n", Run("wait 1"));
		Assert.InRange(Manager.GetLongestDistance(), 5, 5.2f);
		Run("key Return", "key Return");
		// An obstacle row at 7.5 on an otherwise long floor stops the run within 0.2 of it.
		Track(50, 7.5f);
		Assert.StartsWith("screen: gameOverScreen\n", Run("wait 1"));
		Assert.InRange(Manager.GetLongestDistance(), 7.5f, 7.7f);
		Run("key Return", "key Return");
		Track(50);
		// An unbroken floor of 50 reaches the finish screen in classic mode.
		Assert.StartsWith("screen: finishScreen\n", Run("wait 6"));
		Run("key Escape");
		Manager.SetEndlessMode(true);
		Run("key Return");
		// In endless mode a floor to 1005 brings no finish: the run goes on until the floor ends,
		// after about 100 s.
		Track(1005);
		Assert.StartsWith("screen: gameOverScreen\n", Run("wait 101"));
		Assert.InRange(Manager.GetLongestTime(), 100, 100.6f);
	}
}
