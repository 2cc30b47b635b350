/*
 * Supplies the balance point an exercise reads. For hCTSIB it derives a centre of gravity from the
 * camera position and scales it into the same -1..1 range the force plate reports. Other exercises
 * read the centre of pressure from StaticVR directly. Plate half-sizes are read once, after the
 * first frame ends, with fixed fallback values if that read throws.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Solvira.Device.Tracker;
using Solvira.PatientManager;

/// <summary> This class is used to collect data from the headset or the Static Posturominac </summary>
public class DataInputManager : MonoBehaviour
{
    public Transform MainCamera;

    public static DataInputManager instance;

    public float StaticVRHalfWidth { get; private set; }
    public float StaticVRHalfLength { get; private set; }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    /// <summary>
    /// The plate size is read only after the first frame has ended. Dividing by 2000 halves it, so
    /// a reported width of 367 gives 0.1835, the same as the fallback 183.5 * 10 / 10000.
    /// </summary>
    IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        
        try
        {
            StaticVRHalfWidth = StaticVR_Manager.CurrentForcePlateDevice.GetSize().x / 2000;
            StaticVRHalfLength = StaticVR_Manager.CurrentForcePlateDevice.GetSize().y / 2000;
        }
        catch (System.Exception)
        {
            // Any exception from the plate query leaves these fixed half-sizes in place instead.
            StaticVRHalfWidth = 183.5f * 10 / 10000;
            StaticVRHalfLength = 119f * 10 / 10000;
        }

        // The compatibility flag is copied into StaticVR_Manager each time the initialization
        // event fires, not at this point.
        Communication.OnInitialization.AddListener(() =>
        {
            StaticVR_Manager.UseOldCoPAverage = Variables.Instance.MotionV2Compatibility;
        });
    }

    public Vector2 GetCurrentData()
    {
        if (Variables.Instance.CurrentExercise != Variables.Exercises.hCTSIB)
        {
            return StaticVR.GetCoP();
        }
        else
        {
            return GetValueFromHeadset();
        }
    }

    Vector3 gravityCenter;

    Vector2 GetValueFromHeadset()
    {
        gravityCenter = GetCoGFromHeadset();

        return SimulateStaticVROutput(new Vector2(gravityCenter.x, gravityCenter.z));
    }

    public Vector3 GetCoGFromHeadset()
    {
        // Lerping from the origin by 0.5527 takes that fraction of the camera position: a camera
        // at (0, 1.7, 0.1) gives about (0, 0.94, 0.055).
        return Vector3.Lerp(Vector3.zero, MainCamera.position, Constant.gravityCenterRatio);
    }

    /// <summary>
    /// Each axis is mapped from [-half, +half] to [0, 1], clamped, then mapped to [-1, 1]. With a
    /// half-width of 0.1835, x = 0.0917 gives about 0.75 and then 0.5, and any point past the edge
    /// gives ±1; the centre's z supplies the second axis.
    /// </summary>
    Vector2 SimulateStaticVROutput(Vector2 gravityCenter)
    {
        return new Vector2(Mathf.Clamp01(Mathf.InverseLerp(-StaticVRHalfWidth, StaticVRHalfWidth, gravityCenter.x)) * 2 - 1, Mathf.Clamp01(Mathf.InverseLerp(-StaticVRHalfLength, StaticVRHalfLength, gravityCenter.y)) * 2 - 1);
    }

    public Vector3 GetTrackerPosition()
    {
        // Returns zero when no tracker is registered; otherwise it returns the first tracker's
        // position.
        return TrackerManager.Count == 0 ? Vector3.zero : TrackerManager.GetTracker(0).position;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;

        Gizmos.DrawSphere(MainCamera.position, 0.1f);
        Gizmos.DrawSphere(gravityCenter, 0.1f);
        Gizmos.DrawLine(Vector3.zero, MainCamera.position);

    }
}
