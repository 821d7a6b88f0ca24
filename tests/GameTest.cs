using System;
using System.IO;
using UnityEngine;
using Xunit;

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

	/// <summary>Runs the commands and returns the screen printed after the last.</summary>
	protected string Run(params string[] commands)
	{
		foreach (string command in commands)
			Scene.Run(command);
		return Scene.Print();
	}
}
