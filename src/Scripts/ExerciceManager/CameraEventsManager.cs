using UnityEngine;
using Solvira;
using Solvira.Device.Platform;

public class CameraEventsManager : MonoBehaviour
{
    /// <summary> Reference to the VR Camera transfrom </summary>
    public Transform VRCamera;

    /// <summary> Blackfiler gameobject reference </summary>
    public GameObject BlackFiler;

    /// <summary> Environment root gameobject reference </summary>
    public Transform EnvironmentRoot;

    /// <summary> Instance of this class </summary>
    public static CameraEventsManager instance;

    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    /// <summary> Set blackfiler enabled </summary>
    public void SetBlackFiler(bool enabled)
    {
        BlackFiler.SetActive(enabled);
    }

    public void SetSwayReferencedCamera(bool enabled)
    {
        // While enabled, the environment is a child of the camera and moves with every head
        // movement.
        EnvironmentRoot.SetParent(enabled ? VRCamera : null);
        // SetParent(null) keeps the world pose, so the root is put back at the origin with no
        // rotation.
        if (!enabled)
        {
            EnvironmentRoot.transform.position = Vector3.zero;
            EnvironmentRoot.transform.eulerAngles = Vector3.zero;
        }
    }

    public void ResetCameraSettings()
    {
        SetBlackFiler(false);
        SetSwayReferencedCamera(false);
    }
}
