/*
 * Keeps a list of cameras in ad, of which one is active, and routes zoom, FOV, culling, freeze,
 * rendering-path and anaglyph settings to their CameraControl components by index or by name.
 * Enabling a camera disables all the others and shows the navigator overlay only for unfrozen
 * Walking or ThirdPerson cameras. Match either switches at once or starts an animated flight on
 * the current control. Update then polls isCameraFlying and finishes the pending change through
 * _flyingMode and _newCameraIndex. Awake must create the navigator before Start or any switch
 * calls EnableCamera. The Dispatcher gets before- and after-change events.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Cameras : MonoBehaviour
{
    /// <summary>
    /// Index into ad. It is not checked when assigned, and the accessors that use it directly index
    /// ad without a bounds check.
    /// </summary>
    public int activeCameraIndex = 0;
    /// <summary>
    /// When true, the active camera carries an Anaglyph component, and every material's
    /// _IsDeferredRender flag is forced on.
    /// </summary>
    public bool anaglyph = false;
    /// <summary>
    /// Camera list. Each entry's game object name is the name that the string overloads match
    /// against.
    /// </summary>
    public Camera[] ad = new Camera[0];
    private GameObject cameraNavigator;
    /// <summary>
    /// Target index of a pending flight. It is only meaningful while _flyingMode is 2 and is reset
    /// to 0 afterwards.
    /// </summary>
    private int _newCameraIndex = 0;
    /// <summary>
    /// 0 means no flight, 1 means the active camera is flying back to its own origin, and 2 means
    /// it is flying toward camera _newCameraIndex before the switch.
    /// </summary>
    private int _flyingMode = 0;
    /// <summary>
    /// Keeps the EnableCamera call made from Start from calling
    /// Dispatcher.fpstweak.SetShadowDistance; later enables do call it.
    /// </summary>
    private bool _firstStart = true;
    private string CAMERA_NAVIGATOR = "Camera Navigator";
    private string PREFAB_NAVIGATOR = "Prefabs/Camera/Camera Navigator";

    public virtual void Awake()
    {
        // The prefab instance is renamed and parented under Utils.MainTemporary. It is reused for
        // every camera.
        cameraNavigator = (GameObject) Instantiate(Resources.Load(PREFAB_NAVIGATOR));
        cameraNavigator.name = CAMERA_NAVIGATOR;
        cameraNavigator.transform.parent = Utils.MainTemporary().transform;
    }

    public virtual void Start()
    {
        if (IsCameraValid(activeCameraIndex))
        {
            // If the start index is invalid, every camera keeps its scene state because nothing is
            // disabled.
            EnableCamera(activeCameraIndex);
        }
        if (anaglyph)
        {
            AttachAnaglyph(activeCameraIndex);
        }
        _firstStart = false;
    }

    /// <summary>
    /// SetShaderDeferredActive reads activeCameraIndex, not cameraIndex. Callers must therefore set
    /// activeCameraIndex before enabling.
    /// </summary>
    private void EnableCamera(int cameraIndex)
    {
        if (IsCameraValid(cameraIndex))
        {
            // Disabling all cameras also deactivates the navigator, so the !cameraNavigator.active
            // test below normally passes.
            DisableAllCamera();
            Camera camera = GetCamera(cameraIndex);
            CameraControl control = GetCameraControl(cameraIndex);
            camera.enabled = true;
            control.cameraActive = true;
            control.ResetCamera();
            SetShaderDeferredActive();
            if ((control.cameraMode == CameraModes.Walking || control.cameraMode == CameraModes.ThirdPerson) && (!control.freeze && !cameraNavigator.active))
            {
                cameraNavigator.active = true;
                // Puts the navigator on the same layer as the camera that is being enabled.
                cameraNavigator.gameObject.layer = camera.gameObject.layer;
            }
            else
            {
                cameraNavigator.active = false;
            }
            if (!_firstStart)
            {
                Dispatcher.fpstweak.SetShadowDistance(control.shadowDistance);
            }
        }
    }

    private void DisableCamera(int cameraIndex)
    {
        if (IsCameraValid(cameraIndex))
        {
            GetCamera(cameraIndex).enabled = false;
            GetCameraControl(cameraIndex).cameraActive = false;
            if (cameraNavigator.active)
            {
                cameraNavigator.active = false;
            }
        }
    }

    private void DisableAllCamera()
    {
        for (int i = 0; i < ad.Length; ++i)
        {
            DisableCamera(i);
        }
    }

    private void SetShaderDeferred(bool enabled)
    {
        // Scans every Renderer in the scene on each call and sets _IsDeferredRender to 1 or 0 only
        // on materials that declare it.
        foreach (Renderer renderer in UnityEngine.Object.FindObjectsOfType(typeof(Renderer)))
        {
            if (renderer && renderer.materials.Length > 0)
            {
                for (int i = 0; i < renderer.materials.Length; ++i)
                {
                    if (renderer.materials[i].HasProperty("_IsDeferredRender"))
                    {
                        renderer.materials[i].SetFloat("_IsDeferredRender", !enabled ? 0 : 1);
                    }
                }
            }
        }
    }

    public virtual void SetShaderDeferredActive()
    {
        // Anaglyph rendering sets the deferred flag whatever the camera's rendering path is;
        // otherwise the flag follows the active camera's actual path.
        if (anaglyph)
        {
            SetShaderDeferred(true);
        }
        else
        {
            SetShaderDeferred(GetCamera(activeCameraIndex).actualRenderingPath == RenderingPath.DeferredLighting);
        }
    }

    public virtual Camera GetCamera(int cameraIndex)
    {
        // Does no range check; callers are expected to pass an index that IsCameraValid accepts.
        return ad[cameraIndex].camera;
    }

    public virtual Camera GetCamera(string cameraName)
    {
        var index = GetCameraIndex(cameraName);
        return index == -1 ? null : GetCamera(index);
    }

    public virtual Camera GetActiveCamera()
    {
        return GetCamera(activeCameraIndex);
    }

    public virtual CameraControl GetCameraControl(int cameraIndex)
    {
        // Returns null if the entry's object has no CameraControl, which is one of the cases
        // IsCameraValid rejects.
        return (CameraControl) ad[cameraIndex].gameObject.GetComponent(typeof(CameraControl));
    }

    public virtual CameraControl GetCameraControl(string cameraName)
    {
        var index = GetCameraIndex(cameraName);
        return index == -1 ? null : GetCameraControl(index);
    }

    public virtual CameraControl GetActiveCameraControl()
    {
        return GetCameraControl(activeCameraIndex);
    }

    public virtual string GetCameraName(int cameraIndex)
    {
        // Returns an empty string for an empty list or an out-of-range index. Otherwise it returns
        // the name of the object that holds the control.
        return ad.Length == 0 ? string.Empty : (cameraIndex < 0 || cameraIndex > ad.Length - 1) ? string.Empty : GetCameraControl(cameraIndex).gameObject.name;
    }

    public virtual string GetActiveCameraName()
    {
        return GetCameraName(activeCameraIndex);
    }

    /// <summary>
    /// Compares trimmed, lower-cased names, so " Main " finds an object named "main". The first
    /// match wins and -1 means not found.
    /// </summary>
    public virtual int GetCameraIndex(string cameraName)
    {
        int result = -1;
        cameraName = cameraName.Trim();
        cameraName = cameraName.ToLower();
        for (int i = 0; i < ad.Length; ++i)
        {
            string name = GetCameraName(i);
            name = name.Trim();
            name = name.ToLower();
            if (name == cameraName)
            {
                result = i;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Each check runs only if the earlier ones passed, so ad is never indexed out of range and
    /// null entries are rejected before GetCamera is called.
    /// </summary>
    public virtual bool IsCameraValid(int cameraIndex)
    {
        bool valid = ad.Length > 0;
        if (valid)
        {
            valid = cameraIndex >= 0;
        }
        if (valid)
        {
            valid = cameraIndex < ad.Length;
        }
        if (valid)
        {
            valid = ad[cameraIndex] != null;
        }
        if (valid)
        {
            valid = GetCamera(cameraIndex) != null;
        }
        if (valid)
        {
            valid = GetCameraControl(cameraIndex) != null;
        }
        return valid;
    }

    public virtual bool IsCameraValid(string cameraName)
    {
        bool valid = false;
        int index = GetCameraIndex(cameraName);
        if (index != -1)
        {
            valid = IsCameraValid(index);
        }
        return valid;
    }

    public virtual void Update()
    {
        // Does nothing until the flight started by Match reports that it has ended.
        if (((_flyingMode > 0) && !GetActiveCameraControl().isCameraFlying))
        {
            switch (_flyingMode)
            {
                case 1:
                    EnableCamera(activeCameraIndex);
                    // Mode 1 returns to the same camera, so the old and new names in the event are
                    // the same.
                    Dispatcher.DispatchCameraChange(GetActiveCameraName(), GetActiveCameraName());
                    break;
                case 2:
                    // The event is dispatched before activeCameraIndex changes, so the first name
                    // is still the camera that flew.
                    Dispatcher.DispatchCameraChange(GetActiveCameraName(), GetCameraName(_newCameraIndex));
                    if (anaglyph)
                    {
                        DetachAnaglyph(activeCameraIndex);
                        AttachAnaglyph(_newCameraIndex);
                    }
                    activeCameraIndex = _newCameraIndex;
                    EnableCamera(activeCameraIndex);
                    GetActiveCameraControl().ResetCamera();
                    break;
            }
            _flyingMode = 0;
            _newCameraIndex = 0;
        }
    }

    /// <summary>
    /// Cameras in Freeview, Animated, Walking or ThirdPerson mode on either side switch at once. So
    /// do two different cameras whose backgrounds differ: both clear to depth but have different
    /// BGTexture, or only one of them clears to depth. Any other pair flies: the same index flies
    /// back to its origin (mode 1), and a different one flies toward the new camera's transform,
    /// target, FOV, shadow distance and culling mask (mode 2). Update then completes the change.
    /// </summary>
    public virtual void Match(int newCameraIndex, float flyingTime, bool interpolation)
    {
        if ((IsCameraValid(activeCameraIndex) && IsCameraValid(newCameraIndex)))
        {
            Camera activeCamera = GetActiveCamera();
            CameraControl activeControl = GetActiveCameraControl();
            Camera newCamera = GetCamera(newCameraIndex);
            CameraControl newControl = GetCameraControl(newCameraIndex);
            if (((activeControl.cameraMode == CameraModes.Freeview || newControl.cameraMode == CameraModes.Freeview) || (activeControl.cameraMode == CameraModes.Animated || newControl.cameraMode == CameraModes.Animated) || (activeControl.cameraMode == CameraModes.Walking || newControl.cameraMode == CameraModes.Walking) || (activeControl.cameraMode == CameraModes.ThirdPerson || newControl.cameraMode == CameraModes.ThirdPerson)))
            {
                Switch(newCameraIndex);
            }
            else
            {
                if ((activeCameraIndex != newCameraIndex) && (((activeCamera.clearFlags == CameraClearFlags.Depth) && (newCamera.clearFlags == CameraClearFlags.Depth) && (activeControl.BGTexture != newControl.BGTexture)) || ((activeCamera.clearFlags == CameraClearFlags.Depth) && (newCamera.clearFlags != CameraClearFlags.Depth)) || ((activeCamera.clearFlags != CameraClearFlags.Depth) && (newCamera.clearFlags == CameraClearFlags.Depth))))
                {
                    Switch(newCameraIndex);
                }
                else
                {
                    Dispatcher.DispatchBeforeCameraChange(GetActiveCameraName(), GetCameraName(newCameraIndex));
                    if (flyingTime > 0)
                    {
                        // Overwrites the active control's flight time permanently. A value of 0
                        // keeps the time that is already set.
                        activeControl.controls.flyingTime = flyingTime;
                    }
                    if ((activeCameraIndex == newCameraIndex))
                    {
                        activeControl.FlyToOrig(interpolation);
                        _flyingMode = 1;
                    }
                    else
                    {
                        // The target camera is reset first, so its transform and target are read
                        // from its reset state.
                        newControl.ResetCamera();
                        activeControl.FlyTo(newCamera.transform, newControl.target, newCamera.fieldOfView, newControl.shadowDistance, newCamera.cullingMask, interpolation);
                        _newCameraIndex = newCameraIndex;
                        _flyingMode = 2;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The overloads default flyingTime to 0, which keeps the current time, and interpolation to
    /// false.
    /// </summary>
    public virtual void Match(int newCameraIndex, float flyingTime)
    {
        Match(newCameraIndex, flyingTime, false);
    }

    public virtual void Match(int newCameraIndex, bool interpolation)
    {
        Match(newCameraIndex, 0, interpolation);
    }

    public virtual void Match(int newCameraIndex)
    {
        Match(newCameraIndex, 0, false);
    }

    /// <summary>
    /// Unknown names are ignored silently, as in all the name-based overloads below.
    /// </summary>
    public virtual void Match(string newCameraName, float flyingTime, bool interpolation)
    {
        int index = GetCameraIndex(newCameraName);
        if (index != -1)
        {
            Match(index, flyingTime, interpolation);
        }
    }

    public virtual void Match(string newCameraName, float flyingTime)
    {
        Match(newCameraName, flyingTime, false);
    }

    public virtual void Match(string newCameraName, bool interpolation)
    {
        Match(newCameraName, 0, interpolation);
    }

    public virtual void Match(string newCameraName)
    {
        Match(newCameraName, 0, false);
    }

    /// <summary>
    /// Changes camera at once and drops any flight in progress. activeControl is captured before
    /// activeCameraIndex changes, so the final ResetCamera applies to the camera being left, while
    /// EnableCamera has already reset the new one.
    /// </summary>
    public virtual void Switch(int newCameraIndex)
    {
        if ((IsCameraValid(activeCameraIndex) && IsCameraValid(newCameraIndex)))
        {
            Dispatcher.DispatchBeforeCameraChange(GetActiveCameraName(), GetCameraName(newCameraIndex));
            CameraControl activeControl = GetActiveCameraControl();
            if (activeControl.isCameraFlying)
            {
                _flyingMode = 0;
                _newCameraIndex = 0;
                activeControl.isCameraFlying = false;
            }
            Dispatcher.DispatchCameraChange(GetActiveCameraName(), GetCameraName(newCameraIndex));
            // Switching to the camera that is already active leaves its Anaglyph component in
            // place.
            if ((anaglyph && (activeCameraIndex != newCameraIndex)))
            {
                DetachAnaglyph(activeCameraIndex);
                AttachAnaglyph(newCameraIndex);
            }
            activeCameraIndex = newCameraIndex;
            EnableCamera(activeCameraIndex);
            activeControl.ResetCamera();
        }
    }

    public virtual void Switch(string newCameraName)
    {
        int index = GetCameraIndex(newCameraName);
        if (index != -1)
        {
            Switch(index);
        }
    }

    /// <summary>
    /// If a flight to another camera (mode 2) is under way, it completes the switch at once instead
    /// of waiting for Update. Either way it clears the pending state and resets the control that
    /// was active on entry.
    /// </summary>
    public virtual void ResetCamera()
    {
        if (IsCameraValid(activeCameraIndex))
        {
            CameraControl activeControl = GetActiveCameraControl();
            if (activeControl.isCameraFlying)
            {
                activeControl.isCameraFlying = false;
                if (_flyingMode == 2)
                {
                    if (anaglyph)
                    {
                        DetachAnaglyph(activeCameraIndex);
                        AttachAnaglyph(_newCameraIndex);
                    }
                    activeCameraIndex = _newCameraIndex;
                    EnableCamera(activeCameraIndex);
                }
                _flyingMode = 0;
                _newCameraIndex = 0;
                activeControl.ResetCamera();
            }
            else
            {
                _flyingMode = 0;
                _newCameraIndex = 0;
                activeControl.ResetCamera();
            }
        }
    }

    public virtual void SetRotating(int cameraIndex, bool rotating)
    {
        if (IsCameraValid(cameraIndex))
        {
            GetCameraControl(cameraIndex).rotating.isRotating = rotating;
        }
    }

    public virtual void SetRotating(string cameraName, bool rotating)
    {
        int index = GetCameraIndex(cameraName);
        if (index != -1)
        {
            SetRotating(index, rotating);
        }
    }

    public virtual void SetRotatingActive(bool rotating)
    {
        SetRotating(activeCameraIndex, rotating);
    }

    public virtual void SetZoom(int cameraIndex, float distance)
    {
        if (IsCameraValid(cameraIndex))
        {
            GetCameraControl(cameraIndex).SetZoomDistance(distance);
        }
    }

    public virtual void SetZoom(string cameraName, float distance)
    {
        int index = GetCameraIndex(cameraName);
        if (index != -1)
        {
            SetZoom(index, distance);
        }
    }

    public virtual void SetZoomActive(float distance)
    {
        SetZoom(activeCameraIndex, distance);
    }

    /// <summary>
    /// Maps a clamped 1 to 100 percent linearly between the zoom limits. With min 2 and max 12, 50
    /// gives 2 + 0.5 × 10 = 7, and 0 is clamped to 1, which gives 2.1.
    /// </summary>
    public virtual void SetZoomInPercent(int cameraIndex, int distancePercent)
    {
        if (IsCameraValid(cameraIndex))
        {
            distancePercent = Mathf.Clamp(distancePercent, 1, 100);
            CameraControl control = GetCameraControl(cameraIndex);
            float distance = control.zoom.minDistance + (distancePercent / 100.0f * (control.zoom.maxDistance - control.zoom.minDistance));
            control.SetZoomDistance(distance);
        }
    }

    public virtual void SetZoomInPercent(string cameraName, int distancePercent)
    {
        int index = GetCameraIndex(cameraName);
        if (index != -1)
        {
            SetZoomInPercent(index, distancePercent);
        }
    }

    public virtual void SetZoomInPercentActive(int distancePercent)
    {
        SetZoomInPercent(activeCameraIndex, distancePercent);
    }

    public virtual void SetFOV(int cameraIndex, float fieldOfView)
    {
        if (IsCameraValid(cameraIndex))
        {
            GetCameraControl(cameraIndex).SetFOV(fieldOfView);
        }
    }

    public virtual void SetFOV(string cameraName, float fieldOfView)
    {
        int index = GetCameraIndex(cameraName);
        if (index != -1)
        {
            SetFOV(index, fieldOfView);
        }
    }

    public virtual void SetFOVActive(float fieldOfView)
    {
        SetFOV(activeCameraIndex, fieldOfView);
    }

    public virtual void SetPanLeftButton(int cameraIndex, bool active)
    {
        if (IsCameraValid(cameraIndex))
        {
            GetCameraControl(cameraIndex).controls.panLeftButton = active;
        }
    }

    public virtual void SetPanLeftButton(string cameraName, bool active)
    {
        int index = GetCameraIndex(cameraName);
        if (index != -1)
        {
            SetPanLeftButton(index, active);
        }
    }

    public virtual void SetPanLeftButtonActive(bool active)
    {
        SetPanLeftButton(activeCameraIndex, active);
    }

    /// <summary>
    /// Only the active camera is touched. The deferred flag is refreshed afterwards because it
    /// depends on the anaglyph setting.
    /// </summary>
    public virtual void SetAnaglyph(bool active)
    {
        if (active)
        {
            AttachAnaglyph(activeCameraIndex);
            anaglyph = true;
        }
        else
        {
            DetachAnaglyph(activeCameraIndex);
            anaglyph = false;
        }
        SetShaderDeferredActive();
    }

    private void AttachAnaglyph(int cameraIndex)
    {
        Anaglyph component = (Anaglyph) GetCamera(cameraIndex).gameObject.GetComponent(typeof(Anaglyph));
        // Adds the component only if none is present, so repeated attaches leave one component.
        if (!component)
        {
            GetCamera(cameraIndex).gameObject.AddComponent(typeof(Anaglyph));
        }
    }

    private void DetachAnaglyph(int cameraIndex)
    {
        Anaglyph component = (Anaglyph) GetCamera(cameraIndex).gameObject.GetComponent(typeof(Anaglyph));
        if (component)
        {
            // Deactivate runs before Destroy. Unity carries out Destroy at the end of the current
            // frame.
            component.Deactivate();
            UnityEngine.Object.Destroy(component);
        }
    }

    public virtual bool GetAnaglyph()
    {
        return anaglyph;
    }

    /// <summary>
    /// Resizes the anaglyph render textures only when anaglyph is on and the active camera has the
    /// component.
    /// </summary>
    public virtual void AdjustAnaglyphSize(int width, int height)
    {
        if (anaglyph)
        {
            Anaglyph component = (Anaglyph) GetCamera(activeCameraIndex).gameObject.GetComponent(typeof(Anaglyph));
            if (component)
            {
                component.AdjustRenderTexturesSize(width, height);
            }
        }
    }

    public virtual void SetCullingMask(int cameraIndex, int layerMask)
    {
        if (IsCameraValid(cameraIndex))
        {
            GetCameraControl(cameraIndex).SetCullingMask(layerMask);
        }
    }

    public virtual void SetCullingMask(string cameraName, int layerMask)
    {
        int index = GetCameraIndex(cameraName);
        if (index != -1)
        {
            SetCullingMask(index, layerMask);
        }
    }

    public virtual void SetCullingMaskActive(int layerMask)
    {
        SetCullingMask(activeCameraIndex, layerMask);
    }

    public virtual void SetFreeze(int cameraIndex, bool freeze)
    {
        if (IsCameraValid(cameraIndex))
        {
            GetCameraControl(cameraIndex).freeze = freeze;
        }
    }

    public virtual void SetFreeze(string cameraName, bool freeze)
    {
        int index = GetCameraIndex(cameraName);
        if (index != -1)
        {
            SetFreeze(index, freeze);
        }
    }

    public virtual void SetFreezeActive(bool freeze)
    {
        SetFreeze(activeCameraIndex, freeze);
    }

    public virtual void SetRenderingPath(int cameraIndex, RenderingPath renderingPath)
    {
        if (IsCameraValid(cameraIndex))
        {
            GetCameraControl(cameraIndex).SetRenderingPath(renderingPath);
            // The shader flag follows only the active camera, so changing another camera's path
            // does not refresh it.
            if (cameraIndex == activeCameraIndex)
            {
                SetShaderDeferredActive();
            }
        }
    }

    public virtual void SetRenderingPath(string cameraName, RenderingPath renderingPath)
    {
        int index = GetCameraIndex(cameraName);
        if (index != -1)
        {
            SetRenderingPath(index, renderingPath);
        }
    }

    public virtual void SetRenderingPathActive(RenderingPath renderingPath)
    {
        SetRenderingPath(activeCameraIndex, renderingPath);
    }

    public virtual GameObject CameraNavigator()
    {
        return cameraNavigator;
    }

    public virtual void Main()
    {

    }
}
