// Stand-in for the engine's object model, script lifecycle, frame loop, levels and resources
// (UnityEngine). It keeps the state that the scripts set and read and runs their lifecycle; it
// renders nothing. Engine is the host's handle on it: levels, frame stepping and what came out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type[] types;
		public RequireComponent(params Type[] types) { this.types = types; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute {}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, OSXDashboardPlayer, WindowsWebPlayer, WindowsEditor }

	public class Object
	{
		internal bool destroyed;
		string _name = string.Empty;

		public virtual string name { get { return _name; } set { _name = value; } }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b))
				return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object o) { return o is Object other ? this == other : o == null && destroyed; }

		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>
		/// Only GameObjects can be cloned here, because any other Object fails the cast and throws,
		/// whereas Unity also clones components and assets.
		/// </summary>
		public static Object Instantiate(Object original)
		{
			return Engine.Clone((GameObject)original);
		}

		/// <summary>
		/// Destruction takes effect at once here, while Unity waits until after the current Update
		/// loop to destroy the object.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj is GameObject go)
				Engine.DestroyObject(go);
			else if (obj is Component c)
				Engine.DestroyComponent(c);
			else if ((object)obj != null)
				obj.destroyed = true;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var go in Engine.objects)
			{
				if (!go.isActive || go.destroyed)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (var c in go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed)
						found.Add(c);
			}
			return found.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool isActive = true, isTemplate;
		public int layer;
		public Transform transform { get; private set; }

		public GameObject(string name) : this(name, false) {}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (var t in components)
				AddComponent(t);
		}

		internal GameObject(string name, bool template)
		{
			this.name = name;
			isTemplate = template;
			transform = (Transform)AddInternal(typeof(Transform));
			if (!template)
				Engine.objects.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public Camera camera { get { return (Camera)GetComponent(typeof(Camera)); } }
		public Renderer renderer { get { return (Renderer)GetComponent(typeof(Renderer)); } }
		public GUITexture guiTexture { get { return (GUITexture)GetComponent(typeof(GUITexture)); } }

		public bool active
		{
			get { return isActive; }
			set
			{
				if (isActive == value)
					return;
				isActive = value;
				if (isTemplate || destroyed || Engine.deferring)
					return;
				foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
				{
					if (value && !mb.awoken)
						Engine.Wake(mb);
					else if (mb.awoken && mb.enabled)
						Engine.Call(mb, value ? "OnEnable" : "OnDisable");
				}
			}
		}

		internal Component AddInternal(Type type)
		{
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			Engine.InitSerialized(c, 0);
			components.Add(c);
			return c;
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in r.types)
					if (!GetComponent(t))
						AddComponent(t);
			var c = AddInternal(type);
			if (c is MonoBehaviour mb && isActive && !isTemplate && !Engine.deferring)
				Engine.Wake(mb);
			return c;
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
		}

		public Component GetComponent(string type)
		{
			return components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
		}

		public Component[] GetComponents(Type type)
		{
			return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			var found = new List<Component>();
			Collect(transform, type, found);
			return found.ToArray();
		}

		static void Collect(Transform t, Type type, List<Component> found)
		{
			if (!t.gameObject.isActive)
				return;
			found.AddRange(t.gameObject.GetComponents(type));
			foreach (var child in t.children)
				Collect(child, type, found);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
			{
				var m = Engine.FindMethod(mb.GetType(), methodName, -1);
				if (m == null || mb.destroyed)
					continue;
				received = true;
				Engine.Invoke(mb, m, m.GetParameters().Length == 0 ? null : new object[] { value });
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		/// <summary>
		/// Compares the whole name only, whereas Unity also accepts a hierarchy path with '/'
		/// between the names.
		/// </summary>
		public static GameObject Find(string name)
		{
			return Engine.objects.FirstOrDefault(go => go.isActive && !go.destroyed && go.name == name);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public Camera camera { get { return (Camera)GetComponent(typeof(Camera)); } }
		public Renderer renderer { get { return (Renderer)GetComponent(typeof(Renderer)); } }
		public Rigidbody rigidbody { get { return (Rigidbody)GetComponent(typeof(Rigidbody)); } }
		public GUITexture guiTexture { get { return (GUITexture)GetComponent(typeof(GUITexture)); } }
		public ParticleEmitter particleEmitter { get { return (ParticleEmitter)GetComponent(typeof(ParticleEmitter)); } }
		public Animation animation { get { return (Animation)GetComponent(typeof(Animation)); } }

		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public Component[] GetComponents(Type type) { return gameObject.GetComponents(type); }
		public Component[] GetComponentsInChildren(Type type) { return gameObject.GetComponentsInChildren(type); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
	}

	public class Behaviour : Component
	{
		bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
					return;
				_enabled = value;
				if (this is MonoBehaviour mb && mb.awoken && gameObject.isActive && !destroyed)
					Engine.Call(mb, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class YieldInstruction {}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal int resumeFrame;
		internal double waitUntil;
		internal Coroutine waitFor;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine { owner = this, routine = routine };
			Engine.coroutines.Add(c);
			Engine.Advance(c);
			return c;
		}

		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }

		public void Invoke(string methodName, float time) { Engine.invokes.Add(new Engine.Pending { owner = this, method = methodName, time = Engine.time + time }); }

		public void CancelInvoke() { Engine.invokes.RemoveAll(p => p.owner == (object)this); }

		public bool IsInvoking(string methodName) { return Engine.invokes.Any(p => p.owner == (object)this && p.method == methodName); }
	}

	public sealed class Transform : Component
	{
		internal Vector3 localPos;
		internal Quaternion localRot = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		Transform _parent;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }

		Vector3 lossyScale { get { var s = _parent ? _parent.lossyScale : Vector3.one; return Vector3.Scale(s, localScale); } }

		public Vector3 position
		{
			get { return _parent ? _parent.TransformPoint(localPos) : localPos; }
			set { localPos = _parent ? _parent.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return _parent ? _parent.rotation * localRot : localRot; }
			set { localRot = _parent ? Quaternion.Inverse(_parent.rotation) * value : value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Transform parent
		{
			get { return _parent; }
			set
			{
				var p = position;
				var r = rotation;
				if (_parent)
					_parent.children.Remove(this);
				_parent = value;
				if (value)
					value.children.Add(this);
				position = p;
				rotation = r;
			}
		}

		internal void SetParentLocal(Transform p)
		{
			_parent = p;
			p.children.Add(this);
		}

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var s = lossyScale;
			var v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
		}

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 TransformDirection(float x, float y, float z) { return rotation * new Vector3(x, y, z); }
		public void Translate(Vector3 translation) { position += TransformDirection(translation); }
		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			var dir = worldPosition - position;
			if (dir.sqrMagnitude > 0)
				rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Engine.Print("Log: " + message, Engine.logs); }
		public static void LogError(object message) { Engine.Print("Error: " + message, Engine.errors); }
	}

	public static class Time
	{
		/// <summary>
		/// Every frame lasts exactly frameTime here, a value the host sets, where Unity measures
		/// the real time between frames.
		/// </summary>
		public static float deltaTime { get { return Engine.frameTime; } }
		public static float time { get { return (float)Engine.time; } }
		// Start runs "before" the frame's updates, so a first Update never measures a zero interval.
		public static float realtimeSinceStartup { get { return (float)(Engine.time - (Engine.inStart ? Engine.frameTime / 2 : 0)); } }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1024;
		public static int height { get; private set; } = 768;
		/// <summary>
		/// The fullscreen flag is ignored and only the size is stored, unlike Unity, which also
		/// switches the display mode.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
	}

	public static class Application
	{
		/// <summary>
		/// Settable here and starting as WindowsPlayer, while in Unity it is read-only and reports
		/// the platform that is actually running.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
		public static string dataPath { get; set; } = ".";
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; } = string.Empty;

		public static void LoadLevel(int index)
		{
			if (index < 0 || index >= Engine.levels.Count)
				Debug.LogError("Level " + index + " couldn't be loaded");
			else
				Engine.pendingLevel = index;
		}

		public static void LoadLevel(string name) { LoadLevel(Engine.levels.FindIndex(l => l.Key == name)); }

		/// <summary>
		/// The script is only printed and recorded for the host here, while Unity hands it to the
		/// web page that hosts the player, which runs it.
		/// </summary>
		public static void ExternalEval(string script) { Engine.Print("ExternalEval: " + script, Engine.externalEvals, script); }

		/// <summary>
		/// Writes a PNG of the screen's size whose pixel data is left empty, since nothing is
		/// rendered, while Unity saves the rendered frame.
		/// </summary>
		public static void CaptureScreenshot(string filename) { Engine.WriteBlankPng(filename, Screen.width, Screen.height); }
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public static class Resources
	{
		/// <summary>
		/// Reads files from a Resources folder beside the program, trying .prefab, then .png, then
		/// .xml and .txt, while Unity loads assets that were built into the player.
		/// </summary>
		public static Object Load(string path)
		{
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (File.Exists(file + ".prefab"))
				return Engine.LoadPrefab(Path.GetFileName(path), File.ReadAllLines(file + ".prefab"));
			if (File.Exists(file + ".png"))
				return Engine.LoadPng(File.ReadAllBytes(file + ".png"), new Texture2D(0, 0) { name = Path.GetFileName(path) });
			foreach (var ext in new[] { ".xml", ".txt" })
				if (File.Exists(file + ext))
					return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file + ext) };
			return null;
		}
	}

	public sealed class WWW
	{
		public string url, error;
		public byte[] bytes;

		public WWW(string url)
		{
			this.url = url;
			var path = url.StartsWith("file://") ? url.Substring(7) : url;
			if (File.Exists(path))
				bytes = File.ReadAllBytes(path);
			else
				error = "Couldn't open file " + path;
		}

		public string text { get { return bytes == null ? string.Empty : new StreamReader(new MemoryStream(bytes), true).ReadToEnd(); } }
		/// <summary>
		/// Only the texture's size changes here: the width and height come from the PNG header and
		/// no pixels are decoded, unlike Unity.
		/// </summary>
		public void LoadImageIntoTexture(Texture2D tex) { if (bytes != null) Engine.LoadPng(bytes, tex); }
	}

	/// <summary>
	/// The host's handle on the stand-in: it registers levels, steps frames and reads what came out
	/// (page calls, log lines, errors and the texts drawn on the last frame's screen).
	/// </summary>
	public static class Engine
	{
		internal struct Pending { public MonoBehaviour owner; public string method; public double time; }

		public struct ScreenItem
		{
			public string text;
			public Texture texture;
			public Rect rect;
			public Color color;
			public Matrix4x4 matrix;
		}

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Pending> invokes = new List<Pending>();
		internal static List<KeyValuePair<string, Action>> levels = new List<KeyValuePair<string, Action>>();
		internal static bool deferring = true, inStart;
		internal static int pendingLevel = -1;
		internal static double time;
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		public static float frameTime = 1f / 60;
		public static int frameCount { get; private set; }
		public static bool quiet;
		public static List<string> externalEvals = new List<string>();
		public static List<string> logs = new List<string>();
		public static List<string> errors = new List<string>();
		public static List<ScreenItem> screen = new List<ScreenItem>();

		/// <summary>Empties the scene and puts every engine setting back as a fresh player has it.</summary>
		public static void Reset()
		{
			foreach (var go in objects.ToArray())
				go.destroyed = true;
			objects.Clear();
			coroutines.Clear();
			invokes.Clear();
			levels.Clear();
			externalEvals.Clear();
			logs.Clear();
			errors.Clear();
			screen = new List<ScreenItem>();
			deferring = true;
			pendingLevel = -1;
			time = 0;
			frameCount = 0;
			frameTime = 1f / 60;
			Screen.SetResolution(1024, 768, false);
			Application.platform = RuntimePlatform.WindowsPlayer;
			Application.dataPath = ".";
			Application.loadedLevel = 0;
			Application.loadedLevelName = string.Empty;
			Input.Reset();
			GUI.Reset();
			RenderSettings.fog = false;
			RenderSettings.fogColor = new Color(0.5f, 0.5f, 0.5f);
			RenderSettings.fogDensity = 0.01f;
			RenderSettings.skybox = null;
			QualitySettings.currentLevel = QualityLevel.Fantastic;
			QualitySettings.shadowDistance = 150;
			SystemInfo.supportsRenderTextures = true;
			SystemInfo.supportsImageEffects = true;
			SystemInfo.graphicsShaderLevel = 30;
			AudioListener.volume = 1;
			RenderTexture.active = null;
			Random.seed = 0;
		}

		public static void RegisterLevel(string name, Action build) { levels.Add(new KeyValuePair<string, Action>(name, build)); }

		/// <summary>Builds a level as the scene the player starts with: it awakes on the first frame.</summary>
		public static void BuildFirstLevel(int index)
		{
			deferring = true;
			levels[index].Value();
			Application.loadedLevel = index;
			Application.loadedLevelName = levels[index].Key;
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
				Frame();
		}

		/// <summary>
		/// No FixedUpdate is ever called and no physics step runs in this frame, unlike Unity's
		/// player loop.
		/// </summary>
		public static void Frame()
		{
			if (deferring)
				AwakeScene();
			frameCount++;
			time += frameTime;
			inStart = true;
			foreach (var mb in Behaviours())
				if (!mb.started && Runs(mb))
				{
					mb.started = true;
					Call(mb, "Start");
				}
			inStart = false;
			foreach (var mb in Behaviours())
				if (mb.started && Runs(mb))
					Call(mb, "Update");
			foreach (var c in coroutines.ToArray())
				Resume(c);
			foreach (var p in invokes.ToArray())
				if (p.time <= time + 1e-6 && invokes.Remove(p) && !p.owner.destroyed)
					Invoke(p.owner, FindMethod(p.owner.GetType(), p.method, 0), null);
			foreach (Animation c in Object.FindObjectsOfType(typeof(Animation)))
				c.Advance(frameTime);
			foreach (AudioSource a in Object.FindObjectsOfType(typeof(AudioSource)))
				if (a.isPlaying)
					a.time += frameTime;
			foreach (var mb in Behaviours())
				if (mb.started && Runs(mb))
					Call(mb, "LateUpdate");
			screen = GUI.RunEvents(Behaviours().Where(mb => mb.started && FindMethod(mb.GetType(), "OnGUI", 0) != null));
			foreach (GUIText t in Object.FindObjectsOfType(typeof(GUIText)))
				if (t.enabled && !string.IsNullOrEmpty(t.text) && t.material.color.a > 0)
				{
					var r = t.GetScreenRect();
					screen.Add(new ScreenItem { text = t.text, rect = new Rect(r.x, Screen.height - r.y - r.height, r.width, r.height), color = t.material.color });
				}
			Input.EndFrame();
			if (pendingLevel >= 0)
				LoadPendingLevel();
		}

		static bool Runs(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.isActive; }

		static List<MonoBehaviour> Behaviours()
		{
			return objects.ToArray().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
		}

		static void AwakeScene()
		{
			deferring = false;
			foreach (var go in objects.ToArray())
				if (go.isActive && !go.destroyed)
					foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
						if (!mb.awoken && !mb.destroyed)
							Wake(mb);
		}

		static void LoadPendingLevel()
		{
			int index = pendingLevel;
			pendingLevel = -1;
			var old = objects.ToArray();
			foreach (var go in old)
				foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
					if (mb.awoken && Runs(mb))
						Call(mb, "OnDisable");
			foreach (var go in old)
				Remove(go);
			deferring = true;
			levels[index].Value();
			Application.loadedLevel = index;
			Application.loadedLevelName = levels[index].Key;
			AwakeScene();
			foreach (var mb in Behaviours())
				if (mb.awoken && FindMethod(mb.GetType(), "OnLevelWasLoaded", 1) != null)
					Invoke(mb, FindMethod(mb.GetType(), "OnLevelWasLoaded", 1), new object[] { index });
		}

		internal static void Wake(MonoBehaviour mb)
		{
			mb.awoken = true;
			Call(mb, "Awake");
			if (mb.enabled && mb.gameObject.isActive && !mb.destroyed)
				Call(mb, "OnEnable");
		}

		internal static void DestroyObject(GameObject go)
		{
			if (go.destroyed)
				return;
			foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
				if (mb.awoken && Runs(mb))
					Call(mb, "OnDisable");
			foreach (var child in go.transform.children.ToArray())
				DestroyObject(child.gameObject);
			if (go.transform.parent)
				go.transform.parent.children.Remove(go.transform);
			Remove(go);
		}

		static void Remove(GameObject go)
		{
			go.destroyed = true;
			foreach (var c in go.components)
				c.destroyed = true;
			objects.Remove(go);
			coroutines.RemoveAll(c => c.owner.gameObject == (object)go);
			invokes.RemoveAll(p => p.owner.gameObject == (object)go);
		}

		internal static void DestroyComponent(Component c)
		{
			if (c.destroyed)
				return;
			if (c is MonoBehaviour mb && mb.awoken && Runs(mb))
				Call(mb, "OnDisable");
			c.destroyed = true;
			c.gameObject.components.Remove(c);
			coroutines.RemoveAll(k => k.owner == (object)c);
			invokes.RemoveAll(p => p.owner == (object)c);
		}

		internal static MethodInfo FindMethod(Type type, string name, int parameters)
		{
			string key = type.FullName + "." + name + "/" + parameters;
			if (methods.TryGetValue(key, out var found))
				return found;
			for (var t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && (parameters < 0 ? m.GetParameters().Length <= 1 : m.GetParameters().Length == parameters));
			return methods[key] = found;
		}

		internal static void Call(MonoBehaviour mb, string name)
		{
			var m = FindMethod(mb.GetType(), name, 0);
			if (m != null)
				Invoke(mb, m, null);
		}

		internal static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			if (m == null)
				return;
			try
			{
				if (m.Invoke(mb, args) is IEnumerator routine)
					mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
		}

		internal static void Advance(Coroutine c)
		{
			try
			{
				if (!c.routine.MoveNext())
				{
					c.done = true;
					return;
				}
			}
			catch (Exception e)
			{
				c.done = true;
				Debug.LogError(e);
				return;
			}
			var yielded = c.routine.Current;
			c.resumeFrame = frameCount + 1;
			c.waitUntil = yielded is WaitForSeconds w ? time + w.seconds : 0;
			c.waitFor = yielded is IEnumerator inner ? c.owner.StartCoroutine(inner) : yielded as Coroutine;
		}

		static void Resume(Coroutine c)
		{
			// A coroutine whose object is inactive only pauses here and resumes once the object is
			// active again, whereas Unity stops the coroutines of a deactivated object.
			if (c.done || c.owner.destroyed)
				coroutines.Remove(c);
			else if (c.owner.gameObject.isActive && frameCount >= c.resumeFrame && time + 1e-6 >= c.waitUntil && (c.waitFor == null || c.waitFor.done))
				Advance(c);
		}

		internal static void Print(string line, List<string> list, string kept = null)
		{
			list.Add(kept ?? line.Substring(line.IndexOf(' ') + 1));
			if (!quiet)
				Console.WriteLine(line);
		}

		/// <summary>
		/// Unity's serializer never leaves a script's public serializable fields null: arrays start
		/// empty, strings empty and serializable classes are created with their defaults.
		/// </summary>
		internal static void InitSerialized(object target, int depth)
		{
			if (depth > 5 || target.GetType().Assembly == typeof(Engine).Assembly)
				return;
			foreach (var f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (f.GetValue(target) != null || f.IsInitOnly)
					continue;
				var t = f.FieldType;
				object value = null;
				if (t.IsArray)
					value = System.Array.CreateInstance(t.GetElementType(), 0);
				else if (t == typeof(string))
					value = string.Empty;
				else if (t.IsClass && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
					InitSerialized(value = Activator.CreateInstance(t), depth + 1);
				if (value != null)
					f.SetValue(target, value);
			}
		}

		internal static GameObject Clone(GameObject original)
		{
			bool wasDeferring = deferring;
			deferring = true;
			var copy = CloneTree(original, null);
			copy.name = original.name + "(Clone)";
			deferring = wasDeferring;
			if (!deferring)
				foreach (var go in new[] { copy }.Concat(copy.GetComponentsInChildren(typeof(Transform)).Select(t => t.gameObject)).Distinct())
					foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
						if (!mb.awoken && go.isActive)
							Wake(mb);
			return copy;
		}

		static GameObject CloneTree(GameObject original, Transform parent)
		{
			var copy = new GameObject(original.name) { layer = original.layer, isActive = original.isActive };
			copy.transform.localPos = original.transform.localPos;
			copy.transform.localRot = original.transform.localRot;
			copy.transform.localScale = original.transform.localScale;
			if (parent)
				copy.transform.SetParentLocal(parent);
			foreach (var c in original.components.Where(c => !(c is Transform)))
			{
				var added = copy.AddInternal(c.GetType());
				// Every instance field, private ones included, is copied as it is, so arrays and
				// other reference values are shared with the original. Unity copies only
				// serialized fields, duplicates their data and points references within the cloned
				// hierarchy at the clone.
				for (var t = c.GetType(); t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(added, f.GetValue(c));
			}
			foreach (var child in original.transform.children)
				CloneTree(child.gameObject, copy.transform);
			return copy;
		}

		/// <summary>
		/// A prefab file: one component type a line, optionally followed by "field=value" pairs
		/// separated by ';'. Object-typed values are loaded from Resources.
		/// </summary>
		internal static GameObject LoadPrefab(string name, string[] lines)
		{
			var go = new GameObject(name, true);
			foreach (var line in lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
			{
				int space = line.IndexOf(' ');
				string typeName = space < 0 ? line : line.Substring(0, space);
				var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetTypes().FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t))).First(t => t != null);
				var c = go.AddInternal(type);
				if (space < 0)
					continue;
				foreach (var pair in line.Substring(space + 1).Split(';'))
				{
					var f = type.GetField(pair.Split('=')[0].Trim(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					string text = pair.Substring(pair.IndexOf('=') + 1).Trim();
					f.SetValue(c, typeof(Object).IsAssignableFrom(f.FieldType) ? Resources.Load(text) : f.FieldType.IsEnum ? Enum.Parse(f.FieldType, text) : Convert.ChangeType(text, f.FieldType, CultureInfo.InvariantCulture));
				}
			}
			return go;
		}

		internal static Texture2D LoadPng(byte[] png, Texture2D texture)
		{
			if (png.Length >= 24 && png[1] == 'P' && png[2] == 'N' && png[3] == 'G')
				texture.Resize((png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19], (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
			return texture;
		}

		internal static void WriteBlankPng(string path, int width, int height)
		{
			var data = new MemoryStream();
			using (var z = new ZLibStream(data, CompressionLevel.Optimal, true))
				z.Write(new byte[(width * 3 + 1) * height]);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var header = new byte[13];
			Put(header, 0, width);
			Put(header, 4, height);
			header[8] = 8;
			header[9] = 2;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", data.ToArray());
			Chunk(png, "IEND", new byte[0]);
			File.WriteAllBytes(path, png.ToArray());
		}

		static void Put(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			var b = new byte[data.Length + 12];
			Put(b, 0, data.Length);
			Encoding.ASCII.GetBytes(type).CopyTo(b, 4);
			data.CopyTo(b, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < data.Length + 8; i++)
			{
				crc ^= b[i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			Put(b, data.Length + 8, (int)~crc);
			s.Write(b);
		}
	}
}
