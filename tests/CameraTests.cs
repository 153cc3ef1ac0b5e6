/*
 * Tests for the camera dispatcher. Each test drives it directly through Cams and through script
 * strings passed to Host and Eval, advances frames, and then checks camera transforms, enabled
 * state and the messages reported through Sent or Engine.externalEvals. Index 0 is the "Orbit
 * Camera" and index 1 the "Walking Camera". Add appends extra cameras, so the first one a test
 * adds gets index 2 and the next ones 3 and 4, which the Switch calls rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CameraTests : Harness
{
	/// <summary>
	/// Keeps every animation array passed to OnCharacterAnimation, so the third-person test can
	/// check that Forward and TurnRight were reported while the hero moved.
	/// </summary>
	public class Hero : MonoBehaviour
	{
		public List<CharacterAnimations> seen = new List<CharacterAnimations>();
		public void OnCharacterAnimation(CharacterAnimations[] a) { seen.AddRange(a); }
	}

	/// <summary>Adds a camera whose control is awoken after its fields are set, appended to Cameras.ad.</summary>
	static CameraControl Add(string name, CameraModes mode, Vector3 position, Action<CameraControl> set = null)
	{
		var go = new GameObject(name, typeof(Camera));
		// The object stays inactive while the control is added and configured, so it does not wake
		// with default fields. Turning it back on is what wakes the control with cameraMode and
		// the callback's settings already in place.
		go.active = false;
		go.transform.position = position;
		var control = (CameraControl)go.AddComponent(typeof(CameraControl));
		control.cameraMode = mode;
		if (set != null)
			set(control);
		go.active = true;
		// Concat builds a new array with the camera at the end. With the two scene cameras
		// present, the first added camera lands at index 2.
		Cams.ad = Cams.ad.Concat(new[] { go.camera }).ToArray();
		return control;
	}

	static void Near(Vector3 expected, Vector3 actual, float within = 0.01f)
	{
		// Distance is compared rather than equality because positions come from frame-by-frame
		// float math. The message shows both vectors when the check fails.
		Assert.True(Vector3.Distance(expected, actual) < within, expected + " != " + actual);
	}

	/// <summary>
	/// DeltaAngle maps eulerAngles.y from 0..360 into -180..180, so a left turn reads as negative
	/// (350 gives -10) and tests can compare yaw signs and sizes.
	/// </summary>
	static float Yaw(Component c) { return Mathf.DeltaAngle(0, c.transform.eulerAngles.y); }

	static string LastZoom(string name)
	{
		// Takes the latest zoom message for that camera. Splitting on ", " and trimming ')' and
		// ';' from the second piece leaves the value, so "OnCameraZoom('Orbit Camera', 23);" gives
		// "23". It gives null if no message was sent.
		var sent = Engine.externalEvals.LastOrDefault(e => e.Contains("OnCameraZoom('" + name + "', "));
		return sent == null ? null : sent.Split(", ")[1].TrimEnd(')', ';');
	}

	static void Drag(int x0, int y0, int x1, int y1, string button = "Fire1")
	{
		// Three commands: the pointer at the start with the button listed, then at the end still
		// listed, then at the end with no button. Tests use this as press, drag and release.
		Host(":mouse " + x0 + " " + y0 + " " + button, ":mouse " + x1 + " " + y1 + " " + button, ":mouse " + x1 + " " + y1);
	}

	[Fact]
	public void Job06_CameraSwitching()
	{
		// The name is given in lowercase, so the assertions show the lookup ignores case. Both
		// change messages use the cameras' proper names.
		Host("Dispatcher.cameras.Switch(\"walking camera\")");
		Assert.Equal(1, Cams.activeCameraIndex);
		Assert.True(Cams.GetCamera(1).enabled);
		Assert.False(Cams.GetCamera(0).enabled);
		Assert.True(Sent("OnBeforeCameraChange('Orbit Camera', 'Walking Camera')"));
		Assert.True(Sent("OnCameraChange('Orbit Camera', 'Walking Camera')"));
		Cams.Switch(0);
		// The drag moves the orbit camera well away from (0, 5, -10), so the ResetCamera return to
		// that spot can be observed.
		Drag(500, 400, 700, 300);
		var orbit = Cams.GetCamera(0).transform;
		Assert.False(Vector3.Distance(new Vector3(0, 5, -10), orbit.position) < 1);
		Host("Dispatcher.cameras.ResetCamera()");
		Near(new Vector3(0, 5, -10), orbit.position);
		// Loading a scene with a camera name must leave the walking camera active one frame later.
		Host("Dispatcher.scene.LoadScene(\"Second\", \"Walking Camera\")", ":frames 1");
		Assert.Equal(1, Cams.activeCameraIndex);
		Assert.True(Cams.GetCamera(1).enabled);
		Assert.False(Cams.GetCamera(0).enabled);
	}

	[Fact]
	public void Job07_CameraSettings()
	{
		var box = Make("Box", typeof(MeshRenderer)).renderer;
		// The flag is zeroed first, so reading 1 at the end shows that switching to deferred
		// lighting wrote it into the box's material.
		box.material.SetFloat("_IsDeferredRender", 0);
		Host("var c = Dispatcher.cameras; c.SetZoomInPercent(\"Orbit Camera\", 50); c.SetFOV(0, 40); c.SetRotatingActive(true); " +
			"c.SetPanLeftButton(1, true); c.SetFreeze(\"Walking Camera\", true); c.SetCullingMaskActive(5); c.SetRenderingPathActive(RenderingPath.DeferredLighting);");
		CameraControl orbit = Cams.GetCameraControl(0), walking = Cams.GetCameraControl("Walking Camera");
		// Zoom percent maps linearly from distance 2.5 at 1% to 52 at 100% (see the last test):
		// 2.5 + 49.5 × 49/99 = 27 for 50%.
		Assert.Equal(27f, orbit.zoom.distance, 3);
		Assert.Equal(40f, orbit.camera.fieldOfView);
		Assert.True(orbit.rotating.isRotating);
		Assert.True(walking.controls.panLeftButton);
		Assert.True(walking.freeze);
		Assert.Equal(5, orbit.camera.cullingMask);
		Assert.Equal(RenderingPath.DeferredLighting, orbit.camera.renderingPath);
		Assert.Equal(1f, box.material.GetFloat("_IsDeferredRender"));
		// Eval returns text, and the padded mixed-case name still resolves, so surrounding spaces
		// and case are ignored.
		Assert.Equal("1", Eval("Dispatcher.cameras.GetCameraIndex(\" WALKING camera \")"));
	}

	[Fact]
	public void Job08_OrbitCamera()
	{
		var control = Cams.GetCameraControl(0);
		var cam = control.transform;
		Cams.SetRotating(0, true);
		Host(":frames 30");
		Assert.True(Yaw(cam) > 0.5f);
		Cams.SetRotating(0, false);
		Cams.ResetCamera();
		Drag(400, 400, 500, 400);
		// After the drag the camera keeps turning for 60 frames, so yaw grows by more than 5
		// degrees yet stays under the bound asserted below.
		float dragged = Yaw(cam);
		Host(":frames 60");
		Assert.True(dragged > 0.5f && Yaw(cam) > dragged + 5 && Yaw(cam) < 22.6f);
		// panSpeed is raised so that a 50-pixel middle-button drag moves the target more than 5
		// units from the origin.
		control.controls.panSpeed = 10;
		Drag(400, 400, 450, 400, "Fire3");
		Assert.True(control.target.position.magnitude > 5);
		var panned = control.target.position;
		Drag(400, 400, 400, 450, "Fire1 Fire2");
		Assert.True(Vector3.Distance(panned, control.target.position) > 5);
		// Rotating and panning send no zoom message, so the first zoom value seen comes from the
		// Fire2 drag below.
		Assert.Null(LastZoom("Orbit Camera"));
		Drag(400, 450, 400, 550, "Fire2");
		Assert.Equal("23", LastZoom("Orbit Camera"));
		// A vertical drag at the left screen edge with Fire1 also changes zoom, here to 17.
		Drag(20, 400, 20, 300);
		Assert.Equal("17", LastZoom("Orbit Camera"));
		// The scroll axis is set for exactly one frame and then cleared, so only one frame's
		// scroll counts, taking zoom from 17 to 20.
		Input.SetAxis("Mouse ScrollWheel", 0.1f);
		Host(":frames 1");
		Input.SetAxis("Mouse ScrollWheel", 0);
		Assert.Equal("20", LastZoom("Orbit Camera"));
		var limited = Add("Limited", CameraModes.Controllable, new Vector3(0, 0, -10), c => {
			c.controls.yMinLimit = -10;
			c.controls.yMaxLimit = 10;
			// With dampening 0 the pitch stops where the drag leaves it. The 500-pixel upward drag
			// then shows the clamp at yMaxLimit: exactly 10 degrees.
			c.controls.dampening = 0;
		});
		Cams.Switch(2);
		Drag(500, 600, 500, 100);
		Assert.Equal(10f, limited.transform.eulerAngles.x, 2);
	}

	[Fact]
	public void Job09_FreeviewFixedAnimatedModes()
	{
		var free = Add("Free", CameraModes.Freeview, new Vector3(0, 1, -5), c => c.freeview.maximumX = 10);
		var still = Add("Still", CameraModes.Fixed, new Vector3(3, 1, -5));
		var ball = Make("Ball").transform;
		var animated = Add("Animated", CameraModes.Animated, new Vector3(0, 3, -8), c => c.target = ball);
		Cams.Switch(2);
		Drag(300, 400, 700, 400);
		// A wide horizontal drag turns the freeview camera no further than its maximumX of 10
		// degrees.
		Assert.Equal(10f, Yaw(free), 2);
		Cams.Switch(3);
		var pose = still.transform.rotation;
		Drag(300, 400, 700, 300);
		Assert.Equal(pose, still.transform.rotation);
		Cams.Switch(4);
		ball.position = new Vector3(6, 0, 0);
		Host(":frames 1");
		// One frame after the ball moves, the animated camera faces it: forward equals the
		// normalized direction to the ball.
		Near((ball.position - animated.transform.position).normalized, animated.transform.forward, 0.001f);
	}

	[Fact]
	public void Job10_WalkingCameraAndNavigatorPad()
	{
		Host("Dispatcher.cameras.Switch(1)");
		var walker = Cams.GetCamera(1).transform;
		Assert.True(Cams.CameraNavigator().active);
		Host(":axis Vertical 1", ":frames 30");
		// Adding 20 measures z travel from -20, the start that this arithmetic assumes for the
		// walking camera.
		float walked = walker.position.z + 20;
		Host(":button Accelerate on", ":frames 30", ":button Accelerate off", ":axis Vertical 0");
		// With Accelerate held, the same 30 frames must cover more than 1.8 times the plain
		// walking distance.
		Assert.True(walked > 2 && walker.position.z + 20 - walked > 1.8f * walked);
		Host(":button Jump on", ":frames 1", ":button Jump off", ":frames 5");
		Assert.True(walker.position.y > 0.2f);
		Host(":frames 60");
		// Sixty frames after the jump, the camera is back on the ground at y 0.
		Assert.Equal(0f, walker.position.y);
		Host(":axis Turn 1", ":frames 10", ":axis Turn 0");
		// Holding Turn for 10 frames gives 12.5 degrees of yaw.
		Assert.Equal(12.5f, Yaw(walker), 1);
		var at = walker.position;
		// Holding Fire1 at this pad point turns right by another 12.5 degrees in 9 frames. The
		// point at x 475 turns it back, and the position does not change, so both spots only
		// rotate.
		Host(":mouse 560 66 Fire1", ":frames 9");
		Assert.Equal(25f, Yaw(walker), 1);
		Host(":mouse 475 66 Fire1", ":frames 9", ":mouse 475 66");
		Assert.Equal(12.5f, Yaw(walker), 1);
		Assert.Equal(at, walker.position);
		// This pad point walks the camera forward. The step's Atan2(x, z) is its heading in
		// Unity's z-forward axes, so it must match the yaw.
		Host(":mouse 512 70 Fire1", ":frames 30", ":mouse 512 70");
		Assert.True(Vector3.Distance(at, walker.position) > 2);
		var step = walker.position - at;
		Assert.Equal(Yaw(walker), Mathf.Atan2(step.x, step.z) * Mathf.Rad2Deg, 1);
		Cams.Switch(0);
		Assert.False(Cams.CameraNavigator().active);
	}

	[Fact]
	public void Job11_ThirdPersonCamera()
	{
		var hero = (Hero)Make("Hero", typeof(CharacterController), typeof(Hero)).GetComponent(typeof(Hero));
		var view = Make("View").transform;
		view.position = new Vector3(10, 10, 10);
		var third = Add("Third", CameraModes.ThirdPerson, new Vector3(0, 2, -6), c => {
			c.target = hero.transform;
			c.zoom.minDistance = 2;
			c.zoom.maxDistance = 20;
		});
		Cams.Switch(2);
		Host(":frames 2", ":axis Vertical 1", ":frames 30", ":axis Vertical 0");
		Assert.True(hero.transform.position.z > 2);
		Assert.Contains(CharacterAnimations.Forward, hero.seen);
		// The following camera stays more than 3 units behind the hero along z.
		Assert.True(third.transform.position.z < hero.transform.position.z - 3);
		Host(":axis Turn 1", ":frames 20", ":axis Turn 0");
		Assert.True(Yaw(hero) > 5);
		Assert.Contains(CharacterAnimations.TurnRight, hero.seen);
		Input.SetAxis("Mouse ScrollWheel", 0.2f);
		Host(":frames 1");
		Input.SetAxis("Mouse ScrollWheel", 0);
		Assert.NotNull(LastZoom("Third"));
		// With following off and a fixed view set, the camera jumps to the view's position within
		// one frame.
		third.thirdPerson.cameraFollow = false;
		third.thirdPerson.fixedViewTransform = view;
		Host(":frames 1");
		Assert.Equal(view.position, third.transform.position);
	}

	[Fact]
	public void Job12_AnaglyphStereo()
	{
		var control = Cams.GetCameraControl(0);
		Host("Dispatcher.cameras.SetAnaglyph(true)");
		GameObject left = GameObject.Find("leftEye"), right = GameObject.Find("rightEye");
		Assert.Equal(control.transform, left.transform.parent);
		Assert.Equal(0.07f, Vector3.Distance(left.transform.position, right.transform.position), 3);
		Host(":keys P", ":keys L");
		Assert.Contains("Anaglyph.js --- eyeDistance : 0.045  ---  focalDistance : 7.000", Engine.logs);
		// The eye separation is twice the logged eyeDistance: 0.09 for 0.045, just as the default
		// 0.07 matches 0.035.
		Assert.Equal(0.09f, Vector3.Distance(left.transform.position, right.transform.position), 3);
		Host(":keys O", ":keys K", ":keys O", ":keys I");
		Assert.Contains("Anaglyph.js --- eyeDistance : 0.025  ---  focalDistance : 6.500", Engine.logs);
		Assert.Equal("Anaglyph.js --- eyeDistance : 0.035  ---  focalDistance : 6.500", Engine.logs.Last());
		Host(":keys P");
		((Anaglyph)control.GetComponent(typeof(Anaglyph))).SetDistances(0.1f, 3);
		Host(":frames 1");
		Assert.Equal(0.07f, Vector3.Distance(left.transform.position, right.transform.position), 3);
		Cams.AdjustAnaglyphSize(512, 256);
		Assert.Equal(512, left.camera.targetTexture.width);
		Cams.SetAnaglyph(false);
		// A destroyed Unity object compares as false, so this shows that turning anaglyph off
		// removed the eye objects.
		Assert.False(left);
		control.BGTexture = new Texture2D(4, 4);
		Cams.SetAnaglyph(true);
		// When the control has a BGTexture, re-enabling anaglyph gives the eye a CameraBackground.
		Assert.NotNull(GameObject.Find("rightEye").GetComponent(typeof(CameraBackground)));
		// Anaglyph mode survives a scene reload, and the eyes are reattached under the new scene's
		// orbit camera.
		Host("Dispatcher.scene.LoadScene(0)", ":frames 1");
		Assert.True(Cams.GetAnaglyph());
		Assert.Equal(Cams.GetCamera(0).transform, GameObject.Find("leftEye").transform.parent);
	}

	/// <summary>Match switches at once when either side is not an orbit camera or the backgrounds differ.</summary>
	[Theory]
	[InlineData(CameraModes.Walking, CameraClearFlags.Skybox, CameraClearFlags.Skybox, false)]
	[InlineData(CameraModes.Freeview, CameraClearFlags.Skybox, CameraClearFlags.Skybox, true)]
	[InlineData(CameraModes.Controllable, CameraClearFlags.Skybox, CameraClearFlags.Depth, false)]
	[InlineData(CameraModes.Controllable, CameraClearFlags.Depth, CameraClearFlags.Depth, false)]
	public void Match_FallsBackToSwitch(CameraModes mode, CameraClearFlags orbitFlags, CameraClearFlags otherFlags, bool fromOther)
	{
		// Each case gives Other a background texture, then sets the clear flags on both cameras
		// before calling Match.
		var other = Add("Other", mode, new Vector3(5, 5, 5), c => c.BGTexture = new Texture2D(2, 2));
		Cams.GetCamera(0).clearFlags = orbitFlags;
		other.camera.clearFlags = otherFlags;
		if (fromOther)
			Cams.Switch(2);
		Cams.Match(fromOther ? 0 : 2, 1f);
		Assert.Equal(fromOther ? 0 : 2, Cams.activeCameraIndex);
		Assert.True(Sent(fromOther ? "OnCameraChange('Other', 'Orbit Camera')" : "OnCameraChange('Orbit Camera', 'Other')"));
		// In every case the target becomes active at once through a plain switch, with no flight
		// left running.
		Assert.False(Cams.GetActiveCameraControl().isCameraFlying);
	}

	[Fact]
	public void Match_FliesBetweenOrbitCamerasAndBackToOrigin()
	{
		var other = Add("Orbit 2", CameraModes.Controllable, new Vector3(10, 5, 0));
		// Match finds the added camera by its lowercase name. It announces the change at once but
		// switches only when the flight ends: after 40 frames, not after 20.
		Cams.Match("orbit 2", 0.5f);
		Assert.True(Sent("OnBeforeCameraChange('Orbit Camera', 'Orbit 2')"));
		Host(":frames 20");
		Assert.False(Sent("OnCameraChange("));
		Assert.Equal(0, Cams.activeCameraIndex);
		Host(":frames 20");
		Assert.True(Sent("OnCameraChange('Orbit Camera', 'Orbit 2')"));
		Assert.Equal(2, Cams.activeCameraIndex);
		Assert.True(other.camera.enabled);
		Assert.False(Cams.GetCamera(0).enabled);
		Drag(400, 400, 600, 300);
		Host(":frames 30");
		Assert.True(Vector3.Distance(new Vector3(10, 5, 0), other.transform.position) > 1);
		// Matching the camera that is already active flies it back to its own start, (10, 5, 0),
		// and reports a change from it to itself only when it arrives.
		Cams.Match(2, 0.5f);
		Host(":frames 10");
		Assert.True(other.isCameraFlying);
		Assert.False(Sent("OnCameraChange('Orbit 2', 'Orbit 2')"));
		Host(":frames 30");
		Assert.True(Sent("OnCameraChange('Orbit 2', 'Orbit 2')"));
		Near(new Vector3(10, 5, 0), other.transform.position);
		var spot = new GameObject("Spot").transform;
		spot.position = new Vector3(0, 8, -12);
		// FlyTo can also target any transform; after 60 frames the flight has ended at that spot.
		other.FlyTo(spot, Cams.GetCameraControl(0).target, other.camera.fieldOfView, other.shadowDistance, other.camera.cullingMask, false);
		Host(":frames 60");
		Assert.False(other.isCameraFlying);
		Near(spot.position, other.transform.position);
	}

	[Fact]
	public void IsCameraValid_Bounds()
	{
		Assert.Equal("false", Eval("Dispatcher.cameras.IsCameraValid(-1)"));
		Assert.True(Cams.IsCameraValid(1));
		Assert.False(Cams.IsCameraValid(2));
		Assert.False(Cams.IsCameraValid("nowhere"));
		// An empty slot makes index 1 invalid. Switching or matching to it is then ignored: the
		// active index stays 0 and no change is announced.
		Cams.ad = new[] { Cams.ad[0], null };
		Assert.False(Cams.IsCameraValid(1));
		Cams.Switch(1);
		Cams.Match(1);
		Host(":frames 1");
		Assert.Equal(0, Cams.activeCameraIndex);
		Assert.False(Sent("OnBeforeCameraChange("));
	}

	[Fact]
	public void SetZoomInPercent_ClampsTo1And100()
	{
		var zoom = Cams.GetCameraControl(0).zoom;
		// Percent values are clamped: 0 acts as 1 (distance 2.5) and 150 as 100 (distance 52).
		Cams.SetZoomInPercent(0, 0);
		Assert.Equal(2.5f, zoom.distance, 3);
		Cams.SetZoomInPercentActive(150);
		Assert.Equal(52f, zoom.distance, 3);
	}
}
