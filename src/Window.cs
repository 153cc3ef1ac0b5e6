/*
 * Draws a movable IMGUI window with an optional close button and a text label, positioned by
 * alignment at Awake and snapping to screen edges when dragged near them. OnGUI draws the window
 * through GUI.Window and WindowFunc, then decides whether the active camera control should receive
 * mouse events, using the shared CameraControl.lastWindowID so several windows do not override
 * each other. SetWindowVisible enables or disables the component, restores camera mouse input when
 * hiding, and reports the change to Dispatcher. horzStick and vertStick carry the edge snap set in
 * WindowFunc into the next OnGUI, which re-pins the window to that edge.
 */
using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class Window : MonoBehaviour
{
	/// <summary>
	/// Passed to GUI.Window as the window id and stored in CameraControl.lastWindowID when the
	/// mouse is over this window.
	/// </summary>
	public int ID;
	public int left = 10;
	public int top = 10;
	public int width = 200;
	public int height = 200;
	public HorzAlign horzAlign = HorzAlign.Left;
	public VertAlign vertAlign = VertAlign.Top;
	/// <summary>
	/// Margin from the screen edge for Left/Right or Top/Bottom alignment, also the snap distance
	/// and the mouse margin around the window.
	/// </summary>
	public int horzOffset = 10;
	public int vertOffset = 10;
	public bool closeButtonVisible = true;
	public Texture2D closeButtonTexture;
	public bool draggable = true;
	public GUISkin skin;

	private Rect currentRect;
	private string title = string.Empty;
	/// <summary>
	/// -1 pinned to the left edge, 1 to the right, 0 free; vertStick likewise for top and bottom.
	/// </summary>
	private int horzStick;
	private int vertStick;

	public void Awake ()
	{
		AlignWindow ();
	}

	/// <summary>
	/// Overwrites left and top from the alignment settings and builds currentRect. Example with a
	/// 1024-pixel screen and width 200: Center gives 512-100=412, Right gives 1024-200-10=814 with
	/// horzOffset 10; halves use integer division before rounding.
	/// </summary>
	private void AlignWindow ()
	{
		if (horzAlign == HorzAlign.Left) {
			left = horzOffset;
		} else if (horzAlign == HorzAlign.Center) {
			left = (int)Mathf.Round ((Screen.width / 2 - width / 2));
		} else if (horzAlign == HorzAlign.Right) {
			left = Screen.width - width - horzOffset;
		}

		if (vertAlign == VertAlign.Top) {
			top = vertOffset;
		} else if (vertAlign == VertAlign.Center) {
			top = (int)Mathf.Round ((Screen.height / 2 - height / 2));
		} else if (vertAlign == VertAlign.Bottom) {
			top = Screen.height - height - vertOffset;
		}
		currentRect = new Rect (left, top, width, height);
	}

	/// <summary>
	/// Changes only currentRect; the width and height fields, which place the close button and size
	/// the content, keep their old values.
	/// </summary>
	public void SetWindowSize (int newWidth, int newHeight)
	{
		currentRect.width = newWidth;
		currentRect.height = newHeight;
	}

	public void SetWindowVisible (bool windowVisible)
	{
		if (windowVisible) {
			enabled = true;
		} else {
			enabled = false;
			// Hiding re-enables mouse input on every camera control and resets lastWindowID to
			// -99999, the no-window value OnGUI checks.
			for (int i = 0; i < Dispatcher.cameras.ad.Length; i++) {
				Dispatcher.cameras.GetCameraControl (i).receiveMouseEvents = true;
			}
			CameraControl.lastWindowID = -99999;
		}
		// Takes the text between the first '(' and first ')' of this component's string form, its
		// type name in Unity's 'name (Type)' form, and dispatches it with the new enabled state.
		string text = string.Empty + this;
		text = text.Substring ((text.IndexOf ("(") + 1), (text.IndexOf (")") - text.IndexOf ("(") - 1));
		Dispatcher.DispatchWindowVisible (text, enabled);
	}

	public bool IsMouseOnWindow ()
	{
		return currentRect.Contains (Event.current.mousePosition);
	}

	public void OnGUI ()
	{
		if (skin) {
			GUI.skin = skin;
		}
		CameraControl activeCameraControl = Dispatcher.cameras.GetActiveCameraControl ();
		// Re-pins a snapped window each frame so it stays on the edge after a screen resize or
		// size change.
		if (horzStick == -1) {
			currentRect.x = 0;
		} else if (horzStick == 1) {
			currentRect.x = Screen.width - currentRect.width;
		}
		if (vertStick == -1) {
			currentRect.y = 0;
		} else if (vertStick == 1) {
			currentRect.y = Screen.height - currentRect.height;
		}
		// GUI.Window returns the rectangle after any drag done inside WindowFunc.
		currentRect = GUI.Window (ID, currentRect, WindowFunc, title);
		// Mouse within horzOffset/vertOffset pixels of the window also counts as over it, e.g. a
		// 200x200 window at (10,10) with offsets 10 covers (0,0) to (220,220).
		Rect rect = new Rect (currentRect.x - horzOffset, currentRect.y - vertOffset, currentRect.width + horzOffset * 2, currentRect.height + vertOffset * 2);
		bool receiveMouseEvents = !rect.Contains (Event.current.mousePosition);
		if (!receiveMouseEvents) {
			CameraControl.lastWindowID = ID;
		}
		// If the camera is already blocked and the last window to hold the mouse is another one,
		// this window leaves it blocked rather than re-enabling it.
		if (!activeCameraControl.receiveMouseEvents && CameraControl.lastWindowID != ID && CameraControl.lastWindowID != -99999) {
			receiveMouseEvents = false;
		}
		activeCameraControl.receiveMouseEvents = receiveMouseEvents;
	}

	private void WindowFunc (int windowID)
	{
		if (closeButtonVisible) {
			if (closeButtonTexture) {
				// Close button sits 17 pixels left of the window's right edge and 6 below its top,
				// in window coordinates.
				Rect screenRect = new Rect (width - 17, 6, closeButtonTexture.width, closeButtonTexture.height);
				GUI.DrawTexture (screenRect, closeButtonTexture);
				if (Event.current.type == EventType.MouseDown && screenRect.Contains (Event.current.mousePosition)) {
					SetWindowVisible (false);
					Event.current.Use ();
				}
			} else {
				// Without a texture closeButtonVisible is cleared, so later calls skip the close
				// button.
				closeButtonVisible = false;
			}
		}

		// Content is inset 10 pixels on each side and starts 25 pixels down under the title bar,
		// e.g. 200x200 gives 180x170.
		float contentWidth = width - 20;
		float contentHeight = height - 30;
		GUI.BeginGroup (new Rect (10, 25, contentWidth, contentHeight));
		// The title set here shows from the next GUI.Window call, since this call has already
		// taken the title.
		title = "Lorem ipsum";
		GUI.Label (new Rect (0, 0, contentWidth, contentHeight), "Lorem ipsum dolor sit amet consectetuer dolor pede pellentesque elit Lorem. Non tellus habitant lacinia hendrerit condimentum sem Quisque cursus semper facilisis. Netus egestas orci malesuada Cum auctor tortor ultrices nibh Aenean leo. In turpis et felis ipsum Curabitur Vivamus semper Integer nunc ut. Cursus semper dis pretium convallis risus dolor. Lorem ipsum dolor sit amet consectetuer dolor pede pellentesque elit Lorem.");
		GUI.EndGroup ();

		if (draggable) {
			// Only the top 20-pixel strip starts a drag.
			GUI.DragWindow (new Rect (0, 0, width, 20));
		}
		// Example: with horzOffset 10, a window dragged to x=7 snaps to x=0 and horzStick becomes
		// -1.
		if (currentRect.x < horzOffset) {
			currentRect.x = 0;
			horzStick = -1;
		} else if (currentRect.x + currentRect.width > Screen.width - horzOffset) {
			currentRect.x = Screen.width - currentRect.width;
			horzStick = 1;
		} else {
			horzStick = 0;
		}
		if (currentRect.y < vertOffset) {
			currentRect.y = 0;
			vertStick = -1;
		} else if (currentRect.y + currentRect.height > Screen.height - vertOffset) {
			currentRect.y = Screen.height - currentRect.height;
			vertStick = 1;
		} else {
			vertStick = 0;
		}
		// Consumes input events that reach the window function so GUI drawn later does not also
		// act on them; Layout and Repaint must pass through.
		if (Event.current.type != EventType.Layout && Event.current.type != EventType.Repaint) {
			Event.current.Use ();
		}
	}
}
