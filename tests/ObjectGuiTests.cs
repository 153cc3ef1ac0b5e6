/*
 * Drives the Dispatcher.objects scripting API and the on-screen panels (Window, WindowMap,
 * AnimationPlayer and AnimationPlayerList) through host lines. ":frames n" advances n frames and
 * ":mouse x y" moves the pointer; adding Fire1 holds the button, so a click is a press line
 * followed by a release line. Results are read from animation states, audio sources,
 * Engine.screen's drawn items and whether the active camera control still receives mouse events.
 * Each panel takes those events away while the pointer is over it.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ObjectGuiTests : Harness
{
	/// <summary>
	/// The clip runs at 30 frames per second, so GetFrame counts in thirtieths of a second and the
	/// default 2 s clip spans 60 frames.
	/// </summary>
	static Animation Door(string name = "Door", float length = 2, WrapMode wrap = WrapMode.Default)
	{
		var anim = (Animation)Make(name, typeof(Animation)).GetComponent(typeof(Animation));
		anim.clip = new AnimationClip { name = "open", length = length, frameRate = 30, wrapMode = wrap };
		return anim;
	}

	static AudioSource Music() { return (AudioSource)Make("Music", typeof(AudioSource)).GetComponent(typeof(AudioSource)); }

	/// <summary>Adds T to a new inactive object, configures it, then activates it so it wakes configured.</summary>
	static T Woken<T>(Action<T> setup, GameObject go = null) where T : Component
	{
		// Without a target object a fresh "Panel" is made; the radar test passes the player
		// instead.
		go = go ?? Make("Panel");
		go.active = false;
		var c = (T)go.AddComponent(typeof(T));
		setup(c);
		go.active = true;
		// One frame lets the panel draw before the test reads the screen.
		Host(":frames 1");
		return c;
	}

	/// <summary>
	/// Texts are kept in draw order, so tests can skip the entries drawn before the ones they
	/// check.
	/// </summary>
	static string[] Texts { get { return Engine.screen.Where(i => i.text != null).Select(i => i.text).ToArray(); } }

	/// <summary>
	/// Single fails the test unless the texture was drawn exactly once.
	/// </summary>
	static Engine.ScreenItem Drawn(Texture t) { return Engine.screen.Single(i => i.texture == t); }

	/// <summary>
	/// The top-left corner, in GUI coordinates, of the first item with that text.
	/// </summary>
	static Vector2 Pos(string text) { var r = Engine.screen.First(i => i.text == text).rect; return new Vector2(r.x, r.y); }

	static bool CameraGetsMouse { get { return Cams.GetActiveCameraControl().receiveMouseEvents; } }

	[Fact]
	public void Job15_AnimationControl()
	{
		var anim = Door();
		anim.AddClip(new AnimationClip { name = "close", length = 2, frameRate = 30 }, "close");
		// SetFrame 15 on the newly chosen close clip reads straight back, as text, through Eval.
		Assert.Equal("15", Eval("var o = Dispatcher.objects; o.SetAnimationClip(\"Door\", \"close\"); o.SetFrame(\"Door\", 15); o.GetFrame(\"Door\")"));
		Assert.Equal("close", anim.clip.name);
		Host(":frames 20", "Dispatcher.objects.SetAnimationSpeed(\"Door\", 2); Dispatcher.objects.StartAnimation(\"Door\");", ":frames 29");
		// After starting at speed 2, 29 frames carry the frame from 15 to 45.
		Assert.Equal(45, Dispatcher.objects.GetFrame("Door"));
		Host("Dispatcher.objects.StopAnimation(\"Door\");", ":frames 20");
		// Stopping freezes the frame: 20 more frames leave it at 45.
		Assert.Equal(45, Dispatcher.objects.GetFrame("Door"));
		Assert.Equal("0", Eval("Dispatcher.objects.ResetAnimation(\"Door\"); Dispatcher.objects.GetFrame(\"Door\")"));
		// Playing frames 30 to 60 at speed 2, the frame read after 14 frames is 15, counted from
		// the start of that range.
		Host("Dispatcher.objects.SetAnimationClip(\"Door\", \"open\", 0.3f);", "Dispatcher.objects.PlayAnimation(\"Door\", 30, 60, false, 2);", ":frames 14");
		Assert.Equal("open", anim.clip.name);
		Assert.Equal(15, Dispatcher.objects.GetFrame("Door"));
	}

	[Fact]
	public void GetFrame_WrapsLoopingClipTime()
	{
		var anim = Door(wrap: WrapMode.Loop);
		// With half-second frames, 10 frames put the state time at 5 s unwrapped, while GetFrame
		// wraps it by the 2 s clip: 5 mod 2 = 1 s, frame 30; 3 more frames give 6.5 s, then 0.5 s,
		// frame 15.
		Engine.frameTime = 0.5f;
		Dispatcher.objects.StartAnimation("Door");
		Host(":frames 10");
		Assert.Equal(5f, anim["open"].time);
		Assert.Equal(30, Dispatcher.objects.GetFrame("Door"));
		Host(":frames 3");
		Assert.Equal(15, Dispatcher.objects.GetFrame("Door"));
	}

	/// <summary>Every matching component plays a reversed range backwards, the second one too.</summary>
	[Fact]
	public void PlayAnimation_ReverseRangePlaysBackwardsFromItsEnd()
	{
		var door = Door();
		var leaf = Door("Leaf");
		leaf.transform.parent = door.transform;
		// With "@Door", both Door and its child Leaf get the range.
		Dispatcher.objects.PlayAnimation("@Door", 60, 30, false, 2);
		foreach (var anim in new[] { door, leaf }) {
			var state = anim["open"];
			Assert.True(anim.IsPlaying("open"));
			// The 30-frame range at 30 per second gives a 1 s state; a range given high to low
			// starts at its end, time 1, with the speed negated to -2.
			Assert.Equal(1f, state.length);
			Assert.Equal(1f, state.time);
			Assert.Equal(-2f, state.speed);
		}
		Host(":frames 15");
		Assert.Equal(15, Dispatcher.objects.GetFrame("Door"));
		// A low-to-high range starts at time 0 with speed 2 even though the speed passed is -2, so
		// the order of the frame numbers, not the speed's sign, sets the direction.
		Dispatcher.objects.PlayAnimation("Door", 30, 60, false, -2);
		Assert.Equal(0f, door["open"].time);
		Assert.Equal(2f, door["open"].speed);
	}

	[Fact]
	public void Job16_ObjectAppearanceAndTransform()
	{
		var box = Make("Box", typeof(MeshRenderer), typeof(Light), typeof(ParticleEmitter), typeof(ParticleRenderer));
		var lid = Make("Lid", typeof(Text), typeof(Line));
		((Text)lid.GetComponent(typeof(Text))).enabled = false;
		((Line)lid.GetComponent(typeof(Line))).enabled = false;
		lid.transform.parent = box.transform;
		Host("var o = Dispatcher.objects; o.SetDiffuseColor(\"Box\", \"#ff8000\"); o.SetEmissiveColor(\"Box\", 0, 128, 255); o.SetPositionWorld(\"Box\", 1, 2, 3); o.SetPositionLocal(\"Lid\", 0, 1, 0); o.SetRotationWorld(\"Box\", 0, 90, 0); o.SetRotationLocal(\"Lid\", 0, 0, 45); o.SetVisible(\"Box\", false); o.SetComponentEnabled(\"Box\", typeof(Light), false); o.SetParticlesEnabled(\"Box\", false); o.SetTextVisible(\"Lid\", false); o.SetLineVisible(\"Lid\", false);");
		var objects = Dispatcher.objects;
		// "#ff8000" gives red 1, green 128/255 and blue 0; the emissive bytes 0, 128, 255 read
		// back as "#0080ff".
		Assert.Equal(new Color(1, 128 / 255f, 0, 1), box.renderer.material.color);
		Assert.Equal("#ff8000", objects.GetDiffuseColor("Box"));
		Assert.Equal("#0080ff", objects.GetEmissiveColor("Box"));
		// Box's 90° Y turn leaves Lid's upward local offset unchanged, so Lid's world position is
		// (1, 2, 3) + (0, 1, 0) = (1, 3, 3), and Lid inherits 90° as its world Y rotation.
		Assert.Equal(new Vector3(1, 3, 3), objects.GetPositionWorld("Lid"));
		Assert.Equal(new Vector3(0, 1, 0), objects.GetPositionLocal("Lid"));
		Assert.Equal(90, objects.GetRotationWorldY("Lid"), 3);
		Assert.Equal(45, objects.GetRotationLocalZ("Lid"), 3);
		Assert.False(objects.GetVisible("Box"));
		Assert.False(objects.GetComponentEnabled("Box", typeof(Light)));
		Assert.False(objects.GetParticlesEnabled("Box"));
		Assert.False(objects.GetTextVisible("Lid") || objects.GetLineVisible("Lid"));
		Assert.Same(lid.GetComponent(typeof(Line)), objects.GetComponent("Lid", typeof(Line)));
	}

	[Fact]
	public void Job19_WindowPanel()
	{
		var w = Woken<Window>(p => { p.horzAlign = HorzAlign.Right; p.vertAlign = VertAlign.Bottom; p.closeButtonTexture = new Texture2D(12, 12); });
		Assert.Equal(new Vector2(814, 558), Pos("Lorem ipsum"));
		// Dragging with Fire1 from (900, 205) to (700, 305) moves the text by (-200, -100),
		// because mouse y counts upward while GUI y counts downward.
		Host(":mouse 900 205 Fire1", ":mouse 700 305 Fire1", ":mouse 700 305");
		Assert.Equal(new Vector2(614, 458), Pos("Lorem ipsum"));
		// After release the pointer is still over the panel; moving it to (100, 700), off the
		// panel, gives the camera the mouse back.
		Assert.False(CameraGetsMouse);
		Host(":mouse 100 700");
		Assert.True(CameraGetsMouse);
		// A click at (800, 300), on the close button, disables the window, tells the page it is
		// hidden, stops its drawing and leaves the camera with the mouse.
		Host(":mouse 800 300 Fire1", ":mouse 800 300", ":mouse 100 700");
		Assert.False(w.enabled);
		Assert.True(Sent("OnWindowVisible('Window', false)"));
		Assert.DoesNotContain("Lorem ipsum", Texts);
		Assert.True(CameraGetsMouse);
	}

	/// <summary>A centred panel dragged to within the offsets of a corner sticks flush to both edges.</summary>
	[Theory]
	[InlineData(-407, -281, 0, 0)]
	[InlineData(407, 280, 824, 568)]
	public void Window_SnapsToEdgesWithinOffset(int dx, int dy, int x, int y)
	{
		Woken<Window>(p => { p.horzAlign = HorzAlign.Center; p.vertAlign = VertAlign.Center; });
		Assert.Equal(new Vector2(412, 284), Pos("Lorem ipsum"));
		// The mouse y is 478 - dy because mouse y counts upward. From the centred (412, 284), a
		// drag of (-407, -281) ends at (5, 3) and snaps to (0, 0), while one of (407, 280) ends at
		// (819, 564) and snaps to (824, 568).
		Host(":mouse 512 478 Fire1", ":mouse " + (512 + dx) + " " + (478 - dy) + " Fire1", ":mouse 600 400", ":frames 1");
		Assert.Equal(new Vector2(x, y), Pos("Lorem ipsum"));
	}

	[Fact]
	public void Job20_RadarMap()
	{
		Texture2D bg = new Texture2D(8, 8), me = new Texture2D(8, 8), foe = new Texture2D(8, 8);
		var near = Make("Near");
		near.transform.position = new Vector3(0, 0, 10);
		var far = Make("Far");
		far.transform.position = new Vector3(0, 0, 1000);
		var player = Make("Player");
		player.transform.position = new Vector3(10, 0, 0);
		player.transform.eulerAngles = new Vector3(0, 90, 0);
		var center = Make("Center").transform;
		Woken<WindowMap>(m => {
			m.width = m.height = 200;
			m.radarBackground = bg;
			m.blipChasingPlayer = me;
			m.blipChasingEnemy = foe;
			m.player = player;
			m.enemies = new[] { near, far };
			m.centerObject = center;
		}, player);
		Assert.Equal(new Rect(13, 33, 153.6f, 153.6f), Drawn(bg).rect);
		var blip = Drawn(me);
		// Player and near enemy each stand 10 units from the centre object, right and ahead; each
		// blip lands 3 pixels from the background centre (13 + 76.8, 33 + 76.8), to the right and
		// upward respectively.
		Vector3 pivot = new Vector3(13 + 76.8f + 3, 33 + 76.8f, 0);
		Assert.Equal(pivot.x - 7.5f, blip.rect.x, 3);
		Assert.Equal(pivot.y - 7.5f, blip.rect.y, 3);
		// The player blip's matrix applies the player's 90° yaw about its pivot: a point 10 pixels
		// to its right maps to 10 pixels below.
		Vector3 turned = blip.matrix.MultiplyPoint3x4(pivot + new Vector3(10, 0, 0)) - pivot;
		Assert.Equal(0, turned.x, 3);
		Assert.Equal(10, turned.y, 3);
		// Only one enemy blip is drawn, because Far, 1000 units away, stays off the map; enemy
		// blips are not rotated.
		var enemy = Drawn(foe);
		Assert.Equal(13 + 76.8f - 7.5f, enemy.rect.x, 3);
		Assert.Equal(33 + 76.8f - 3 - 7.5f, enemy.rect.y, 3);
		Assert.Equal(Matrix4x4.identity, enemy.matrix);
	}

	[Fact]
	public void Job21_AnimationPlayerBar()
	{
		var anim = Door();
		var music = Music();
		Texture2D play = new Texture2D(16, 16), pause = new Texture2D(16, 16);
		Woken<Window>(p => { p.ID = 5; });
		// The null entry in animations raises no script error, which Dispose would otherwise
		// report.
		Woken<AnimationPlayer>(b => { b.playButton = play; b.pauseButton = pause; b.animations = new[] { null, anim }; b.sounds = new[] { music }; });
		Host(":frames 70", ":mouse 500 30");
		// After 70 frames the bar shows elapsed time over the 2 s length, with the pause button
		// drawn; hovering at (500, 30) takes the mouse from the camera.
		Assert.Equal(new[] { "0:01", "/", "0:02" }, Texts.Skip(2));
		Assert.Equal(new Rect(316, 723, 16, 16), Drawn(pause).rect);
		Assert.True(music.isPlaying);
		Assert.False(CameraGetsMouse);
		// Pause at (320, 38), then a click on the timeline at (569, 30), stops the music, sets the
		// clip's speed to 0 and moves both clip and music to 1 s.
		Host(":mouse 320 38 Fire1", ":mouse 320 38", ":mouse 569 30 Fire1", ":mouse 569 30");
		Assert.False(music.isPlaying);
		Assert.Equal(0f, anim["open"].speed);
		Assert.Equal(1f, anim["open"].time);
		Assert.Equal(1f, music.time);
		// Playing again runs to the clip's end: 0:02 of 0:02, the play button shown and the music
		// stopped.
		Host(":mouse 320 38 Fire1", ":mouse 320 38", ":frames 90");
		Assert.Equal(new[] { "0:02", "/", "0:02" }, Texts.Skip(2));
		Assert.Contains(Engine.screen, i => i.texture == play);
		Assert.False(music.isPlaying);
		// With the pointer away for 240 frames, the bar's items fade to alpha 0.
		Host(":mouse 100 700", ":frames 240", ":mouse 320 38");
		Assert.True(CameraGetsMouse);
		Assert.All(Engine.screen.Skip(2), i => Assert.Equal(0f, i.color.a));
	}

	/// <summary>A seek while playing pauses the sound and, 1.5 s later, plays it on from the clips' time.</summary>
	[Fact]
	public void AnimationPlayer_SeekWhilePlayingResyncsSound()
	{
		var anim = Door(length: 4);
		var music = Music();
		Woken<AnimationPlayer>(b => { b.playButton = b.pauseButton = new Texture2D(16, 16); b.animations = new[] { anim }; b.sounds = new[] { music }; });
		// The 4 s clip is still running after 150 frames; the seek pauses the music, and within
		// 100 frames it plays again at the clip's time.
		Host(":frames 150", ":mouse 569 30 Fire1", ":mouse 569 30");
		Assert.False(music.isPlaying);
		Host(":frames 100");
		Assert.True(music.isPlaying);
		Assert.Equal(anim["open"].time, music.time, 2);
	}

	/// <summary>With two panels, the pointer over either blocks the camera and over neither gives it back.</summary>
	[Fact]
	public void TwoPanels_GiveCameraTheMouseWhenPointerLeavesBoth()
	{
		var anim = Door();
		Woken<Window>(p => { p.ID = 5; });
		Woken<AnimationPlayer>(b => { b.playButton = b.pauseButton = new Texture2D(16, 16); b.animations = new[] { anim }; });
		var camera = Cams.GetCamera(0).transform;
		// Each panel alone blocks the camera: the pointer goes over the bar at (320, 38) or the
		// window at (100, 700), then to (500, 400), over neither.
		foreach (var over in new[] { ":mouse 320 38", ":mouse 100 700" }) {
			Host(over);
			Assert.False(CameraGetsMouse);
			Host(":mouse 500 400");
			Assert.True(CameraGetsMouse);
		}
		// A Fire1 drag off both panels turns the camera's yaw by more than half a degree, so the
		// camera control handles the drag.
		Host(":mouse 500 400 Fire1", ":mouse 600 400 Fire1", ":mouse 600 400");
		Assert.True(Mathf.DeltaAngle(0, camera.eulerAngles.y) > 0.5f);
	}

	[Fact]
	public void Job22_AnimationPlayerList()
	{
		Animation first = Door("First"), second = Door("Second", 4);
		var music = Music();
		var bar = Woken<AnimationPlayerList>(b => {
			b.playButton = b.pauseButton = new Texture2D(16, 16);
			b.animationList = new[] {
				new AnimationList { animations = new[] { first } },
				new AnimationList { animations = new[] { second }, sounds = new[] { music }, loop = true }
			};
		});
		Host(":frames 30");
		Assert.Contains("0:02", Texts);
		Assert.Equal(1f, first["open"].speed);
		// The new index takes effect on the next frame: the first clip is stopped and rewound, and
		// the second plays with its sound, showing its 4 s length.
		bar.animationIndex = 1;
		Host(":frames 1");
		Assert.Equal(new[] { 0f, 0f }, new[] { first["open"].speed, first["open"].time });
		Assert.Equal(1f, second["open"].speed);
		Assert.True(music.isPlaying);
		Assert.Contains("0:04", Texts);
		Host(":frames 270");
		// With loop set, 270 frames carry the 4 s clip past its end and round to about 0.5 s, and
		// the music follows it.
		Assert.InRange(second["open"].time, 0.4f, 0.6f);
		Assert.True(music.isPlaying);
		Assert.Equal(second["open"].time, music.time, 2);
		Host(":mouse 569 30 Fire1", ":mouse 569 30");
		Assert.False(music.isPlaying);
		// After the seek pauses the music, hiding the bar keeps it silent through 100 frames, the
		// span in which the seek test's music restarted.
		bar.SetWindowVisible(false);
		Host(":frames 100");
		Assert.False(music.isPlaying);
	}
}
