using System;
using UnityEngine;

// The start: loads the scene, then runs one command a line from standard input and prints the screen after each.
Scene.Load();
Console.Write(Scene.Print());
string line;
while (Application.isPlaying && (line = Console.ReadLine()) != null && line.Trim() != "quit") {
	if (line.Trim() == string.Empty)
		continue;
	try {
		Scene.Run(line);
	} catch (Exception e) {
		Console.WriteLine("error: " + e.Message);
	}
	Console.Write(Scene.Print());
	Console.Out.Flush();
}
