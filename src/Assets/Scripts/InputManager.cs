/*
 * While condition 2 or 5 runs, pressing C zeroes the environment root's rotation and lowers its
 * local position by Variables.Instance.Size / 100.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
    void Update()
    {
        // Platform Calibration
        if(Input.GetKeyDown(KeyCode.C))
        {
            if(SequenceManager.instance.GetCurrentCondition() == 2 || SequenceManager.instance.GetCurrentCondition() == 5)
            {
                CameraEventsManager.instance.EnvironmentRoot.localPosition = new Vector3(0.0f, - (Variables.Instance.Size / 100.0f), 0.0f);
                CameraEventsManager.instance.EnvironmentRoot.localEulerAngles = Vector3.zero;
            }
        }
    }
}
