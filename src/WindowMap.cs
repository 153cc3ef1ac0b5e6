/*
 * Draws a movable, edge-snapping IMGUI window whose content is a square radar: a background
 * texture plus one blip for the player and one per enemy, placed relative to centerObject and
 * rotated with its heading. Awake aligns the window and Start sizes the radar from the screen
 * width, so the map size is fixed at startup. OnGUI draws the window through GUI.Window and
 * WindowFunc and then sets whether the active camera control gets mouse input, sharing
 * CameraControl.lastWindowID with other windows. Both blip methods convert world offsets to map
 * pixels the same way; only the player blip is rotated by the object's yaw.
 */
using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class WindowMap : MonoBehaviour
{
	public int ID;
	public int left = 10;
	public int top = 10;
	public int width;
	public int height;
	public HorzAlign horzAlign = HorzAlign.Left;
	public VertAlign vertAlign = VertAlign.Top;
	public int horzOffset = 10;
	public int vertOffset = 10;
	public bool closeButtonVisible = true;
	public Texture2D closeButtonTexture;
	public bool draggable = true;
	public GUISkin skin;
	public Texture blipChasingPlayer;
	public Texture blipChasingEnemy;
	public Texture radarBackground;
	public GameObject player;
	public GameObject[] enemies;
	public Transform centerObject;
	/// <summary>
	/// Map pixels per world unit; also sets the world radius shown, mapWidth*0.5/mapScale.
	/// </summary>
	public float mapScale = 0.3f;
	/// <summary>
	/// Radar side length as a percentage of the screen width, read once in Start.
	/// </summary>
	public int mapSizePercent = 15;
	/// <summary>
	/// Alpha applied to GUI.color for the radar drawing.
	/// </summary>
	public float mapOpacity = 1;

	private float mapWidth;
	private float mapHeight;
	private Vector2 mapCenter;
	private Rect currentRect;
	private string title = string.Empty;
	private int horzStick;
	private int vertStick;

	public void Awake ()
	{
		AlignWindow ();
	}

	public void Start ()
	{
		// Example: a 1000-pixel-wide screen at 15 percent gives a 150x150 map centred at (75,75).
		mapWidth = Screen.width * mapSizePercent / 100f;
		mapHeight = mapWidth;
		mapCenter = new Vector2(mapWidth / 2, mapHeight / 2);
	}
	
	private void AlignWindow ()
	{
		if (horzAlign == HorzAlign.Left) {
			left = horzOffset;
		} else if (horzAlign == HorzAlign.Center) {
			// Center halves are integer divisions before rounding, e.g. screen 1024 and width 300
			// give 512-150=362.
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
	/// Resizes currentRect only; the width and height fields used for the close button and radar
	/// group are unchanged.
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
			// Hiding gives mouse input back to every camera control and resets lastWindowID to
			// -99999, the value OnGUI treats as no window.
			for (int i = 0; i < Dispatcher.cameras.ad.Length; i++) {
				Dispatcher.cameras.GetCameraControl (i).receiveMouseEvents = true;
			}
			CameraControl.lastWindowID = -99999;
		}
		// The text between the parentheses of this component's string form, its type name in
		// Unity's 'name (Type)' form, is sent with the new enabled state.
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
		// Re-pins a window snapped in WindowFunc so it stays on that edge on later frames.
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
		currentRect = GUI.Window (ID, currentRect, WindowFunc, title);
		// The margin counts as over the window, e.g. a 160x180 window at (10,10) with offsets 10
		// covers (0,0) to (180,200).
		Rect rect = new Rect (currentRect.x - horzOffset, currentRect.y - vertOffset, currentRect.width + horzOffset * 2, currentRect.height + vertOffset * 2);
		bool receiveMouseEvents = !rect.Contains (Event.current.mousePosition);
		if (!receiveMouseEvents) {
			CameraControl.lastWindowID = ID;
		}
		// When another window last held the mouse and the camera is already blocked, this window
		// keeps it blocked instead of re-enabling it.
		if (!activeCameraControl.receiveMouseEvents && CameraControl.lastWindowID != ID && CameraControl.lastWindowID != -99999) {
			receiveMouseEvents = false;
		}
		activeCameraControl.receiveMouseEvents = receiveMouseEvents;
	}

	private void WindowFunc (int windowID)
	{
		// Close button
		if (closeButtonVisible) {
			if (closeButtonTexture) {
				// Placed 17 pixels left of the right edge and 6 down, in window coordinates.
				Rect screenRect = new Rect (width - 17, 6, closeButtonTexture.width, closeButtonTexture.height);
				GUI.DrawTexture (screenRect, closeButtonTexture);
				if (Event.current.type == EventType.MouseDown && screenRect.Contains (Event.current.mousePosition)) {
					SetWindowVisible (false);
					Event.current.Use ();
				}
			} else {
				// A missing texture clears closeButtonVisible, so later calls skip the close
				// button.
				closeButtonVisible = false;
			}
		}

		// The radar group is inset 3 pixels on each side and starts 23 pixels down below the title
		// bar; drawing outside it is clipped.
		float contentWidth = width - 6;
		float contentHeight = height - 23;
		GUI.BeginGroup (new Rect (3f, 23f, contentWidth, contentHeight));
		Color color = GUI.color;
		// Only alpha changes, so mapOpacity 0.5 draws the background and blips half transparent.
		color.a = mapOpacity;
		GUI.color = color;
		if (radarBackground) {
			GUI.DrawTexture (new Rect (0f, 0f, mapWidth, mapHeight), radarBackground);
		}
		if (player && blipChasingPlayer) {
			drawBlipPlayer (player, blipChasingPlayer);
		}
		if ((enemies.Length > 0) && blipChasingEnemy) {
			for (int i = 0; i < enemies.Length; i++) {
				drawBlipEnemy (enemies [i], blipChasingEnemy);
			}
		}
		GUI.EndGroup ();

		// Draggable window
		if (draggable) {
			GUI.DragWindow (new Rect (0, 0, width, 20));
		}
		// Within horzOffset of an edge the window snaps flush to it and horzStick records the side
		// for OnGUI; vertStick does the same vertically.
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

		// Consumes input events handled inside the window so later GUI code ignores them; Layout
		// and Repaint must still reach other controls.
		if (Event.current.type != EventType.Layout && Event.current.type != EventType.Repaint) {
			Event.current.Use ();
		}
	}

	/// <summary>
	/// Converts the object's world offset from centerObject into radar pixels and draws a 15x15
	/// blip rotated by the object's yaw, only when within the radar radius.
	/// </summary>
	public virtual void drawBlipPlayer (GameObject go, Texture aTexture)
	{
		Vector3 centerPosition = centerObject.position;
		Vector3 blipPosition = go.transform.position;
		float distance = Vector3.Distance (centerPosition, blipPosition);
		// Offsets run from blip to center, and Atan2(x, z) gives that direction in degrees from
		// +Z; subtracting 270 and the center's yaw makes the map turn with centerObject.
		float deltaX = centerPosition.x - blipPosition.x;
		float deltaZ = centerPosition.z - blipPosition.z;
		float bearing = Mathf.Atan2 (deltaX, deltaZ) * (180f / Mathf.PI) - 270 - centerObject.eulerAngles.y;
		// Worked example: center at the origin with yaw 0, blip at (0,0,10): Atan2(0,-10)=180,
		// bearing -90, so mapX 0 and mapY -10, scaled by 0.3 to -3, three pixels above the center
		// since GUI y grows downward.
		float mapX = distance * Mathf.Cos (bearing * Mathf.Deg2Rad);
		float mapY = distance * Mathf.Sin (bearing * Mathf.Deg2Rad);
		mapX *= mapScale;
		mapY *= mapScale;
		// The radius test uses full 3D distance: mapWidth 150 and mapScale 0.3 show objects up to
		// 250 units away.
		if (distance <= mapWidth * 0.5f / mapScale) {
			// GUI.matrix is saved because RotateAroundPivot changes it, and restored after the
			// draw so later GUI is not rotated.
			Matrix4x4 matrix = GUI.matrix;
			float angle = go.transform.rotation.eulerAngles.y;
			Vector2 pivot = new Vector2 (mapCenter.x + mapX, mapCenter.y + mapY);
			GUIUtility.RotateAroundPivot (angle, pivot);
			// The 7.5 offsets centre the 15-pixel blip on its map point.
			GUI.DrawTexture (new Rect (mapCenter.x + mapX - 7.5f, mapCenter.y + mapY - 7.5f, 15, 15), aTexture);
			GUI.matrix = matrix;
		}
	}

	/// <summary>
	/// Places an enemy blip exactly as the player blip is placed but draws it unrotated.
	/// </summary>
	public virtual void drawBlipEnemy (GameObject go, Texture aTexture)
	{
		Vector3 centerPosition = centerObject.position;
		Vector3 blipPosition = go.transform.position;
		float distance = Vector3.Distance (centerPosition, blipPosition);
		float deltaX = centerPosition.x - blipPosition.x;
		float deltaZ = centerPosition.z - blipPosition.z;
		float bearing = Mathf.Atan2 (deltaX, deltaZ) * (180f / Mathf.PI) - 270 - centerObject.eulerAngles.y;
		float mapX = distance * Mathf.Cos (bearing * Mathf.Deg2Rad);
		float mapY = distance * Mathf.Sin (bearing * Mathf.Deg2Rad);
		mapX *= mapScale;
		mapY *= mapScale;
		// Same radius cut-off as for the player; enemies outside it are not drawn.
		if (distance <= mapWidth * 0.5f / mapScale) {
			GUI.DrawTexture (new Rect (mapCenter.x + mapX - 7.5f, mapCenter.y + mapY - 7.5f, 15, 15), aTexture);
		}
	}
}
