/*
 * Controls audio sources found by name or wildcard pattern, and the global listener volume. The
 * per-source calls resolve names through Utils.GetObjectComponents, so a pattern or an '@' prefix
 * reaches many sources. IsPlaying and GetVolume read only the first source of one exact-named
 * object. The listener calls first check that the object from Utils.MainAudioListener has an
 * AudioListener, then change the static AudioListener.volume. origVolume carries the level between
 * Start, Mute, Unmute and SetAudioListenerVolume.
 */
using System;
using Boo.Lang;

using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class Sounds : MonoBehaviour
{
	/// <summary>
	/// Level that Unmute restores; it stays 1 until Start or SetAudioListenerVolume replaces it.
	/// </summary>
	private float origVolume;

	public Sounds()
		=> origVolume = 1f;

	public virtual void Start()
	{
		// AudioListener.volume is static, so the component found here only decides whether the
		// level is read.
		var audioListener = (AudioListener) Utils.MainAudioListener().GetComponent(typeof(AudioListener));
		if (audioListener)
			origVolume = AudioListener.volume;
	}

	/// <summary>
	/// Acts on every source the name matches: "*Music*" sets looping on and starts each source
	/// whose object name contains "music" in any case.
	/// </summary>
	public virtual void PlaySound(string objectName, bool loop)
	{
		if (Utils.GetStrLength(objectName) == 0) return;
		
		foreach (AudioSource a in Utils.GetObjectComponents(objectName, typeof(AudioSource)))
		{
			a.loop = loop;
			a.Play();
		}
	}

	public virtual void PlaySound(string objectName)
		=> PlaySound(objectName, false);

	public virtual bool IsPlaying(string objectName)
	{
		bool flag = false;
		if (Utils.GetStrLength(objectName) == 0) return flag;
		
		// This is an exact-name lookup, so a wildcard pattern is not expanded here.
		var audioSource = (AudioSource) Utils.GetObjectComponent(objectName, typeof(AudioSource));
		if (audioSource)
			flag = audioSource.isPlaying;
		
		return flag;
	}

	public virtual void StopSound(string objectName)
	{
		if (Utils.GetStrLength(objectName) == 0) return;
		
		foreach (AudioSource a in Utils.GetObjectComponents(objectName, typeof(AudioSource)))
			a.Stop();
	}

	public virtual void PauseSound(string objectName)
	{
		if (Utils.GetStrLength(objectName) == 0) return;
		
		foreach (AudioSource a in Utils.GetObjectComponents(objectName, typeof(AudioSource)))
			a.Pause();
	} 

	public virtual void ResumeSound(string objectName)
	{
		if (Utils.GetStrLength(objectName) == 0) return;
		
		foreach (AudioSource a in Utils.GetObjectComponents(objectName, typeof(AudioSource)))
			a.Play();
	}

	public virtual void StopAllSound()
	{
		// Visits each active object through its Transform and stops only the first AudioSource on
		// each.
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType(typeof(Transform)))
		{
			var a = (AudioSource) t.GetComponent(typeof(AudioSource));
			if (a)
				a.Stop();
		}
	}
	
	public virtual void Mute()
	{
		var audioListener = (AudioListener) Utils.MainAudioListener().GetComponent(typeof(AudioListener));
		if (audioListener)
		{
			// A repeated Mute finds the volume at 0 and keeps the saved level for Unmute.
			if (AudioListener.volume > 0)
				origVolume = AudioListener.volume;
			AudioListener.volume = 0;	
		}	
	}

	public virtual void Unmute()
	{
		var audioListener = (AudioListener) Utils.MainAudioListener().GetComponent(typeof(AudioListener));
		if (audioListener)
			AudioListener.volume = origVolume;
	}

	public virtual void SetAudioListenerVolume(float volume)
	{
		var audioListener = (AudioListener) Utils.MainAudioListener().GetComponent(typeof(AudioListener));
		if (audioListener)
		{
			// Keeping origVolume in step makes this the level a later Unmute returns to: set 0.5,
			// Mute, Unmute gives 0.5.
			AudioListener.volume = volume;	
			origVolume = volume;	
		}
	}

	public virtual float GetAudioListenerVolume()
	{
		// With no listener this returns 0, the same as a muted listener.
		float volume = 0;	
		var audioListener = (AudioListener) Utils.MainAudioListener().GetComponent(typeof(AudioListener));
		if (audioListener)
			volume = AudioListener.volume;	
		
		return volume;
	}

	public virtual void SetVolume(string objectName, float volume)
	{
		if (Utils.GetStrLength(objectName) == 0) return;
		
		foreach (AudioSource a in Utils.GetObjectComponents(objectName, typeof(AudioSource)))
			a.volume = volume;
	}

	public virtual float GetVolume(string objectName)
	{
		float volume = 0;
		if (Utils.GetStrLength(objectName) == 0) return volume;
		
		var audioSource = (AudioSource) Utils.GetObjectComponent(objectName, typeof(AudioSource));
		if (audioSource)
			volume = audioSource.volume;
		
		return volume;
	}

	public virtual void Main() {}
}
