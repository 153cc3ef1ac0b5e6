/*
 * Paints the parent's CameraControl background texture into the active render target just before
 * this camera renders, giving Anaglyph's eye cameras that backdrop.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraBackground : MonoBehaviour
{
	private Texture2D BGTexture;

	public CameraBackground()
	{
	}

	public virtual void Awake()
	{
		// Needs a parent transform; on an unparented object this line throws.
		CameraControl cameraControl = (CameraControl)transform.parent.gameObject.GetComponent(typeof(CameraControl));
		if (cameraControl)
		{
			BGTexture = cameraControl.BGTexture;
		}
	}

	public virtual void OnPreRender()
	{
		if (BGTexture)
		{
			Graphics.Blit(BGTexture, RenderTexture.active);
		}
	}

	public virtual void Main()
	{
	}
}
