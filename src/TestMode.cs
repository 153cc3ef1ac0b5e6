/*
 * Debug overlay and keyboard shortcuts: OnGUI draws FPS readouts and, while the command line is
 * open, an input field and an Execute button, and Update reads keys each frame. Tab opens or
 * closes the line. Return or the button passes the trimmed text to Dispatcher.Execute and stores
 * it in commands, and Up/Down step through that history. While the line is closed, digit keys pick
 * a camera index, with Shift choosing Match instead of Switch. doFocus carries a focus request
 * from Update to the next OnGUI pass.
 */
using System;
using Boo.Lang;

using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;

[Serializable]
public class TestMode : MonoBehaviour
{
	private string				  commandLineString;
	private bool				  commandLineVisible;
	/// <summary>
	/// Index into commands for history browsing. It points just past the newest entry after each
	/// executed command.
	/// </summary>
	private int					  commandNum;
	/// <summary>
	/// Executed command strings, oldest first; the Array is untyped, so reads are cast back to
	/// string. Empty input is never stored, but repeats are.
	/// </summary>
	private Array				  commands;
	/// <summary>
	/// Set when the line opens; the focus itself is applied in OnGUI, where the named field is
	/// drawn.
	/// </summary>
	private bool				  doFocus;

	public TestMode()
	{
		commandLineString = string.Empty;
		commands = new Array();
	}

	public virtual void OnGUI()
	{
		if (Dispatcher.fpstweak.HasFPS())
		{
			GUI.Label(new Rect(7f, 5f, 160f, 22f), "Current FPS: " + Dispatcher.fpstweak.GetFPSText());
			GUI.Label(new Rect(7f, 24f, 160f, 22f), "Average FPS: " + Dispatcher.fpstweak.GetAverageFPSText());
		}
		if (commandLineVisible)
		{
			GUI.Label(new Rect(7f, 43f, 300f, 22f), "Teltatix Assets version: " + Dispatcher.version + "  [" + Dispatcher.date + "]");						
			GUI.Label(new Rect(10f, Screen.height - 40, 150f, 22f), "Command line [" + commandNum + "]:");
			// The name must be set just before the TextField so that FocusControl below can target
			// it.
			GUI.SetNextControlName("commandLine");
			commandLineString = GUI.TextField(new Rect(130f, Screen.height - 40, 330f, 22f), commandLineString);

			// Cleared after one use so the field is not refocused on every GUI pass.
			if (doFocus)
			{
				GUI.FocusControl("commandLine");
				doFocus = false;
			}
			if (GUI.Button(new Rect(470f, Screen.height - 40, 70f, 22f), "Execute"))
				ExecuteCommandLine();
		}
	}

	public virtual void Update()
	{
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			commandLineVisible = !commandLineVisible;
			if (commandLineVisible) doFocus = true;
		}
		else if (Input.GetKeyDown(KeyCode.Return) && commandLineVisible)
		{
			ExecuteCommandLine();
		}
		else if (Input.GetKeyDown(KeyCode.PageUp) || Input.GetKeyDown(KeyCode.UpArrow))
		{
			// History keys act only while the line is open; otherwise they fall through to the
			// camera keys below, none of which they match.
			if (commandLineVisible)
			{
				// Stops at the oldest entry, index 0.
				if (commandNum > 0)
				{
					commandNum--;
					commandLineString = (string) commands[commandNum];
				}
				return;
			}
		}
		else if (Input.GetKeyDown(KeyCode.PageDown) || Input.GetKeyDown(KeyCode.DownArrow))
		{
			if (commandLineVisible)
			{
				// Stops at the newest entry: with 3 commands, Down never goes past commands[2], so
				// browsing cannot bring back an empty line.
				if (commandNum < commands.length - 1)
				{
					commandNum++;
					commandLineString = (string) commands[commandNum];
				}
				return;
			}	
		}
	
		if (!commandLineVisible)
		{
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) 
			{
				// Keys map to indices as Alpha1–Alpha9 → 0–8, Alpha0 → 9, Keypad1–Keypad9 → 10–18
				// and Keypad0 → 19; the same table feeds Switch when Shift is up.
				if (Input.GetKeyDown(KeyCode.Alpha1))			Dispatcher.cameras.Match(0);
				else if (Input.GetKeyDown(KeyCode.Alpha2))		Dispatcher.cameras.Match(1);
				else if (Input.GetKeyDown(KeyCode.Alpha3))		Dispatcher.cameras.Match(2);
				else if (Input.GetKeyDown(KeyCode.Alpha4))		Dispatcher.cameras.Match(3);
				else if (Input.GetKeyDown(KeyCode.Alpha5))		Dispatcher.cameras.Match(4);
				else if (Input.GetKeyDown(KeyCode.Alpha6))		Dispatcher.cameras.Match(5);
				else if (Input.GetKeyDown(KeyCode.Alpha7))		Dispatcher.cameras.Match(6);
				else if (Input.GetKeyDown(KeyCode.Alpha8))		Dispatcher.cameras.Match(7);
				else if (Input.GetKeyDown(KeyCode.Alpha9))		Dispatcher.cameras.Match(8);
				else if (Input.GetKeyDown(KeyCode.Alpha0))		Dispatcher.cameras.Match(9);
				else if (Input.GetKeyDown(KeyCode.Keypad1))		Dispatcher.cameras.Match(10);
				else if (Input.GetKeyDown(KeyCode.Keypad2))		Dispatcher.cameras.Match(11);
				else if (Input.GetKeyDown(KeyCode.Keypad3))		Dispatcher.cameras.Match(12);
				else if (Input.GetKeyDown(KeyCode.Keypad4))		Dispatcher.cameras.Match(13);
				else if (Input.GetKeyDown(KeyCode.Keypad5))		Dispatcher.cameras.Match(14);
				else if (Input.GetKeyDown(KeyCode.Keypad6))		Dispatcher.cameras.Match(15);
				else if (Input.GetKeyDown(KeyCode.Keypad7))		Dispatcher.cameras.Match(16);
				else if (Input.GetKeyDown(KeyCode.Keypad8))		Dispatcher.cameras.Match(17);
				else if (Input.GetKeyDown(KeyCode.Keypad9))		Dispatcher.cameras.Match(18);
				else if (Input.GetKeyDown(KeyCode.Keypad0))		Dispatcher.cameras.Match(19);
			}
			else
			{
				if (Input.GetKeyDown(KeyCode.Alpha1))			Dispatcher.cameras.Switch(0);
				else if (Input.GetKeyDown(KeyCode.Alpha2))		Dispatcher.cameras.Switch(1);
				else if (Input.GetKeyDown(KeyCode.Alpha3))		Dispatcher.cameras.Switch(2);
				else if (Input.GetKeyDown(KeyCode.Alpha4))		Dispatcher.cameras.Switch(3);
				else if (Input.GetKeyDown(KeyCode.Alpha5))		Dispatcher.cameras.Switch(4);
				else if (Input.GetKeyDown(KeyCode.Alpha6))		Dispatcher.cameras.Switch(5);
				else if (Input.GetKeyDown(KeyCode.Alpha7))		Dispatcher.cameras.Switch(6);
				else if (Input.GetKeyDown(KeyCode.Alpha8))		Dispatcher.cameras.Switch(7);
				else if (Input.GetKeyDown(KeyCode.Alpha9))		Dispatcher.cameras.Switch(8);
				else if (Input.GetKeyDown(KeyCode.Alpha0))		Dispatcher.cameras.Switch(9);
				else if (Input.GetKeyDown(KeyCode.Keypad1))		Dispatcher.cameras.Switch(10);
				else if (Input.GetKeyDown(KeyCode.Keypad2))		Dispatcher.cameras.Switch(11);
				else if (Input.GetKeyDown(KeyCode.Keypad3))		Dispatcher.cameras.Switch(12);
				else if (Input.GetKeyDown(KeyCode.Keypad4))		Dispatcher.cameras.Switch(13);
				else if (Input.GetKeyDown(KeyCode.Keypad5))		Dispatcher.cameras.Switch(14);
				else if (Input.GetKeyDown(KeyCode.Keypad6))		Dispatcher.cameras.Switch(15);
				else if (Input.GetKeyDown(KeyCode.Keypad7))		Dispatcher.cameras.Switch(16);
				else if (Input.GetKeyDown(KeyCode.Keypad8))		Dispatcher.cameras.Switch(17);
				else if (Input.GetKeyDown(KeyCode.Keypad9))		Dispatcher.cameras.Switch(18);
				else if (Input.GetKeyDown(KeyCode.Keypad0))		Dispatcher.cameras.Switch(19);
			}	
		}
	}

	private void ExecuteCommandLine()
	{
		// Trimming first makes whitespace-only input count as empty: the line closes and nothing
		// is stored or run.
		commandLineString = commandLineString.Trim();
		commandLineVisible = false;
		if (commandLineString != string.Empty)
		{
			commands.Push(commandLineString);
			// After 3 commands commandNum is 3, so the first Up shows the latest, commands[2].
			commandNum = commands.length;
			Dispatcher.Execute(commandLineString);
		}
	}

	public virtual void Main() {}
}
