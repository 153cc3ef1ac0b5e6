/*
 * Sets up the scene's central controller and bridges Unity events to the hosting web page. On
 * Awake it caches the sibling components in static fields, spawns a hidden test-mode object,
 * applies any pending start camera and settings carried over from the previous scene, and loads
 * external textures and XML, optionally with a language prefix. Mouse, camera, window and scene
 * events become JavaScript snippets that call page-side handlers only when they exist and only in
 * the web player. Page code can also send UnityScript source to Dispatch or Execute; Dispatch
 * returns a non-null result to the page as a JavaScript literal.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable, RequireComponent(typeof(Utils), typeof(Sounds), typeof(Scene), typeof(XML)), RequireComponent(typeof(Cameras), typeof(FPSTweak), typeof(Objects)), RequireComponent(typeof(Render), typeof(Windows))]
public class Dispatcher : MonoBehaviour, UnityScript.Scripting.IEvaluationDomainProvider
{
	public static string version = "3.3.5";
	public static string date = "2011-04-21";
	private string DIR_LANGUAGES = "languages";
	/// <summary>
	/// Start camera requested before the next scene loads; an index above -1 takes precedence over
	/// the name, and both are cleared once applied.
	/// </summary>
	public static int globalStartCameraIndex = -1;
	public static string globalStartCameraName = string.Empty;
	public bool multilanguageInEditor = false;
	public static bool globalAnaglyph = false;
	public static PerformanceSettings globalPerformanceSetting = PerformanceSettings.High;
	public static string globalLanguage = "hu";
	/// <summary>
	/// Static fields survive scene loads, so this stays true only until the first Update; every
	/// later Awake restores the settings that OnDisable stored.
	/// </summary>
	public static bool globalFirstStart = true;
	public static bool globalMultilanguage = false;
	public static Cameras cameras;
	public static Dispatcher dispatcher;
	public static FPSTweak fpstweak;
	public static Objects objects;
	public static Render render;
	public static Scene scene;
	public static Sounds sounds;
	public static Utils utils;
	public static Windows windows;
	public static XML xml;
	private GameObject testModeObject;
	private string TEST_MODE = "Test Mode";
	private string PREFAB_TESTMODE = "Prefabs/Test Mode/Test Mode";
	public void Awake () 
	{
		Debug.Log ("Teltatix Assets verzió: " + version + "  [" + date + "]");
		cameras = (Cameras) gameObject.GetComponent (typeof(Cameras));
		dispatcher = (Dispatcher) gameObject.GetComponent (typeof(Dispatcher));
		fpstweak = (FPSTweak) gameObject.GetComponent (typeof(FPSTweak));
		objects = (Objects) gameObject.GetComponent (typeof(Objects));
		render = (Render) gameObject.GetComponent (typeof(Render));
		scene = (Scene) gameObject.GetComponent (typeof(Scene));
		sounds = (Sounds) gameObject.GetComponent (typeof(Sounds));
		utils = (Utils) gameObject.GetComponent (typeof(Utils));
		windows = (Windows) gameObject.GetComponent (typeof(Windows));
		xml = (XML) gameObject.GetComponent (typeof(XML));
		testModeObject = (GameObject) Instantiate (Resources.Load (PREFAB_TESTMODE));
		testModeObject.name = TEST_MODE;
		testModeObject.transform.parent = Utils.MainTemporary().transform;
		// The test-mode object starts visible only in the editor; Ctrl+Shift+F12 in Update toggles
		// it at runtime.
		testModeObject.active = (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor);
		if (!globalFirstStart)
			RestoreGlobalSettings();
		HandleStartCamera();
		// Outside the web player, externals are loaded here, translated only when
		// multilanguageInEditor is set; in the web player this step is skipped.
		if (Application.platform != RuntimePlatform.WindowsWebPlayer && Application.platform != RuntimePlatform.OSXWebPlayer)
			if (multilanguageInEditor)
				Translate(globalLanguage);
			else 
				LoadExternalsWithoutTranslate();
		// The page receives true only when the system supports both render textures and image
		// effects.
		if (globalFirstStart)
			DoExternalEval("if (typeof OnBeforeReady == 'function') OnBeforeReady(" + ("" + (SystemInfo.supportsRenderTextures && SystemInfo.supportsImageEffects)).ToLower() + ");");
	}
	
	public void Start ()
	{
		DoExternalEval("if (typeof OnReady == 'function') OnReady();");
	}
	
	public void HandleStartCamera()
	{
		if (globalStartCameraIndex > -1) {
			if (cameras.IsCameraValid(globalStartCameraIndex))
				cameras.activeCameraIndex = globalStartCameraIndex;
		} else if (globalStartCameraName != string.Empty) {
			// GetCameraIndex is called twice: once for the validity check, once for the
			// assignment.
			if (cameras.IsCameraValid(cameras.GetCameraIndex(globalStartCameraName)))
				cameras.activeCameraIndex = cameras.GetCameraIndex(globalStartCameraName);
		}
		globalStartCameraIndex = -1;
		globalStartCameraName = string.Empty;
	}
	
	/// <summary>
	/// Each newly loaded scene repeats the language mode last chosen, so a Translate call carries
	/// over to later scenes.
	/// </summary>
	public void OnLevelWasLoaded (int level) 
	{
		if (globalMultilanguage)
			Translate(globalLanguage);
		else 
			LoadExternalsWithoutTranslate();
		DoExternalEval("if (typeof OnSceneLoaded == 'function') OnSceneLoaded(" + Application.loadedLevel + ", '" + EscapeJs(Application.loadedLevelName) + "');");
	}
	
	public static void DispatchClick (string objectName)
	{
		DoExternalEval("if (typeof OnClick == 'function') OnClick('" + EscapeJs(objectName) + "');");
	}
	
	public static void DispatchMouseDown (string objectName)
	{
		DoExternalEval("if (typeof OnMouseDown == 'function') OnMouseDown('" + EscapeJs(objectName) + "');");
	}
	
	public static void DispatchMouseUp (string objectName)
	{
		DoExternalEval("if (typeof OnMouseUp == 'function') OnMouseUp('" + EscapeJs(objectName) + "');");
	}
	
	public static void DispatchMouseEnter (string objectName)
	{
		DoExternalEval("if (typeof OnMouseEnter == 'function') OnMouseEnter('" + EscapeJs(objectName) + "');");
	}
	
	public static void DispatchMouseOver (string objectName)
	{
		DoExternalEval("if (typeof OnMouseOver == 'function') OnMouseOver('" + EscapeJs(objectName) + "');");
	}
	
	public static void DispatchMouseExit (string objectName)
	{
		DoExternalEval("if (typeof OnMouseExit == 'function') OnMouseExit('" + EscapeJs(objectName) + "');");
	}
	
	public static void DispatchBeforeCameraChange (string oldCameraName, string newCameraName)
	{
		DoExternalEval("if (typeof OnBeforeCameraChange == 'function') OnBeforeCameraChange('" + EscapeJs(oldCameraName) + "', '" + EscapeJs(newCameraName) + "')");
	}
	
	public static void DispatchCameraChange (string oldCameraName, string newCameraName)
	{
		DoExternalEval("if (typeof OnCameraChange == 'function') OnCameraChange('" + EscapeJs(oldCameraName) + "', '" + EscapeJs(newCameraName) + "')");
	}
	
	public static void DispatchEvalResult(object result)
	{
		// The result is inserted without quotes, so it must already be a JavaScript literal, as
		// Dispatch produces.
		DoExternalEval("if (typeof OnEvalResult == 'function') OnEvalResult(" + result + ");");
	}
	
	public static void DispatchWindowVisible (string windowName, bool visible)
	{
		DoExternalEval("if (typeof OnWindowVisible == 'function') OnWindowVisible('" + EscapeJs(windowName) + "', " + ("" + visible).ToLower() + ");");
	}
	
	public static void DoExternalEval (string param)
	{
		// Outside the web player every Dispatch method does nothing, because there is no page to
		// evaluate the script.
		if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
			Application.ExternalEval(param);
	}
	
	/// <summary>
	/// Makes text safe inside a single-quoted JavaScript string; for example a\b'c becomes a\\b\'c,
	/// and line breaks become \r and \n escapes. Null is returned unchanged.
	/// </summary>
	private static string EscapeJs (string text)
	{
		if (text == null)
			return text;
		return text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
	}
	
	/// <summary>
	/// Holds the source passed to Dispatch, its raw return value (r) and the formatted result that
	/// goes back to the page.
	/// </summary>
	[Serializable]
	public class DispatchEvalContext : UnityScript.Scripting.EvaluationContext
	{
		public object r;
		public object result;
		public string param;
		
		public DispatchEvalContext(UnityScript.Scripting.IEvaluationDomainProvider container) : base(container)
		{
		}
		
		public DispatchEvalContext()
		{
		}
	}
	
	[Serializable]
	public class ExecuteEvalContext : UnityScript.Scripting.EvaluationContext
	{
		public string param;
		
		public ExecuteEvalContext(UnityScript.Scripting.IEvaluationDomainProvider container) : base(container)
		{
		}
		
		public ExecuteEvalContext()
		{
		}
	}
	
	[Serializable]
	internal class StaticEvaluationDomainProvider : UnityScript.Scripting.SimpleEvaluationDomainProvider
	{
		public static readonly StaticEvaluationDomainProvider Instance = new StaticEvaluationDomainProvider();
		
		public StaticEvaluationDomainProvider() : base(new string[] { "UnityEngine", "System.Collections" })
		{
		}
		
		public override System.Reflection.Assembly[] GetAssemblyReferences()
		{
			return EvalAssemblyReferences.Value;
		}
	}
	
	/// <summary>
	/// Evaluates page-supplied code in this component's domain. Ints and floats are formatted with
	/// the invariant culture, so 2.5f becomes 2.5, never 2,5. Bools become true or false, and any
	/// other value is quoted and escaped, so O'Neil becomes 'O\'Neil'. A null result sends nothing
	/// back.
	/// </summary>
	public void Dispatch (string param)
	{
		DispatchEvalContext _context = new DispatchEvalContext(this);
		_context.param = param;
		_context.r = UnityScript.Scripting.Evaluator.Eval(_context, _context.param);
		if (!RuntimeServices.EqualityOperator(_context.r, null))
		{
			_context.result = null;
			if (_context.r is int || _context.r is float)
				_context.result = ((IFormattable) _context.r).ToString(null, System.Globalization.CultureInfo.InvariantCulture);
			else if (_context.r is bool)
				_context.result = (bool) _context.r ? "true" : "false";
			else
				_context.result = "'" + EscapeJs("" + _context.r) + "'";
			DispatchEvalResult(_context.result);
		}
	}
	
	/// <summary>
	/// Runs code like Dispatch but discards the result and uses the shared static domain.
	/// </summary>
	public static void Execute (string param)
	{
		ExecuteEvalContext _context = new ExecuteEvalContext(StaticEvaluationDomainProvider.Instance);
		_context.param = param;
		UnityScript.Scripting.Evaluator.Eval(_context, _context.param);
	}
	
	private void StoreGlobalSettings()
	{
		globalAnaglyph = cameras.anaglyph;
		globalPerformanceSetting = fpstweak.performanceSetting;
	}
	
	private void RestoreGlobalSettings()
	{
		cameras.anaglyph = globalAnaglyph;
		fpstweak.performanceSetting = globalPerformanceSetting;
	}
	
	/// <summary>
	/// Saves the anaglyph and performance settings into statics, so the next scene's Awake can
	/// restore them.
	/// </summary>
	public void OnDisable()
	{
		StoreGlobalSettings();
	}
	
	public void Update()
	{
		if (globalFirstStart)
			globalFirstStart = false;
		// Runs every frame to fetch again any cached component that Unity now reports as
		// destroyed.
		ReconnectReferences();
		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				if (Input.GetKeyDown(KeyCode.F12))
					testModeObject.active = !testModeObject.active;
	}
	
	private void ReconnectReferences()
	{
		if (!cameras)
			cameras = (Cameras) gameObject.GetComponent (typeof(Cameras));
		if (!dispatcher)
			dispatcher = (Dispatcher) gameObject.GetComponent (typeof(Dispatcher));
		if (!fpstweak)
			fpstweak = (FPSTweak) gameObject.GetComponent (typeof(FPSTweak));
		if (!objects)
			objects = (Objects) gameObject.GetComponent (typeof(Objects));
		if (!render)
			render = (Render) gameObject.GetComponent (typeof(Render));
		if (!scene)
			scene = (Scene) gameObject.GetComponent (typeof(Scene));
		if (!sounds)
			sounds = (Sounds) gameObject.GetComponent (typeof(Sounds));
		if (!utils)
			utils = (Utils) gameObject.GetComponent (typeof(Utils));
		if (!windows)
			windows = (Windows) gameObject.GetComponent (typeof(Windows));
		if (!xml)
			xml = (XML) gameObject.GetComponent (typeof(XML));
	}
	
	/// <summary>
	/// Switches every ExternalTexture and XML to the language folder and reloads it. With
	/// globalLanguage hu and code EN, languages/hu/a.png becomes languages/en/a.png, and a bare
	/// a.png becomes languages/en/a.png. globalLanguage is updated last because the old prefix
	/// depends on its previous value.
	/// </summary>
	public void Translate (string languageCode)
	{
		globalMultilanguage = true;
		languageCode = languageCode.ToLower();
		string prefix = DIR_LANGUAGES + "/" + globalLanguage + "/";
		string destPrefix = DIR_LANGUAGES + "/" + languageCode + "/";
		// FindObjectsOfType returns only active objects, so inactive ones keep their old URLs.
		foreach (ExternalTexture ext in UnityEngine.Object.FindObjectsOfType(typeof(ExternalTexture)))
		{
			if (ext.textureURL.IndexOf(prefix) == 0) {
				ext.textureURL = ext.textureURL.Replace(prefix, destPrefix);
			} else {
				ext.textureURL = destPrefix + ext.textureURL;
			}
			ext.StartCoroutine(ext.Load());
		}
		foreach (XML x in UnityEngine.Object.FindObjectsOfType(typeof(XML)))
		{
			if (x.URL.IndexOf(prefix) == 0) {
				x.URL = x.URL.Replace(prefix, destPrefix);
			} else {
				x.URL = destPrefix + x.URL;
			}
			x.Load();
		}
		globalLanguage = languageCode;
	}
	
	/// <summary>
	/// Reloads externals with their current URLs and turns off multilanguage mode for later scene
	/// loads.
	/// </summary>
	public void LoadExternalsWithoutTranslate ()
	{
		globalMultilanguage = false;
		foreach (ExternalTexture ext in UnityEngine.Object.FindObjectsOfType(typeof(ExternalTexture)))
		{
			ext.StartCoroutine(ext.Load());
		}
		foreach (XML x in UnityEngine.Object.FindObjectsOfType(typeof(XML)))
		{
			x.Load();
		}
	}

	private UnityScript.Scripting.EvaluationDomain evaluationDomain;

	public UnityScript.Scripting.EvaluationDomain GetEvaluationDomain() {
		// The domain is created lazily on first use and reused, so definitions from one Dispatch
		// call stay available to later calls.
		return evaluationDomain ?? (evaluationDomain = new UnityScript.Scripting.EvaluationDomain());
	}

	public string[] GetImports() {
		return (new string[] {
			"UnityEngine",
			"System.Collections"
		});
	}

	public System.Reflection.Assembly[] GetAssemblyReferences() {
		return EvalAssemblyReferences.Value;
	}
}
