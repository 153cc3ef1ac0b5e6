/*
 * Holds serializable third-person settings with defaults; keepLastPosition, fixedViewTransform and
 * altitude have no initializer, so they start false, null and zero.
 */
using System;
using UnityEngine;

[Serializable]
public class ThirdPersonClass
{
    public bool keepLastPosition;
    public bool cameraFollow = true;
    public UnityEngine.Transform fixedViewTransform;
    public float altitude;
    public float gravity = 20;
    public float jumpSpeed = 8;
    public float minimumX = -360;
    public float maximumX = 360;
    public float minimumY = -60;
    public float maximumY = 60;
    public float speedX = 250;
    public float speedY = 200;
    public float turnSpeed = 5;
    public float walkSpeed = 5;
}
