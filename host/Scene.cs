/*
 * Builds a fixed set of game objects, wires their public fields by reflection, then drives the
 * frame loop from text commands and renders the screen as text. Load must run before Run or Print.
 * It creates the components in sceneComponents, fills their fields, sets two score texts, then
 * calls EngineLoop.Start and one Frame. Run turns each command into input set through Input,
 * followed by a number of frames. Print reads GUIManager's fields by reflection and, during play,
 * samples the tunnel ahead with Player.HasPart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The game's scene, as the engine loads it, and the host's commands and screen print.
/// </summary>
public static class Scene
{
	/// <summary>
	/// Components made by Load, in creation order. Index 0 is the GUIManager that Load casts to,
	/// and Fill hands these out before making new objects when a field's type matches.
	/// </summary>
	static List<Component> sceneComponents;

	/// <summary>Creates the scene's objects, fills their public fields, starts the loop and runs the first frame.</summary>
	public static void Load()
	{
		// Reset comes first so that a second Load starts from an empty object list and from fresh
		// time, input and saved values.
		EngineLoop.Reset();
		sceneComponents = new List<Component>();
		// Each inner array shares one object named after its first type, so Player, LensManager
		// and StripsManager sit together. Player reaches its LensManager with GetComponent on its
		// own object and relies on this grouping.
		foreach (Type[] types in new[] {
			new[] { typeof(GUIManager) }, new[] { typeof(OctagonManager) }, new[] { typeof(OctagonGenerator) },
			new[] { typeof(AudioManager) }, new[] { typeof(Player), typeof(LensManager), typeof(StripsManager) },
			new[] { typeof(BatchManager) } }) {
			GameObject gameObject = NewObject(types[0].Name);
			sceneComponents.AddRange(types.Select(gameObject.AddComponent));
		}
		// Filling starts only once every scene component exists, so a field typed as a later
		// component still finds the shared one instead of getting a copy.
		foreach (Component component in sceneComponents.ToList())
			Fill(component);

		GUIManager gui = (GUIManager)sceneComponents[0];
		// The second and fifth score texts get fixed characters; Print joins all eight in order
		// for the hud line.
		gui.scoreText2.text = ":";
		gui.scoreText5.text = ".";

		// AddComponent sent no Awake while the loop was not running. Start now sends Awake to
		// every behaviour after all fields are filled, and the first Frame runs Start and Update
		// so that Print has a screen.
		EngineLoop.Start();
		EngineLoop.Frame();
	}

	static GameObject NewObject(string name)
	{
		GameObject gameObject = new GameObject(name);
		// Every object made here carries a MeshRenderer, so the renderer property of its
		// components is not null.
		gameObject.AddComponent<MeshRenderer>();
		return gameObject;
	}

	/// <summary>Each empty public field gets the scene's object of its type, else a new one named after the field.</summary>
	static void Fill(Component component)
	{
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			Type type = field.FieldType;
			// Value-type fields and fields already set, by an initializer or by earlier filling,
			// are left alone.
			if (!type.IsClass || field.GetValue(component) != null)
				continue;
			object value;
			if (type.IsArray) {
				// Arrays of dfButton get three elements and other arrays none; each element is a
				// new filled component named after the field plus its index, from 0 to 2.
				Array array = Array.CreateInstance(type.GetElementType(), type.GetElementType() == typeof(dfButton) ? 3 : 0);
				for (int i = 0; i < array.Length; i++)
					array.SetValue(NewComponent(field.Name + i, type.GetElementType()), i);
				value = array;
			} else if (typeof(Component).IsAssignableFrom(type)) {
				// A scene component of a matching type is shared; otherwise a new object is made
				// and filled in turn, recursively.
				value = sceneComponents.FirstOrDefault(type.IsInstanceOfType) ?? NewComponent(field.Name, type);
			} else if (type == typeof(GameObject)) {
				GameObject placeholder = NewObject(field.Name);
				// The radial octagon prefab carries its sprite script.
				if (field.Name == "radialOctagonPrefab")
					placeholder.AddComponent<RadialSprite>();
				value = placeholder;
			} else {
				// Other classes are built with their parameterless constructor and, when they are
				// engine objects, named after the field.
				value = Activator.CreateInstance(type);
				if (value is Object asset)
					asset.name = field.Name;
			}
			field.SetValue(component, value);
		}
	}

	static Component NewComponent(string name, Type type)
	{
		Component component = NewObject(name).AddComponent(type);
		Fill(component);
		return component;
	}

	static void Frames(int count)
	{
		// Stops early once Application.isPlaying turns false, so a quit during a long wait ends
		// the frames at once.
		for (int i = 0; i < count && Application.isPlaying; i++)
			EngineLoop.Frame();
	}

	static Vector3 Point(string[] words, int index)
	{
		return new Vector3(float.Parse(words[index], CultureInfo.InvariantCulture), float.Parse(words[index + 1], CultureInfo.InvariantCulture));
	}

	/// <summary>Runs one command: wait, key, click, drag or call.</summary>
	public static void Run(string line)
	{
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch (words[0]) {
		case "wait":
			// Seconds become frames at the fixed step: wait 1 with a deltaTime of 0.02 runs 50
			// frames.
			Frames((int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / Time.deltaTime));
			break;
		case "key":
			KeyCode key = Enum.Parse<KeyCode>(words[1]);
			// The key is held for exactly one frame and released for one, so GetKeyDown is true on
			// the first frame and GetKeyUp on the second.
			Input.SetKey(key, true);
			Frames(1);
			Input.SetKey(key, false);
			Frames(1);
			break;
		case "click":
			Input.SetMouse(true, Point(words, 1));
			Frames(1);
			Input.SetMouse(false, Point(words, 1));
			Frames(1);
			break;
		case "drag":
			Vector3 from = Point(words, 1), to = Point(words, 3);
			// Without a sixth word the drag takes 10 steps. The loop runs count + 1 frames from
			// the start point (i = 0) to the end point (i = count), so drag 0 0 100 0 moves 10
			// pixels a frame.
			int count = words.Length > 5 ? int.Parse(words[5]) : 10;
			for (int i = 0; i <= count; i++) {
				Input.SetMouse(true, from + (to - from) * ((float)i / count));
				Frames(1);
			}
			Input.SetMouse(false, to);
			Frames(1);
			break;
		case "call":
			string[] target = words[1].Split('.');
			// A bare method name means GUIManager; Type.Method looks for the first object in the
			// scene whose component type name matches.
			string typeName = target.Length > 1 ? target[0] : nameof(GUIManager);
			Component component = Object.FindObjectsOfType<Component>().First(c => c.GetType().Name == typeName);
			// Overloads are told apart only by argument count, and the first public method with
			// that name and count wins.
			MethodInfo method = component.GetType().GetMethods().First(m => m.Name == target[target.Length - 1] && m.GetParameters().Length == words.Length - 2);
			// Each remaining word is converted to its parameter's type with the invariant culture,
			// so an int parameter given "3" receives 3.
			object[] arguments = method.GetParameters().Select((p, i) => Convert.ChangeType(words[i + 2], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
			try {
				method.Invoke(component, arguments);
			} catch (TargetInvocationException e) {
				// Rethrows the method's own exception with its stack intact, so Program prints
				// that message and not the reflection wrapper's.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
			break;
		default:
			throw new ArgumentException("unknown command: " + words[0]);
		}
	}

	static string Plain(string text)
	{
		// Drops anything inside angle brackets: "<b>Play</b>" gives "Play".
		return Regex.Replace(text, "<[^>]*>", string.Empty);
	}

	/// <summary>The screen: its visible texts, the alert, the controls help, the score and, in play, the tunnel ahead.</summary>
	public static string Print()
	{
		GUIManager gui = GUIManager.Instance;
		string screen = gui.getCurrentScreen().gameObject.name;
		StringBuilder text = new StringBuilder("screen: " + screen + "\n");
		FieldInfo[] fields = typeof(GUIManager).GetFields();
		// A dfPanel field whose name ends in Screen names a screen. A field is listed when its
		// name starts with the current screen, or when it belongs to no screen and is not part of
		// the alert, which gets its own line.
		string[] screens = fields.Where(f => f.FieldType == typeof(dfPanel) && f.Name.EndsWith("Screen")).Select(f => f.Name).ToArray();
		foreach (FieldInfo field in fields) {
			dfControl control = field.GetValue(gui) as dfControl;
			string value = (control as dfButton)?.Text ?? (control as dfLabel)?.Text ?? (control as dfRichTextLabel)?.Text;
			// A button with empty text shows its background sprite name in brackets instead.
			if (control is dfButton button && value == string.Empty && button.BackgroundSprite != null)
				value = "[" + button.BackgroundSprite + "]";
			bool onScreen = field.Name.StartsWith(screen) || !screens.Any(s => field.Name.StartsWith(s)) && !field.Name.StartsWith("alertView");
			// A field is skipped when a hidden dfPanel field ending in Panel has a name that,
			// without "Panel", prefixes it: with xPanel hidden, xLabel is skipped.
			bool inHiddenPanel = fields.Any(f => f.GetValue(gui) is dfPanel panel && !panel.IsVisible && f.Name.EndsWith("Panel")
				&& field.Name.StartsWith(f.Name.Substring(0, f.Name.Length - 5)));
			if (!string.IsNullOrEmpty(value) && control.IsVisible && onScreen && !inHiddenPanel)
				text.Append("  " + field.Name + ": " + Plain(value) + "\n");
		}
		if (gui.alertViewScreen.IsVisible)
			text.Append("alert: " + string.Join(" | ", new[] { gui.alertViewTitleLabel.Text, gui.alertViewMessageLabel.Text, gui.alertViewLeftButton.Text, gui.alertViewRightButton.Text }) + "\n");
		foreach (dfPanel help in new[] { gui.tapControlsScreen, gui.swipeControlsScreen, gui.standaloneControlsScreen }.Where(p => p.IsVisible))
			text.Append("help: " + help.gameObject.name + "\n");
		if (gui.gameScore.activeSelf)
			text.Append("hud: " + string.Concat(new[] { gui.scoreText1, gui.scoreText2, gui.scoreText3, gui.scoreText4, gui.scoreText5, gui.scoreText6, gui.scoreText7, gui.scoreText8 }
				.Where(t => t.renderer.enabled).Select(t => t.text)) + "\n");
		if (gui.getCurrentScreen() == gui.gameScreen) {
			Transform player = gui.player.transform;
			// The side is the rotation about z in 45-degree steps.
			text.Append(FormattableString.Invariant($"tunnel: side {Mathf.RoundToInt(player.eulerAngles.z / 45)} z {player.position.z:0.00}"));
			for (int row = 0; row < 6; row++) {
				float z = player.position.z + row * 2.5f;
				// Six rows 2.5 units apart, starting at the player's z, each with eight characters
				// for sides 0 to 7: X is an obstacle, # a floor, . a gap. Obstacles win because
				// they are tested first.
				text.Append(" | " + new string(Enumerable.Range(0, 8).Select(side => Player.HasPart(side, z, true) ? 'X' : Player.HasPart(side, z, false) ? '#' : '.').ToArray()));
			}
			text.Append("\n");
		}
		return text.ToString();
	}
}
