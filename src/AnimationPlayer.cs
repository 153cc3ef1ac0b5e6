/*
 * Plays a fixed group of Animation components and AudioSources from an on-screen bar that fades
 * out when left alone. OnEnable rewinds everything and can start playback, Update fades the bar
 * out once fadeTime seconds pass without activity, and OnGUI draws a draggable window through
 * WindowFunc with play/pause, elapsed/total time and a seek slider. The slider reads the longest
 * animation's clock, and any change is pushed back to every animation through SetCurrentTime.
 * Sounds are paused and resynced after a delay when the user drags during playback. OnGUI also
 * decides on each GUI event whether the active camera control gets mouse input, coordinating with
 * other windows through CameraControl.lastWindowID.
 */
using System;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class AnimationPlayer :  MonoBehaviour {
	public int ID = 0;
	public int left = 10;
	public int top = 10;
	public int width = 400;
	public HorzAlign horzAlign = HorzAlign.Center;
	public VertAlign vertAlign = VertAlign.Bottom;
	public int horzOffset = 10;
	public int vertOffset = 10;
	public bool draggable = true;
	public GUISkin skin;
	public bool autoplay = true;
	public float fadeTime = 2.0f;
	public float fadeSpeed = 3.0f;
	
	public bool loop;
	public Texture2D playButton;
	public Texture2D pauseButton;
	public Animation[] animations = new Animation[0];
	public AudioSource[] sounds = new AudioSource[0];
	/// <summary>
	/// Bar height in pixels, used by AlignWindow and the inner group; SetWindowSize changes only
	/// currentRect, not this.
	/// </summary>
	private int height = 39;
	private Rect currentRect;
	/// <summary>
	/// -1 means glued to the left (or top) screen edge, 1 to the right (or bottom), 0 free; set in
	/// WindowFunc after a drag and reapplied by OnGUI on each call.
	/// </summary>
	private int horzStick;
	private int vertStick;
	/// <summary>
	/// Seek position in seconds taken from the slider; lastTime keeps the previous value so
	/// WindowFunc writes to the animations only when it changes.
	/// </summary>
	private float time;
	private float lastTime;
	private bool isPlaying;
	private bool isGUIChanged;
	/// <summary>
	/// Clip length of longestAnimation; it sets the slider range and the end-of-clip test, and
	/// stays 0 when no animation is assigned.
	/// </summary>
	private float maxLength;
	private Animation longestAnimation;
	private float startTime;
	private float currentAlpha = 1;
	private bool doFading = true;
	private bool isFaded;
	/// <summary>
	/// Places the window once from the alignment settings; after that only dragging and the stick
	/// flags move it.
	/// </summary>
	public void Awake () {
		this.AlignWindow();
	}
	
	public void Start () {
		this.GetLongestAnimation();
		this.startTime = Time.time;	
	}
	
	/// <summary>
	/// Leaves every animation frozen at frame 0 and every sound stopped at 0, shows the bar at full
	/// opacity, then starts playback if autoplay is set.
	/// </summary>
	public void OnEnable () {
		this.time = 0;
		this.lastTime = 0;
		this.isPlaying = false;
		this.isGUIChanged = false;
		this.ResetAnimations();
		this.ResetSounds();
		this.ResetAlpha();
		if ((this.autoplay)) {
			this.PlayButtonClick();
		}
	}
	
	public void OnDisable () {
		this.time = 0;
		this.lastTime = 0;
		this.isPlaying = false;
		this.isGUIChanged = false;
		this.ResetAnimations();
		this.ResetSounds();
	}
	
	public void Update () {
		if ((Input.GetButtonDown("Fire1"))) {
			// Input.mousePosition is measured from the bottom of the screen, so a click within the
			// lowest 60 pixels brings the bar back to full opacity.
			if ((Input.mousePosition.y >= 0)) {
				if ((Input.mousePosition.y <= 60)) {
					this.ResetAlpha();
				}
			}
		}
		if ((this.doFading)) {
			if (!((Time.time - this.startTime) <= this.fadeTime)) {
				// Each frame keeps (1 - deltaTime * fadeSpeed) of the alpha: at 60 fps with
				// fadeSpeed 3 that is 0.95 per frame, so alpha drops below 0.02 after 77 frames,
				// about 1.3 seconds.
				this.currentAlpha = Mathf.Lerp(this.currentAlpha, 0, (Time.deltaTime * this.fadeSpeed));
				if ((this.currentAlpha < 0.020f)) {
					this.currentAlpha = 0;
					this.doFading = false;
					this.isFaded = true;
				}
			}
		}
	}
	
	private void ResetAlpha () {
		this.startTime = Time.time;
		this.currentAlpha = 1;
		this.doFading = true;
		this.isFaded = false;
	}
	
	private void AlignWindow () {
		if ((this.horzAlign == HorzAlign.Left)) {
			this.left = this.horzOffset;
		} else {
			if ((this.horzAlign == HorzAlign.Center)) {
				// Screen.width / 2 and width / 2 are integer divisions; with a 1024 pixel screen
				// and width 400, left is 512 - 200 = 312.
				this.left = (int) Mathf.Round(((Screen.width / 2) - (this.width / 2)));
			} else {
				if ((this.horzAlign == HorzAlign.Right)) {
					this.left = (Screen.width - this.width) - this.horzOffset;
				}
			}
		}
		if ((this.vertAlign == VertAlign.Top)) {
			this.top = this.vertOffset;
		} else {
			if ((this.vertAlign == VertAlign.Center)) {
				this.top = (int) Mathf.Round(((Screen.height / 2) - (this.height / 2)));
			} else {
				if ((this.vertAlign == VertAlign.Bottom)) {
					// With a 768 pixel screen, height 39 and vertOffset 10, top is 768 - 39 - 10 =
					// 719.
					this.top = (Screen.height - this.height) - this.vertOffset;
				}
			}
		}
		this.currentRect = new Rect(this.left, this.top, this.width, this.height);
	}
	
	public void SetWindowSize (int newWidth, int newHeight) {
		this.currentRect.width = newWidth;
		this.currentRect.height = newHeight;
	}
	
	public void SetWindowVisible (bool windowVisible) {
		int i = 0;
		if ((windowVisible)) {
			this.enabled = true;
		} else {
			this.enabled = false;
			// A hidden window no longer runs OnGUI, so every camera control gets mouse events back
			// here and lastWindowID is set to the same value that OnGUI treats as no owner.
			for (i = 0; i < Dispatcher.cameras.ad.Length; i++)
			{
				Dispatcher.cameras.GetCameraControl(i).receiveMouseEvents = true;
			}
		CameraControl.lastWindowID = -99999;
		}
		// Takes the text between the first '(' and the first ')' of the component's string form;
		// "Player (AnimationPlayer)" gives "AnimationPlayer".
		string name = (string.Empty + this).Substring(((string.Empty + this).IndexOf("(") + 1), ((string.Empty + this).IndexOf(")") - (string.Empty + this).IndexOf("(") - 1));
		Dispatcher.DispatchWindowVisible(name, this.enabled);
	}
	
	/// <summary>
	/// Reads Event.current, so the result is only meaningful during a GUI event.
	/// </summary>
	public bool IsMouseOnWindow () {
		return this.currentRect.Contains(Event.current.mousePosition);
	}
	
	public void OnGUI () {
		if (skin) {
			GUI.skin = this.skin;
		}
		Color _color = GUI.color;
		_color.a = this.currentAlpha;
		GUI.color = _color;
		CameraControl camControl = Dispatcher.cameras.GetActiveCameraControl();
		// Reapplies the edge stick from the last drag, so a glued window follows the screen edge
		// if the screen size changes.
		if ((this.horzStick == -1)) {
			this.currentRect.x = 0;
		} else {
			if ((this.horzStick == 1)) {
				this.currentRect.x = Screen.width - this.currentRect.width;
			}
		}
		if ((this.vertStick == -1)) {
			this.currentRect.y = 0;
		} else {
			if ((this.vertStick == 1)) {
				this.currentRect.y = Screen.height - this.currentRect.height;
			}
		}
		currentRect = GUI.Window(this.ID, this.currentRect, new GUI.WindowFunction(this.WindowFunc), string.Empty, GUI.skin.GetStyle("AnimationWindow"));
		// Hovering over a visible bar restarts the fade timer; a fully faded bar is woken only by
		// the click test in Update.
		if ((!(isFaded) && currentRect.Contains(Event.current.mousePosition))) {
			this.ResetAlpha();
		}
		// The window rect is grown by the offsets on each side: (312,719,400,39) with offsets 10
		// becomes (302,709,420,59). A mouse inside it blocks camera input unless the bar has
		// faded.
		bool receiveMouseEvents = (!(new Rect((this.currentRect.x - this.horzOffset), (this.currentRect.y - this.vertOffset), (this.currentRect.width + (this.horzOffset * 2f)), (this.currentRect.height + (this.vertOffset * 2f))).Contains(Event.current.mousePosition)) || this.isFaded);
		if (!(receiveMouseEvents)) {
			CameraControl.lastWindowID = this.ID;
		}
		// If the camera is already blocked and another window holds lastWindowID, the block stays,
		// so this window cannot release input another window claimed.
		if ((!(camControl.receiveMouseEvents) && ((CameraControl.lastWindowID != this.ID) && (CameraControl.lastWindowID != -99999)))) {
			receiveMouseEvents = false;
		}
		camControl.receiveMouseEvents = receiveMouseEvents;
	}
	
	private void WindowFunc (int windowID) {
		int left = 0;
		if ((!(isFaded))) {
			left = 0;
		} else {
			// A -100 offset moves the whole group above the window's visible area, so a faded bar
			// shows no controls and none can be clicked.
			left = -100;
		}
		GUI.BeginGroup(new Rect(0, left, this.width, this.height));				
		if ((this.isPlaying)) {			
			if (pauseButton) {
				if (GUI.Button(new Rect(4, 4, this.pauseButton.width, this.pauseButton.height), this.pauseButton, "AnimationButton")) {
					this.PauseButtonClick();
				}
			}
		} else {
			if (this.playButton) {
				if (GUI.Button(new Rect(4, 4, this.playButton.width, this.playButton.height), this.playButton, "AnimationButton")) {
					this.PlayButtonClick();
				}
			}
		}
		int labelLeft = 25;
		GUI.skin.GetStyle("AnimationLabelTime").alignment = TextAnchor.UpperRight;
		GUI.Label(new Rect(labelLeft, 8, 45, 20), this.FormatSeconds(this.time), "AnimationLabelTime");
		GUI.skin.GetStyle("AnimationLabelTime").alignment = TextAnchor.UpperCenter;
		GUI.Label(new Rect(labelLeft+45, 8, 10, 20), "/", "AnimationLabelTime");
		GUI.skin.GetStyle("AnimationLabelLength").alignment = TextAnchor.UpperLeft;
		GUI.Label(new Rect((labelLeft+58), 8, 45, 20), this.FormatSeconds(this.maxLength), "AnimationLabelLength");
		// With width 400 the slider is 400 - 128 - 14 = 258 pixels wide, never less than 20.
		int sliderWidth = (this.width - 128) - 14;
		if ((sliderWidth < 20)) {
			sliderWidth = 20;
		}
		// The slider's value comes from the animation clock rather than from time, so it moves
		// forward on its own while playing.
		this.time = GUI.HorizontalSlider(new Rect(128, 14, sliderWidth, 10), this.GetCurrentTime(), 0, this.maxLength);
		// Read right after the slider so SetCurrentTime knows whether the change came from the user.
		this.isGUIChanged = GUI.changed;
		// During playback time changes every frame, so SetCurrentTime runs each frame;
		// isGUIChanged is false then, so only the animations are written.
		if ((this.lastTime != this.time)) {
			this.SetCurrentTime();
			this.lastTime = this.time;
		}
		// With no animations maxLength is 0, so time 0 meets this test and playback is paused on
		// every call.
		if ((this.time >= this.maxLength)) {			
			if ((this.loop)) {
				if ((this.isPlaying)) {
					// Loop rewinds animations and restarts sounds from 0 at once, without the
					// delayed resync.
					this.time = 0;
					this.SetCurrentTime();
					if ((this.sounds.Length > 0)) {
						this.SetSoundCurrentTime();
					}
				} else {
					this.PauseButtonClick();
				}
			} else {
				this.PauseButtonClick();
			}
		}
		GUI.EndGroup();
		if (((this.draggable) && !(isFaded))) {
			GUI.DragWindow();
		}
		// Snaps to an edge when within the offset of it: with a 1024 pixel screen, width 400 and
		// offset 10, x = 620 gives 1020 > 1014, so x becomes 624 and horzStick 1.
		if ((this.currentRect.x < this.horzOffset)) {
			this.currentRect.x = 0;
			this.horzStick = -1;
		} else if ((this.currentRect.x + this.currentRect.width) > (Screen.width - this.horzOffset)) {
			this.currentRect.x = Screen.width - this.currentRect.width;
			this.horzStick = 1;
		} else {
			this.horzStick = 0;
		}
		if ((this.currentRect.y < this.vertOffset)) {
			this.currentRect.y = 0;
			this.vertStick = -1;
		} else if ((this.currentRect.y + this.currentRect.height) > (Screen.height - this.vertOffset)) {
			this.currentRect.y = Screen.height - this.currentRect.height;
			this.vertStick = 1;
		} else {
			this.vertStick = 0;
		}
		// Consumes input events handled inside the window so they go no further; Repaint and
		// Layout must stay unused for drawing to work.
		if ((((Event.current.type != EventType.Repaint) && (Event.current.type != EventType.Layout)))) {
			Event.current.Use();
		}
	}
	
	/// <summary>
	/// 125.4 seconds gives 12540 hundredths, floor(12540 / 6000) = 2 minutes and floor(540 / 100) =
	/// 5 seconds, so "2:05".
	/// </summary>
	public string FormatSeconds (float elapsed) {
		float hundredths = elapsed * 100;
		int intMinutes = ((int) Mathf.Floor((hundredths / 6000)));
		int intSeconds = ((int) Mathf.Floor(((hundredths % 6000)) / 100));
		return string.Format("{0:0}:{1:00}", intMinutes, intSeconds);
	}
	
	/// <summary>
	/// Only a strictly longer clip replaces the current choice, so ties keep the earlier entry;
	/// null entries are skipped.
	/// </summary>
	public void GetLongestAnimation () {
		for (int i = 0; i < this.animations.Length; ++i)
		{
			if (!(this.animations[i])) {
				continue;
			}
			if (longestAnimation) {
				if (!((this.longestAnimation[this.longestAnimation.clip.name].length) >= (this.animations[i][this.animations[i].clip.name].length))) {
					this.longestAnimation = this.animations[i];
				}
			} else {
				this.longestAnimation = this.animations[i];
			}
			this.maxLength = this.longestAnimation[this.longestAnimation.clip.name].length;
		}
	}
	
	/// <summary>
	/// Calling Play with speed 0 keeps each state active but held at frame 0 until PlayButtonClick
	/// sets speed 1.
	/// </summary>
	public void ResetAnimations () {
		for (int i = 0; i < this.animations.Length; ++i)
		{
			if (this.animations[i]) {
				AnimationState state = this.animations[i][this.animations[i].clip.name];
				state.time = 0;
				state.speed = 0;
				// ClampForever holds the last frame without stopping the state, so its time can
				// reach the clip length that WindowFunc compares with maxLength.
				if ((((state.wrapMode == WrapMode.Default) || (state.wrapMode == WrapMode.Once)))) {
					state.wrapMode = WrapMode.ClampForever;
				}
				this.animations[i].Play();
			}
		}
	}
	
	public void ResetSounds () {
		// A pending resync would start the stopped sounds again.
		CancelInvoke();
		for (int i = 0; i < this.sounds.Length; ++i)
		{
			if (this.sounds[i]) {
				this.sounds[i].time = 0;
				this.sounds[i].Stop();
			}
		}
	}
	
	/// <summary>
	/// Cancels a pending delayed resync first so paused sounds are not restarted by it.
	/// </summary>
	public void PauseButtonClick () {
		CancelInvoke();
		for (int i = 0; i < this.animations.Length; ++i)
		{
			if (this.animations[i]) {
				this.animations[i][this.animations[i].clip.name].speed = 0;
			}
		}
		if ((this.sounds.Length > 0)) {
			for (int i = 0; i < this.sounds.Length; ++i)
			{
				if (this.sounds[i]) {
					this.sounds[i].Pause();
				}
			}
		}
		this.isPlaying = false;
	}
	
	public void PlayButtonClick () {
		CancelInvoke();
		for (int i = 0; i < this.animations.Length; ++i)
		{
			if (this.animations[i]) {
				this.animations[i][this.animations[i].clip.name].speed = 1;
			}
		}
		if ((this.sounds.Length > 0)) {
			for (int i = 0; i < this.sounds.Length; ++i)
			{
				if (this.sounds[i]) {
					this.sounds[i].Play();
				}
			}
		}
		this.isPlaying = true;
	}
	
	/// <summary>
	/// Returns 0 when no animation is assigned; otherwise the longest animation's state time serves
	/// as the player's clock.
	/// </summary>
	public float GetCurrentTime () {
		float t = 0;
		if (longestAnimation) {
			t = this.longestAnimation[this.longestAnimation.clip.name].time;
		}
		return t;
	}
	
	public void SetCurrentTime () {
		for (int ii = 0; ii < this.animations.Length; ++ii)
		{
			if (this.animations[ii]) {
				this.animations[ii][this.animations[ii].clip.name].time = this.time;
			}
		}
		if ((this.sounds.Length > 0)) {
			// While paused, sounds simply take the new position so resuming starts them in step.
			if (!(this.isPlaying)) {
				for (int ii = 0; ii < this.sounds.Length; ++ii)
				{
					if (this.sounds[ii]) {
						this.sounds[ii].time = this.time;
					}
				}
			} else {
				// When the user drags during playback, sounds are paused and restarted at the new
				// position 1.5 seconds later.
				if ((this.isGUIChanged)) {
					for (int ii = 0; ii < this.sounds.Length; ++ii)
					{
						if (this.sounds[ii]) {
							this.sounds[ii].Pause();
						}
					}
					// The IsInvoking check stops a long drag from postponing the resync, so it
					// fires 1.5 seconds after the first change.
					if (!(this.IsInvoking("SetSoundCurrentTime"))) {
						this.Invoke("SetSoundCurrentTime", 1.5f);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Called by name through Invoke, so renaming it breaks the delayed resync.
	/// </summary>
	public void SetSoundCurrentTime () {
		for (int i = 0; i < this.sounds.Length; ++i)
		{
			if (this.sounds[i]) {
				this.sounds[i].time = this.time;
				this.sounds[i].Play();
			}
		}
	}
}
