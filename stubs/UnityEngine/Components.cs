// Stand-in for the engine's built-in components, assets and settings (UnityEngine): cameras,
// renderers, materials, textures, lights, the character controller, animation, audio, particles,
// GUI elements and the render, quality and system settings. They hold state and do the math the
// scripts read back; nothing is drawn, simulated or heard.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2 }
	public enum LightShadows { None, Hard, Soft }
	public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
	public enum QualityLevel { Fastest, Fast, Simple, Good, Beautiful, Fantastic }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, ARGB32 = 5 }
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum TextAlignment { Left, Center, Right }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	[Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public sealed class Camera : Behaviour
	{
		public float fieldOfView = 60;
		public int cullingMask = -1;
		public float depth;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0.02f);
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
		public RenderTexture targetTexture;

		/// <summary>
		/// UsePlayerSettings always resolves to Forward here, whereas Unity reports the path that
		/// the player settings and the graphics hardware actually allow.
		/// </summary>
		public RenderingPath actualRenderingPath { get { return renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath; } }

		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView;
			cullingMask = other.cullingMask;
			depth = other.depth;
			clearFlags = other.clearFlags;
			backgroundColor = other.backgroundColor;
			renderingPath = other.renderingPath;
			targetTexture = other.targetTexture;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}

		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }

		/// <summary>Perspective projection over the whole screen; z is the distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
			float w = h * Screen.width / Screen.height;
			return new Vector3(0.5f + local.x / w * 0.5f, 0.5f + local.y / h * 0.5f, local.z);
		}
	}

	public class Renderer : Behaviour
	{
		Material _material;
		public bool castShadows = true, receiveShadows = true;
		/// <summary>
		/// Reading material returns the stored instance itself, while Unity gives each renderer its
		/// own copy of the shared material on the first read.
		/// </summary>
		public Material material { get { return _material ?? (_material = new Material(Shader.Find("Diffuse"))); } set { _material = value; } }
		/// <summary>
		/// Only one material is kept here: the getter always returns a one-element array and the
		/// setter drops every element after the first, where Unity keeps them all.
		/// </summary>
		public Material[] materials { get { return new[] { material }; } set { material = value[0]; } }
	}

	public class MeshRenderer : Renderer {}

	public sealed class LineRenderer : Renderer
	{
		public bool useWorldSpace = true;
		public float startWidth, endWidth;
		public Color startColor = Color.white, endColor = Color.white;
		Vector3[] positions = new Vector3[2];

		public void SetVertexCount(int count) { System.Array.Resize(ref positions, count); }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
		public Vector3 GetPosition(int index) { return positions[index]; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}

	public class Shader : Object
	{
		public string source;
		/// <summary>
		/// Returns a shader for any name, even one that exists nowhere, whereas Unity returns null
		/// when no shader of that name is found.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader ? shader.name : string.Empty;
			properties["_Color"] = Color.white;
		}

		/// <summary>A material made from shader source; its passes are counted from the source.</summary>
		public Material(string source) : this(new Shader { name = Regex.Match(source, "Shader \"([^\"]*)\"").Groups[1].Value, source = source }) {}

		public int passCount { get { return shader.source == null ? 1 : Regex.Matches(shader.source, @"\bPass\b").Count; } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public bool HasProperty(string name) { return properties.ContainsKey(name); }
		public void SetColor(string name, Color value) { properties[name] = value; }
		public Color GetColor(string name) { return properties.TryGetValue(name, out var v) && v is Color c ? c : new Color(0, 0, 0, 0); }
		public void SetFloat(string name, float value) { properties[name] = value; }
		public float GetFloat(string name) { return properties.TryGetValue(name, out var v) && v is float f ? f : 0; }
		public void SetTexture(string name, Texture value) { properties[name] = value; }
		public Texture GetTexture(string name) { return properties.TryGetValue(name, out var v) ? v as Texture : null; }
		public bool SetPass(int pass) { return pass < passCount; }

		public void CopyPropertiesFromMaterial(Material other)
		{
			foreach (var p in other.properties)
				properties[p.Key] = p.Value;
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public float mipMapBias;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		/// <summary>
		/// The format and mipmap arguments are ignored here, while Unity allocates the texture in
		/// that format, with or without mipmaps.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) {}
		public bool Resize(int width, int height) { this.width = width; this.height = height; return true; }
	}

	public class RenderTexture : Texture
	{
		public int depth;
		public static RenderTexture active;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
		public void Release() {}
	}

	public sealed class Light : Behaviour
	{
		public LightShadows shadows;
		public LightRenderMode renderMode;
	}

	public class Collider : Behaviour {}

	/// <summary>Moves its transform; the stand-in world has a floor at y = 0 that it does not pass.</summary>
	public sealed class CharacterController : Collider
	{
		public CollisionFlags Move(Vector3 motion)
		{
			var p = transform.position + motion;
			bool grounded = p.y <= 0;
			if (grounded)
				p.y = 0;
			transform.position = p;
			return grounded ? CollisionFlags.Below : CollisionFlags.None;
		}
	}

	public sealed class Rigidbody : Component
	{
		public bool freezeRotation;
	}

	public sealed class AnimationClip : Object
	{
		public float length;
		public float frameRate = 30;
		public WrapMode wrapMode;
	}

	public sealed class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float time, speed = 1, weight;
		public WrapMode wrapMode;
		public bool enabled;
		public float length { get { return clip.length; } }
		public static implicit operator bool(AnimationState state) { return state != null; }
	}

	public sealed class Animation : Behaviour
	{
		readonly List<AnimationState> states = new List<AnimationState>();
		AnimationClip _clip;

		/// <summary>The default clip; setting one also gives it a state under its name.</summary>
		public AnimationClip clip
		{
			get { return _clip; }
			set
			{
				_clip = value;
				if (value && this[value.name] == null)
					AddClip(value, value.name);
			}
		}

		public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }
		public bool isPlaying { get { return states.Any(s => s.enabled); } }
		public bool IsPlaying(string name) { var s = this[name]; return s != null && s.enabled; }
		public bool Play() { return clip && Play(clip.name); }

		/// <summary>Enables the named state alone; its time is kept.</summary>
		public bool Play(string name)
		{
			var state = this[name];
			if (state == null)
				return false;
			foreach (var s in states)
				s.enabled = false;
			state.enabled = true;
			state.weight = 1;
			return true;
		}

		/// <summary>
		/// Both overloads switch to the named state at once and ignore any fade length, where Unity
		/// blends the states' weights over the fade time.
		/// </summary>
		public void CrossFade(string name) { Play(name); }
		public void CrossFade(string name, float fadeLength) { Play(name); }
		/// <summary>
		/// Does nothing here, while Unity applies the current animation states to the animated
		/// objects.
		/// </summary>
		public void Sample() {}

		public void AddClip(AnimationClip clip, string newName)
		{
			var state = new AnimationState { name = newName, clip = clip, wrapMode = clip.wrapMode };
			int i = states.FindIndex(s => s.name == newName);
			if (i < 0)
				states.Add(state);
			else
				states[i] = state;
		}

		/// <summary>A new clip of the frames firstFrame..lastFrame of clip, at its frame rate.</summary>
		public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame)
		{
			AddClip(new AnimationClip { name = newName, frameRate = clip.frameRate, wrapMode = clip.wrapMode, length = (lastFrame - firstFrame + (addLoopFrame ? 1 : 0)) / clip.frameRate }, newName);
		}

		/// <summary>Enabled states advance by speed; a Once or Default state stops at its end.</summary>
		internal void Advance(float deltaTime)
		{
			if (!enabled)
				return;
			foreach (var s in states.Where(s => s.enabled))
			{
				s.time += s.speed * deltaTime;
				bool once = s.wrapMode == WrapMode.Default || s.wrapMode == WrapMode.Once;
				if (once && (s.speed > 0 && s.time >= s.length || s.speed < 0 && s.time <= 0))
				{
					s.enabled = false;
					s.time = 0;
				}
			}
		}
	}

	public sealed class AudioSource : Behaviour
	{
		public bool loop;
		public float volume = 1;
		public float time;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; time = 0; }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume = 1;
	}

	public class ParticleEmitter : Behaviour
	{
		public int particleCount;
		public float simulatedTime;
		public void ClearParticles() { particleCount = 0; }
		/// <summary>
		/// Only adds to a time total, so no particle is emitted or moved, unlike Unity.
		/// </summary>
		public void Simulate(float deltaTime) { simulatedTime += deltaTime; }
	}

	public class ParticleRenderer : Renderer {}

	public class GUIElement : Behaviour {}

	/// <summary>A screen label placed by its transform's position in viewport units.</summary>
	public sealed class GUIText : GUIElement
	{
		public string text = string.Empty;
		public TextAlignment alignment;
		public int fontSize;
		public FontStyle fontStyle;
		Material _material;
		public Material material { get { return _material ?? (_material = new Material(Shader.Find("GUI/Text Shader"))); } set { _material = value; } }

		/// <summary>Pixels the text covers: half the font size a character, 1.2 font sizes a line.</summary>
		public Rect GetScreenRect()
		{
			var lines = (text ?? string.Empty).Split('\n');
			int size = fontSize > 0 ? fontSize : 16;
			float w = lines.Max(l => l.Length) * size * 0.5f, h = lines.Length * size * 1.2f;
			var p = transform.position;
			return new Rect(p.x * Screen.width - w / 2, p.y * Screen.height - h / 2, w, h);
		}
	}

	public sealed class GUITexture : GUIElement
	{
		public Texture texture;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;
	}

	public static class RenderSettings
	{
		public static bool fog;
		public static Color fogColor;
		public static float fogDensity;
		public static Material skybox;
	}

	public static class QualitySettings
	{
		public static QualityLevel currentLevel;
		public static float shadowDistance;
	}

	/// <summary>Set by the host to describe the machine it plays on.</summary>
	public static class SystemInfo
	{
		public static bool supportsRenderTextures { get; set; }
		public static bool supportsImageEffects { get; set; }
		public static int graphicsShaderLevel { get; set; }
	}

	public static class Graphics
	{
		/// <summary>
		/// Copies nothing here, while Unity draws the source into the destination.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) {}
	}

	public static class GL
	{
		public const int QUADS = 7;
		/// <summary>
		/// These immediate-mode calls draw nothing here, while Unity sends them to the graphics
		/// device.
		/// </summary>
		public static void PushMatrix() {}
		public static void PopMatrix() {}
		public static void LoadOrtho() {}
		public static void Begin(int mode) {}
		public static void End() {}
		public static void TexCoord2(float x, float y) {}
		public static void Vertex3(float x, float y, float z) {}
	}

	public static class Gizmos
	{
		public static Color color;
		/// <summary>
		/// Neither method draws anything here, while Unity draws them in the editor's scene view.
		/// </summary>
		public static void DrawIcon(Vector3 center, string name) {}
		public static void DrawLine(Vector3 from, Vector3 to) {}
	}
}
