using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class MeshRendererVisibility : MonoBehaviour
{
	public bool meshesVisibleAtStart;

	public MeshRendererVisibility()
	{
		meshesVisibleAtStart = true;
	}

	/// <summary>
	/// Hides this renderer and all child renderers once at start; nothing here shows them again.
	/// </summary>
	public virtual void Start()
	{
		if (!meshesVisibleAtStart)
		{
			if ((bool)renderer)
			{
				renderer.enabled = false;
			}
			System.Collections.IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(GetComponentsInChildren(typeof(Renderer)));
			while (enumerator.MoveNext())
			{
				Renderer childRenderer = (Renderer)RuntimeServices.Coerce(enumerator.Current, typeof(Renderer));
				childRenderer.enabled = false;
				UnityRuntimeServices.Update(enumerator, childRenderer);
			}
		}
	}

	public virtual void Main()
	{
	}
}
