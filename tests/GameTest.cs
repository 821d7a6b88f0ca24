using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the game as the host does, from emptied saved values, with the log captured.</summary>
public abstract class GameTest
{
	protected readonly StringWriter log = new StringWriter();

	protected GameTest()
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), "octagon-test-prefs.txt"));
		Console.SetOut(log);
		PlayerPrefs.DeleteAll();
		Scene.Load();
	}

	protected GUIManager Gui { get { return GUIManager.Instance; } }
	protected OctagonManager Manager { get { return OctagonManager.Instance; } }
	protected int Side { get { return Mathf.RoundToInt(Gui.player.transform.eulerAngles.z / 45); } }
	protected float Z { get { return Gui.player.transform.position.z; } }
	bool Playing { get { return Gui.getCurrentScreen() == Gui.gameScreen; } }

	/// <summary>Runs the commands and returns the screen printed after the last.</summary>
	protected string Run(params string[] commands)
	{
		foreach (string command in commands)
			Scene.Run(command);
		return Scene.Print();
	}

	/// <summary>From the main menu: the start screen, play, close the controls help if it shows.</summary>
	protected string Play() { return Run("key Return", "key Return", "key Return"); }

	protected string Cloud(int highest) { return Run("call OctagonManager.PlayServicesLoadCloudDataForKeySucceeded 0 " + highest); }

	protected static float Hud(string screen)
	{
		return float.Parse(Regex.Match(screen, @"hud: ([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
	}

	protected static string Layout()
	{
		return string.Join(",", Object.FindObjectsOfType<OctagonPart>().Select(p => $"{p.GetSide()} {p.GetFromPos()} {p.GetToPos()} {p.IsObstacle()}"));
	}

	/// <summary>Floor without an obstacle on the side in the middle of the row (2.5 long).</summary>
	protected static bool Clear(int side, int row)
	{
		return Player.HasPart(side, row * 2.5f + 1.25f, false) && !Player.HasPart(side, row * 2.5f + 1.25f, true);
	}

	static int[] Steps(int side) { return new[] { side, (side + 7) % 8, (side + 1) % 8 }; }

	/// <summary>[row, side]: clear, and the end is reachable from there stepping at most one side a row
	/// (the step is made in the row, onto a side clear in it).</summary>
	protected static bool[,] Paths(int rows)
	{
		bool[,] ok = new bool[rows + 1, 8];
		for (int row = rows; row >= 0; row--) {
			bool[] clear = Enumerable.Range(0, 8).Select(s => row < rows && Clear(s, row)).ToArray();
			for (int s = 0; s < 8; s++)
				ok[row, s] = row == rows || clear[s] && Steps(s).Any(x => clear[x] && ok[row + 1, x]);
		}
		return ok;
	}

	/// <summary>Steers along a clear path until the run ends.</summary>
	protected string Drive()
	{
		int rows = (int)(Manager.GetLevelLength() / 2.5f);
		bool[,] ok = Paths(rows);
		while (Playing) {
			int side = Side, row = (int)((Z + 0.15f) / 2.5f);
			int want = row >= rows ? side : Steps(side).First(x => ok[row, x] && ok[row + 1, x]);
			Scene.Run(want == side ? "wait 0.02" : want == (side + 1) % 8 ? "key RightArrow" : "key LeftArrow");
		}
		return Scene.Print();
	}

	/// <summary>At the start of a run: moves to the side whose first gap or obstacle comes earliest (or latest) and runs into it.</summary>
	protected string Crash(bool late = false)
	{
		var first = Enumerable.Range(0, 8).Select(s => (s, row: Enumerable.Range(4, 16).FirstOrDefault(r => !Clear(s, r)))).Where(p => p.row > 0);
		int side = (late ? first.MaxBy(p => p.row) : first.MinBy(p => p.row)).s;
		while (Side != side)
			Scene.Run(side < 5 ? "key RightArrow" : "key LeftArrow");
		while (Playing)
			Scene.Run("wait 0.1");
		return Scene.Print();
	}

	/// <summary>A new tunnel piece on side 0, as the generator makes them.</summary>
	protected static OctagonPart Part(float from, float to)
	{
		GameObject part = new GameObject();
		part.AddComponent<MeshFilter>();
		part.AddComponent<MeshRenderer>();
		OctagonPart octagonPart = part.AddComponent<OctagonPart>();
		octagonPart.SetPart(new Vector2(0, 0), 0, from, to);
		return octagonPart;
	}
}
