/*
 * Plain serializable classes hold camera settings with default values and no behaviour;
 * [Serializable] lets Unity save them as nested fields of a component.
 */
using System;
using UnityEngine;


[Serializable]
public class FreeviewClass
{
    /// <summary>
    /// The X bounds default to one full turn, 360 degrees, each way from zero.
    /// </summary>
    public float minimumX = -360;
    public float maximumX = 360;
    public float minimumY = -60;
    public float maximumY = 60;
    public float sensitivityX = 5;
    public float sensitivityY = 5;
}

[Serializable]
public class RotatingClass
{
    public bool isRotating;
    public int rotationSpeed = 10;
    public RotationDirections rotationDirection = RotationDirections.AntiClockwise;
}

[Serializable]
public class ZoomClass
{
    /// <summary>
    /// The starting distance of 10 lies inside the 1 to 100 range set by minDistance and
    /// maxDistance.
    /// </summary>
    public float distance = 10.0f;
    public float maxDistance = 100.0f;
    public float minDistance = 1;
    public float zoomRate = 40;
    public float zoomDampening = 5.0f;
}


[Serializable]
public class PanAxesClass
{
    public bool X = true;
    public bool Y = true; 
    public bool Z = true; 
}

[Serializable]
public class ControlsClass
{
    public bool animatedTarget = false;
    public float dampening = 5.0f;
    public float flyingTime = 10.0f;
    public bool panLeftButton; 
    public float panRadius = 25.0f;
    public float panSpeed;
    /// <summary>
    /// Created inline so a new instance starts with all three pan axes enabled rather than null.
    /// </summary>
    public PanAxesClass panAxes = new PanAxesClass();
    public float xSpeed = 250.0f;
    public float ySpeed = 150.0f;
    /// <summary>
    /// These four limits, like panSpeed, have no initializer and so start at zero.
    /// </summary>
    public float xMinLimit;
    public float xMaxLimit;
    public float yMinLimit;
    public float yMaxLimit;
}
