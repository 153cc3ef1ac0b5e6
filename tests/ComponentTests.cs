/*
 * Exercises the player's scene components one test at a time, on top of Harness, which rebuilds
 * the engine and Dispatcher state before each test. The areas covered are XML loading and random
 * node picks, text labels and lines, detail levels, external textures, billboards, fading,
 * start-up visibility, particle warm-up and waypoint steering. Each test builds its objects with
 * Make and advances the simulated engine with Engine.Frame, Engine.Frames or host lines. It then
 * reads back what Engine.screen drew, what renderers and materials hold, or which page calls Sent
 * found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Receives SeekSteer's messages.</summary>
public class SteerLog : MonoBehaviour
{
	/// <summary>
	/// SeekSteer's messages are appended here in arrival order: a reached waypoint as its bare
	/// name, a block as "blocked " plus the blocker's name, so a test can compare the whole
	/// sequence at once.
	/// </summary>
	public List<string> got = new List<string>();
	public void OnBlocked(Transform t) { got.Add("blocked " + t.name); }
	public void OnWaypointReached(Transform t) { got.Add(t.name); }
}

public class ComponentTests : Harness
{
	/// <summary>
	/// Turns a node's children collection into an array so LINQ and indexing work on it.
	/// </summary>
	static XMLNode[] Nodes(XMLNode node) { return (XMLNode[])node.children.ToBuiltin(typeof(XMLNode)); }

	/// <summary>
	/// The object name "Label " plus the text lets GameObject.Find reach the label later, as the
	/// distance test does for "Label at 90".
	/// </summary>
	static Text Label(string text, Vector3 at)
	{
		var label = (Text)Make("Label " + text, typeof(Text)).GetComponent(typeof(Text));
		label.text = text;
		label.transform.position = at;
		return label;
	}

	/// <summary>
	/// The line's own transform is the peak and a separate GameObject is the base; Job25 reads the
	/// LineRenderer's positions back as peak first, then base.
	/// </summary>
	static Line NewLine(Vector3 peak, Vector3 @base)
	{
		var line = (Line)Make("Line", typeof(Line)).GetComponent(typeof(Line));
		line.transform.position = peak;
		line.@base.@object = Make("Base");
		line.@base.@object.transform.position = @base;
		return line;
	}

	/// <summary>
	/// Single fails the test when a text was not drawn, or was drawn more than once.
	/// </summary>
	static Engine.ScreenItem Shown(string text) { return Engine.screen.Single(s => s.text == text); }

	/// <summary>
	/// Vectors are compared within 0.001 world units, since positions and scales come out of float
	/// math.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) { Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual); }

	[Fact]
	public void Job23_XmlData()
	{
		// The file goes into Resources beside the test binaries and is named by resourceName
		// without its extension; the finally block deletes it even if loading throws, so later
		// tests never see it.
		var file = Path.Combine(AppContext.BaseDirectory, "Resources", "test-data.xml");
		File.WriteAllText(file, "<quiz><q text=\"A\"><a text=\"a1\"/></q><q text=\"B\"/><q text=\"C\"/></quiz>");
		try {
			Dispatcher.xml.resourceName = "test-data";
			Host("Dispatcher.xml.Load()");
		} finally {
			File.Delete(file);
		}
		// The reader wraps the document in a root node, so XML.node's single child is the quiz
		// element.
		Assert.True(XML.loaded);
		var quiz = Nodes(XML.node).Single();
		Assert.Equal("quiz", quiz.tagName);
		var q = Nodes(quiz);
		Assert.Equal(new object[] { "A", "B", "C" }, q.Select(n => n.attributes["text"]));
		Assert.Same(quiz, q[0].parentNode);
		Assert.Equal("a1", Nodes(q[0])[0].attributes["text"]);
		// Asking for 5 random children of a 3-child node yields just those 3, each once.
		Assert.Equal(3, Nodes(XML.GetRandomNodes(quiz, 5)).Distinct().Count());
		XML.BlendNodeChildren(quiz, 10);
		// Blending may reorder the children but must keep exactly the same node objects; sorting
		// both sides by hash code compares them as sets.
		Assert.Equal(q.OrderBy(n => n.GetHashCode()), Nodes(quiz).OrderBy(n => n.GetHashCode()));
		// A resource name with no file behind it sets XML.loaded back to false, even though the
		// previous load succeeded.
		Dispatcher.xml.resourceName = "missing";
		Host("Dispatcher.xml.Load()");
		Assert.False(XML.loaded);

		// In URL mode the relative "url.xml" is found under Application.dataPath, pointed here at
		// the scratch folder holding the file just written.
		File.WriteAllText(Path.Combine(Dir, "url.xml"), "<other/>");
		Application.dataPath = Dir;
		Dispatcher.xml.LoadFrom = XMLLoadFrom.URL;
		Dispatcher.xml.URL = "url.xml";
		Host("Dispatcher.xml.Load()");
		Assert.Equal("other", Nodes(XML.node).Single().tagName);
	}

	[Fact]
	public void Xml_NoRepeatPicksAvoidPreviousCall()
	{
		// Six siblings with three picked per call: each new pick must share no node with the one
		// before it, five times over.
		var list = Nodes(new XMLReader().read("<r><n/><n/><n/><n/><n/><n/></r>")).Single();
		var last = Nodes(XML.GetRandomNodesNoRepeat(list, 3));
		for (int i = 0; i < 5; i++) {
			var next = Nodes(XML.GetRandomNodesNoRepeat(list, 3));
			Assert.Empty(next.Intersect(last));
			last = next;
		}
		// After a 3-node pick only 3 of the 6 nodes are fresh, yet a request for 5 still returns 5
		// distinct nodes, so the no-repeat rule gives way when too few nodes remain.
		Assert.Equal(5, Nodes(XML.GetRandomNodesNoRepeat(list, 5)).Distinct().Count());
	}

	[Fact]
	public void Job24_TextLabels()
	{
		XML.node = new XMLReader().read("<t><l text=\"One\"/><l text=\"From XML\"/></t>");
		var group = Make("Labels");
		// The group stays inactive while its settings and children are added, so the red override
		// is in place before the labels wake.
		group.active = false;
		var global = (TextGlobalSettings)group.AddComponent(typeof(TextGlobalSettings));
		global.textColor.overrideProperty = true;
		global.textColor.textColor = new Color(1, 0, 0);
		// The escaped "\\n" in the typed text is drawn as a real line break, as the lookup on
		// "Typed\nHere" shows.
		var typed = Label("Typed\\nHere", Vector3.zero);
		typed.transform.parent = group.transform;
		// An empty label with XMLChildren2 = 1 takes its text, "From XML", from the second l
		// element; it is not under the group, so it stays white.
		Label(string.Empty, new Vector3(2, 0, 0)).XMLChildren2 = 1;
		group.active = true;
		Engine.Frame();
		var cam = Cams.GetActiveCamera();
		var label = Shown("Typed\nHere");
		// The rectangle's centre x must equal 512, half the 1024-pixel width by which the check
		// after the move scales viewport x.
		Assert.Equal(512, label.rect.x + label.rect.width / 2, 2);
		Assert.Equal(new Color(1, 0, 0), label.color);
		Assert.Equal(Color.white, Shown("From XML").color);
		Assert.All(UnityEngine.Object.FindObjectsOfType(typeof(GUITexture)).Cast<GUITexture>(), t => Assert.True(t.enabled && t.color.a == 0.21f));

		typed.transform.position = new Vector3(1, 1, 0);
		Engine.Frame();
		label = Shown("Typed\nHere");
		// After the move, the label's centre follows the camera's projection of its new position:
		// viewport x times 1024.
		Assert.Equal(cam.WorldToViewportPoint(typed.transform.position).x * 1024, label.rect.x + label.rect.width / 2, 2);
	}

	[Fact]
	public void Text_FadesByDistanceBands()
	{
		var cam = Cams.GetActiveCamera().transform;
		// The labels sit 50, 70, 90 and 120 units straight ahead; their expected alphas are 1,
		// 0.75 and 0.25, and the one at 120 is not drawn at all.
		foreach (var d in new[] { 50, 70, 90, 120 })
			Label("at " + d, cam.position + cam.forward * d);
		var line = NewLine(Vector3.zero, Vector3.one);
		((Text)GameObject.Find("Label at 90").GetComponent(typeof(Text))).lines = new[] { line };
		Engine.Frames(2);
		Assert.Equal(1, Shown("at 50").color.a, 3);
		Assert.Equal(0.75f, Shown("at 70").color.a, 3);
		Assert.Equal(0.25f, Shown("at 90").color.a, 3);
		Assert.DoesNotContain(Engine.screen, s => s.text == "at 120");
		Assert.Equal(0.25f, line.renderer.material.GetColor("_TintColor").a, 3);
	}

	[Fact]
	public void Job25_Lines()
	{
		var group = Make("Lines");
		group.active = false;
		var global = (LineGlobalSettings)group.AddComponent(typeof(LineGlobalSettings));
		global.peakSymbol.overrideProperty = true;
		// The group setting overrides the peak symbol with a cone, while the line's base symbol is
		// set to a disc directly.
		global.peakSymbol.symbol = PeakSymbol.Cone;
		var line = NewLine(new Vector3(0, 2, 0), new Vector3(1, 0, 0));
		line.@base.symbol = PeakSymbol.Disc;
		line.gameObject.layer = 8;
		line.transform.parent = group.transform;
		group.active = true;
		Engine.Frame();
		var lr = (LineRenderer)line.renderer;
		// The symbols are spawned clones and are found by their clone names.
		var cone = GameObject.Find("GUI Line Cone(Clone)");
		var disc = GameObject.Find("GUI Line Disc(Clone)");
		Near(new Vector3(0, 2, 0), lr.GetPosition(0));
		Near(new Vector3(1, 0, 0), lr.GetPosition(1));
		float distance = Vector3.Distance(Cams.GetActiveCamera().transform.position, line.transform.position);
		// Both the width and the cone grow with the camera distance: the start width is 0.002
		// times that distance and the cone's uniform scale is 0.1 times it.
		Assert.Equal(distance * 0.002f, lr.startWidth, 5);
		Near(Vector3.one * distance * 0.1f, cone.transform.localScale);
		Near(new Vector3(1, 0, 0), disc.transform.position);
		Assert.True(lr.enabled && cone.renderer.enabled && disc.renderer.enabled);

		// The line was put on layer 8, so clearing bit 8 from the active culling mask hides the
		// line, cone and disc together.
		Host("Dispatcher.cameras.SetCullingMaskActive(~(1 << 8))");
		Assert.False(lr.enabled || cone.renderer.enabled || disc.renderer.enabled);
	}

	[Fact]
	public void Job26_Performance()
	{
		// The player's start-up frame has already reported the High detail level to the page.
		Assert.True(Sent("OnAutosetDetail('High')"));
		var light = (Light)Make("Sun", typeof(Light)).GetComponent(typeof(Light));
		light.shadows = LightShadows.Soft;
		var water = (Water)Make("Lake", typeof(Water)).GetComponent(typeof(Water));
		// Dropping to Low turns shadows off, forces vertex lighting, switches the water to Simple,
		// and sets the Fast quality level and a 30-unit shadow distance.
		Host("Dispatcher.fpstweak.SetDetail(PerformanceSettings.Low)");
		// Eval hands back OnEvalResult's argument as the page sees it, so the level arrives
		// quoted.
		Assert.Equal("'Low'", Eval("Dispatcher.fpstweak.GetDetail()"));
		Assert.Equal(LightShadows.None, light.shadows);
		Assert.Equal(LightRenderMode.ForceVertex, light.renderMode);
		Assert.Equal(Water.WaterMode.Simple, water.m_WaterMode);
		Assert.Equal(QualityLevel.Fast, QualitySettings.currentLevel);
		Assert.Equal(30, QualitySettings.shadowDistance);
		Host("Dispatcher.fpstweak.SetDetail(PerformanceSettings.High)", ":frames 1");
		Assert.Equal("'High'", Eval("Dispatcher.fpstweak.GetDetail()"));
	}

	[Theory]
	[InlineData(PerformanceSettings.Low, 3)]
	[InlineData(PerformanceSettings.Medium, 9)]
	[InlineData(PerformanceSettings.High, 25)]
	public void Performance_ShadowDistancePerLevel(PerformanceSettings level, float expected)
	{
		// The same request of 25 yields 3 at Low, 9 at Medium and 25 at High, after one frame
		// under the new level.
		Dispatcher.fpstweak.SetDetail(level);
		Engine.Frame();
		Dispatcher.fpstweak.SetShadowDistance(25);
		Assert.Equal(expected, QualitySettings.shadowDistance);
	}

	[Fact]
	public void Performance_SlowFpsDropsOneLevelOnce()
	{
		// Every frame takes 1/20 s, a steady 20 FPS.
		Engine.frameTime = 1f / 20;
		Engine.Frames(100);
		Assert.Equal(PerformanceSettings.High, Dispatcher.fpstweak.GetDetail());
		Engine.Frames(30);
		Assert.InRange(Dispatcher.fpstweak.GetAverageFPS(), 19, 21);
		// By frame 130 the measured average is about 20 FPS; the level has stepped down one, to
		// Medium, and the page has been told.
		Assert.Equal(PerformanceSettings.Medium, Dispatcher.fpstweak.GetDetail());
		Assert.True(Sent("OnAutosetDetail('Medium')"));
		// 200 more frames at the same rate never reach Low, so the automatic drop happens once.
		Engine.Frames(200);
		Assert.Equal(PerformanceSettings.Medium, Dispatcher.fpstweak.GetDetail());
		Assert.False(Sent("OnAutosetDetail('Low')"));
	}

	[Fact]
	public void Job27_ExternalTextures()
	{
		Application.dataPath = Dir;
		// The screenshot written into the data folder becomes the file that the external texture
		// loads by its relative path.
		Application.CaptureScreenshot(Path.Combine(Dir, "photo.png"));
		var board = Make("Board", typeof(MeshRenderer));
		var material = board.renderer.material;
		material.mainTexture = new Texture2D(4, 4);
		((ExternalTexture)board.AddComponent(typeof(ExternalTexture))).textureURL = "photo.png";
		Dispatcher.dispatcher.LoadExternalsWithoutTranslate();
		// Right after loading starts, the material is fully transparent on Transparent/Diffuse;
		// one frame later it is opaque with the text shader, and the 1024 by 768 image replaces
		// the 4 by 4 placeholder.
		Assert.Equal(0, material.color.a);
		Assert.Equal("Transparent/Diffuse", material.shader.name);
		Engine.Frame();
		Assert.Equal(1, material.color.a);
		Assert.Equal("QUANOVEX/TextShader", material.shader.name);
		Assert.Equal(new[] { 1024, 768 }, new[] { material.mainTexture.width, material.mainTexture.height });
	}

	[Fact]
	public void Job28_Billboards()
	{
		// Facing sits on the root, while the checked transform is a child sprite placed away from
		// it.
		Transform Billboard(Vector3 at, bool yOnly)
		{
			var root = Make("Billboard");
			var sprite = Make("Sprite", typeof(MeshRenderer)).transform;
			sprite.parent = root.transform;
			sprite.position = at;
			((Facing)root.AddComponent(typeof(Facing))).YAxisOnly = yOnly;
			return sprite;
		}
		var full = Billboard(new Vector3(3, 0, 0), false);
		var turned = Billboard(new Vector3(-3, 2, 0), true);
		Engine.Frame();
		var cam = Cams.GetActiveCamera().transform;
		// A full billboard points its forward opposite the camera's forward.
		Near(-cam.forward, full.forward);
		// A Y-only billboard turns only about the vertical axis; its forward matches the direction
		// to the camera with the height removed, even though the sprite sits 2 units up.
		var flat = cam.position - turned.position;
		flat.y = 0;
		Near(flat.normalized, turned.forward);
	}

	[Fact]
	public void Job29_Fading()
	{
		var box = Make("Box", typeof(MeshRenderer), typeof(FadeInFadeOut));
		var fade = (FadeInFadeOut)box.GetComponent(typeof(FadeInFadeOut));
		fade.FadeIn(1);
		Engine.Frames(30);
		// FadeIn(1) is a one-second fade: after 30 frames alpha is near the middle, and after 60
		// it is exactly 1.
		Assert.InRange(box.renderer.material.color.a, 0.45f, 0.55f);
		Engine.Frames(30);
		Assert.Equal(1, box.renderer.material.color.a);
		// FadeOut(0.5) reaches alpha 0 within 30 frames.
		fade.FadeOut(0.5f);
		Engine.Frames(30);
		Assert.Equal(0, box.renderer.material.color.a);
	}

	[Fact]
	public void Job30_HideAtStart()
	{
		var box = Make("Hidden", typeof(MeshRenderer));
		var part = Make("Part", typeof(MeshRenderer));
		part.transform.parent = box.transform;
		((MeshRendererVisibility)box.AddComponent(typeof(MeshRendererVisibility))).meshesVisibleAtStart = false;
		var shown = Make("Shown", typeof(MeshRenderer), typeof(MeshRendererVisibility));
		Engine.Frame();
		Assert.False(box.renderer.enabled || part.renderer.enabled);
		Assert.True(shown.renderer.enabled);
	}

	[Fact]
	public void Job31_ParticleWarmUp()
	{
		var smoke = Make("Smoke", typeof(ParticleEmitter));
		var warm = (ParticleWarmUp)smoke.AddComponent(typeof(ParticleWarmUp));
		warm.iterations = 20;
		warm.stepSize = 0.25f;
		Engine.Frame();
		// Warm-up advances the emitter by iterations times stepSize: 20 × 0.25 = 5 seconds of
		// simulated time.
		Assert.Equal(5, warm.particleEmitter.simulatedTime, 4);
	}

	[Fact]
	public void Job32_WaypointSteering()
	{
		var a = Make("A").transform;
		a.position = new Vector3(0, 0, 5);
		var b = Make("B").transform;
		b.position = new Vector3(5, 0, 5);
		var blocker = Make("Blocker").transform;
		blocker.position = new Vector3(0, 0, 100);
		var walker = Make("Walker", typeof(Animation), typeof(SteerLog));
		var steer = (SeekSteer)walker.AddComponent(typeof(SeekSteer));
		steer.waypoints = new[] { a, b };
		// The blocker starts far beyond its 1-unit block distance from the route.
		steer.blockObjects = new[] { new BlockObject { @object = blocker, distance = 1 } };
		steer.animationMove = new AnimationClip { name = "walk", length = 1 };
		steer.animationStand = new AnimationClip { name = "stand", length = 1 };
		steer.animation.AddClip(steer.animationMove, "walk");
		steer.animation.AddClip(steer.animationStand, "stand");
		var log = ((SteerLog)walker.GetComponent(typeof(SteerLog))).got;
		// In 45 frames the walker reaches A, then B, then A again, so the waypoint list wraps
		// around.
		Engine.Frames(45);
		Assert.Equal(new[] { "A", "B", "A" }, log);
		Assert.True(steer.animation.IsPlaying("walk"));

		// Putting the blocker on the walker stops it within one frame; the position then holds for
		// 10 frames, OnBlocked is logged once and the stand clip plays.
		blocker.position = walker.transform.position;
		Engine.Frame();
		var stop = walker.transform.position;
		Engine.Frames(10);
		Near(stop, walker.transform.position);
		Assert.Equal(new[] { "A", "B", "A", "blocked Blocker" }, log);
		Assert.True(steer.animation.IsPlaying("stand"));

		// Moving the blocker away lets the walker move again on the very next frame.
		blocker.position = new Vector3(0, 0, 100);
		Engine.Frame();
		Assert.NotEqual(stop, walker.transform.position);
	}
}
