/*
 * Copies the background colour of CameraManager's camera into the attached UserInterfaceObject's
 * _Color property and writes the _UseUV and _ReverseUV shader flags from the two toggles. This
 * happens on enable, and on every Update outside play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TimelineOverlayColourSetter : MonoBehaviourBase
{
    private Color previousColour;
    public bool ReverseUV;
    public bool UseUV = true;
    private UserInterfaceObject uiObject;

    private void Update()
    {
        if (!Application.isPlaying)
        {
            CheckBackgroundColour();
        }
    }

    private void CheckBackgroundColour()
    {
        if (uiObject == null)
        {
            uiObject = GetComponent<UserInterfaceObject>();
        }

        if (renderer != null)
        {
            Color cameraColour = CameraManager.Camera.backgroundColor;
            // The colour is written only when it differs from the last one seen, while the UV
            // flags are written on every call.
            if (previousColour != cameraColour)
            {
                uiObject.ApplyPerMaterialProperty("_Color", cameraColour);
            }

            if (UseUV)
            {
                uiObject.ApplyPerMaterialProperty("_UseUV", 0f);
            }
            else
            {
                uiObject.ApplyPerMaterialProperty("_UseUV", 1f);
            }

            if (ReverseUV)
            {
                uiObject.ApplyPerMaterialProperty("_ReverseUV", 1f);
            }
            else
            {
                uiObject.ApplyPerMaterialProperty("_ReverseUV", 0f);
            }

            previousColour = cameraColour;
        }
    }

    private void OnEnable()
    {
        CheckBackgroundColour();
    }
}
