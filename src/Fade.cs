using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Material fades, run as coroutines on one shared instance. No scene object holds it, so it is
/// made on first use on the "Main Temporary" object.
/// </summary>
[Serializable]
public class Fade : MonoBehaviour
{
	private static Fade instance;

	public static Fade use
	{
		get
		{
			if (!instance)
				instance = (Fade) Utils.MainTemporary().AddComponent(typeof(Fade));
			return instance;
		}
	}

	/// <summary>
	/// Moves the alpha of the material's colour from start to end over seconds, one step a frame,
	/// and ends exactly on end.
	/// </summary>
	public virtual IEnumerator Alpha(Material material, float start, float end, float seconds, EaseType easeType)
	{
		float t = 0;
		while (t < 1)
		{
			t = Mathf.Clamp01(t + Time.deltaTime / seconds);
			Color color = material.color;
			color.a = Mathf.Lerp(start, end, Ease(t, easeType));
			material.color = color;
			yield return null;
		}
	}

	private static float Ease(float t, EaseType easeType)
	{
		switch (easeType)
		{
			case EaseType.In: return t * t;
			case EaseType.Out: return t * (2 - t);
			case EaseType.InOut: return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
			default: return t;
		}
	}
}
