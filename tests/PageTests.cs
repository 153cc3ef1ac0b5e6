/*
 * Exercises the scene controller through the harness's simulated engine. Each test builds objects,
 * drives keys, mouse or script text through Host and Eval, and then checks engine state and the
 * JavaScript calls recorded in Engine.externalEvals. Tests share static state: the Dispatcher
 * fields, Application.platform and Application.dataPath. A test that switches the platform or the
 * data folder changes what the calls made after it in that test can send or load.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PageTests : Harness
{
	/// <summary>
	/// Parent folders are created first so nested paths such as "languages/en/data.xml" can be
	/// written; without them File.WriteAllText throws DirectoryNotFoundException.
	/// </summary>
	static void Write(string dir, string file, string text)
	{
		var path = Path.Combine(dir, file);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, text);
	}

	/// <summary>
	/// The URL stays relative ("data.xml"), so Translate can put a language folder in front of it
	/// in Job05.
	/// </summary>
	static XML UrlXml()
	{
		var xml = (XML)Make("Texts", typeof(XML)).GetComponent(typeof(XML));
		xml.LoadFrom = XMLLoadFrom.URL;
		xml.URL = "data.xml";
		return xml;
	}

	/// <summary>
	/// Uses a prefix match, so "Command line [0]:" finds a label that goes on after the colon;
	/// items with no text are skipped.
	/// </summary>
	static bool OnScreen(string text) { return Engine.screen.Any(i => i.text != null && i.text.StartsWith(text)); }

	/// <summary>
	/// The last text drawn at x 130 is what the tests read as the console's input line; Last throws
	/// if nothing is drawn there.
	/// </summary>
	static string Line() { return Engine.screen.Last(i => i.text != null && i.rect.x == 130).text; }

	[Fact]
	public void Job01_StartUp()
	{
		Assert.Same(Cams, Utils.MainControl().GetComponent(typeof(Cameras)));
		Assert.NotNull(Dispatcher.sounds);
		Assert.NotNull(Dispatcher.windows);
		Assert.Null(GameObject.Find("Test Mode"));
		// The Ctrl+Shift+F12 chord is what creates the "Test Mode" object, which the next assert
		// finds under "Main Temporary".
		Host(":keys LeftControl LeftShift F12");
		Assert.Equal("Main Temporary", GameObject.Find("Test Mode").transform.parent.name);
		Assert.Equal(0, Cams.activeCameraIndex);
		int ready = Engine.externalEvals.FindIndex(e => e.Contains("OnReady()"));
		// OnBeforeReady(true) must come before OnReady(). If OnReady() was never sent, ready is
		// -1, the range becomes 0..-2, and the assert fails.
		Assert.InRange(Engine.externalEvals.FindIndex(e => e.Contains("OnBeforeReady(true)")), 0, ready - 1);

		var dir = Dir;
		Write(dir, "data.xml", "<root><item name=\"x\"/></root>");
		// The "Ext" level is built by this lambda: a minimal main control, one camera with a
		// target, and an XML loader pointed at data.xml.
		Engine.RegisterLevel("Ext", () => {
			new GameObject("Main Audio Listener", typeof(AudioListener));
			var main = new GameObject("Main Control", typeof(Dispatcher));
			var cam = new GameObject("Cam", typeof(Camera));
			((CameraControl)cam.AddComponent(typeof(CameraControl))).target = new GameObject("Target").transform;
			((Cameras)main.GetComponent(typeof(Cameras))).ad = new[] { cam.camera };
			var xml = (XML)main.GetComponent(typeof(XML));
			xml.LoadFrom = XMLLoadFrom.URL;
			xml.URL = "data.xml";
		});
		// With a Windows player and dataPath set to the temporary folder, the relative URL finds
		// the file written above, and the count check at the end expects no page calls at all.
		Application.platform = RuntimePlatform.WindowsPlayer;
		Application.dataPath = dir;
		int sent = Engine.externalEvals.Count;
		Application.LoadLevel("Ext");
		// Two frames let the level load and the XML finish reading.
		Engine.Frames(2);
		Assert.True(XML.loaded);
		Assert.Equal("root", XML.node.children.Cast<XMLNode>().First().tagName);
		Assert.Equal(sent, Engine.externalEvals.Count);
	}

	[Fact]
	public void Job02_PageEvaluation()
	{
		// A string result comes back as a single-quoted literal: the apostrophe becomes \', the
		// backslash is doubled and the newline is written as \n.
		Assert.Equal("'it\\'s C:\\\\x\\nok'", Eval("\"it's C:\\\\x\\nok\""));
		Assert.Equal("2", Eval("Dispatcher.cameras.ad.Length"));
		// A void call gives a null result.
		Assert.Null(Eval("Dispatcher.render.RemoveFog()"));
	}

	[Theory]
	[InlineData("40 + 2", "42")]
	[InlineData("0.5f", "0.5")]
	[InlineData("1 < 2", "true")]
	[InlineData("1 > 2", "false")]
	[InlineData("0.5", "'0.5'")]
	[InlineData("(string)null", null)]
	public void Dispatch_ResultKinds(string code, string result)
	{
		// A float 0.5f comes back bare, while a double 0.5 comes back quoted. Bools come back
		// lowercase. A null result sends nothing, so the count grows by one only for non-null
		// results.
		int before = Engine.externalEvals.Count;
		Assert.Equal(result, Eval(code));
		Assert.Equal(result == null ? before : before + 1, Engine.externalEvals.Count);
	}

	[Fact]
	public void Job03_TestModeConsole()
	{
		// Tab opens the command line, and Return runs the typed Switch(1).
		Host(":keys LeftControl LeftShift F12", ":keys Tab", ":type Dispatcher.cameras.Switch(1)", ":keys Return");
		Assert.Equal(1, Cams.activeCameraIndex);
		Host(":keys Alpha1");
		Assert.Equal(0, Cams.activeCameraIndex);
		// Reopening with Tab restores the last command. UpArrow then replaces the edited "x" with
		// that history entry.
		Host(":keys Tab");
		Assert.Equal("Dispatcher.cameras.Switch(1)", Line());
		Host(":type x", ":keys UpArrow");
		Assert.Equal("Dispatcher.cameras.Switch(1)", Line());
		// A press and release at 505,29 closes the console without touching the camera.
		Host(":mouse 505 29 Fire1", ":mouse 505 29");
		Assert.False(OnScreen("Command line"));
		Assert.Equal(1, Cams.activeCameraIndex);
		Host(":keys LeftShift Alpha1");
		Assert.Equal(0, Cams.activeCameraIndex);
		Assert.False(OnScreen("Current FPS: "));
		// The FPS labels are absent at first and present after 150 frames.
		Engine.Frames(150);
		Assert.True(OnScreen("Current FPS: ") && OnScreen("Average FPS: "));
	}

	[Fact]
	public void TestMode_HistoryBounds()
	{
		// With an empty history, Up and Down leave the line empty at index [0].
		Host(":keys LeftControl LeftShift F12", ":keys Tab", ":keys UpArrow", ":keys DownArrow");
		Assert.Equal("", Line());
		Assert.True(OnScreen("Command line [0]:"));
		// Tab restores "1", and typing "+1" appends to it, so the history holds "1" and "1+1".
		// Moving past either end stays on the first or last entry, [0] or [1].
		Host(":type 1", ":keys Return", ":keys Tab", ":type +1", ":keys Return", ":keys Tab");
		Host(":keys UpArrow", ":keys PageUp");
		Assert.Equal("1", Line());
		Assert.True(OnScreen("Command line [0]:"));
		Host(":keys DownArrow", ":keys PageDown");
		Assert.Equal("1+1", Line());
		Assert.True(OnScreen("Command line [1]:"));
	}

	[Fact]
	public void Job04_PageNotifications()
	{
		// Names holding a quote, a backslash and a newline must reach the page escaped as in
		// Job02.
		Dispatcher.DispatchClick("a'b");
		Dispatcher.DispatchMouseDown("c\\d");
		Dispatcher.DispatchMouseUp("e");
		Dispatcher.DispatchMouseEnter("f");
		Dispatcher.DispatchMouseOver("g");
		Dispatcher.DispatchMouseExit("h\ni");
		Dispatcher.DispatchBeforeCameraChange("A", "B'");
		Dispatcher.DispatchCameraChange("B'", "A");
		Dispatcher.DispatchWindowVisible("W", false);
		foreach (var js in new[] { "OnClick('a\\'b')", "OnMouseDown('c\\\\d')", "OnMouseUp('e')", "OnMouseEnter('f')", "OnMouseOver('g')",
			"OnMouseExit('h\\ni')", "OnBeforeCameraChange('A', 'B\\'')", "OnCameraChange('B\\'', 'A')", "OnWindowVisible('W', false)" })
			Assert.True(Sent(js), js);
		// Once the platform is a Windows player, no notification is sent.
		int before = Engine.externalEvals.Count;
		Application.platform = RuntimePlatform.WindowsPlayer;
		Dispatcher.DispatchClick("x");
		Dispatcher.DispatchWindowVisible("W", true);
		Assert.Equal(before, Engine.externalEvals.Count);
	}

	[Fact]
	public void Job05_LanguagesAndExternals()
	{
		var dir = Dir;
		Application.dataPath = dir;
		Write(dir, "languages/en/data.xml", "<en/>");
		Write(dir, "languages/de/data.xml", "<de/>");
		Write(dir, "data.xml", "<base/>");
		var xml = UrlXml();
		var ext = (ExternalTexture)Make("Picture", typeof(MeshRenderer), typeof(ExternalTexture)).GetComponent(typeof(ExternalTexture));
		ext.renderer.material.mainTexture = new Texture2D(4, 4);
		ext.textureURL = "pic.png";
		Application.CaptureScreenshot(Path.Combine(dir, "languages/en/pic.png"));
		// "EN" ends up as the lowercase folder "en". The captured image in languages/en replaces
		// the 4x4 texture, which is why it is 1024 wide.
		Host("Dispatcher.dispatcher.Translate(\"EN\")", ":frames 1");
		Assert.Equal("languages/en/data.xml", xml.URL);
		Assert.Equal("en", XML.node.children.Cast<XMLNode>().First().tagName);
		Assert.Equal("languages/en/pic.png", ext.textureURL);
		Assert.Equal(1024, ext.renderer.material.mainTexture.width);
		Host("Dispatcher.dispatcher.Translate(\"de\")", ":frames 1");
		Assert.Equal("languages/de/data.xml", xml.URL);
		Assert.Equal("de", XML.node.children.Cast<XMLNode>().First().tagName);
		Assert.Equal("de", Dispatcher.globalLanguage);
		// The chosen language survives a level load: the main control's XML URL becomes the
		// "languages/de/" folder.
		Application.LoadLevel(0);
		Engine.Frame();
		Assert.Equal("languages/de/", ((XML)Utils.MainControl().GetComponent(typeof(XML))).URL);
		xml = UrlXml();
		// This clears globalMultilanguage, and the new loader keeps its plain URL, so the base
		// data.xml is read.
		Dispatcher.dispatcher.LoadExternalsWithoutTranslate();
		Engine.Frame();
		Assert.False(Dispatcher.globalMultilanguage);
		Assert.Equal("data.xml", xml.URL);
		Assert.Equal("base", XML.node.children.Cast<XMLNode>().First().tagName);
	}

	[Fact]
	public void Job13_Sounds()
	{
		var music = (AudioSource)Make("Music", typeof(AudioSource)).GetComponent(typeof(AudioSource));
		var band = Make("Band", typeof(AudioSource));
		var drum = (AudioSource)Make("Drum", typeof(AudioSource)).GetComponent(typeof(AudioSource));
		drum.transform.parent = band.transform;
		// "*sic" matches "Music" by suffix, and true makes it loop.
		Host("Dispatcher.sounds.PlaySound(\"*sic\", true)");
		var s = Dispatcher.sounds;
		Assert.True(music.isPlaying && music.loop && s.IsPlaying("Music"));
		Assert.False(drum.isPlaying);
		// The "@" prefix takes in children, so Drum starts with Band.
		s.PlaySound("@Band");
		Assert.True(drum.isPlaying && s.IsPlaying("Band"));
		s.PauseSound("Music");
		Assert.False(s.IsPlaying("Music"));
		s.ResumeSound("Music");
		Assert.True(music.isPlaying);
		// Without "@", only Band's own source stops, so Drum keeps playing.
		s.StopSound("Band");
		Assert.False(s.IsPlaying("Band"));
		Assert.True(drum.isPlaying);
		s.StopAllSound();
		Assert.False(drum.isPlaying || music.isPlaying);
		s.SetVolume("@Band", 0.25f);
		Assert.Equal(0.25f, s.GetVolume("Drum"));
		s.SetAudioListenerVolume(0.5f);
		// Mute is called twice, and Unmute must still bring back 0.5. The second Mute must not
		// store 0 as the volume to restore.
		s.Mute();
		s.Mute();
		Assert.Equal(0f, s.GetAudioListenerVolume());
		s.Unmute();
		Assert.Equal(0.5f, AudioListener.volume);
	}

	[Fact]
	public void EmptyObjectName_DoesNothing()
	{
		var music = (AudioSource)Make("Music", typeof(AudioSource)).GetComponent(typeof(AudioSource));
		music.volume = 0.5f;
		var s = Dispatcher.sounds;
		// Empty and blank names must match nothing. Music keeps its volume and stays silent,
		// getters give 0 or false.
		foreach (var name in new[] { "", "  " }) {
			s.PlaySound(name, true);
			s.SetVolume(name, 1);
			Dispatcher.objects.SetVisible(name, false);
			Assert.False(s.IsPlaying(name));
			Assert.Equal(0f, s.GetVolume(name));
			Assert.False(Dispatcher.objects.GetVisible(name));
		}
		Assert.False(music.isPlaying);
		Assert.Equal(0.5f, music.volume);
	}

	/// <summary>
	/// "*" matches anything, and names are trimmed. A leading star means "ends with", a trailing
	/// star "starts with", and both "contains". With no star the whole name must match. Case
	/// matters only when caseSensitive is true.
	/// </summary>
	[Theory]
	[InlineData("Door", "*", true, true)]
	[InlineData(" Door ", "door", false, true)]
	[InlineData("Door", "door", true, false)]
	[InlineData("Doors", "door", false, false)]
	[InlineData("Big Door", "*door", false, true)]
	[InlineData("Door Big", "*door", false, false)]
	[InlineData("Door Big", "door*", false, true)]
	[InlineData("Big Door", "door*", false, false)]
	[InlineData("A Door B", "*door*", false, true)]
	[InlineData("A Dor B", "*door*", false, false)]
	public void Utils_IsMatch(string name, string expression, bool caseSensitive, bool match)
	{
		Assert.Equal(match, Utils.IsMatch(name, expression, caseSensitive));
	}

	[Fact]
	public void Utils_NameFindModeAndChildren()
	{
		// "" and a plain name give mode 1, "*" gives 0, "*a" 2, "a*" 3 and "*a*" 4.
		Assert.Equal(new[] { 1, 0, 1, 2, 3, 4 }, new[] { "", "*", "a", "*a", "a*", "*a*" }.Select(Utils.GetNameFindMode));
		var band = Make("Band", typeof(AudioSource));
		Make("Drum", typeof(AudioSource)).transform.parent = band.transform;
		// A plain name returns only that object's component, while "@" adds its children. An
		// unknown name gives an empty array rather than null.
		Assert.Single(Utils.GetObjectComponents("Band", typeof(AudioSource)));
		Assert.Equal(2, Utils.GetObjectComponents("@Band", typeof(AudioSource)).Length);
		Assert.Equal(2, Utils.GetObjectComponents("*", typeof(AudioSource)).Length);
		Assert.Empty(Utils.GetObjectComponents("Nothing", typeof(AudioSource)));
	}

	[Fact]
	public void Utils_HexAndRGB()
	{
		// 127.6 becomes 0x80 (128), so values are rounded, not truncated.
		Assert.Equal("#ff8000", Utils.RGBToHex(255, 127.6f, 0));
		Assert.Equal("#000000", Utils.RGBToHex(0, 0, 0));
		// Parsing accepts a missing "#", surrounding spaces and uppercase digits.
		foreach (var hex in new[] { "#123abc", "123abc", " #123ABC " }) {
			var rgb = Utils.HexToRGB(hex);
			Assert.Equal("#123abc", Utils.RGBToHex(rgb.r, rgb.g, rgb.b));
			Assert.Equal((0x12, 0x3a, 0xbc), (rgb.r, rgb.g, rgb.b));
		}
	}

	[Fact]
	public void Job14_Render()
	{
		// A skybox is set before the reload, so SetSkyboxVisible(true) has one to bring back after
		// false cleared it.
		RenderSettings.skybox = new Material(Shader.Find("RenderFX/Skybox"));
		Application.LoadLevel(0);
		Engine.Frame();
		Host("Dispatcher.render.SetFog(\"#336699\", 0.02f)");
		Assert.True(RenderSettings.fog);
		Assert.Equal(new Color(0x33 / 255f, 0x66 / 255f, 0x99 / 255f, 1), RenderSettings.fogColor);
		Assert.Equal(0.02f, RenderSettings.fogDensity);
		var r = Dispatcher.render;
		r.RemoveFog();
		Assert.False(RenderSettings.fog);
		// The byte overload divides by 255: 255, 0, 51 gives 1, 0, 0.2.
		r.SetFog(255, 0, 51, 0.1f);
		Assert.True(RenderSettings.fog);
		Assert.Equal(new Color(1, 0, 0.2f), RenderSettings.fogColor);
		r.RemoveFog();
		r.RestoreFog();
		Assert.True(RenderSettings.fog);
		r.SetSkyboxVisible(false);
		Assert.Null(RenderSettings.skybox);
		r.SetSkyboxVisible(true);
		Assert.NotNull(RenderSettings.skybox);
		var shot = Path.Combine(Dir, "shot.png");
		r.CaptureScreenshot(shot);
		Assert.True(File.Exists(shot));
	}

	[Fact]
	public void Job17_SceneLoading()
	{
		// Anaglyph and low detail are set before LoadScene and must still hold in the new scene.
		Cams.SetAnaglyph(true);
		Dispatcher.fpstweak.SetDetail(PerformanceSettings.Low);
		Host("Dispatcher.scene.LoadScene(\"Second\", \"Walking Camera\")", ":frames 1");
		Assert.Equal("Second", Application.loadedLevelName);
		Assert.Equal(1, Cams.activeCameraIndex);
		Assert.True(Cams.GetAnaglyph());
		Assert.Equal(PerformanceSettings.Low, Dispatcher.fpstweak.GetDetail());
		// The page is told the level index and its name.
		Assert.True(Sent("OnSceneLoaded(1, 'Second')"));
		// ResetScene reloads the same level (index 1), and the camera returns to index 0.
		Dispatcher.scene.ResetScene();
		Engine.Frame();
		Assert.Equal(1, Application.loadedLevel);
		Assert.Equal(0, Cams.activeCameraIndex);
		Dispatcher.scene.LoadScene(0, 1);
		Engine.Frame();
		Assert.Equal("Demo", Application.loadedLevelName);
		Assert.Equal(1, Cams.activeCameraIndex);
		Assert.True(Sent("OnSceneLoaded(0, 'Demo')"));
	}

	[Fact]
	public void Job18_WindowsByName()
	{
		var window = (Window)Make("Info", typeof(Window)).GetComponent(typeof(Window));
		var w = Dispatcher.windows;
		// "Window" refers to windowObject, whatever that object is named, so it reads false until
		// windowObject is set.
		Assert.False(w.GetWindowVisible("Window"));
		w.windowObject = window.gameObject;
		Host("Dispatcher.windows.SetWindowVisible(\"Window\", false)");
		Assert.False(window.enabled || w.GetWindowVisible("Window"));
		Assert.True(Sent("OnWindowVisible('Window', false)"));
		w.SetWindowVisible("Window", true);
		Assert.True(w.GetWindowVisible("Window"));
		Assert.True(Sent("OnWindowVisible('Window', true)"));
		w.SetWindowSize("Window", 300, 120);
		// The size shows on the window only after a frame.
		Engine.Frame();
		Assert.Equal((300, 120), (window.width, window.height));
		// An unknown name changes nothing and reads as not visible.
		w.SetWindowVisible("Nope", false);
		Assert.True(window.enabled && !w.GetWindowVisible("Nope"));
	}
}
