/*
 * Drives the motion platform's gain factors from the current exercise. Start picks the mode after
 * the first frame. Update keeps sending a parking command or neutral modifiers every frame while
 * the device is ready. Two coroutines ramp the factors toward the configured amplitude or toward
 * zero. Other code reads the platform's angles through GetMotionVRAngles and can park the device.
 */
using UnityEngine;
using System.Collections;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Solvira.Device.Platform.Internal.MotionVR;

public class MotionVREventsManager : MonoBehaviour
{
    /// <summary>
    /// Once ParkMotionVR sets this, Update sends the parking messages every frame the device is
    /// ready. Nothing in this class clears it.
    /// </summary>
    private bool mustBeParked = false;

    // Singleton Instance
    public static MotionVREventsManager instance;

    // Script Setup
    void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
            return;
        }
    }

    private readonly float transitionDuration = 2.0f;

    IEnumerator Start()
    {
        // Setup runs only after the end of the first frame.
        yield return new WaitForEndOfFrame();
        
        // Flexible mode is turned on only for the SOT exercise and off for every other one.
        MotionVR_Manager.FlexibleModeEnabled = Variables.Instance.CurrentExercise == Variables.Exercises.SOT;

        // If Standstill then Start MotionVR since it won't be needed after
        if(Variables.Instance.CurrentExercise == Variables.Exercises.CTSIB_VR)
        {
            // Set MotionVR
            this.SetMotionVRFactors(0.0f, true);
            
            if(!MotionVR.IsReady())
                MotionVR_Manager.Unsafe_Activate();  
        } 
    }

    void Update()
    {
        // Permet de s'assurer que lorsque la hauteur de la plateforme est au sol, un envoi est bien fait pour retirer définitivement la calibration
        if(this.mustBeParked && MotionVR.IsReady())
        {
            // The cast result is checked before use, so a missing device skips the sends for that
            // frame.
            DynamicPlatformDevice_MotionVR device = (DynamicPlatformDevice_MotionVR)MotionVR_Manager.CurrentDynamicPlatformDevice;

            if(device)
            {
                device.Unsafe_SendInitToMotionVR(0.02f);
                // Sends four zero logical values alongside the init call on every parked frame.
                device.Unsafe_SendLogicalValuesToMotionVR(new int[4]);
            }
        }
        // Si l'appareil est en Standstill, reset MotionVR
        else if(Variables.Instance.CurrentExercise == Variables.Exercises.CTSIB_VR && MotionVR.IsReady())
        {
            // Sends neutral modifiers every frame while not parked in the CTSIB_VR exercise.
            MotionVR.SendModifiers(new LogicalModifiers( 0, 0, 0 ));
        }
    }

    // Return the angle from the motionVR
    public Vector2 GetMotionVRAngles()
    {
        // The modifiers converted to a Vector2 are multiplied by 12.
        return MotionVR.GetModifiers().ToVector2() * 12;
    }

    public void SetFactorWhenEnabled(float newValue)
    {
        Variables.Instance.MotionVRAmplitude = newValue;
    }

    // Enable / disable sway-referenced motion
    public void EnableSwayReferenced()
    {
        StartCoroutine(EnableSwayReferencedCoroutine());
    }

    public void DisableSwayReferenced()
    {
        StartCoroutine(DisableSwayReferencedCoroutine());
    }

    IEnumerator EnableSwayReferencedCoroutine()
    {
        // Interpolates linearly from the current FactorFront to the amplitude over
        // transitionDuration seconds. With a start of 0 and a target of 1, the factor is 0.25 at
        // 0.5 s. The loop exits before the lerp parameter reaches 1, so the call after it sets the
        // exact target.
        for(float elapsedTime = 0.0f, startFactor = MotionVR_Manager.FactorFront; elapsedTime < this.transitionDuration; elapsedTime += Time.deltaTime)
        {
            SetMotionVRFactors(Mathf.Lerp(startFactor, Variables.Instance.MotionVRAmplitude, elapsedTime / this.transitionDuration));
            yield return new WaitForEndOfFrame();
        }
        SetMotionVRFactors(Variables.Instance.MotionVRAmplitude);
    }

    IEnumerator DisableSwayReferencedCoroutine()
    {
        // Same ramp as the enable coroutine, but toward 0, finished by an exact final set.
        for(float elapsedTime = 0.0f, startFactor = MotionVR_Manager.FactorFront; elapsedTime < this.transitionDuration; elapsedTime += Time.deltaTime)
        {
            SetMotionVRFactors(Mathf.Lerp(startFactor, 0.0f, elapsedTime / this.transitionDuration));
            yield return new WaitForEndOfFrame();
        }
        SetMotionVRFactors(0.0f);
    }

    /// <summary>
    /// Without force, the front and rear factors are always set. The global factor follows them
    /// only when APSwayOnly is false.
    /// </summary>
    private void SetMotionVRFactors(float newFactor, bool force = false)
    {
        if(force)
        {
            MotionVR_Manager.FactorGlobal = newFactor;
        }
        else
        {
            MotionVR_Manager.FactorFront = newFactor;
            MotionVR_Manager.FactorRear = newFactor;

            if(!Variables.Instance.APSwayOnly)
            {
                MotionVR_Manager.FactorGlobal = newFactor;
            }
        }
    }

    // Bloquer l’émission de données MotionVR
    public void ParkMotionVR()
    {
        this.mustBeParked = true;
    }
}
