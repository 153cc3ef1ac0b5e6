// Stand-in for the engine's input and immediate-mode GUI (UnityEngine). The host holds keys,
// buttons, axes and the mouse; each frame's GUI events are built from them, and the texts and
// textures that the GUI draws are kept as the frame's screen.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Members here are numbered from 0 in the order listed, so their integer values differ from
	/// Unity's KeyCode, where Backspace is 8 and A is 97, and most of Unity's keys are absent.
	/// </summary>
	public enum KeyCode
	{
		None, Backspace, Tab, Return, Escape, Space,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		UpArrow, DownArrow, RightArrow, LeftArrow, PageUp, PageDown,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift, LeftShift, RightControl, LeftControl
	}

	/// <summary>Input as the host holds it; "down" is the first frame that a key or button is held.</summary>
	public static class Input
	{
		static HashSet<KeyCode> keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();
		static HashSet<string> buttons = new HashSet<string>();
		internal static HashSet<string> lastButtons = new HashSet<string>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static Vector3 lastMousePosition;

		public static Vector3 mousePosition { get; set; }
		public static string inputString { get; set; } = string.Empty;

		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !lastKeys.Contains(key); }
		public static bool GetButton(string name) { return buttons.Contains(name) || GetAxis(name) != 0; }
		public static bool GetButtonDown(string name) { return buttons.Contains(name) && !lastButtons.Contains(name); }
		public static float GetAxis(string name) { return axes.TryGetValue(name, out var v) ? v : 0; }

		public static void SetKey(KeyCode key, bool held) { if (held) keys.Add(key); else keys.Remove(key); }
		public static void SetButton(string name, bool held) { if (held) buttons.Add(name); else buttons.Remove(name); }
		public static void SetAxis(string name, float value) { axes[name] = value; }

		internal static void EndFrame()
		{
			lastKeys = new HashSet<KeyCode>(keys);
			lastButtons = new HashSet<string>(buttons);
			lastMousePosition = mousePosition;
			inputString = string.Empty;
		}

		internal static void Reset()
		{
			keys.Clear();
			lastKeys.Clear();
			buttons.Clear();
			lastButtons.Clear();
			axes.Clear();
			mousePosition = lastMousePosition = Vector3.zero;
			inputString = string.Empty;
		}
	}

	public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout, Used = 12 }

	public sealed class Event
	{
		public static Event current { get; internal set; } = new Event();
		public EventType type = EventType.Layout;
		internal Vector2 screenMouse;
		public Vector2 delta;

		/// <summary>GUI pixels, y down, relative to the current window and group.</summary>
		public Vector2 mousePosition { get { return screenMouse - GUI.offset; } }

		public void Use() { type = EventType.Used; }
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public sealed class GUIStyle
	{
		public string name;
		public TextAnchor alignment;
		public static implicit operator GUIStyle(string name) { return GUI.skin.GetStyle(name); }
	}

	public sealed class GUISkin : Object
	{
		readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

		public GUIStyle GetStyle(string name)
		{
			// A name the skin lacks gets a new style that is stored and returned; Unity adds
			// nothing to the skin and instead logs a warning and returns its error style.
			if (!styles.TryGetValue(name, out var style))
				styles[name] = style = new GUIStyle { name = name };
			return style;
		}
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivot)
		{
			Vector3 p = pivot + GUI.offset;
			GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0, 0, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		static readonly GUISkin defaultSkin = new GUISkin();
		public static GUISkin skin { get; set; } = defaultSkin;
		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static bool changed;

		internal static Vector2 offset;
		static readonly Stack<Vector2> groups = new Stack<Vector2>();
		static List<Engine.ScreenItem> drawn = new List<Engine.ScreenItem>();
		static Rect windowRect;
		static int windowId, draggedWindow = int.MinValue;
		static readonly List<Action> windows = new List<Action>();
		static readonly Dictionary<int, Rect> moved = new Dictionary<int, Rect>();
		static string nextControlName, focusedControl;

		internal static void Reset()
		{
			draggedWindow = int.MinValue;
			windows.Clear();
			moved.Clear();
			focusedControl = null;
			Event.current = new Event();
		}

		/// <summary>Runs OnGUI of each behaviour once per event of this frame: Layout, the mouse or key event if any, Repaint.</summary>
		internal static List<Engine.ScreenItem> RunEvents(IEnumerable<MonoBehaviour> behaviours)
		{
			drawn = new List<Engine.ScreenItem>();
			var all = behaviours.ToList();
			Vector2 mouse = ToGui(Input.mousePosition), last = ToGui(Input.lastMousePosition);
			bool held = Input.GetButton("Fire1"), wasHeld = Input.lastButtons.Contains("Fire1");
			var types = new List<EventType> { EventType.Layout };
			if (held && !wasHeld)
				types.Add(EventType.MouseDown);
			else if (held && mouse != last)
				types.Add(EventType.MouseDrag);
			else if (!held && wasHeld)
				types.Add(EventType.MouseUp);
			if (Input.inputString.Length > 0)
				types.Add(EventType.KeyDown);
			types.Add(EventType.Repaint);
			foreach (var type in types)
			{
				Event.current = new Event { type = type, screenMouse = mouse, delta = mouse - last };
				foreach (var mb in all)
					if (!mb.destroyed && mb.enabled && mb.gameObject.isActive)
					{
						skin = defaultSkin;
						color = Color.white;
						matrix = Matrix4x4.identity;
						changed = false;
						offset = new Vector2(0, 0);
						groups.Clear();
						nextControlName = null;
						Engine.Call(mb, "OnGUI");
						var pending = windows.ToArray();
						windows.Clear();
						foreach (var w in pending)
							w();
					}
			}
			if (!held)
				draggedWindow = int.MinValue;
			return drawn;
		}

		static Vector2 ToGui(Vector3 p) { return new Vector2(p.x, Screen.height - p.y); }

		static void Draw(string text, Texture texture, Rect r)
		{
			if (Event.current.type == EventType.Repaint)
				drawn.Add(new Engine.ScreenItem { text = text, texture = texture, rect = new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height), color = color, matrix = matrix });
		}

		/// <summary>
		/// This reports a press on MouseDown inside the rect, whereas Unity's GUI.Button returns
		/// true when the mouse is released over a button that was pressed.
		/// </summary>
		static bool Pressed(Rect r)
		{
			if (Event.current.type != EventType.MouseDown || !r.Contains(Event.current.mousePosition))
				return false;
			Event.current.Use();
			return true;
		}

		public static void Label(Rect position, string text) { Draw(text, null, position); }
		/// <summary>
		/// The style argument is ignored here, unlike Unity, which lays out and draws the text with
		/// it.
		/// </summary>
		public static void Label(Rect position, string text, GUIStyle style) { Draw(text, null, position); }
		public static void DrawTexture(Rect position, Texture image) { Draw(null, image, position); }

		public static bool Button(Rect position, string text)
		{
			Draw(text, null, position);
			return Pressed(position);
		}

		/// <summary>
		/// The style argument is ignored here, unlike Unity, which draws the button with it.
		/// </summary>
		public static bool Button(Rect position, Texture image, GUIStyle style)
		{
			Draw(null, image, position);
			return Pressed(position);
		}

		public static void SetNextControlName(string name) { nextControlName = name; }
		public static void FocusControl(string name) { focusedControl = name; }

		/// <summary>A click gives it focus; while focused it takes the frame's typed text.</summary>
		public static string TextField(Rect position, string text)
		{
			string name = nextControlName ?? "#" + position;
			nextControlName = null;
			var e = Event.current;
			if (e.type == EventType.MouseDown && position.Contains(e.mousePosition))
			{
				focusedControl = name;
				e.Use();
			}
			else if (e.type == EventType.KeyDown && focusedControl == name)
			{
				// Typed text is appended as it stands, so a backspace character in inputString is
				// added to the text rather than deleting one, as Unity's text field would.
				text += Input.inputString;
				changed = true;
				e.Use();
			}
			Draw(text, null, position);
			return text;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			var e = Event.current;
			if ((e.type == EventType.MouseDown || e.type == EventType.MouseDrag) && position.Contains(e.mousePosition))
			{
				value = leftValue + (e.mousePosition.x - position.x) / position.width * (rightValue - leftValue);
				changed = true;
				e.Use();
			}
			return Mathf.Clamp(value, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
		}

		public static void BeginGroup(Rect position)
		{
			groups.Push(offset);
			offset += new Vector2(position.x, position.y);
		}

		public static void EndGroup() { offset = groups.Pop(); }

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return Window(id, clientRect, func, text, null); }

		/// <summary>
		/// As in the engine, func runs after the caller's OnGUI returns, and the rect returned is the
		/// one DragWindow moved it to in the previous event.
		/// </summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
		{
			if (moved.TryGetValue(id, out var dragged) && moved.Remove(id))
				clientRect = dragged;
			var rect = clientRect;
			windows.Add(() => {
				// A mouse event reaches only the window under the pointer, or the one being dragged.
				var e = Event.current;
				if ((e.type == EventType.MouseDown || e.type == EventType.MouseDrag || e.type == EventType.MouseUp) && !rect.Contains(e.screenMouse) && draggedWindow != id)
					return;
				offset = new Vector2(0, 0);
				groups.Clear();
				if (!string.IsNullOrEmpty(text))
					Draw(text, null, new Rect(rect.x, rect.y, rect.width, 20));
				windowRect = rect;
				windowId = id;
				BeginGroup(rect);
				func(id);
				EndGroup();
				if (!windowRect.Equals(rect))
					moved[id] = windowRect;
			});
			return clientRect;
		}

		public static void DragWindow() { DragWindow(new Rect(0, 0, 10000, 10000)); }

		public static void DragWindow(Rect position)
		{
			var e = Event.current;
			if (e.type == EventType.MouseDown && position.Contains(e.mousePosition))
			{
				draggedWindow = windowId;
				e.Use();
			}
			else if (e.type == EventType.MouseDrag && draggedWindow == windowId)
			{
				windowRect.x += e.delta.x;
				windowRect.y += e.delta.y;
				e.Use();
			}
		}
	}
}
