/*
 * Moves its GameObject along a list of waypoint transforms each frame, optionally turning to face
 * the next one, and halts while any configured block object is within range. Update calls
 * IsBlocked, which records the index of the first blocking entry so the OnBlocked message can pass
 * that object's transform. OnWaypointReached and OnBlocked go out through SendMessage to
 * components on the same GameObject, and the move or stand clip may be cross-faded depending on
 * whether it is moving. Start can hold the component disabled for delayAtStart seconds before
 * movement begins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class BlockObject
{
	public Transform @object;
	public float distance;
	/// <summary>
	/// When true, IsBlocked drops the Y axis from both positions, so only horizontal separation
	/// counts against distance.
	/// </summary>
	public bool ignoreYDistance = true;

	public BlockObject ()
	{
	}
}

[Serializable]
public class SeekSteer : MonoBehaviour
{
	/// <summary>
	/// Angle in degrees between this transform's rotation and the current waypoint's own rotation
	/// above which turning uses the faster rate.
	/// </summary>
	public float angleThreshold = 130f;
	public float angleRotationSpeed = 2.5f;
	public AnimationClip animationStand;
	public AnimationClip animationMove;
	public BlockObject[] blockObjects = new BlockObject[0];
	public float delayAtStart;
	public bool faceHeading = true;
	public bool loop = true;
	public float rotationSpeed = 1.5f;
	public float speed = 20;
	public Transform[] waypoints = new Transform[0];

	private int currentWaypoint;
	private bool isMoving = true;
	/// <summary>
	/// Index into blockObjects of the entry IsBlocked found blocking; -1 until the first block.
	/// </summary>
	private int currentBlockObjectNum = -1;
	/// <summary>
	/// Set once OnBlocked has been sent, so the message fires once per block; cleared after more
	/// than 0.5 seconds of movement.
	/// </summary>
	private bool blockedMessage;
	/// <summary>
	/// Counts seconds of movement since the last block; reset to zero on every blocked frame.
	/// </summary>
	private float nextMessageTime;

	public IEnumerator Start ()
	{
		if (delayAtStart > 0) {
			isMoving = false;
			// Disabling stops Update calls while the coroutine keeps running, so the wait still
			// completes and re-enables the component.
			enabled = false;
			yield return new WaitForSeconds (delayAtStart);
			enabled = true;
			isMoving = true;
		}
	}

	public void Update ()
	{
		if (blockObjects.Length > 0) {
			isMoving = !IsBlocked ();
			if (!isMoving && !blockedMessage) {
				// Reached only when IsBlocked has just returned true, which set
				// currentBlockObjectNum to the blocking entry.
				SendMessage ("OnBlocked", blockObjects [currentBlockObjectNum].@object, SendMessageOptions.DontRequireReceiver);
				blockedMessage = true;
				nextMessageTime = 0;
			}
		} else
			isMoving = true;

		if (isMoving) {
			// After a block clears, about half a second of movement must pass before
			// blockedMessage resets, so a block that returns sooner sends no new OnBlocked.
			if (blockedMessage && nextMessageTime > 0.5f) {
				blockedMessage = false;
				nextMessageTime = 0;
			} else
				nextMessageTime += Time.deltaTime;

			Vector3 step = Vector3.zero;
			if (currentWaypoint < waypoints.Length) {
				Vector3 waypointPosition = waypoints [currentWaypoint].position;
				Vector3 toWaypoint = waypointPosition - transform.position;
				if (faceHeading) {
					Quaternion heading = Quaternion.LookRotation (toWaypoint, Vector3.up);
					Vector3 localEulerAngles = transform.localEulerAngles;
					// Zeroing the pitch keeps the body level before slerping toward the heading.
					localEulerAngles.x = 0;
					transform.localEulerAngles = localEulerAngles;
					// Compares against the waypoint's own rotation, not the heading; with
					// rotationSpeed 1.5 and angleRotationSpeed 2.5 the slerp factor is
					// deltaTime*3.75 instead of deltaTime*1.5.
					if (Quaternion.Angle (transform.rotation, waypoints [currentWaypoint].rotation) > angleThreshold) {
						transform.rotation = Quaternion.Slerp (transform.rotation, heading, Time.deltaTime * angleRotationSpeed * rotationSpeed);
					} else {
						transform.rotation = Quaternion.Slerp (transform.rotation, heading, Time.deltaTime * rotationSpeed);
					}
				}
				// Within one unit counts as arrival: the index advances and step stays zero for
				// this frame.
				if (toWaypoint.magnitude < 1) {
					SendMessage ("OnWaypointReached", waypoints [currentWaypoint], SendMessageOptions.DontRequireReceiver);
					currentWaypoint++;
				} else {
					// Moves speed units per second straight toward the waypoint, e.g. speed 20 at
					// deltaTime 0.02 gives a 0.4-unit step.
					step = toWaypoint.normalized * Time.deltaTime * speed;
				}
			} else if (loop) {
				// Past the last waypoint with loop set, restart at the first; without loop the
				// object stays put.
				currentWaypoint = 0;
			} else {
				step = Vector3.zero;
			}
			if (animationMove && !RuntimeServices.EqualityOperator (animation, animation [animationMove.name])) {
				animation.CrossFade (animationMove.name);
			}
			transform.position = (transform.position + step);
		} else {
			nextMessageTime = 0;
			if (animationStand && !RuntimeServices.EqualityOperator (animation, animation [animationStand.name])) {
				animation.CrossFade (animationStand.name);
			}
		}
	}

	/// <summary>
	/// Checks entries in order, skipping those with no transform; an entry blocks when its distance
	/// is at most its range and it has no disabled camera, and the first such entry is stored and
	/// ends the search.
	/// </summary>
	private bool IsBlocked ()
	{
		bool result = false;
		for (int i = 0; i < blockObjects.Length; i++) {
			if (blockObjects [i].@object) {
				Vector3 blockPosition = blockObjects [i].@object.position;
				Vector3 position = transform.position;
				// Example: an object 10 units above and 2 units away horizontally measures 2 here,
				// not about 10.2.
				if (blockObjects [i].ignoreYDistance) {
					blockPosition.y = 0;
					position.y = 0;
				}
				result = (Vector3.Distance (position, blockPosition) <= blockObjects [i].distance);
				// A disabled camera on the object cancels the match for that entry.
				if (blockObjects [i].@object.camera && !blockObjects [i].@object.camera.enabled) {
					result = false;
				}
				if (result) {
					currentBlockObjectNum = i;
					break;
				}
			}
		}
		return result;
	}
}
