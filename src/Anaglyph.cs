/*
 * Renders a red/cyan stereo image from the camera this component sits on. Awake builds two
 * screen-sized render textures and a two-pass material from inline shader source, then Activate
 * spawns left and right child cameras that render into those textures. The eye cameras sit
 * eyeDistance to either side and both aim at a point focalDistance ahead. Each LateUpdate
 * re-places the eyes and reads the adjustment keys. OnRenderImage then draws a full-screen quad
 * once per pass: the first pass writes only red from the left texture, the second only green and
 * blue from the right. Deactivate tears the cameras, textures and material down.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class Anaglyph : MonoBehaviour
{
	/// <summary>
	/// Any material assigned here is replaced in Awake by the one built from inline shader source.
	/// </summary>
	public Material anaglyphMat;

	public bool enableKeys;

	public KeyCode keyDownEyeDistance;

	public KeyCode keyUpEyeDistance;

	public KeyCode keyDownFocalDistance;

	public KeyCode keyUpFocalDistance;

	public KeyCode keyResetDistances;

	/// <summary>
	/// Depth given to every vertex of the full-screen quad drawn under the orthographic projection
	/// in OnRenderImage.
	/// </summary>
	public float zvalue;

	private RenderTexture leftEyeRT;

	private RenderTexture rightEyeRT;

	private GameObject leftEye;

	private GameObject rightEye;

	private CameraControl cameraControl;

	private Color tempBackgroundColor;

	/// <summary>
	/// Half the separation between the eyes, since each eye is offset by this amount to one side;
	/// 0.035 gives 0.07 between them.
	/// </summary>
	private float eyeDistance;

	/// <summary>
	/// Distance along this camera's forward axis to the point both eyes look at, where their views
	/// converge.
	/// </summary>
	private float focalDistance;

	public Anaglyph()
	{
		enableKeys = true;
		keyDownEyeDistance = KeyCode.O;
		keyUpEyeDistance = KeyCode.P;
		keyDownFocalDistance = KeyCode.K;
		keyUpFocalDistance = KeyCode.L;
		keyResetDistances = KeyCode.I;
		eyeDistance = 0.035f;
		focalDistance = 6.5f;
	}

	public virtual void Awake()
	{
		cameraControl = (CameraControl)GetComponent(typeof(CameraControl));
		// Kept so Deactivate can restore it, because Activate overwrites the background with
		// transparent black.
		tempBackgroundColor = camera.backgroundColor;
		// Sized from the screen at Awake only; a later change of size reaches these textures only
		// through AdjustRenderTexturesSize.
		leftEyeRT = new RenderTexture(Screen.width, Screen.height, 24);
		rightEyeRT = new RenderTexture(Screen.width, Screen.height, 24);
		anaglyphMat = new Material("Shader \"Hidden/Anaglyph\"" + "{" + "    Properties" + "    {" + "        _Color (\"Main Color, Alpha\", Color) = (1,1,1,1)" + "        _LeftTex (\"Left (RGB)\", RECT) = \"white\" {}" + "        _RightTex (\"Right (RGB)\", RECT) = \"white\" {}" + "    }" + "    Category" + "    {" + "        ZWrite Off" + "        ZTest Always" + "        Lighting On" + "        Tags {Queue=Transparent}" + "        SubShader" + "        {" + "            Pass" + "            {" + "               ColorMask R" + "               Cull Off" + "               Material" + "               {" + "                   Emission [_Color]" + "               }" + "              SetTexture [_LeftTex]" + "               {" + "                   Combine texture * primary, texture + primary" + "               }" + "           }" + "           Pass" + "            {" + "               ColorMask GB" + "               Cull Off" + "               Material" + "               {" + "                   Emission [_Color]" + "               }" + "               SetTexture [_RightTex]" + "               {" + "                   Combine texture * primary, texture + primary" + "               }" + "           }" + "       }" + "    }" + "}");
		anaglyphMat.SetTexture("_LeftTex", leftEyeRT);
		anaglyphMat.SetTexture("_RightTex", rightEyeRT);
		// Activate reads cameraControl and the two textures, so it must run after they are set
		// above.
		Activate();
	}

	public virtual void UpdateView()
	{
		// Lower depths make both eye cameras render before this one, so their textures are filled
		// before OnRenderImage samples them; with main depth 0 they get -2 and -1.
		leftEye.camera.depth = camera.depth - 2;
		rightEye.camera.depth = camera.depth - 1;
		// TransformDirection turns the sideways offset into world space, so the eyes stay on this
		// camera's local x axis as it rotates.
		leftEye.transform.position = transform.position + transform.TransformDirection(- eyeDistance, 0, 0);
		rightEye.transform.position = transform.position + transform.TransformDirection(eyeDistance, 0, 0);
		// Both eyes aim at the same point, so they toe in; with defaults each sits 0.035 to the
		// side and aims 6.5 ahead.
		leftEye.transform.LookAt(transform.position + transform.TransformDirection(Vector3.forward) * focalDistance);
		rightEye.transform.LookAt(transform.position + transform.TransformDirection(Vector3.forward) * focalDistance);
	}

	public virtual void LogParameters()
	{
		Debug.Log("Anaglyph.js --- eyeDistance : " + eyeDistance.ToString("f3") + "  ---  focalDistance : " + focalDistance.ToString("f3"));
	}

	public virtual void LateUpdate()
	{
		UpdateView();
		if (enableKeys)
		{
			// Each press moves eye distance by 0.01 and focal distance by 0.5; the values are not
			// clamped, so repeated presses can take them to zero or below.
			float eyeStep = 0.01f;
			// The else-if lets only one direction apply per frame, with the up key winning if both
			// are pressed.
			if (Input.GetKeyDown(keyUpEyeDistance))
			{
				eyeDistance += eyeStep;
				LogParameters();
			}
			else if (Input.GetKeyDown(keyDownEyeDistance))
			{
				eyeDistance -= eyeStep;
				LogParameters();
			}
			float focalStep = 0.5f;
			if (Input.GetKeyDown(keyUpFocalDistance))
			{
				focalDistance += focalStep;
				LogParameters();
			}
			else if (Input.GetKeyDown(keyDownFocalDistance))
			{
				focalDistance -= focalStep;
				LogParameters();
			}
			// Reset copies the distances from the camera control's anaglyph; without a
			// CameraControl it only logs the current values.
			if (Input.GetKeyDown(keyResetDistances))
			{
				if (cameraControl)
				{
					eyeDistance = cameraControl.anaglyph.eyeDistance;
					focalDistance = cameraControl.anaglyph.focalDistance;
				}
				LogParameters();
			}
		}
	}

	public virtual void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		// The output is built only from the two eye textures; the source image of this camera is
		// not drawn.
		RenderTexture.active = destination;
		GL.PushMatrix();
		// LoadOrtho maps 0..1 on both axes to the full target, so DrawQuad's unit square covers
		// it.
		GL.LoadOrtho();
		int pass = 0;
		// One quad per shader pass, which is two for the inline shader.
		while (pass < anaglyphMat.passCount)
		{
			anaglyphMat.SetPass(pass);
			DrawQuad();
			pass++;
		}
		GL.PopMatrix();
	}

	private void DrawQuad()
	{
		// The four vertices make one full-screen rectangle.
		GL.Begin(GL.QUADS);
		GL.TexCoord2(0, 0);
		GL.Vertex3(0, 0, zvalue);
		GL.TexCoord2(1, 0);
		GL.Vertex3(1, 0, zvalue);
		GL.TexCoord2(1, 1);
		GL.Vertex3(1, 1, zvalue);
		GL.TexCoord2(0, 1);
		GL.Vertex3(0, 1, zvalue);
		GL.End();
	}

	public virtual void Activate()
	{
		if (cameraControl)
		{
			eyeDistance = cameraControl.anaglyph.eyeDistance;
			focalDistance = cameraControl.anaglyph.focalDistance;
		}
		LogParameters();
		// Each eye is a new GameObject with a Camera that copies this camera's settings and is
		// then redirected to its own texture.
		leftEye = new GameObject("leftEye", new Type[1] { typeof(Camera) });
		rightEye = new GameObject("rightEye", new Type[1] { typeof(Camera) });
		leftEye.camera.CopyFrom(camera);
		rightEye.camera.CopyFrom(camera);
		leftEye.camera.targetTexture = leftEyeRT;
		rightEye.camera.targetTexture = rightEyeRT;
		leftEye.camera.depth = camera.depth - 2;
		rightEye.camera.depth = camera.depth - 1;
		leftEye.camera.renderingPath = camera.renderingPath;
		rightEye.camera.renderingPath = camera.renderingPath;
		leftEye.transform.position = transform.position + transform.TransformDirection(- eyeDistance, 0, 0);
		rightEye.transform.position = transform.position + transform.TransformDirection(eyeDistance, 0, 0);
		leftEye.transform.rotation = transform.rotation;
		rightEye.transform.rotation = transform.rotation;
		leftEye.transform.LookAt(transform.position + transform.TransformDirection(Vector3.forward) * focalDistance);
		rightEye.transform.LookAt(transform.position + transform.TransformDirection(Vector3.forward) * focalDistance);
		// Parenting after placement keeps the eyes moving with this camera between UpdateView
		// calls, and lets CameraBackground find CameraControl on the parent.
		leftEye.transform.parent = transform;
		rightEye.transform.parent = transform;
		camera.backgroundColor = new Color(0, 0, 0, 0);
		// The eyes draw the control's background texture themselves, since this camera's
		// background is now transparent black.
		if (cameraControl && cameraControl.BGTexture)
		{
			leftEye.AddComponent(typeof(CameraBackground));
			rightEye.AddComponent(typeof(CameraBackground));
		}
	}

	public virtual void Deactivate()
	{
		camera.backgroundColor = tempBackgroundColor;
		UnityEngine.Object.Destroy(leftEye);
		UnityEngine.Object.Destroy(rightEye);
		// GPU memory is released before the texture objects are destroyed.
		leftEyeRT.Release();
		rightEyeRT.Release();
		UnityEngine.Object.Destroy(anaglyphMat);
		UnityEngine.Object.Destroy(leftEyeRT);
		UnityEngine.Object.Destroy(rightEyeRT);
	}

	public virtual void AdjustRenderTexturesSize(int width, int height)
	{
		// A render texture's size can only be changed while it is not created, hence Release
		// before setting width and height.
		leftEyeRT.Release();
		rightEyeRT.Release();
		leftEyeRT.width = width;
		leftEyeRT.height = height;
		rightEyeRT.width = width;
		rightEyeRT.height = height;
		anaglyphMat.SetTexture("_LeftTex", leftEyeRT);
		anaglyphMat.SetTexture("_RightTex", rightEyeRT);
	}

	/// <summary>
	/// This and the two setters below touch only the eye cameras and need Activate to have created
	/// them.
	/// </summary>
	public virtual void SetCamerasFOV(float fieldOfView)
	{
		leftEye.camera.fieldOfView = fieldOfView;
		rightEye.camera.fieldOfView = fieldOfView;
	}

	public virtual void SetCamerasCullingMask(int cullingMask)
	{
		leftEye.camera.cullingMask = cullingMask;
		rightEye.camera.cullingMask = cullingMask;
	}

	public virtual void SetCamerasRenderingPath(RenderingPath renderingPath)
	{
		leftEye.camera.renderingPath = renderingPath;
		rightEye.camera.renderingPath = renderingPath;
	}

	/// <summary>
	/// A camera control's anaglyph distances, when there is one, take the place of the values
	/// passed in, as in Activate and the reset key.
	/// </summary>
	public virtual void SetDistances(float eyeDistance, float focalDistance)
	{
		// The new values are applied by UpdateView on the next LateUpdate.
		if (cameraControl)
		{
			eyeDistance = cameraControl.anaglyph.eyeDistance;
			focalDistance = cameraControl.anaglyph.focalDistance;
		}
		this.eyeDistance = eyeDistance;
		this.focalDistance = focalDistance;
	}

	public virtual void Main()
	{
	}
}
