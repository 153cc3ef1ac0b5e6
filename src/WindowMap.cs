using System;
using UnityEngine;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

/// <summary>
/// Radar panel drawing the player and enemies around centerObject, with the same alignment,
/// snapping and mouse blocking as Window.
/// </summary>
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
	public float mapScale = 0.3f;
	public int mapSizePercent = 15;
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
		// Map is square, sized as a percent of screen width, e.g. 15% of 1000 gives 150 by 150.
		mapWidth = Screen.width * mapSizePercent / 100f;
		mapHeight = mapWidth;
		mapCenter = new Vector2(mapWidth / 2, mapHeight / 2);
	}
	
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
			for (int i = 0; i < Extensions.get_length (Dispatcher.cameras.ad); i++) {
				Dispatcher.cameras.GetCameraControl (i).receiveMouseEvents = true;
			}
			CameraControl.lastWindowID = -99999;
		}
		string text = RuntimeServices.Coerce ((RuntimeServices.op_Addition (string.Empty, this) as string), typeof(string)) as string;
		text = text.Substring ((text.IndexOf ("(") + 1), (text.IndexOf (")") - text.IndexOf ("(") - 1));
		Dispatcher.DispatchWindowVisible (text, enabled);
	}

	public bool IsMouseOnWindow ()
	{
		return currentRect.Contains (Event.current.mousePosition);
	}

	public void OnGUI ()
	{
		if ((bool) skin) {
			GUI.skin = skin;
		}
		CameraControl activeCameraControl = Dispatcher.cameras.GetActiveCameraControl ();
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
		Rect rect = new Rect (currentRect.x - horzOffset, currentRect.y - vertOffset, currentRect.width + horzOffset * 2, currentRect.height + vertOffset * 2);
		bool receiveMouseEvents = !rect.Contains (Event.current.mousePosition);
		if (!receiveMouseEvents) {
			CameraControl.lastWindowID = ID;
		}
		if (!activeCameraControl.receiveMouseEvents && CameraControl.lastWindowID != ID && CameraControl.lastWindowID != -99999) {
			receiveMouseEvents = false;
		}
		activeCameraControl.receiveMouseEvents = receiveMouseEvents;
	}

	private void WindowFunc (int windowID)
	{
		// Close button
		if (closeButtonVisible) {
			if ((bool)closeButtonTexture) {
				Rect screenRect = new Rect (width - 17, 6, closeButtonTexture.width, closeButtonTexture.height);
				GUI.DrawTexture (screenRect, closeButtonTexture);
				if (Event.current.type == EventType.MouseDown && screenRect.Contains (Event.current.mousePosition)) {
					SetWindowVisible (false);
					Event.current.Use ();
				}
			} else {
				closeButtonVisible = false;
			}
		}

		// Content area starts below the title bar: 3 pixels in from the sides and 23 from the top.
		float num = width - 6;
		float num2 = height - 23;
		GUI.BeginGroup (new Rect (3f, 23f, num, num2));
		Color color = GUI.color;
		// Only alpha changes, so every blip and the background share mapOpacity.
		color.a = mapOpacity;
		GUI.color = color;
		if ((bool) radarBackground) {
			GUI.DrawTexture (new Rect (0f, 0f, mapWidth, mapHeight), radarBackground);
		}
		if ((bool) player && (bool) blipChasingPlayer) {
			drawBlipPlayer (player, blipChasingPlayer);
		}
		// Enemies are drawn only when a blip texture is set; entries are not checked for null.
		if ((Extensions.get_length (enemies) > 0) && (bool) blipChasingEnemy) {
			for (int i = 0; i < Extensions.get_length (enemies); i++) {
				drawBlipEnemy (enemies [i], blipChasingEnemy);
			}
		}
		GUI.EndGroup ();

		// Draggable window
		if (draggable) {
			GUI.DragWindow (new Rect (0, 0, width, 20));
		}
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

		if (Event.current.type != EventType.Layout && Event.current.type != EventType.Repaint) {
			Event.current.Use ();
		}
	}

	/// <summary>
	/// Places a blip in map space relative to centerObject, turned with its yaw so its heading
	/// points up.
	/// </summary>
	public virtual void drawBlipPlayer (GameObject go, Texture aTexture)
	{
		Vector3 position = centerObject.position;
		Vector3 position2 = go.transform.position;
		float num = Vector3.Distance (position, position2);
		float num2 = position.x - position2.x;
		float num3 = position.z - position2.z;
		// Bearing in degrees from the x and z offsets, shifted by 270 and by the center's yaw.
		float f = Mathf.Atan2 (num2, num3) * (180f / Mathf.PI) - 270 - centerObject.eulerAngles.y;
		float num4 = num * Mathf.Cos (f * 0.0174532924f);
		float num5 = num * Mathf.Sin (f * 0.0174532924f);
		// mapScale converts world units to pixels, e.g. 10 units at 0.3 is 3 pixels from center.
		num4 *= mapScale;
		num5 *= mapScale;
		// Only objects within half the map width, in world units, are drawn, e.g. 150 / 2 / 0.3 =
		// 250 units.
		if (num <= mapWidth * 0.5f / mapScale) {
			// The GUI matrix is saved and restored so the rotation touches only this blip.
			Matrix4x4 matrix = GUI.matrix;
			float angle = go.transform.rotation.eulerAngles.y;
			Vector2 pivot = new Vector2 (mapCenter.x + num4, mapCenter.y + num5);
			GUIUtility.RotateAroundPivot (angle, pivot);
			// Blips are 15 pixels square and centered on their point.
			GUI.DrawTexture (new Rect (mapCenter.x + num4 - 7.5f, mapCenter.y + num5 - 7.5f, 15, 15), aTexture);
			GUI.matrix = matrix;
		}
	}

	/// <summary>
	/// Same placement as drawBlipPlayer but drawn without rotation.
	/// </summary>
	public virtual void drawBlipEnemy (GameObject go, Texture aTexture)
	{
		Vector3 position = centerObject.position;
		Vector3 position2 = go.transform.position;
		float num = Vector3.Distance (position, position2);
		float num2 = position.x - position2.x;
		float num3 = position.z - position2.z;
		float f = Mathf.Atan2 (num2, num3) * (180f / Mathf.PI) - 270 - centerObject.eulerAngles.y;
		float num4 = num * Mathf.Cos (f * 0.0174532924f);
		float num5 = num * Mathf.Sin (f * 0.0174532924f);
		num4 *= mapScale;
		num5 *= mapScale;
		if (num <= mapWidth * 0.5f / mapScale) {
			GUI.DrawTexture (new Rect (mapCenter.x + num4 - 7.5f, mapCenter.y + num5 - 7.5f, 15, 15), aTexture);
		}
	}
}
