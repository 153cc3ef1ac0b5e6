/*
 * Draws an on-screen navigator texture, centred horizontally at the bottom of the screen, and
 * turns mouse presses over regions of it into move and turn values for the active camera's
 * CameraControl. Start hides the scale and fixes the depth. Each Update then repositions the
 * texture and sends one SetGUIMoveTurn call.
 */
using UnityEngine;

[System.Serializable]
public class CameraNavigator : MonoBehaviour
{
    public CameraNavigator()
    {

    }

    public virtual void Start()
    {
        // With zero scale, the GUITexture is drawn at its pixel-inset size instead of being
        // stretched over the viewport.
        transform.localScale = Vector3.zero;
        
        float depth = 1;
        Vector3 localPosition = transform.localPosition;
        localPosition.z = depth;
        transform.localPosition = localPosition;
    }

    public virtual void Update()
    {
        Camera activeCamera = Dispatcher.cameras.GetActiveCamera();
        CameraControl activeControl = Dispatcher.cameras.GetActiveCameraControl();
        // Left pixel edge that centres the texture, e.g. a 1024-wide screen and a 150-wide texture
        // give 512 - 75 = 437.
        float left = Mathf.Round((float) (Screen.width / 2.0 - guiTexture.texture.width / 2.0));
        int bottom = 0;
        // GUITexture positions are in viewport space (0..1), so the pixel corner is converted with
        // the active camera.
        Vector3 viewportPoint = activeCamera.ScreenToViewportPoint(new Vector3(left, bottom, 0));
        Vector3 position = transform.position;
        position.x = viewportPoint.x;
        transform.position = position;
        position = transform.position;
        position.y = viewportPoint.y;
        transform.position = position;
        // Input.mousePosition uses screen pixels from the bottom-left, the same space as left and
        // bottom. The regions are tested in order and the first hit wins. A press outside every
        // region, or no press, sends (0, 0), so movement stops on the next frame.
        if ((Input.GetButton("Fire1") || Input.GetButton("Fire2")))
        {
            if (new Rect(left + 45, bottom + 42, 60, 62).Contains(Input.mousePosition))
            {
                activeControl.SetGUIMoveTurn(1, 0);
            }
            else
            {
                if (new Rect(left + 53, bottom + 11, 44, 31).Contains(Input.mousePosition))
                {
                    activeControl.SetGUIMoveTurn(-1, 0);
                }
                else
                {
                    if (new Rect(left + 11, bottom + 53, 33, 27).Contains(Input.mousePosition))
                    {
                        activeControl.SetGUIMoveTurn(0, -1);
                    }
                    else
                    {
                        if (new Rect(left + 106, bottom + 53, 33, 27).Contains(Input.mousePosition))
                        {
                            activeControl.SetGUIMoveTurn(0, 1);
                        }
                        else
                        {
                            activeControl.SetGUIMoveTurn(0, 0);
                        }
                    }
                }
            }
        }
        else
        {
            activeControl.SetGUIMoveTurn(0, 0);
        }
    }

    public virtual void Main()
    {

    }
}
