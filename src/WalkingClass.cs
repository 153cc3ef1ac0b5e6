/*
 * Holds serializable walking settings; unlike the third-person set, it uses sensitivities of 10
 * instead of speeds and lacks follow, fixed-view and altitude fields.
 */
using System;
using UnityEngine;

[Serializable]
public class WalkingClass
{
    public bool keepLastPosition;
    public float gravity = 20;
    public float jumpSpeed = 8;
    public float minimumX = -360;
    public float maximumX = 360;
    public float minimumY = -60;
    public float maximumY = 60;
    public float sensitivityX = 10;
    public float sensitivityY = 10;
    public float turnSpeed = 5;
    public float walkSpeed = 5;
}
