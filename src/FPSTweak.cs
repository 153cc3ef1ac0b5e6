/*
 * Measures the frame rate in fixed real-time intervals and switches the scene between Low, Medium
 * and High quality tiers. Awake records the original light, water and camera settings, and Start
 * applies the requested tier. On the global first start, Start also runs a coroutine that may step
 * the tier down once if the average FPS is low. Each frame, Update samples frame time and applies
 * any tier change requested through performanceSetting. The change goes through
 * DoPerformanceSetting, which runs one tier method and then rescales the shadow distance.
 * Automatically chosen tiers are also passed out through an external eval call.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class FPSTweak : MonoBehaviour {
	/// <summary>
	/// SetOcean searches each entry's children for transforms named BaseLayer and DistortLayer, and
	/// leaves entries lacking either one untouched.
	/// </summary>
	public GameObject[] oceanObjects = new GameObject[0];
	public bool affectsCamera = true;
	public bool affectsLight = true;
	public bool affectsOcean = true;
	public bool affectsWater = true;
	/// <summary>
	/// Requested tier. Update applies it on the next frame whenever it differs from currentSetting,
	/// so writing this field (directly, through SetDetail or from CheckFPSPerformance) is how a
	/// change is requested.
	/// </summary>
	public PerformanceSettings performanceSetting = PerformanceSettings.High;
	public float fpsUpdateInterval = 0.5f;

	float accum;
	int frames;
	float timeleft;
	/// <summary>
	/// GetFPS reports 15 until the first interval completes.
	/// </summary>
	float fps = 15f;
	float fpsAverage;
	double lastSample;
	int gotIntervals;
	bool imageEffectsEnabled = true;

	Hashtable origLights = new Hashtable();
	Hashtable origWaters = new Hashtable();
	Hashtable origCameras = new Hashtable();

	/// <summary>
	/// Last tier actually applied. SetShadowDistance and GetDetail read this, not
	/// performanceSetting.
	/// </summary>
	PerformanceSettings currentSetting = PerformanceSettings.High;

	Camera[] cameras;
	/// <summary>
	/// Extra seconds CheckFPSPerformance waits after its initial two seconds before comparing
	/// fpsAverage with lowFPS.
	/// </summary>
	float waitForAverageFPS = 4f;
	float lowFPS = 35f;
	/// <summary>
	/// Component type names looked up by string on every camera in SetImageEffectsEnabled. A camera
	/// lacking a named component simply skips it.
	/// </summary>
	UnityScript.Lang.Array IMAGE_EFFECTS =  new UnityScript.Lang.Array(new object[] {"BloomAndFlares", "BlurEffect", "ColorCorrectionCurves", "ColorCorrectionEffect", "ContrastEnhance", "ContrastStretchEffect", "Crease", "DepthOfField", "EdgeBlurEffectNormals", "EdgeDetectEffect", "EdgeDetectEffectNormals", "Fisheye", "GlowEffect", "GrayscaleEffect", "MotionBlur", "NoiseEffect", "SepiaToneEffect", "SSAOEffect", "SunShafts", "TwirlEffect", "Vignetting", "VortexEffect"});
	
	/// <summary>
	/// Records each light's, water's and camera's original settings once. Medium and High restore
	/// from these tables, so only objects present at this point have recorded values; lights and
	/// waters added later keep their current settings there.
	/// </summary>
	public void Awake()
	{
		// HighSettings indexes origCameras with this same array, so each camera it walks has a
		// recorded path.
		cameras = ((Cameras)Utils.MainControl().GetComponent(typeof(Cameras))).ad;

		OrigLightSettings origLightSettings;
		foreach (Light origLight in FindObjectsOfType(typeof(Light)))
		{
			origLightSettings = new OrigLightSettings();
			origLightSettings.shadows = origLight.shadows;
			origLightSettings.renderMode = origLight.renderMode;
			origLights.Add(origLight, origLightSettings);
		}

		OrigWaterSettings origWaterSettings;
		foreach (Water origWater in FindObjectsOfType(typeof(Water)))
		{
			origWaterSettings = new OrigWaterSettings();
			origWaterSettings.waterMode = origWater.m_WaterMode;
			origWaters.Add(origWater, origWaterSettings);
		}

		for (var i = 0; i < cameras.Length; i++)
		{
			var origCameraSettings = new OrigCameraSettings();
			origCameraSettings.renderingPath = cameras[i].renderingPath;
			origCameras.Add(cameras[i], origCameraSettings);
		}

		// DoPreTweaks runs before Start, so on the first start the tier derived from the shader
		// level replaces the inspector value before Start applies it.
		if (Dispatcher.globalFirstStart)
			DoPreTweaks();
	}

	public void Start()
	{
		timeleft = fpsUpdateInterval;
		lastSample = Time.realtimeSinceStartup;
		DoPerformanceSetting(performanceSetting);
		if (Dispatcher.globalFirstStart)
			StartCoroutine(CheckFPSPerformance());
	}

	/// <summary>
	/// Returns the rate of the last completed interval, not the current frame.
	/// </summary>
	public float GetFPS(){return fps;}
	public float GetAverageFPS(){return fpsAverage;}
	public string GetFPSText(){return GetFPS().ToString("f2");}
	public string GetAverageFPSText(){return GetAverageFPS().ToString("f2");}
	/// <summary>
	/// True only after five completed intervals, about 2.5 seconds at the default 0.5 second
	/// interval.
	/// </summary>
	public bool HasFPS(){return gotIntervals > 4;}

	public void Update () 
	{
		++frames;
		var time = Time.realtimeSinceStartup;
		// Measured in real time, so Time.timeScale does not affect the figures.
		var timedelta = (float)(time - lastSample);
		lastSample = time;
		timeleft -= timedelta;
		
		// Sums per-frame rates, so fps becomes their mean rather than frames over elapsed time.
		// For example, frames of 0.01 s and 0.03 s give (100 + 33.3) / 2 ≈ 66.7, not 2 / 0.04 =
		// 50.
		accum += 1f / timedelta;

		// Interval ended - start new interval
		if( timeleft <= 0 )
		{
			fps = accum / frames;
			// Each new interval gets half the weight, so older intervals fade. Intervals of 60, 40
			// and 20 give averages of 60, 50 and 35.
			if (fpsAverage == 0)
				fpsAverage = fps;
			else
				fpsAverage = (fpsAverage + fps) / 2;
			// Overshoot past zero is dropped rather than carried into the next interval.
			timeleft = fpsUpdateInterval;
			accum = 0;
			frames = 0;
			++gotIntervals;
		}

		if (currentSetting != performanceSetting)
			DoPerformanceSetting(performanceSetting);
	}

	void DoPreTweaks(){
		performanceSetting = GetSystemPerformance();
	}

	void SetImageEffectsEnabled(bool _enabled){
		// Below shader level 20 a request to enable is turned into disable.
		if (_enabled && SystemInfo.graphicsShaderLevel < 20)
			_enabled = false;

		Behaviour imageEffect;
		for (var i = 0; i < Dispatcher.cameras.ad.Length; i++)
		{
			for (var j = 0; j < IMAGE_EFFECTS.length; j++)
			{
				imageEffect = Dispatcher.cameras.ad[i].GetComponent((string)IMAGE_EFFECTS[j]) as Behaviour;
				if (imageEffect){
					// SSAOEffect stays off on shader levels 20 to 29 even while the other effects
					// are enabled.
					if (_enabled && (string)IMAGE_EFFECTS[j] == "SSAOEffect" && SystemInfo.graphicsShaderLevel < 30)
						imageEffect.enabled = false;
					else
						imageEffect.enabled = _enabled;
				}
				imageEffect = null;
			}
		}

		// Stores the final state, which the tier methods check so that Low and Medium call this
		// only when effects are on, and High only when they are off.
		imageEffectsEnabled = _enabled;
	}

	public void SetOcean(PerformanceSettings setting){
		var i = 0;
		GameObject oceanObject;
		GameObject oceanBaseLayer;
		GameObject oceanDistortLayer;

		for (; i < oceanObjects.Length; i++)
		{
			oceanObject = oceanObjects[i];
			// With affectsOcean false the loop still runs but changes nothing.
			if (oceanObject && affectsOcean)
			{
				oceanBaseLayer = null;
				oceanDistortLayer = null;

				// If several children share a name, the last one enumerated wins.
				var transforms = oceanObject.GetComponentsInChildren(typeof(Transform));
				foreach (Transform t in transforms)
				{
					if(t.name == "BaseLayer")
						oceanBaseLayer = t.gameObject;
					if(t.name == "DistortLayer")
						oceanDistortLayer = t.gameObject;
				}

				if (oceanBaseLayer && oceanDistortLayer){
					var oceanBaseControl = oceanBaseLayer.GetComponent("ReflectionControl") as Behaviour;

					// Low and Medium both disable ReflectionControl and set _DoReflections to 0,
					// and differ only in DistortLayer's renderer. High turns everything on.
					switch(setting){
						case PerformanceSettings.Low :
							if(oceanBaseControl)
								oceanBaseControl.enabled = false;

							if(oceanBaseLayer.renderer && oceanBaseLayer.renderer.material && oceanBaseLayer.renderer.material.HasProperty("_DoReflections"))
								oceanBaseLayer.renderer.material.SetFloat("_DoReflections",0);

							if(oceanDistortLayer.renderer)
								oceanDistortLayer.renderer.enabled = false;

							break;
						case PerformanceSettings.Medium :
							if(oceanBaseControl)
								oceanBaseControl.enabled = false;

							if(oceanBaseLayer.renderer && oceanBaseLayer.renderer.material && oceanBaseLayer.renderer.material.HasProperty("_DoReflections"))
								oceanBaseLayer.renderer.material.SetFloat("_DoReflections",0);

							if(oceanDistortLayer.renderer)
								oceanDistortLayer.renderer.enabled = true;

							break;
						case PerformanceSettings.High :
							if(oceanBaseControl)
								oceanBaseControl.enabled = true;

							if(oceanBaseLayer.renderer && oceanBaseLayer.renderer.material && oceanBaseLayer.renderer.material.HasProperty("_DoReflections"))
								oceanBaseLayer.renderer.material.SetFloat("_DoReflections",1);

							if(oceanDistortLayer.renderer)
								oceanDistortLayer.renderer.enabled = true;
							
							break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Any value other than Low or Medium falls through to High.
	/// </summary>
	void  DoPerformanceSetting(PerformanceSettings setting){
		if (setting == PerformanceSettings.Low)
			LowSettings();
		else if (setting == PerformanceSettings.Medium)
			MediumSettings();
		else
			HighSettings();

		// Assigned before SetShadowDistance, because that method scales by currentSetting.
		currentSetting = setting;

		SetShadowDistance(Dispatcher.cameras.GetActiveCameraControl().shadowDistance);
	}

	void LowSettings(){
		if (imageEffectsEnabled)
			SetImageEffectsEnabled(false);

		if (affectsWater)
		{
			foreach (Water origWater in FindObjectsOfType(typeof(Water)))
			{
				// Unlike Medium and High, this does not consult origWaters, so waters created
				// after Awake are lowered too.
				origWater.m_WaterMode = Water.WaterMode.Simple;
			}
		}

		if (affectsLight)
		{
			foreach (Light origLight in FindObjectsOfType(typeof(Light)))
			{
				origLight.shadows = LightShadows.None;
				origLight.renderMode = LightRenderMode.ForceVertex;
			}
		}

		if (affectsCamera)
		{
			// Only cameras whose actual path compares greater than Forward in the enum are moved
			// to Forward. Medium does the same, and other cameras keep their path.
			for (var i = 0; i < cameras.Length; i++)
				if (cameras[i].actualRenderingPath > RenderingPath.Forward)
					Dispatcher.cameras.SetRenderingPath(i,RenderingPath.Forward);
		}

		SetOcean(PerformanceSettings.Low);

		QualitySettings.currentLevel = QualityLevel.Fast;
	}

	void  MediumSettings(){
		if (imageEffectsEnabled)
			SetImageEffectsEnabled(false);

		if (affectsWater)
		{
			foreach (Water origWater in FindObjectsOfType(typeof(Water)))
			{
				if (!origWaters.Contains(origWater))
					continue;
				// Caps water at Reflective. A recorded mode later in the enum than Reflective is
				// lowered to it, and any other mode is restored as recorded.
				if(((OrigWaterSettings)origWaters[origWater]).waterMode > Water.WaterMode.Reflective)
				{
					origWater.m_WaterMode = Water.WaterMode.Reflective;
					continue;
				}
				origWater.m_WaterMode = ((OrigWaterSettings)origWaters[origWater]).waterMode;
			}
		}

		if (affectsLight)
		{
			foreach (Light origLight in FindObjectsOfType(typeof(Light)))
			{
				if (!origLights.Contains(origLight))
					continue;
				// Unlike Low, Medium restores lights to their recorded shadows and render mode.
				origLight.shadows = ((OrigLightSettings)origLights[origLight]).shadows;
				origLight.renderMode = ((OrigLightSettings)origLights[origLight]).renderMode;
			}
		}

		if (affectsCamera)
		{
			for (var i = 0; i < cameras.Length; i++)
				if (cameras[i].actualRenderingPath > RenderingPath.Forward)
					Dispatcher.cameras.SetRenderingPath(i,RenderingPath.Forward);
		}

		SetOcean(PerformanceSettings.Medium);

		QualitySettings.currentLevel = QualityLevel.Good;
	}

	void  HighSettings(){
		if (!imageEffectsEnabled)
			SetImageEffectsEnabled(true);

		if (affectsWater)
		{
			foreach (Water origWater in FindObjectsOfType(typeof(Water)))
			{
				if (!origWaters.Contains(origWater))
					continue;
				origWater.m_WaterMode = ((OrigWaterSettings)origWaters[origWater]).waterMode;
			}
		}

		if (affectsLight)
		{
			foreach (Light origLight in FindObjectsOfType(typeof(Light)))
			{
				if (!origLights.Contains(origLight))
					continue;
				origLight.shadows = ((OrigLightSettings)origLights[origLight]).shadows;
				origLight.renderMode = ((OrigLightSettings)origLights[origLight]).renderMode;
			}
		}

		if (affectsCamera)
		{
			for (var i = 0; i < cameras.Length; i++)
				Dispatcher.cameras.SetRenderingPath(i,((OrigCameraSettings)origCameras[cameras[i]]).renderingPath);
		}

		SetOcean(PerformanceSettings.High);

		QualitySettings.currentLevel = QualityLevel.Fantastic;
	}

	/// <summary>
	/// Only records the request; the next Update applies it, so GetDetail can return the old tier
	/// until then.
	/// </summary>
	public void SetDetail(PerformanceSettings detail){
		performanceSetting = detail;
	}
	
	public PerformanceSettings GetDetail()	{
		return currentSetting;
	}

	public void SetShadowDistance(float shadowDistance){
		// With a shadowDistance of 100, Low sets ceil(10) = 10, Medium sets ceil(33.3) = 34 and
		// High sets 100.
		if (currentSetting == PerformanceSettings.Low)
			QualitySettings.shadowDistance = Mathf.Ceil(shadowDistance / 10);
		else if (currentSetting == PerformanceSettings.Medium)
			QualitySettings.shadowDistance = Mathf.Ceil(shadowDistance / 3);
		else
			QualitySettings.shadowDistance = shadowDistance;
	}

	PerformanceSettings GetSystemPerformance(){
		var systemPerformance = PerformanceSettings.Low;

		// Shader level 30 and up gives High, 20 to 29 gives Medium, and anything lower gives Low.
		if (SystemInfo.graphicsShaderLevel >= 30)
			systemPerformance = PerformanceSettings.High;
		else if (SystemInfo.graphicsShaderLevel >= 20)
			systemPerformance = PerformanceSettings.Medium;
		else
			systemPerformance = PerformanceSettings.Low;

		DispatchAutosetDetail(systemPerformance);
		return systemPerformance;
	}

	IEnumerator CheckFPSPerformance(){
		// Waits 2 + waitForAverageFPS seconds (6 by default), then checks once. It steps down at
		// most one tier, and Low is left as is.
		yield return new WaitForSeconds(2f);
		yield return new WaitForSeconds(waitForAverageFPS);
		if (fpsAverage < lowFPS)
		{
			if (currentSetting == PerformanceSettings.High)
			{
				performanceSetting = PerformanceSettings.Medium;
				DispatchAutosetDetail(performanceSetting);
			}
			else if (currentSetting == PerformanceSettings.Medium)
			{
				performanceSetting = PerformanceSettings.Low;
				DispatchAutosetDetail(performanceSetting);
			}
		}
	}

	void DispatchAutosetDetail(PerformanceSettings setting){
		// The enum becomes its name inside a quoted script string, which calls OnAutosetDetail
		// only when such a function is defined.
		Dispatcher.DoExternalEval("if (typeof OnAutosetDetail == 'function') OnAutosetDetail('" + setting + "');");
	}
}
