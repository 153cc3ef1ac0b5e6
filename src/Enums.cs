/*
 * Holds serializable records of light shadow and render mode, water mode and camera rendering
 * path, plus an empty component.
 */
using System;
using UnityEngine;

[Serializable]
public class Enums : MonoBehaviour 
{
}

[Serializable]
public class OrigLightSettings
{
	public LightShadows shadows;
	public LightRenderMode renderMode;
}

[Serializable]
public class OrigWaterSettings
{
	public Water.WaterMode waterMode;
}

[Serializable]
public class OrigCameraSettings
{
	public RenderingPath renderingPath;
}
