/*
 * Controls scene-wide RenderSettings: fog color and density from hex or 0–255 values, fog on or
 * off, skybox visibility, and screenshots through Application.
 */
using System;
using UnityEngine;

[Serializable]
public class Render : MonoBehaviour
{
	Material origSkybox;

	/// <summary>
	/// Copies the skybox present at start, so SetSkyboxVisible(true) can bring it back after
	/// hiding; with no skybox at start, visibility never changes.
	/// </summary>
	public virtual void Awake()
	{
		if (RenderSettings.skybox) {
			origSkybox = new Material(RenderSettings.skybox.shader);
			origSkybox.CopyPropertiesFromMaterial(RenderSettings.skybox);
		}
	}

	public virtual void SetFog(string hexColor, float density)
	{
		RGBColor rgb = Utils.HexToRGB(hexColor);
		RenderSettings.fogColor = new Color(rgb.r / 255.0F, rgb.g / 255.0F, rgb.b / 255.0F, 1.0F);
		RenderSettings.fogDensity = density;
		RenderSettings.fog = true;
	}
	
	public virtual void SetFog(int r, int g, int b, float density)
	{
		RenderSettings.fogColor = new Color(r / 255.0F, g / 255.0F, b / 255.0F);
		RenderSettings.fogDensity = density;
		RenderSettings.fog = true;
	}

	public virtual void RemoveFog()
	{
		RenderSettings.fog = false;
	}

	public virtual void RestoreFog()
	{
		// Turns fog back on with whatever color and density were last set.
		RenderSettings.fog = true;
	}

	public virtual void SetSkyboxVisible(bool visible)
	{
		if (origSkybox)
			RenderSettings.skybox = visible ? origSkybox : null;
	}

	public virtual void CaptureScreenshot(string filePath)
	{
		Application.CaptureScreenshot(filePath);
	}
}
