/*
 * Offers the same fading playback bar for several AnimationList sets, with animationIndex choosing
 * which set is played, timed and seeked. OnEnable recomputes the longest clip of the chosen set,
 * rewinds every animation and sound in all sets, and autoplays if that set asks for it. Update
 * calls OnEnable again whenever animationIndex differs from lastIndex, so changing the index at
 * runtime restarts the bar with the new set. OnGUI and WindowFunc draw the controls, move the
 * window, fade it and share camera mouse input through CameraControl.lastWindowID. The slider
 * reads the chosen set's longest clip, and SetCurrentTime writes the position back to that set
 * only.
 */
using System;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class AnimationList {
	public bool autoplay = true;

	public bool loop;
	public Animation[] animations = new Animation[0];
	public AudioSource[] sounds = new AudioSource[0];
}

[System.Serializable]
public class AnimationPlayerList :  MonoBehaviour {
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
	public float fadeTime = 2.0f;
	public float fadeSpeed = 3.0f;

	public Texture2D playButton;
	public Texture2D pauseButton;
	/// <summary>
	/// Index into animationList; whenever the list is not empty it must lie in 0..Length-1, since
	/// the methods index with it directly.
	/// </summary>
	public int animationIndex;
	public AnimationList[] animationList = new AnimationList[0];
	/// <summary>
	/// Index the player was last reset for; Update compares it with animationIndex to detect a
	/// switch.
	/// </summary>
	private int lastIndex;
	private int height = 39;
	private Rect currentRect;
	private int horzStick;
	private int vertStick;
	private float time;
	private float lastTime;
	private bool isPlaying;
	private bool isGUIChanged;
	private float maxLength;
	private Animation longestAnimation;
	private float startTime;
	private float currentAlpha = 1;
	private bool doFading = true;
	private bool isFaded;
	/// <summary>
	/// Seeding lastIndex here stops the first Update from treating the starting index as a switch.
	/// </summary>
	public void Awake () {
		this.lastIndex = this.animationIndex;
		this.AlignWindow();
	}
	
	public void Start () {
		this.startTime = Time.time;	
	}
	
	/// <summary>
	/// Also run directly from Update on an index switch, so it must work when the component is
	/// already enabled.
	/// </summary>
	public void OnEnable () {
		this.time = 0;
		this.lastTime = 0;
		this.isPlaying = false;
		this.isGUIChanged = false;
		// Computed here instead of in Start because the chosen set, and so maxLength, can change
		// after startup.
		this.GetLongestAnimation();
		this.ResetAnimations();
		this.ResetSounds();
		this.ResetAlpha();
		// The Length test runs first so an empty list never reaches the index lookup.
		if ((((this.animationList.Length > 0) && this.animationList[animationIndex].autoplay))) {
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
			if ((Input.mousePosition.y >= 0)) {
				if ((Input.mousePosition.y <= 60)) {
					this.ResetAlpha();
				}
			}
		}
		if ((this.doFading)) {
			if (!((Time.time - this.startTime) <= this.fadeTime)) {
				this.currentAlpha = Mathf.Lerp(this.currentAlpha, 0, (Time.deltaTime * this.fadeSpeed));
				if ((this.currentAlpha < 0.020f)) {
					this.currentAlpha = 0;
					this.doFading = false;
					this.isFaded = true;
				}
			}
		}
		// Switching from set 0 to set 2 rewinds and silences all sets, sets maxLength from set 2's
		// longest clip, and autoplays only if set 2's autoplay is set.
		if ((this.lastIndex != this.animationIndex)) {
			this.OnEnable();
			this.lastIndex = this.animationIndex;
		}
	}
	
	/// <summary>
	/// Called on a click near the bottom, on hover over the visible window and from OnEnable; each
	/// call restarts the fadeTime countdown.
	/// </summary>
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
				this.left = (int) Mathf.Round(((Screen.width / 2) - (this.width / 2)));
			} else {
				if ((this.horzAlign == HorzAlign.Right)) {
					// Right alignment with a 1280 pixel screen, width 400 and offset 10 gives left
					// = 1280 - 400 - 10 = 870.
					this.left = (Screen.width - this.width) - this.horzOffset;
				}
			}
		}
		if ((this.vertAlign == VertAlign.Top)) {
			this.top = this.vertOffset;
		} else {
			if ((this.vertAlign == VertAlign.Center)) {
				// 39 / 2 is integer division giving 19, so a 720 pixel screen puts top at 360 - 19
				// = 341.
				this.top = (int) Mathf.Round(((Screen.height / 2) - (this.height / 2)));
			} else {
				if ((this.vertAlign == VertAlign.Bottom)) {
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
	
	/// <summary>
	/// Hiding gives mouse input back to every camera control, since this window's OnGUI stops
	/// claiming it; the dispatch reports the new enabled state either way.
	/// </summary>
	public void SetWindowVisible (bool windowVisible) {
		int i = 0;
		if ((windowVisible)) {
			this.enabled = true;
		} else {
			this.enabled = false;
			for (i = 0; i < Dispatcher.cameras.ad.Length; i++)
			{
				Dispatcher.cameras.GetCameraControl(i).receiveMouseEvents = true;
			}
		CameraControl.lastWindowID = -99999;
		}
		// The window name is the text inside the first pair of parentheses of the component's
		// string form.
		string name = (string.Empty + this).Substring(((string.Empty + this).IndexOf("(") + 1), ((string.Empty + this).IndexOf(")") - (string.Empty + this).IndexOf("(") - 1));
		Dispatcher.DispatchWindowVisible(name, this.enabled);
	}
	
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
		// Edge sticks come from the last WindowFunc call and keep a glued window on its edge.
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
		if ((!(isFaded) && currentRect.Contains(Event.current.mousePosition))) {
			this.ResetAlpha();
		}
		// The block area is the window plus horzOffset and vertOffset on each side; a faded bar
		// never blocks camera input.
		bool receiveMouseEvents = (!(new Rect((this.currentRect.x - this.horzOffset), (this.currentRect.y - this.vertOffset), (this.currentRect.width + (this.horzOffset * 2f)), (this.currentRect.height + (this.vertOffset * 2f))).Contains(Event.current.mousePosition)) || this.isFaded);
		if (!(receiveMouseEvents)) {
			CameraControl.lastWindowID = this.ID;
		}
		// Keeps input blocked while the camera is blocked and a different window still holds
		// lastWindowID.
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
			// Moving the group to y = -100 hides all controls of a faded bar and makes them
			// unclickable.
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
		int sliderWidth = (this.width - 128) - 14;
		if ((sliderWidth < 20)) {
			sliderWidth = 20;
		}
		// The slider starts from the chosen set's longest state time, so it advances without input
		// during playback.
		this.time = GUI.HorizontalSlider(new Rect(128, 14, sliderWidth, 10), this.GetCurrentTime(), 0, this.maxLength);
		// Captured right after the slider, before SetCurrentTime decides whether to delay the
		// sound resync.
		this.isGUIChanged = GUI.changed;
		if ((this.lastTime != this.time)) {
			this.SetCurrentTime();
			this.lastTime = this.time;
		}
		if ((this.time >= this.maxLength)) {	
			// Loop is taken from the chosen set; with an empty list the bar pauses at the end.
			if(this.animationList.Length > 0 && this.animationList[animationIndex].loop){
				if ((this.isPlaying)) {
					this.time = 0;
					this.SetCurrentTime();
					// On a loop restart the chosen set's sounds jump to 0 and play at once.
					if ((this.animationList[animationIndex].sounds.Length > 0)) {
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
		// A 720 pixel screen, height 39 and offset 10 with y = 675 gives 714 > 710, so y becomes
		// 681 and vertStick 1.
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
		// Input events inside the window are consumed; Repaint and Layout are left for drawing.
		if ((((Event.current.type != EventType.Repaint) && (Event.current.type != EventType.Layout)))) {
			Event.current.Use();
		}
	}
	
	/// <summary>
	/// 59.99 seconds gives 5999 hundredths, 0 minutes and floor(59.99) = 59 seconds, "0:59"; 600
	/// seconds gives "10:00".
	/// </summary>
	public string FormatSeconds (float elapsed) {
		float hundredths = elapsed * 100;
		int intMinutes = ((int) Mathf.Floor((hundredths / 6000)));
		int intSeconds = ((int) Mathf.Floor(((hundredths % 6000)) / 100));
		return string.Format("{0:0}:{1:00}", intMinutes, intSeconds);
	}
	
	public void GetLongestAnimation () {
		// Cleared first because this runs on every set switch, and a clip from the old set must
		// not stay as the clock or the range.
		this.maxLength = 0;
		this.longestAnimation = null;
		if ((this.animationList.Length > 0)) {
			for (int i = 0; i < this.animationList[animationIndex].animations.Length; ++i)
			{
				if (!(this.animationList[animationIndex].animations[i])) {
					continue;
				}
				if (longestAnimation) {
					// The new entry replaces the current one only when strictly longer, so equal
					// lengths keep the first.
					if (!((this.longestAnimation[this.longestAnimation.clip.name].length) >= (this.animationList[animationIndex].animations[i][this.animationList[animationIndex].animations[i].clip.name].length))) {
						this.longestAnimation = this.animationList[animationIndex].animations[i];
					}
				} else {
					this.longestAnimation = this.animationList[animationIndex].animations[i];
				}
				this.maxLength = this.longestAnimation[this.longestAnimation.clip.name].length;
			}
		}
	}
	
	/// <summary>
	/// Covers every set, not just the chosen one, so animations of a previous set are held at frame
	/// 0 after a switch.
	/// </summary>
	public void ResetAnimations () {
		for (int j = 0; j < this.animationList.Length; ++j)
		{
			for (int i = 0; i < this.animationList[j].animations.Length; ++i)
			{
				if (this.animationList[j].animations[i]) {
					AnimationState state = this.animationList[j].animations[i][this.animationList[j].animations[i].clip.name];
					state.time = 0;
					state.speed = 0;
					// ClampForever keeps the state running at its last frame, so its time can
					// reach maxLength and trigger the end-of-clip branch.
					if ((((state.wrapMode == WrapMode.Default) || (state.wrapMode == WrapMode.Once)))) {
						state.wrapMode = WrapMode.ClampForever;
					}
					this.animationList[j].animations[i].Play();
				}
			}
		}
	}
	
	public void ResetSounds () {
		// Stops sounds of all sets so audio from a previously selected set does not keep playing,
		// and drops a pending resync so it cannot start them again.
		CancelInvoke();
		for (int j = 0; j < this.animationList.Length; ++j)
		{
			for (int i = 0; i < this.animationList[j].sounds.Length; ++i)
			{
				if (this.animationList[j].sounds[i]) {
					this.animationList[j].sounds[i].time = 0;
					this.animationList[j].sounds[i].Stop();
				}
			}
		}
	}
	
	/// <summary>
	/// Stops the chosen set's animations by setting speed to 0 and pauses its sounds; with an empty
	/// list nothing changes, not even isPlaying.
	/// </summary>
	public void PauseButtonClick () {
		if(this.animationList.Length > 0){
			CancelInvoke();
			for (int i = 0; i < this.animationList[animationIndex].animations.Length; ++i)
			{
				if (this.animationList[animationIndex].animations[i]) {
					this.animationList[animationIndex].animations[i][this.animationList[animationIndex].animations[i].clip.name].speed = 0;
				}
			}
			for (int i = 0; i < this.animationList[animationIndex].sounds.Length; ++i)
			{
				if (this.animationList[animationIndex].sounds[i]) {
					this.animationList[animationIndex].sounds[i].Pause();
				}
			}
			this.isPlaying = false;
		}
	}
	
	/// <summary>
	/// Cancels any pending resync, then runs the chosen set's animations at speed 1 and plays its
	/// sounds from where they stand.
	/// </summary>
	public void PlayButtonClick () {
		if(this.animationList.Length > 0){
			CancelInvoke();
			for (int i = 0; i < this.animationList[animationIndex].animations.Length; ++i)
			{
				if (this.animationList[animationIndex].animations[i]) {
					this.animationList[animationIndex].animations[i][this.animationList[animationIndex].animations[i].clip.name].speed = 1;
				}
			}
			for (int i = 0; i < this.animationList[animationIndex].sounds.Length; ++i)
			{
				if (this.animationList[animationIndex].sounds[i]) {
					this.animationList[animationIndex].sounds[i].Play();
				}
			}
			this.isPlaying = true;
		}
	}
	
	/// <summary>
	/// Reads the chosen set's longest clip; returns 0 after a switch to a set with no animations.
	/// </summary>
	public float GetCurrentTime () {
		float t = 0;
		if (longestAnimation) {
			t = this.longestAnimation[this.longestAnimation.clip.name].time;
		}
		return t;
	}
	
	/// <summary>
	/// Moves every animation of the chosen set to time; sounds follow at once when paused, or after
	/// a delay when the user drags during playback.
	/// </summary>
	public void SetCurrentTime () {		
		if((this.animationList.Length > 0)){
			for (int ii = 0; ii < this.animationList[animationIndex].animations.Length; ++ii)
			{
				if (this.animationList[animationIndex].animations[ii]) {
					this.animationList[animationIndex].animations[ii][this.animationList[animationIndex].animations[ii].clip.name].time = this.time;
				}
			}
			if ((this.animationList[animationIndex].sounds.Length > 0)) {
				if (!(this.isPlaying)) {
					for (int ii = 0; ii < this.animationList[animationIndex].sounds.Length; ++ii)
					{
						if (this.animationList[animationIndex].sounds[ii]) {
							this.animationList[animationIndex].sounds[ii].time = this.time;
						}
					}
				} else {
					// Plain playback changes time every frame but leaves isGUIChanged false, so
					// sounds keep playing untouched.
					if ((this.isGUIChanged)) {
						for (int ii = 0; ii < this.animationList[animationIndex].sounds.Length; ++ii)
						{
							if (this.animationList[animationIndex].sounds[ii]) {
								this.animationList[animationIndex].sounds[ii].Pause();
							}
						}
						// Only the first drag change schedules the resync, which then plays from
						// the latest time 1.5 seconds later.
						if (!(this.IsInvoking("SetSoundCurrentTime"))) {
							this.Invoke("SetSoundCurrentTime", 1.5f);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Invoked by name after a drag; it uses time as it stands when it fires, not when it was
	/// scheduled.
	/// </summary>
	public void SetSoundCurrentTime () {
		if(this.animationList.Length > 0){
			for (int i = 0; i < this.animationList[animationIndex].sounds.Length; ++i)
			{
				if (this.animationList[animationIndex].sounds[i]) {
					this.animationList[animationIndex].sounds[i].time = this.time;
					this.animationList[animationIndex].sounds[i].Play();
				}
			}
		}			
	}
}
