/*
 * A Unity camera component that moves the camera every frame according to a selected mode: it can
 * orbit a target, look around freely, keep looking at a target, walk a CharacterController, follow
 * one in third person, or stay fixed. Awake records the starting camera pose, target pose, FOV,
 * culling mask and shadow distance in helper objects and fields, and ResetCamera and FlyToOrig
 * later return to them. Update stores the current mouse position and keeps an audio listener on
 * the camera. LateUpdate then either advances a flight started by FlyTo or FlyToOrig, or runs the
 * method for the current mode. Its last step saves the mouse position, so the next frame's drag is
 * measured from there. Changes to FOV, culling mask and rendering path are copied to an Anaglyph
 * component when one is attached.
 */
using UnityEngine;
using System;

[System.Serializable]
public class CameraControl : MonoBehaviour {	
	
	public static int lastWindowID = -99999;
	/// <summary>
	/// When false, Update skips the listener sync and LateUpdate returns early, so no mode or
	/// flight moves the camera.
	/// </summary>
	[HideInInspector] public bool cameraActive;
	[HideInInspector] public bool receiveMouseEvents = true;
	[HideInInspector] public bool receiveKeyboardEvents = true;

	public Texture2D BGTexture;
	/// <summary>
	/// Stops the per-mode movement and hides the navigator, but a flight that is already running
	/// still finishes.
	/// </summary>
	public bool freeze;
	public float shadowDistance = 300f;
	public CameraModes cameraMode = CameraModes.Controllable;
	public Transform target;

	public anaglyphClass anaglyph = new anaglyphClass();
	public ControlsClass controls = new ControlsClass();
	public FreeviewClass freeview = new FreeviewClass();
	public RotatingClass rotating = new RotatingClass();
	public ThirdPersonClass thirdPerson = new ThirdPersonClass();
	public WalkingClass walking = new WalkingClass();
	public ZoomClass zoom = new ZoomClass();

	/// <summary>
	/// Current orbit yaw (x, from euler y) and pitch (y, from euler x) in degrees; the desired pair
	/// is what input changes and what x and y ease toward.
	/// </summary>
	float x;
	float y;
	float desiredX;
	float desiredY;
	
	/// <summary>
	/// Orbit distance from the target; currentDistance eases toward desiredDistance each frame.
	/// </summary>
	float currentDistance;
	float desiredDistance;
	
	/// <summary>
	/// Snapshots kept as GameObjects under Utils.MainTemporary(); tempTarget is a scratch transform
	/// used to test a pan before it is committed.
	/// </summary>
	GameObject origCamera;
	GameObject origTarget;
	GameObject tempTarget;
	
	float origFOV;
	int origCullingMask;
	float origShadowDistance;

	/// <summary>
	/// Flight state set by FlyTo or FlyToOrig and consumed by DoFlying; the start spot and start
	/// target are the live camera and target transforms.
	/// </summary>
	[HideInInspector] public bool isCameraFlying = false;
	Transform flyStartSpot;
	Transform flyEndSpot;
	Transform flyStartTarget;
	Transform flyEndTarget;
	float flyStartFOV;
	float flyEndFOV;
	float flyStartShadowDistance;
	float flyEndShadowDistance;
	Vector3 flyCurrentTargetPos;
	bool flyInterpolation;
	/// <summary>
	/// Flight progress: DoFlying adds deltaTime / flyingTime to it, and the flight's easing reaches
	/// its end once it is at 1 or above.
	/// </summary>
	float smoothTime = 0;

	/// <summary>
	/// Kept across frames so that gravity builds up while the character is in the air; grounded
	/// comes from the last Move's collision flags.
	/// </summary>
	Vector3 moveDirection = Vector3.zero;
	bool grounded;
	
	/// <summary>
	/// Angle offsets built up by freeview and walking input, applied on top of a base orientation.
	/// </summary>
	float rotationX;
	float rotationY;
	
	/// <summary>
	/// Base orientation for walking-mode turns; UpdateLocalEulerAngles and ResetCamera replace it.
	/// </summary>
	Vector3 relativeEulerAngles = new Vector3(0, 0, 0);

	/// <summary>
	/// True when both limits of that axis are zero, which means orbiting on that axis is not
	/// clamped.
	/// </summary>
	bool freeXCamera;
	bool freeYCamera;
	
	GameObject audioListenerObject;
	
	/// <summary>
	/// Movement and turning set from a GUI through SetGUIMoveTurn; while either is non-zero, mouse
	/// look and keyboard turning are bypassed.
	/// </summary>
	bool GUIControlled;
	int GUIMove;
	int GUITurn;
	
	Quaternion targetRotation;

	/// <summary>
	/// Mouse positions for the drag delta: newAxes is set in Update, and oldAxes is set at the end
	/// of LateUpdate and on a Fire1 press.
	/// </summary>
	Vector3 oldAxes = new Vector3(0, 0, 0);
	Vector3 newAxes = new Vector3(0, 0, 0);
	
    const string AUDIO_LISTENER = "Main Audio Listener";
    const string DUMMY_TARGET = "Dummy Target";
    const string ORIGINAL_TARGET = "Original Target";
    const string TEMPORARY_TARGET = "Temporary Target";
    const string ORIGINAL_CAMERA = "Original Camera";
	
	/// <summary>
	/// Runs before any frame logic and sets up every snapshot, so that ResetCamera and FlyToOrig
	/// have a pose to return to.
	/// </summary>
	public virtual void Awake() {
		isCameraFlying = false;
		smoothTime = 0;
		
		audioListenerObject = GameObject.Find(AUDIO_LISTENER);
		
		// Without a target, an empty object is placed zoom.distance units ahead so the orbit has a
		// centre.
		if( !target ) {
			GameObject dummyTarget = new GameObject(DUMMY_TARGET);
			dummyTarget.transform.position = transform.position + transform.forward * zoom.distance;
			dummyTarget.transform.parent = Utils.MainTemporary().transform;
			target = dummyTarget.transform;
		}
		
		// In third person the camera starts raised by the configured altitude.
		if(cameraMode == CameraModes.ThirdPerson) {
			transform.position = new Vector3(transform.position.x, transform.position.y + thirdPerson.altitude, transform.position.z); 
		}
		
		origTarget = new GameObject(ORIGINAL_TARGET);
		origTarget.transform.parent = Utils.MainTemporary().transform;
		origTarget.transform.position = target.position;
		origTarget.transform.rotation = target.rotation;
		
		targetRotation = target.rotation;
		
		tempTarget = new GameObject(TEMPORARY_TARGET);
		tempTarget.transform.parent = Utils.MainTemporary().transform;

		// Aims at the target before the camera pose is recorded, so the stored rotation faces the
		// target.
		transform.LookAt(target.position);
		
		origCamera = new GameObject(ORIGINAL_CAMERA);
		origCamera.transform.parent = Utils.MainTemporary().transform;
		origCamera.transform.position = transform.position;
		origCamera.transform.rotation = transform.rotation;
		
		origFOV = camera.fieldOfView;
		origCullingMask = camera.cullingMask;
		origShadowDistance = shadowDistance;
		relativeEulerAngles = transform.localEulerAngles;

		// Overwrites the inspector distance with the real distance, so the inspector value only
		// places a dummy target.
		zoom.distance = Vector3.Distance(transform.position, target.position);
		
		Vector3 angles = transform.eulerAngles;
		x = angles.y;
		y = angles.x;
		
		desiredX = x;
		desiredY = y;
		
		currentDistance = zoom.distance;
		desiredDistance = zoom.distance;
		
		// Non-zero limits are rewritten in place as absolute angles around the start: with a start
		// yaw of 30 and limits -45/45, the range becomes -15 to 75.
		if(controls.xMinLimit == 0 && controls.xMaxLimit == 0)
			freeXCamera = true;
		else {
			controls.xMinLimit = x + controls.xMinLimit;
			controls.xMaxLimit = x + controls.xMaxLimit;
			freeXCamera = false;
		}
		
		if(controls.yMinLimit == 0 && controls.yMaxLimit == 0)
			freeYCamera = true;
		else {
			controls.yMinLimit = y + controls.yMinLimit;
			controls.yMaxLimit = y + controls.yMaxLimit;
			freeYCamera = false;
		}
		
		rotationX = 0;
		rotationY = 0;
		
		// Keeps physics from spinning the camera when it has a rigidbody.
		if (rigidbody)
			rigidbody.freezeRotation = true;
	}

	void ResetInputAxes() {
		oldAxes = Vector3.zero;
		newAxes = Vector3.zero;
	}
	
	/// <summary>
	/// Difference of absolute coordinates, which equals the pixel movement while both positions are
	/// non-negative: old x 100 and new x 112 give 12.
	/// </summary>
	float GetInputAxisX() {
		return Mathf.Abs(newAxes.x) - Mathf.Abs(oldAxes.x);
	}

	float GetInputAxisY() {
		return Mathf.Abs(newAxes.y) - Mathf.Abs(oldAxes.y);
	}

	public virtual void Update() {
		newAxes = Input.mousePosition;
		
		// On the frame Fire1 is pressed, old and new are made equal, so a drag starts with a delta
		// of zero.
		if ( Input.GetButtonDown("Fire1") ) {
			oldAxes = newAxes;
		}
		
		if (cameraActive) {
			// Keep listener in sync with camera
			if (audioListenerObject) {
				audioListenerObject.transform.position = transform.position;
				audioListenerObject.transform.rotation = transform.rotation;
			}
			
			// The navigator is shown only in the walking and third-person modes, and not while
			// frozen.
			if(cameraMode == CameraModes.Walking || cameraMode == CameraModes.ThirdPerson)
				SetNavigatorActive(!freeze);
			else 
				SetNavigatorActive(false);
		}
	}

	public virtual void LateUpdate() {
		if(target) {
			if (!cameraActive || freeze) {
				// While inactive or frozen, a third-person target is sent a None animation so the
				// character stops animating; Animated mode keeps looking at the target even then.
				if(cameraMode == CameraModes.ThirdPerson && target)
					target.SendMessage("OnCharacterAnimation", new CharacterAnimations[] { CharacterAnimations.None }, SendMessageOptions.DontRequireReceiver);
				
				else if(cameraMode == CameraModes.Animated)
					transform.LookAt(target);

				// Only an inactive camera stops here; a frozen one goes on so that a flight can
				// finish.
				if (!cameraActive)
					return;
			}

			if(isCameraFlying) {
				DoFlying();
			} else {
				// Frozen and Fixed cameras keep whatever transform they already have.
				if (freeze || cameraMode == CameraModes.Fixed) {
					
				}
				else if(cameraMode == CameraModes.Freeview)
					DoFreeview();
				else if(cameraMode == CameraModes.Controllable)
					DoControllable();
				else if(cameraMode == CameraModes.Animated)
					DoAnimated();
				else if(cameraMode == CameraModes.Walking)
					DoWalking();
				else if(cameraMode == CameraModes.ThirdPerson)
					DoThirdPerson();
			}
		}
		// Runs every frame, even without a target, so the drag delta always covers exactly one
		// frame.
		oldAxes = Input.mousePosition;
	}
	
	/// <summary>
	/// Example: with flyingTime 2 at 60 fps each frame adds about 0.0083, so smoothTime reaches 1
	/// after about two seconds.
	/// </summary>
	void DoFlying() {
		smoothTime += Time.deltaTime / controls.flyingTime;

		// Interpolate position
		if(flyInterpolation)
			transform.position = Vector3.Lerp(flyStartSpot.position, flyEndSpot.position, Mathf.SmoothStep(0, 1, smoothTime));
		else
			transform.position = Vector3.Slerp(flyStartSpot.position, flyEndSpot.position, Mathf.SmoothStep(0, 1, smoothTime));

		// Interpolate target
		flyCurrentTargetPos = Vector3.Lerp(flyCurrentTargetPos, flyEndTarget.position, Mathf.SmoothStep(0, 1, smoothTime));
		// Moves the real target object along the blended path, so Controllable orbits the new
		// point once the flight ends.
		target.position = flyCurrentTargetPos;

		target.rotation = Quaternion.Slerp(flyStartTarget.rotation, flyEndTarget.rotation, Mathf.SmoothStep(0, 1, smoothTime));

		transform.LookAt(flyCurrentTargetPos);

		// Interpolate FOV
		if(flyStartFOV != flyEndFOV) {
			camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, flyEndFOV, Mathf.SmoothStep(0, 1, smoothTime));

			Anaglyph anaglyphController = (Anaglyph) gameObject.GetComponent(typeof(Anaglyph));
			if(anaglyphController) {
				anaglyphController.SetCamerasFOV(camera.fieldOfView);
			}
		}
		if(flyStartShadowDistance != flyEndShadowDistance) {
			shadowDistance = Mathf.Lerp(shadowDistance, flyEndShadowDistance, Mathf.SmoothStep(0, 1, smoothTime));
			// Shadow distance is sent to Dispatcher.fpstweak every frame it changes during the
			// flight.
			Dispatcher.fpstweak.SetShadowDistance(shadowDistance);
		}

		// Once smoothTime reaches 1 the eased t is 1, so the camera sits exactly on the end spot
		// and this check ends the flight.
		if(Vector3.Distance(transform.position, flyEndSpot.position) < 0.001f) {
			smoothTime = 0;
			isCameraFlying = false;
			// The orbit state is rebuilt from the end pose, so Controllable does not jump back.
			x = desiredX = transform.eulerAngles.y;
			y = desiredY = transform.eulerAngles.x;
			currentDistance = desiredDistance = Vector3.Distance(transform.position, target.position);
		}
	}

	/**
	 * FREEVIEW
	 */
	void DoFreeview() {
		// stop the camera if the mouse is dragging and the cursor's off the screen
	    if(receiveMouseEvents && Input.GetButton("Fire1") && IsMouseOnScreen()) {
			// Example: a 20 px drag with sensitivity 15 turns 20 × 15 × 0.05 = 15 degrees.
			rotationX += GetInputAxisX() * freeview.sensitivityX * 0.05f;
			rotationY += GetInputAxisY() * freeview.sensitivityY * 0.05f;

			rotationX = ClampAngle (rotationX, freeview.minimumX, freeview.maximumX);
			rotationY = ClampAngle (rotationY, freeview.minimumY, freeview.maximumY);

			// Offsets are applied to the starting camera orientation; pitch is negated, so
			// dragging upward tilts the view up.
			transform.eulerAngles = origCamera.transform.eulerAngles + new Vector3(-rotationY, rotationX, 0);
		}
	}

	/**
	 * CONTROLLABLE
	 */
	void DoControllable() {
		bool changedZoom = false;
		
		// stop the camera if the mouse is dragging and the cursor's off the screen
	    if(receiveMouseEvents && IsMouseOnScreen()) {
			// Pan is triggered by the middle button, by left and right together, or by the left
			// button when panLeftButton is set. It is disabled when the target is animated.
			if(!controls.animatedTarget && (Input.GetButton("Fire3") || (Input.GetButton("Fire1") && Input.GetButton("Fire2") || controls.panLeftButton && Input.GetButton("Fire1")))) {
				// Dragging in the middle of the screen pans. Within 45 px of the left or right
				// edge, a vertical drag zooms instead.
				if(Input.mousePosition.x >= 45 && Input.mousePosition.x <= Screen.width-45) {
					tempTarget.transform.position = target.position;
					tempTarget.transform.rotation = transform.rotation;
					
					// The scratch copy takes the camera's rotation and is moved against the drag,
					// scaled by panSpeed × 0.02.
					tempTarget.transform.Translate(Vector3.right * -GetInputAxisX() * controls.panSpeed * 0.02f);
					tempTarget.transform.Translate(transform.up * -GetInputAxisY() * controls.panSpeed * 0.02f);
					
					// Locked pan axes are restored to the target's current coordinate.
					if(!controls.panAxes.X) {
						Vector3 targetPos = tempTarget.transform.position;
						targetPos.x = target.position.x;
						tempTarget.transform.position = targetPos;
					}
					if(!controls.panAxes.Y) {
						Vector3 targetPos = tempTarget.transform.position;
						targetPos.y = target.position.y;
						tempTarget.transform.position = targetPos;
					}
					if(!controls.panAxes.Z) {
						Vector3 targetPos = tempTarget.transform.position;
						targetPos.z = target.position.z;
						tempTarget.transform.position = targetPos;
					}
					
					// don't allow the target to go beyond the panRadius
					if(Vector3.Distance(tempTarget.transform.position, origTarget.transform.position) <= controls.panRadius) {
						target.position = tempTarget.transform.position;
						target.rotation = tempTarget.transform.rotation;
					}
				}
				else {
					// The step grows with the current distance, so zoom feels even at any range:
					// distance 10, a 20 px upward drag, dt 0.02 and zoomRate 40 add 0.48.
					desiredDistance -= -GetInputAxisY() * Time.deltaTime * zoom.zoomRate * 0.003f * Mathf.Abs(desiredDistance);

					changedZoom = true;

				}
			}
			else if(!controls.panLeftButton && Input.GetButton ("Fire1")) {
				if(Input.mousePosition.x >= 45 && Input.mousePosition.x <= Screen.width-45) {
					// Orbit steps are not scaled by deltaTime: a 100 px drag with xSpeed 250 adds
					// 22.5 degrees of yaw.
					desiredX += GetInputAxisX() * controls.xSpeed * 0.0009f;
					desiredY -= GetInputAxisY() * controls.ySpeed * 0.0009f;
				}
				else {
					desiredDistance -= -GetInputAxisY() * Time.deltaTime * zoom.zoomRate * 0.003f * Mathf.Abs(desiredDistance);

					changedZoom = true;
				}
			}
			else if(Input.GetButton("Fire2")) {
				desiredDistance -= -GetInputAxisY() * Time.deltaTime * zoom.zoomRate * 0.003f * Mathf.Abs(desiredDistance);

				changedZoom = true;
			}
			else if(Input.GetAxis("Mouse ScrollWheel") != 0) {
				// Scroll zoom uses twice the zoomRate and no 0.003 factor, and it also scales with
				// distance.
				desiredDistance -= -Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * (zoom.zoomRate*2) * Mathf.Abs(desiredDistance);

				changedZoom = true;
			}

			// The clamp is applied only when the mouse is on screen with events enabled.
			desiredDistance = Mathf.Clamp(desiredDistance, zoom.minDistance, zoom.maxDistance);
		}
		
		if(rotating.isRotating) {
			if(rotating.rotationDirection == RotationDirections.AntiClockwise)
				desiredX += rotating.rotationSpeed * Time.deltaTime;
			else
				desiredX -= rotating.rotationSpeed * Time.deltaTime;
		}
		
		// clamp the rotation if the camera is fixed on an axis
		if(!rotating.isRotating && !freeXCamera)
			desiredX = Mathf.Clamp(desiredX, controls.xMinLimit, controls.xMaxLimit);
		if(!freeYCamera)
			desiredY = Mathf.Clamp(desiredY, controls.yMinLimit, controls.yMaxLimit);
		
		// Lerp by dt × dampening eases toward the target: dampening 5 at 60 fps closes about 8% of
		// the remaining gap per frame.
		if(controls.dampening > 0) {
			x = Mathf.Lerp(x, desiredX, Time.deltaTime * controls.dampening);
			y = Mathf.Lerp(y, desiredY, Time.deltaTime * controls.dampening);
		}
		else {
			x = desiredX;
			y = desiredY;
		}
		
		Quaternion rotation = Quaternion.Euler(y, x, 0);

		// With an animated target, the orbit angles are measured relative to the target's own
		// rotation.
		if(controls.animatedTarget)
			rotation = target.rotation * rotation;
		
		// adjusting currentDistance by desiredDistance gives a cool dampening effect
		currentDistance = Mathf.Lerp(currentDistance, desiredDistance, Time.deltaTime * zoom.zoomDampening);

		// clamp the distance
		currentDistance = Mathf.Clamp(currentDistance, zoom.minDistance, zoom.maxDistance);

		// assign rotation
		Vector3 position = target.position - (rotation * Vector3.forward * currentDistance);
		
		transform.rotation = rotation;
		transform.position = position;
		
		if (changedZoom) {
			// Example: with min 2, max 22 and desired 12, the result is 100/20 × 10 = 50, clamped
			// to 1–100.
			int zoomPercentage = (int)Mathf.Round(100.0f / (zoom.maxDistance - zoom.minDistance) * (desiredDistance - zoom.minDistance));
			zoomPercentage = Mathf.Clamp(zoomPercentage, 1, 100);
			// Sends Dispatcher.DoExternalEval a script that calls OnCameraZoom with the camera
			// name and percentage only when that function exists.
			Dispatcher.DoExternalEval("if (typeof OnCameraZoom == 'function') OnCameraZoom('" + name + "', " + zoomPercentage + ");");
		}
	}

	/**
	 * ANIMATED
	 */
	void DoAnimated () {
		transform.LookAt(target);
	}

	/**
	 * WALKING
	 */
	void DoWalking () {
		// Walking needs a CharacterController on the target; the camera's orientation sets the
		// direction in which the target moves.
		CharacterController targetController = (CharacterController)target.GetComponent(typeof(CharacterController));

		if(!isCameraFlying && targetController) {
			// calculate the forward direction
			if(grounded && receiveKeyboardEvents) {
				if(GUIMove != 0)
					moveDirection = new Vector3(0, 0, GUIMove);
				else
					moveDirection = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

				// Converted to world space by the camera's facing, and the vertical part is
				// dropped so looking up or down does not lift the walk.
				moveDirection = transform.TransformDirection(moveDirection);
				moveDirection.y = 0;

				if(Input.GetButton("Accelerate"))
					moveDirection *= walking.walkSpeed * 2;
				else
					moveDirection *= walking.walkSpeed;

				if(Input.GetButton ("Jump"))
					moveDirection.y = walking.jumpSpeed;
			}

			// Gravity builds up on the kept y velocity each frame until the controller reports
			// ground below.
			moveDirection.y -= walking.gravity * Time.deltaTime;

			// move the player
			CollisionFlags flags = targetController.Move(moveDirection * Time.deltaTime);
			grounded = (flags & CollisionFlags.Below) != 0;

			bool doTurn = false;

			if(GUIControlled) {
				if(receiveKeyboardEvents && GUITurn != 0) {
					// Example: GUITurn 1, turnSpeed 5 and dt 0.02 turn 1.5 degrees per frame.
					rotationX += GUITurn * walking.turnSpeed * Time.deltaTime * 15;

					doTurn = true;
				}
			}
			else {
				if(receiveMouseEvents && Input.GetButton("Fire1") && IsMouseOnScreen()) {
					// do some mouse rotation
					rotationX += GetInputAxisX () * walking.sensitivityX * 0.05f;
					rotationY += GetInputAxisY () * walking.sensitivityY * 0.05f;

					doTurn = true;
				}
				else if(receiveKeyboardEvents && Input.GetButton("Turn")) {
					rotationX += Input.GetAxis("Turn") * walking.turnSpeed * Time.deltaTime * 15;

					doTurn = true;
				}
			}

			if(doTurn) {
				rotationX = ClampAngle(rotationX, walking.minimumX, walking.maximumX);
				rotationY = ClampAngle(rotationY, walking.minimumY, walking.maximumY);
	
				// Turns are set relative to the stored base, not added to the current angles, so
				// the clamp limits are measured from that base.
				transform.localEulerAngles = relativeEulerAngles + new Vector3(-rotationY, rotationX, 0);
			}
		}
	}

	/**
	 * THIRD PERSON
	 */
	void DoThirdPerson () {
		CharacterController targetController = (CharacterController)target.GetComponent(typeof(CharacterController));

		if(!isCameraFlying && targetController) {
			// Yaw of the character and of the camera, read before this frame's turning.
			float targetRotateAround = target.transform.eulerAngles.y;
			float rotateAround = transform.eulerAngles.y;

			// calculate the forward and side directions
			Quaternion rotation = Quaternion.identity;
			Vector3 position = Vector3.zero;
			bool didZoom = false;
			// Starts with None; each matching input appends a state, so one frame can report
			// several animations.
			CharacterAnimations[] animations = new CharacterAnimations[] { CharacterAnimations.None };

			if(grounded && receiveKeyboardEvents) {
				if(Input.GetButton ("Turn") && !GUIControlled) {
					// turn the character
					float turn = Input.GetAxis ("Turn");

					// LerpAngle toward yaw + turn × 10 at rate dt × turnSpeed: with turn 1,
					// turnSpeed 10 and dt 0.02 the character turns 2 degrees this frame.
					target.transform.eulerAngles = new Vector3(target.transform.eulerAngles.x, Mathf.LerpAngle(target.transform.eulerAngles.y, target.transform.eulerAngles.y + (turn*10), Time.deltaTime * thirdPerson.turnSpeed), target.transform.eulerAngles.z); 

					if(turn > 0) animations = AddAnimations(animations, new CharacterAnimations[] { CharacterAnimations.TurnRight });
					else if(turn < 0) animations = AddAnimations(animations, new CharacterAnimations[] { CharacterAnimations.TurnLeft });
				}
				else if(GUITurn != 0) {
					// turn the character
					target.transform.eulerAngles = new Vector3(target.transform.eulerAngles.x, Mathf.LerpAngle(target.transform.eulerAngles.y, target.transform.eulerAngles.y + (GUITurn*10), Time.deltaTime * thirdPerson.turnSpeed), target.transform.eulerAngles.z); 
					
					if(GUITurn > 0) animations = AddAnimations(animations, new CharacterAnimations[] { CharacterAnimations.TurnRight });
					else if(GUITurn < 0) animations = AddAnimations(animations, new CharacterAnimations[] { CharacterAnimations.TurnLeft });
				}

				if(GUIMove != 0)
					moveDirection = new Vector3(0, 0, GUIMove);
				else
					moveDirection = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

				if(moveDirection.z > 0) animations = AddAnimations(animations, new CharacterAnimations[] { CharacterAnimations.Forward });
				else if(moveDirection.z < 0) animations = AddAnimations(animations, new CharacterAnimations[] { CharacterAnimations.Back });
				if(moveDirection.x > 0) animations = AddAnimations(animations, new CharacterAnimations[] { CharacterAnimations.Right });
				else if(moveDirection.x < 0) animations = AddAnimations(animations, new CharacterAnimations[] { CharacterAnimations.Left });

				// Movement is relative to the character's facing, not the camera's.
				moveDirection = target.transform.TransformDirection(moveDirection);

				// No horizontal input adds Stand beside the other states.
				if(moveDirection.x == 0 && moveDirection.z == 0) animations = AddAnimations(animations, new CharacterAnimations[] { CharacterAnimations.Stand });

				if(Input.GetButton ("Accelerate")) {
					// double speed when running
					moveDirection *= thirdPerson.walkSpeed * 2;
					animations = AddAnimations(animations, new CharacterAnimations[] { CharacterAnimations.Run });
				}
				else
					moveDirection *= thirdPerson.walkSpeed;
					
				if(Input.GetButton("Jump")) {
					moveDirection.y = thirdPerson.jumpSpeed;
					// Jumping replaces the whole list, so only Jump is reported.
					animations = new CharacterAnimations[] { CharacterAnimations.Jump };
				}
			}
			else
				animations = new CharacterAnimations[] { CharacterAnimations.Jump };
			
			moveDirection.y -= thirdPerson.gravity * Time.deltaTime;
			
			// move the player
			CollisionFlags flags = targetController.Move(moveDirection * Time.deltaTime);
			grounded = (flags & CollisionFlags.Below) != 0;
			
			if(thirdPerson.cameraFollow) {
				// If either mouse buttons are down, let them govern camera position
				if(receiveMouseEvents && IsMouseOnScreen() && !GUIControlled) {
					if(Input.GetButton ("Fire1")) {
						// setup the rotate around value
						float axisX = GetInputAxisX();
						// Mouse orbit uses the same 0.0009 scale as Controllable, clamped by the
						// third-person limits.
						x += axisX * thirdPerson.speedX * 0.0009f;
						x = ClampAngle(x, thirdPerson.minimumX, thirdPerson.maximumX);

						if(axisX > 0) animations = AddAnimations(animations, new CharacterAnimations[] { CharacterAnimations.TurnRight });
						else if(axisX < 0) animations = AddAnimations(animations, new CharacterAnimations[] { CharacterAnimations.TurnLeft });

						y -= GetInputAxisY() * thirdPerson.speedY * 0.0009f;
						y = ClampAngle(y, thirdPerson.minimumY, thirdPerson.maximumY);
					}
					else if(Input.GetButton("Fire2")) {
						desiredDistance -= -GetInputAxisY() * Time.deltaTime * zoom.zoomRate * 0.003f * Mathf.Abs(desiredDistance);

						didZoom = true;
					}
					else if(Input.GetAxis("Mouse ScrollWheel") != 0) {
						desiredDistance -= -Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * (zoom.zoomRate*2) * Mathf.Abs(desiredDistance);

						didZoom = true;
					}
				}

				desiredDistance = Mathf.Clamp(desiredDistance, zoom.minDistance, zoom.maxDistance);
				currentDistance = Mathf.Lerp(currentDistance, desiredDistance, Time.deltaTime * zoom.zoomDampening);
				currentDistance = Mathf.Clamp(currentDistance, zoom.minDistance, zoom.maxDistance);

				// When turning or moving by keyboard, make sure the camera is sufficiently behind
				if(receiveKeyboardEvents && (Input.GetButton("Turn") || GUIMove != 0 || GUITurn != 0)) { // If turning or moving forward, try to stay directly behind the target
					rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler (y, targetRotateAround, 0), Time.deltaTime * 15);
					position = target.position - (rotation * Vector3.forward * currentDistance);
					
					x = targetRotateAround;
					targetRotation.eulerAngles = new Vector3(targetRotation.eulerAngles.x, targetRotateAround, targetRotation.eulerAngles.z);
				}
				else {
					// normal follow
					rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(y, x, 0), Time.deltaTime * 10);
					targetRotation = Quaternion.Lerp(target.rotation, new Quaternion(0, rotation.y, 0, rotation.w), Time.deltaTime * 15);

					target.rotation = targetRotation;
					position = target.position - (rotation * Vector3.forward * currentDistance);
				}

				// Altitude is added after placement, so the camera sits above the orbit point.
				position.y += thirdPerson.altitude;
				
				transform.rotation = rotation;
				transform.position = position;

				if(didZoom) {
					// Unlike Controllable, this percentage is based on the eased currentDistance.
					int zoomPercentage = (int)Mathf.Round(100.0f / (zoom.maxDistance - zoom.minDistance) * (currentDistance - zoom.minDistance));
					zoomPercentage = Mathf.Clamp(zoomPercentage, 1, 100);
					Dispatcher.DoExternalEval("if (typeof OnCameraZoom == 'function') OnCameraZoom('" + name + "', " + zoomPercentage + ");");
				}
			}
			else if(thirdPerson.fixedViewTransform) {
				// Without follow, the camera copies a fixed pose, and x keeps tracking the
				// character's yaw so that follow can resume from behind.
				transform.rotation = thirdPerson.fixedViewTransform.rotation;
				transform.position = thirdPerson.fixedViewTransform.position;

				x = targetRotateAround;
				targetRotation.eulerAngles = new Vector3(targetRotation.eulerAngles.x, targetRotateAround, targetRotation.eulerAngles.z);
			}

			// send messages to the target for animations
			if(target) {
				target.SendMessage("OnCharacterAnimation", animations, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Joins two arrays into a new one: [None] plus [Forward] gives [None, Forward].
	/// </summary>
	CharacterAnimations[] AddAnimations(CharacterAnimations[] current, CharacterAnimations[] added) {
		CharacterAnimations[] result = new CharacterAnimations[current.Length + added.Length];
		current.CopyTo(result, 0);
		added.CopyTo(result, current.Length);
		return result;
	}
	
	/// <summary>
	/// Stops any flight and GUI control. FOV, culling mask and shadow distance are always restored,
	/// while the pose is restored only if keepLastPosition is off for the current mode.
	/// </summary>
	public virtual void ResetCamera() {
		isCameraFlying = false;
		smoothTime = 0;
		GUIControlled = false;
		GUIMove = 0;
		GUITurn = 0;
		
		bool resetPosition = true;
		
		if(cameraMode == CameraModes.Walking && walking.keepLastPosition)
			resetPosition = false;
		else if(cameraMode == CameraModes.ThirdPerson && thirdPerson.keepLastPosition)
			resetPosition = false;
		
		ResetInputAxes();
		
		if(resetPosition) {
			transform.position = origCamera.transform.position;
			transform.rotation = origCamera.transform.rotation;
			relativeEulerAngles = origCamera.transform.localEulerAngles;
		}
		
		camera.fieldOfView = origFOV;
		camera.cullingMask = origCullingMask;

		Anaglyph anaglyphController = (Anaglyph) gameObject.GetComponent(typeof(Anaglyph));
		if(anaglyphController) {
			anaglyphController.SetCamerasFOV(camera.fieldOfView);
			anaglyphController.SetCamerasCullingMask(camera.cullingMask);
		}
		
		shadowDistance = origShadowDistance;
		
		if(resetPosition) {
			target.position = origTarget.transform.position;
			target.rotation = origTarget.transform.rotation;
			
			targetRotation = target.rotation;
			
			// Rebuilds the orbit state as Awake does, but the angle limits are not rewritten
			// again.
			transform.LookAt(target.position);
			
			zoom.distance = Vector3.Distance(transform.position, target.position);
			
			Vector3 angles = transform.eulerAngles;
			x = angles.y;
			y = angles.x;
			
			desiredX = x;
			desiredY = y;
			
			currentDistance = zoom.distance;
			desiredDistance = zoom.distance;
			
			rotationX = 0;
			rotationY = 0;
		}
	}
	
	/// <summary>
	/// Only the culling mask switches at once; pose, target, FOV and shadow distance are blended by
	/// DoFlying. The destination transforms are read every frame, so moving them moves the flight's
	/// goal.
	/// </summary>
	public virtual void FlyTo(Transform toTransform, Transform toTarget, float toFOV, float toShadowDistance, int newCullingMask, bool interpolation) {
		smoothTime = 0;
		flyStartSpot = transform;
		flyEndSpot = toTransform;
		flyStartFOV = camera.fieldOfView;
		flyEndFOV = toFOV;
		
		flyStartShadowDistance = shadowDistance;
		flyEndShadowDistance = toShadowDistance;
		
		flyStartTarget = target;
		flyEndTarget = toTarget;
		
		flyCurrentTargetPos = target.transform.position;
		flyInterpolation = interpolation;
		
		camera.cullingMask = newCullingMask;

		Anaglyph anaglyphController = (Anaglyph) gameObject.GetComponent(typeof(Anaglyph));
		if(anaglyphController)
			anaglyphController.SetCamerasCullingMask(newCullingMask);
		
		isCameraFlying = true;
	}
	
	/// <summary>
	/// Same as FlyTo, with the snapshots taken in Awake as the destination.
	/// </summary>
	public virtual void FlyToOrig(bool interpolation) {
		smoothTime = 0;
		flyStartSpot = transform;
		flyEndSpot = origCamera.transform;
		flyStartFOV = camera.fieldOfView;
		flyEndFOV = origFOV;
		
		flyStartShadowDistance = shadowDistance;
		flyEndShadowDistance = origShadowDistance;
		
		flyStartTarget = target;
		flyEndTarget = origTarget.transform;
		
		flyCurrentTargetPos = target.transform.position;
		flyInterpolation = interpolation;
		
		camera.cullingMask = origCullingMask;

		Anaglyph anaglyphController = (Anaglyph) gameObject.GetComponent(typeof(Anaglyph));
		if(anaglyphController)
			anaglyphController.SetCamerasCullingMask(origCullingMask);
		
		isCameraFlying = true;
	}

	/// <summary>
	/// Jumps both distances without easing; they are clamped by the next Controllable or
	/// third-person frame.
	/// </summary>
	public virtual void SetZoomDistance(float distance) {
		zoom.distance = distance;
		currentDistance = zoom.distance;
		desiredDistance = zoom.distance;
	}
	
	public virtual void SetCullingMask(int layerMask) {
		camera.cullingMask = layerMask;
		// Also becomes the value that ResetCamera and FlyToOrig restore.
		origCullingMask = layerMask;

		Anaglyph anaglyphController = (Anaglyph) gameObject.GetComponent(typeof(Anaglyph));
		if(anaglyphController)
			anaglyphController.SetCamerasCullingMask(layerMask);
	}

	public virtual void SetFOV(float fieldOfView) {
		camera.fieldOfView = fieldOfView;
		// Also becomes the FOV that ResetCamera and FlyToOrig restore.
		origFOV = fieldOfView;

		Anaglyph anaglyphController = (Anaglyph) gameObject.GetComponent(typeof(Anaglyph));
		if(anaglyphController)
			anaglyphController.SetCamerasFOV(fieldOfView);
	}

	public virtual void SetRenderingPath(RenderingPath renderingPath) {
		camera.renderingPath = renderingPath;

		Anaglyph anaglyphController = (Anaglyph) gameObject.GetComponent(typeof(Anaglyph));
		if(anaglyphController) {
			anaglyphController.SetCamerasRenderingPath(renderingPath);
		}
	}

	/// <summary>
	/// Wraps by 360 only once, and only beyond ±360, then clamps: 370 becomes 10 and -400 becomes
	/// -40.
	/// </summary>
	float ClampAngle(float angle, float min, float max) {
		if(angle < -360)
			angle += 360;
		if(angle > 360)
			angle -= 360;
		
		return Mathf.Clamp(angle, min, max);
	}
	
	/// <summary>
	/// Screen edges count as on screen.
	/// </summary>
	bool IsMouseOnScreen() {
		if (
			(Input.mousePosition.x < 0) ||
			(Input.mousePosition.y < 0) ||
			(Input.mousePosition.x > Screen.width) ||
			(Input.mousePosition.y > Screen.height)
		) {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Writes the navigator's active flag only when it would change.
	/// </summary>
	void SetNavigatorActive(bool active) {
		if(active) {
			if(!Dispatcher.cameras.CameraNavigator().active)
				Dispatcher.cameras.CameraNavigator().active = true;
		}
		else {
			if(Dispatcher.cameras.CameraNavigator().active)
				Dispatcher.cameras.CameraNavigator().active = false;
		}
	}
	
	public virtual void SetGUIMoveTurn(int move, int turn) {
		GUIMove = move;
		GUITurn = turn;
		
		// Both values zero hands control back to the mouse and keyboard.
		GUIControlled = (GUIMove != 0 || GUITurn != 0);
	}
	
	/// <summary>
	/// Makes the current orientation the new walking base and clears the built-up turn offsets.
	/// </summary>
	public virtual void UpdateLocalEulerAngles() {
		relativeEulerAngles = transform.localEulerAngles;
		rotationX = 0;
		rotationY = 0;
	}
	
	public virtual void OnPreRender() {
		// Copies the background texture into the active render target before the scene draws over
		// it.
		if(BGTexture)
			Graphics.Blit(BGTexture, RenderTexture.active);
	}

	public virtual void OnDrawGizmos() {
        if (target && cameraMode != CameraModes.Walking)
        {
            Gizmos.DrawIcon(target.position, "Gizmo Camera Target");
            // The rotation between the two position vectors serves only as a change signal; when
            // the camera or target moves, the camera is aimed at the target again.
            Quaternion newRotation = Quaternion.FromToRotation(transform.position, target.position);
            if (newRotation != lastRotation)
            {
                transform.LookAt(target);
                lastRotation = newRotation;
            }
        }
	}
	/// <summary>
	/// Last change signal seen by OnDrawGizmos.
	/// </summary>
	Quaternion lastRotation = Quaternion.identity;

	public virtual void OnDrawGizmosSelected() {
        if (target && cameraMode != CameraModes.Walking)
        {
            Gizmos.color = new Color(0.2f, 1f, 1f);
            // When selected, a cyan line joins the camera and its target.
            Gizmos.DrawLine(transform.position, target.position);
        
		}
	}
}
