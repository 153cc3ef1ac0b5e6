/*
 * When meshesVisibleAtStart is false, Start disables this object's renderer and every child
 * renderer once; nothing here turns them back on.
 */
using System;
using UnityEngine;

[Serializable]
public class MeshRendererVisibility : MonoBehaviour
{
	public bool meshesVisibleAtStart;

	public MeshRendererVisibility()
	{
		meshesVisibleAtStart = true;
	}

	public virtual void Start()
	{
		if (!meshesVisibleAtStart)
		{
			if (renderer)
			{
				renderer.enabled = false;
			}
			foreach (Renderer childRenderer in GetComponentsInChildren(typeof(Renderer)))
			{
				childRenderer.enabled = false;
			}
		}
	}

	public virtual void Main()
	{
	}
}
