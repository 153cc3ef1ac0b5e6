/*
 * Two MonoBehaviour classes expose operations on scene objects addressed by name. Objects passes
 * the name and a component type (Animation, Renderer, Transform, particle, Text, Line) to Utils.
 * Setters apply a value to each component Utils.GetObjectComponents returns, and getters read the
 * single component Utils.GetObjectComponent returns. Every method first checks the name with
 * Utils.GetStrLength and, when it is zero, returns early with nothing or with a default value.
 * Animation methods act on the state named after the default clip, anim.clip, and several of them
 * enable that state briefly and call Sample so a pose is applied without playback. Scene loads
 * levels and can first store a start camera index or name in Dispatcher's static fields.
 */
using System;
using UnityEngine;

[Serializable]
public class Objects : MonoBehaviour
{
	/// <summary>
	/// Samples the current pose, rewinds the named state to time 0 and makes its clip the default
	/// anim.clip, so later calls that look up anim.clip.name (start, stop, reset, frame) act on it.
	/// Components with no default clip or no state called clipName are skipped.
	/// </summary>
	public virtual void SetAnimationClip(string objectName, string clipName)
	{
		if (Utils.GetStrLength(objectName) == 0 || Utils.GetStrLength(clipName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Animation));
		foreach (Component component in components) {
			Animation anim = (Animation)component;
			if (anim.clip && anim[clipName]) {
				anim.Sample();
				anim[clipName].time = 0.0F;
				anim.clip = anim[clipName].clip;
			}
		}
	}

	/// <summary>
	/// Same switch as above, but blended: playback is started first when nothing plays, then
	/// CrossFade moves weight from the current state to clipName over fadeLength seconds before the
	/// default clip is replaced.
	/// </summary>
	public virtual void SetAnimationClip(string objectName, string clipName, float fadeLength)
	{
		if (Utils.GetStrLength(objectName) == 0 || Utils.GetStrLength(clipName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Animation));
		foreach (Component component in components) {
			Animation anim = (Animation)component;
			if (anim.clip && anim[clipName]) {
				if (!anim.isPlaying)
					anim.Play();
				anim.Sample();
				anim[clipName].time = 0.0F;
				anim.CrossFade(clipName, fadeLength);
				anim.clip = anim[clipName].clip;
			}
		}
	}

	/// <summary>
	/// Re-registers the default clip under its own name, trimmed to the given frame range, and
	/// plays it. A range given high to low plays backwards: startFrame 30, endFrame 10 becomes
	/// frames 10 to 30, started at the state's end with negative speed.
	/// </summary>
	public virtual void PlayAnimation(string objectName, int startFrame, int endFrame, bool loop, float speed)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Animation));
		// The range is put in order once, before the loop, so every component plays it the same way.
		bool reverse = startFrame > endFrame;
		if (reverse) {
			int temp = startFrame;
			startFrame = endFrame;
			endFrame = temp;
		}
		foreach (Component component in components) {
			Animation anim = (Animation)component;
			if (!anim.clip)
				continue;
			// ClampForever keeps showing the last frame once a non-looping pass ends.
			anim.clip.wrapMode = loop ? WrapMode.Loop : WrapMode.ClampForever;
			string clipName = anim.clip.name;
			// Adding under the existing name replaces that state and its old range; the last
			// argument asks for an extra loop frame when looping.
			anim.AddClip(anim.clip, clipName, startFrame, endFrame, loop);
			AnimationState state = anim[clipName];
			if (reverse) {
				state.time = state.length;
				// Mathf.Abs makes direction depend only on frame order, so a negative speed
				// argument cannot flip it a second time.
				state.speed = -Mathf.Abs(speed);
			} else {
				state.speed = Mathf.Abs(speed);
				state.time = 0.0F;
			}
			anim.Play(clipName);
		}
	}

	public virtual void PlayAnimation(string objectName, int startFrame, int endFrame, bool loop)
	{
		PlayAnimation(objectName, startFrame, endFrame, loop, 1.0F);
	}

	public virtual void PlayAnimation(string objectName, int startFrame, int endFrame)
	{
		// Defaults to a single non-looping pass at speed 1.
		PlayAnimation(objectName, startFrame, endFrame, false, 1.0F);
	}

	/// <summary>
	/// Applies the new speed to the default clip's state but also disables it, leaving the
	/// animation paused at its sampled pose until StartAnimation enables it again.
	/// </summary>
	public virtual void SetAnimationSpeed(string objectName, float speed)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Animation));
		foreach (Component component in components) {
			Animation anim = (Animation)component;
			if (anim.clip) {
				anim.Sample();
				AnimationState state = anim[anim.clip.name];
				state.speed = speed;
				state.enabled = false;
			}
		}
	}

	public virtual void StartAnimation(string objectName)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Animation));
		foreach (Component component in components) {
			Animation anim = (Animation)component;
			if (!anim.clip)
				continue;
			anim.Sample();
			string clipName = anim.clip.name;
			AnimationState state = anim[clipName];
			// Non-wrapping clips are pulled back into range so playback can resume: a reversed
			// state past its end restarts from the end, a forward state below 0 restarts from 0.
			if (state.wrapMode != WrapMode.Loop && state.wrapMode != WrapMode.PingPong) {
				if (state.speed < 0 && state.time > state.length)
					state.time = state.length;
				else if (state.speed >= 0 && state.time < 0)
					state.time = 0.0F;
			}
			if (!anim.IsPlaying(clipName))
				anim.Play(clipName);
			// Enabling the state undoes the disable left by StopAnimation or SetAnimationSpeed, so
			// playback continues from the stored time.
			state.enabled = true;
		}
	}

	/// <summary>
	/// Sample first applies the pose at the current time, so disabling the state freezes the object
	/// where it was and keeps that time for StartAnimation.
	/// </summary>
	public virtual void StopAnimation(string objectName)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Animation));
		foreach (Component component in components) {
			Animation anim = (Animation)component;
			if (anim.clip) {
				anim.Sample();
				anim[anim.clip.name].enabled = false;
			}
		}
	}

	public virtual void ResetAnimation(string objectName)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Animation));
		foreach (Component component in components) {
			Animation anim = (Animation)component;
			if (!anim.clip)
				continue;
			string clipName = anim.clip.name;
			// A state that isn't playing is started, sampled and at once disabled, so it is
			// started without being left running; SetFrame does the same.
			if (!anim.IsPlaying(clipName)) {
				anim.Play(clipName);
				anim.Sample();
				anim[clipName].enabled = false;
			}
			AnimationState state = anim[clipName];
			// The state is enabled only for the Sample call that applies the pose at the new time,
			// then disabled again if it was, so a paused animation stays paused. Forward states go
			// to time 0, reversed ones to their length.
			bool wasEnabled = state.enabled;
			state.enabled = true;
			if (state.speed >= 0)
				state.time = 0.0F;
			else
				state.time = state.length;
			anim.Sample();
			if (!wasEnabled)
				state.enabled = false;
		}
	}

	public virtual void SetFrame(string objectName, float frameNum)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Animation));
		foreach (Component component in components) {
			Animation anim = (Animation)component;
			if (!anim.clip)
				continue;
			string clipName = anim.clip.name;
			if (!anim.IsPlaying(clipName)) {
				anim.Play(clipName);
				anim.Sample();
				anim[clipName].enabled = false;
			}
			AnimationState state = anim[clipName];
			bool wasEnabled = state.enabled;
			state.enabled = true;
			// This reduces to frameNum / frameRate seconds: at 30 fps, frame 15 gives 15 / (length
			// * 30) * length = 0.5.
			state.time = frameNum / (state.length * anim.clip.frameRate) * state.length;
			anim.Sample();
			if (!wasEnabled)
				state.enabled = false;
		}
	}

	public virtual int GetFrame(string objectName)
	{
		float frame = 0.0F;
		if (Utils.GetStrLength(objectName) == 0)
			return (int)Mathf.Round(frame);
		// Reads only the single component GetObjectComponent returns; 0 comes back for an empty
		// name, no Animation or no clip.
		Animation anim = (Animation)Utils.GetObjectComponent(objectName, typeof(Animation));
		if (anim && anim.clip) {
			AnimationState state = anim[anim.clip.name];
			float time = state.time;
			// Times past the end are wrapped by their fractional cycle: length 2 and time 5 give
			// cycles 2.5, fraction 0.5, time 1, which at 30 fps is frame 30. Negative times are
			// not wrapped.
			if (time > state.length) {
				float cycles = time / state.length;
				float fraction = cycles - Mathf.Floor(cycles);
				time = state.length * fraction;
			}
			frame = state.length * anim.clip.frameRate * (time / state.length);
		}
		return (int)Mathf.Round(frame);
	}

	public virtual void SetDiffuseColor(string objectName, int r, int g, int b)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		// Renderer.material gives each renderer its own material instance, so objects sharing the
		// source material keep their color. Channels 0–255 are scaled to 0–1 and alpha is fixed at
		// 1.
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Renderer));
		foreach (Component component in components) {
			Material material = ((Renderer)component).material;
			if (material)
				material.SetColor("_Color", new Color(r / 255.0F, g / 255.0F, b / 255.0F, 1.0F));
		}
	}

	public virtual void SetDiffuseColor(string objectName, string hexColor)
	{
		RGBColor rgb = Utils.HexToRGB(hexColor);
		SetDiffuseColor(objectName, rgb.r, rgb.g, rgb.b);
	}

	public virtual string GetDiffuseColor(string objectName)
	{
		string hexColor = String.Empty;
		if (Utils.GetStrLength(objectName) == 0)
			return hexColor;
		Renderer renderer = (Renderer)Utils.GetObjectComponent(objectName, typeof(Renderer));
		if (renderer) {
			Material material = renderer.material;
			if (material) {
				Color color = material.GetColor("_Color");
				// Channels are scaled back to 0–255 as floats for Utils.RGBToHex; the empty string
				// means no name, renderer or material.
				hexColor = Utils.RGBToHex(color.r * 255.0F, color.g * 255.0F, color.b * 255.0F);
			}
		}
		return hexColor;
	}

	public virtual void SetEmissiveColor(string objectName, int r, int g, int b)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Renderer));
		foreach (Component component in components) {
			Material material = ((Renderer)component).material;
			if (material)
				material.SetColor("_Emission", new Color(r / 255.0F, g / 255.0F, b / 255.0F, 1.0F));
		}
	}

	public virtual void SetEmissiveColor(string objectName, string hexColor)
	{
		RGBColor rgb = Utils.HexToRGB(hexColor);
		SetEmissiveColor(objectName, rgb.r, rgb.g, rgb.b);
	}

	public virtual string GetEmissiveColor(string objectName)
	{
		string hexColor = String.Empty;
		if (Utils.GetStrLength(objectName) == 0)
			return hexColor;
		Renderer renderer = (Renderer)Utils.GetObjectComponent(objectName, typeof(Renderer));
		if (renderer) {
			Material material = renderer.material;
			if (material) {
				Color color = material.GetColor("_Emission");
				hexColor = Utils.RGBToHex(color.r * 255.0F, color.g * 255.0F, color.b * 255.0F);
			}
		}
		return hexColor;
	}

	public virtual void SetPositionWorld(string objectName, float x, float y, float z)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Transform));
		foreach (Component component in components)
			((Transform)component).position = new Vector3(x, y, z);
	}

	public virtual Vector3 GetPositionWorld(string objectName)
	{
		// A zero vector comes back both for a missing object and for one at the origin, so callers
		// cannot tell them apart.
		Vector3 position = new Vector3(0.0F, 0.0F, 0.0F);
		if (Utils.GetStrLength(objectName) == 0)
			return position;
		Transform transformComponent = (Transform)Utils.GetObjectComponent(objectName, typeof(Transform));
		if (transformComponent)
			position = transformComponent.position;
		return position;
	}

	public virtual float GetPositionWorldX(string objectName)
	{
		return GetPositionWorld(objectName).x;
	}

	public virtual float GetPositionWorldY(string objectName)
	{
		return GetPositionWorld(objectName).y;
	}

	public virtual float GetPositionWorldZ(string objectName)
	{
		return GetPositionWorld(objectName).z;
	}

	public virtual void SetPositionLocal(string objectName, float x, float y, float z)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Transform));
		foreach (Component component in components)
			((Transform)component).localPosition = new Vector3(x, y, z);
	}

	public virtual Vector3 GetPositionLocal(string objectName)
	{
		Vector3 position = new Vector3(0.0F, 0.0F, 0.0F);
		if (Utils.GetStrLength(objectName) == 0)
			return position;
		Transform transformComponent = (Transform)Utils.GetObjectComponent(objectName, typeof(Transform));
		if (transformComponent)
			position = transformComponent.localPosition;
		return position;
	}

	public virtual float GetPositionLocalX(string objectName)
	{
		return GetPositionLocal(objectName).x;
	}

	public virtual float GetPositionLocalY(string objectName)
	{
		return GetPositionLocal(objectName).y;
	}

	public virtual float GetPositionLocalZ(string objectName)
	{
		return GetPositionLocal(objectName).z;
	}

	public virtual void SetRotationWorld(string objectName, float x, float y, float z)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Transform));
		// Angles are Euler degrees; Unity reads them back in the 0–360 range, so setting -90 later
		// reads as 270.
		foreach (Component component in components)
			((Transform)component).eulerAngles = new Vector3(x, y, z);
	}

	public virtual Vector3 GetRotationWorld(string objectName)
	{
		Vector3 rotation = new Vector3(0.0F, 0.0F, 0.0F);
		if (Utils.GetStrLength(objectName) == 0)
			return rotation;
		Transform transformComponent = (Transform)Utils.GetObjectComponent(objectName, typeof(Transform));
		if (transformComponent)
			rotation = transformComponent.eulerAngles;
		return rotation;
	}

	public virtual float GetRotationWorldX(string objectName)
	{
		return GetRotationWorld(objectName).x;
	}

	public virtual float GetRotationWorldY(string objectName)
	{
		return GetRotationWorld(objectName).y;
	}

	public virtual float GetRotationWorldZ(string objectName)
	{
		return GetRotationWorld(objectName).z;
	}

	public virtual void SetRotationLocal(string objectName, float x, float y, float z)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Transform));
		foreach (Component component in components)
			((Transform)component).localEulerAngles = new Vector3(x, y, z);
	}

	public virtual Vector3 GetRotationLocal(string objectName)
	{
		Vector3 rotation = new Vector3(0.0F, 0.0F, 0.0F);
		if (Utils.GetStrLength(objectName) == 0)
			return rotation;
		Transform transformComponent = (Transform)Utils.GetObjectComponent(objectName, typeof(Transform));
		if (transformComponent)
			rotation = transformComponent.localEulerAngles;
		return rotation;
	}

	public virtual float GetRotationLocalX(string objectName)
	{
		return GetRotationLocal(objectName).x;
	}

	public virtual float GetRotationLocalY(string objectName)
	{
		return GetRotationLocal(objectName).y;
	}

	public virtual float GetRotationLocalZ(string objectName)
	{
		return GetRotationLocal(objectName).z;
	}

	public virtual void SetVisible(string objectName, bool visible)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Renderer));
		// Only renderers are switched, so the object itself stays active.
		foreach (Component component in components)
			((Renderer)component).enabled = visible;
	}

	public virtual bool GetVisible(string objectName)
	{
		bool visible = false;
		if (Utils.GetStrLength(objectName) == 0)
			return visible;
		// Reports the first renderer only; false also means no renderer was found.
		Renderer renderer = (Renderer)Utils.GetObjectComponent(objectName, typeof(Renderer));
		if (renderer)
			visible = renderer.enabled;
		return visible;
	}

	public virtual void SetComponentEnabled(string objectName, Type type, bool enabled)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, type);
		// The type is known only at run time, so the enabled property is set by name through the
		// Boo runtime.
		foreach (Component component in components)
			Boo.Lang.Runtime.RuntimeServices.SetProperty(component, "enabled", enabled);
	}

	public virtual bool GetComponentEnabled(string objectName, Type type)
	{
		bool enabled = false;
		if (Utils.GetStrLength(objectName) == 0)
			return enabled;
		Component component = Utils.GetObjectComponent(objectName, type);
		if (component)
			enabled = Boo.Lang.Runtime.RuntimeServices.UnboxBoolean(UnityScript.Lang.UnityRuntimeServices.GetProperty(component, "enabled"));
		return enabled;
	}

	public virtual Component GetComponent(string objectName, Type type)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return null;
		Component component = Utils.GetObjectComponent(objectName, type);
		// Unity's bool test treats a destroyed component as false, so this turns such an object
		// into a real null for the caller.
		return component ? component : null;
	}

	public virtual void SetParticlesEnabled(string objectName, bool enabled)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		// Emitters and particle renderers are switched together, so disabled particles neither
		// spawn nor draw.
		Component[] emitters = Utils.GetObjectComponents(objectName, typeof(ParticleEmitter));
		foreach (Component component in emitters)
			((ParticleEmitter)component).enabled = enabled;
		Component[] renderers = Utils.GetObjectComponents(objectName, typeof(ParticleRenderer));
		foreach (Component component in renderers)
			((ParticleRenderer)component).enabled = enabled;
	}

	public virtual bool GetParticlesEnabled(string objectName)
	{
		bool enabled = false;
		if (Utils.GetStrLength(objectName) == 0)
			return enabled;
		ParticleEmitter emitter = (ParticleEmitter)Utils.GetObjectComponent(objectName, typeof(ParticleEmitter));
		ParticleRenderer particleRenderer = (ParticleRenderer)Utils.GetObjectComponent(objectName, typeof(ParticleRenderer));
		// True only when both components exist and both are enabled.
		if (emitter && particleRenderer)
			enabled = emitter.enabled && particleRenderer.enabled;
		return enabled;
	}

	public virtual void ResetParticles(string objectName)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(ParticleEmitter));
		// Removes live particles without changing whether emitters are enabled.
		foreach (Component component in components)
			((ParticleEmitter)component).ClearParticles();
	}

	public virtual void SetTextVisible(string objectName, bool visible)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Text));
		// Sets the visible flag of each Text component found; GetTextVisible reads only the first
		// and returns false if none.
		foreach (Component component in components)
			((Text)component).visible = visible;
	}

	public virtual bool GetTextVisible(string objectName)
	{
		bool visible = false;
		if (Utils.GetStrLength(objectName) == 0)
			return visible;
		Text text = (Text)Utils.GetObjectComponent(objectName, typeof(Text));
		if (text)
			visible = text.visible;
		return visible;
	}

	public virtual void SetLineVisible(string objectName, bool visible)
	{
		if (Utils.GetStrLength(objectName) == 0)
			return;
		Component[] components = Utils.GetObjectComponents(objectName, typeof(Line));
		foreach (Component component in components)
			((Line)component).visible = visible;
	}

	public virtual bool GetLineVisible(string objectName)
	{
		bool visible = false;
		if (Utils.GetStrLength(objectName) == 0)
			return visible;
		Line line = (Line)Utils.GetObjectComponent(objectName, typeof(Line));
		if (line)
			visible = line.visible;
		return visible;
	}
}

/// <summary>
/// Static fields outlive a level load, so camera choices stored in Dispatcher before loading remain
/// for the new level.
/// </summary>
[Serializable]
public class Scene : MonoBehaviour
{
	public virtual void ResetScene()
	{
		// Loading the current index again restarts the active level.
		Application.LoadLevel(Application.loadedLevel);
	}

	public virtual void LoadScene(int index)
	{
		Application.LoadLevel(index);
	}
	
	public virtual void LoadScene(int index, int startCameraIndex)
	{
		// Index and name are set as a pair, with -1 or an empty string marking the unused one;
		// overloads without a camera leave earlier values in place.
		Dispatcher.globalStartCameraIndex = startCameraIndex;
		Dispatcher.globalStartCameraName = String.Empty;
		LoadScene(index);
	}

	public virtual void LoadScene(int index, string startCameraName)
	{
		Dispatcher.globalStartCameraIndex = -1;
		Dispatcher.globalStartCameraName = startCameraName;
		LoadScene(index);
	}

	public virtual void LoadScene(string name)
	{
		Application.LoadLevel(name);
	}

	public virtual void LoadScene(string name, int startCameraIndex)
	{
		Dispatcher.globalStartCameraIndex = startCameraIndex;
		Dispatcher.globalStartCameraName = String.Empty;
		LoadScene(name);
	}
	
	public virtual void LoadScene(string name, string startCameraName)
	{
		Dispatcher.globalStartCameraIndex = -1;
		Dispatcher.globalStartCameraName = startCameraName;
		LoadScene(name);
	}
}
