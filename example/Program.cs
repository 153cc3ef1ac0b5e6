// The example host: the web page's and the web player's part, and no more. It sets the screen,
// the platform and the data path, registers two levels that build the scene a designer would,
// loads the first and turns standard input into page calls and user input (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
	static readonly HashSet<string> mouseButtons = new HashSet<string>();

	public static void Main(string[] args)
	{
		Setup(args.Length > 0 ? args[0] : Environment.CurrentDirectory);
		string line;
		while ((line = Console.ReadLine()) != null && Run(line)) {}
	}

	/// <summary>Starts the player on the first level and runs its first frame.</summary>
	public static void Setup(string dataPath)
	{
		Engine.Reset();
		Screen.SetResolution(1024, 768, false);
		Application.platform = RuntimePlatform.WindowsWebPlayer;
		Application.dataPath = dataPath;
		Engine.RegisterLevel("Demo", BuildLevel);
		Engine.RegisterLevel("Second", BuildLevel);
		Engine.BuildFirstLevel(0);
		Engine.Frame();
	}

	/// <summary>
	/// Main Control with Dispatcher (whose RequireComponent adds the rest), the audio listener, an
	/// orbit camera with its target, and a walking camera that is its own CharacterController target.
	/// </summary>
	static void BuildLevel()
	{
		new GameObject("Main Audio Listener", typeof(AudioListener));
		var orbitTarget = new GameObject("Orbit Target");
		var orbit = new GameObject("Orbit Camera", typeof(Camera));
		orbit.transform.position = new Vector3(0, 5, -10);
		var orbitControl = (CameraControl)orbit.AddComponent(typeof(CameraControl));
		orbitControl.target = orbitTarget.transform;
		orbitControl.zoom.minDistance = 2;
		orbitControl.zoom.maxDistance = 52;
		var walking = new GameObject("Walking Camera", typeof(Camera), typeof(CharacterController));
		walking.transform.position = new Vector3(0, 0, -20);
		var walkingControl = (CameraControl)walking.AddComponent(typeof(CameraControl));
		walkingControl.cameraMode = CameraModes.Walking;
		walkingControl.target = walking.transform;
		var main = new GameObject("Main Control", typeof(Dispatcher));
		((Cameras)main.GetComponent(typeof(Cameras))).ad = new[] { orbit.camera, walking.camera };
	}

	/// <summary>Runs one line of standard input; false once the host should stop.</summary>
	public static bool Run(string line)
	{
		if (!line.StartsWith(":"))
		{
			GameObject.Find("Main Control").SendMessage("Dispatch", line);
			Engine.Frame();
			return true;
		}
		var words = line.Substring(1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch (words.Length == 0 ? string.Empty : words[0])
		{
			case "quit":
				return false;
			case "frames":
				Engine.Frames(int.Parse(words[1]));
				break;
			case "keys":
				var keys = words.Skip(1).Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k)).ToList();
				keys.ForEach(k => Input.SetKey(k, true));
				Engine.Frame();
				keys.ForEach(k => Input.SetKey(k, false));
				Engine.Frame();
				break;
			case "mouse":
				Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0);
				foreach (var b in mouseButtons)
					Input.SetButton(b, false);
				mouseButtons.Clear();
				mouseButtons.UnionWith(words.Skip(3));
				foreach (var b in mouseButtons)
					Input.SetButton(b, true);
				Engine.Frame();
				break;
			case "button":
				Input.SetButton(string.Join(" ", words.Skip(1).SkipLast(1)), words.Last() == "on");
				break;
			case "axis":
				Input.SetAxis(string.Join(" ", words.Skip(1).SkipLast(1)), Number(words.Last()));
				break;
			case "type":
				Input.inputString = line.Substring(line.IndexOf("type") + 5);
				Engine.Frame();
				break;
			case "screen":
				foreach (var item in Engine.screen)
					Console.WriteLine("Screen: " + (item.text ?? "[" + (item.texture ? item.texture.name : "texture") + "]") + " at " + item.rect);
				break;
			default:
				Console.WriteLine("Unknown command: " + line);
				break;
		}
		return true;
	}

	static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }
}
