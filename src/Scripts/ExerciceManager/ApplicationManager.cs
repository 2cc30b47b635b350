/*
 * Picks the current exercise when the component wakes, mapping the project index to an exercise
 * stored on the shared Variables instance; ExecuteAlways makes this run in the editor as well as
 * in play mode.
 */
using UnityEngine;

using Solvira.Device.Platform;

using Solvira.PatientManager;
using Solvira.Device.Platform.Internal;

using Solvira.Packages.HostingManager;

/// <summary> This class is used to configure the application at launch </summary>
[ExecuteAlways]
public class ApplicationManager : MonoBehaviour
{
    private void Awake()
    {
        SetExercice();
    }

    private void SetExercice()
    {
        switch (Projects.GetProjectIndex())
        {
            case 0:
                Variables.Instance.CurrentExercise = Variables.Exercises.hCTSIB;
                break;

            case 1:
                Variables.Instance.CurrentExercise = Variables.Exercises.CTSIB_VR;
                break;

            // Any index other than 0 or 1, negative ones included, falls back to SOT.
            default:
                Variables.Instance.CurrentExercise = Variables.Exercises.SOT;
                break;
        }
    }
}
