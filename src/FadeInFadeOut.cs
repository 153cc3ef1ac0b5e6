/*
 * Fades this object's material alpha from 0 to 1 or from 1 to 0 over secs seconds by starting
 * Fade's Alpha coroutine on the Fade instance.
 */
using System;
using UnityEngine;

[Serializable]
public class FadeInFadeOut : MonoBehaviour
{
	public FadeInFadeOut()
	{
	}

	public virtual void FadeIn(float secs)
	{
		Fade.use.StartCoroutine_Auto(Fade.use.Alpha(renderer.material, 0f, 1f, secs, EaseType.None));
	}

	public virtual void FadeOut(float secs)
	{
		Fade.use.StartCoroutine_Auto(Fade.use.Alpha(renderer.material, 1f, 0f, secs, EaseType.None));
	}

	public virtual void Main()
	{
	}
}
