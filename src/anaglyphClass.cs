/*
 * Holds two serializable float settings with their default values.
 */
using System;
using UnityEngine;

[Serializable]
public class anaglyphClass
{
    public float eyeDistance = 0.035f;
    public float focalDistance = 6.5f;
}
