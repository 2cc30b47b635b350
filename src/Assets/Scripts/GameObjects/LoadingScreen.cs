/*
 * Tracks background processing progress for three result kinds (AP wavelets, ML wavelets and
 * polar) per condition and trial. Awake sizes progress grids and completion-flag grids to
 * conditionNumber × TrialNumber. Producers then report a fraction through the Set*Loading methods
 * and mark a finished cell through the Flag* methods. isProcessingDone counts the work as complete
 * when every cell is flagged in all three grids, at once for hCTSIB, or when a safety timer runs
 * out. LoadingAverage returns the mean progress, and DisplayAndExportResults switches to the
 * results panel.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour
{
    public Slider LoadingBar;
    public Text LoadingPercentageText;

    /// <summary>
    /// Time limit in seconds used by isProcessingDone.
    /// </summary>
    private float maxLoadingTime = 16f;

    private float[][] WaveletsAPLoading;
    private float[][] WaveletsMLLoading;
    private float[][] PolarLoading;

    private bool[][] WaveletsAPFlags;
    private bool[][] WaveletsMLFlags;
    private bool[][] PolarFlags;

    private int loadingCount;
    private float loadingPercentage;
    /// <summary>
    /// Advances only while isProcessingDone is being polled, and no method here resets it.
    /// </summary>
    private float safety_timer;
    private Coroutine exportCoroutine;

    public static LoadingScreen instance;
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

        LoadingBar.value = 0;

        // SequenceManager.conditionNumber and Variables.Instance.TrialNumber must already hold
        // their values when Awake runs, because they fix the grid sizes.
        WaveletsAPLoading = new float[SequenceManager.conditionNumber][];
        WaveletsMLLoading = new float[SequenceManager.conditionNumber][];
        PolarLoading = new float[SequenceManager.conditionNumber][];

        WaveletsAPFlags = new bool[SequenceManager.conditionNumber][];
        WaveletsMLFlags = new bool[SequenceManager.conditionNumber][];
        PolarFlags = new bool[SequenceManager.conditionNumber][];

        LoadingPercentageText.text = (0).ToString() + "%";

        for (int condition = 0; condition < SequenceManager.conditionNumber; condition++)
        {
            WaveletsAPLoading[condition] = new float[Variables.Instance.TrialNumber];
            WaveletsMLLoading[condition] = new float[Variables.Instance.TrialNumber];
            PolarLoading[condition] = new float[Variables.Instance.TrialNumber];

            WaveletsAPFlags[condition] = new bool[Variables.Instance.TrialNumber];
            WaveletsMLFlags[condition] = new bool[Variables.Instance.TrialNumber];
            PolarFlags[condition] = new bool[Variables.Instance.TrialNumber];
        }
    }

    private IEnumerator DisplayAndExportResults()
    {
        // Waits two frames before the panel swap.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        UIManager.instance.ResultsPanel.SetActive(true);
        gameObject.SetActive(false);
    }

    // ========================================================

    public void FlagWaveletAP(int condition, int trial)
    {
        // condition and trial are 0-based indices, unlike the 1-based trials used by ConditionUI.
        WaveletsAPFlags[condition][trial] = true;
    }

    public void FlagWaveletML(int condition, int trial)
    {
        WaveletsMLFlags[condition][trial] = true;
    }

    public void FlagPolar(int condition, int trial)
    {
        PolarFlags[condition][trial] = true;
    }

    private bool isProcessingDone()
    {
        // hCTSIB produces none of these results, so there is nothing to wait for.
        if (Variables.Instance.CurrentExercise == Variables.Exercises.hCTSIB)
        {
            return true;
        }

        // deltaTime is added before the comparison. For example, polled once per frame at 60 fps,
        // the check gives up after about 960 calls.
        if ((safety_timer += Time.deltaTime) > maxLoadingTime)
        {
            Debug.LogError("Loading was automatically aborted after " + maxLoadingTime.ToString() + " seconds.");
            return true;
        }

        for (int condition = 0; condition < SequenceManager.conditionNumber; condition++)
        {
            for (int trial = 0; trial < Variables.Instance.TrialNumber; trial++)
            {
                // Processing counts as unfinished while any single cell lacks any one of its three
                // flags.
                if (!WaveletsAPFlags[condition][trial] || !WaveletsMLFlags[condition][trial] || !PolarFlags[condition][trial])
                {
                    return false;
                }
            }
        }

        return true;
    }

    public void SetWaveletAPLoading(float value, int condition, int trial)
    {
        // Clamping keeps each entry within 0 to 1, so one out-of-range report cannot push the
        // average outside that range.
        WaveletsAPLoading[condition][trial] = Mathf.Clamp01(value);
    }

    public void SetWaveletMLLoading(float value, int condition, int trial)
    {
        WaveletsMLLoading[condition][trial] = Mathf.Clamp01(value);
    }

    public void SetPolarLoading(float value, int condition, int trial)
    {
        PolarLoading[condition][trial] = Mathf.Clamp01(value);
    }

    private float LoadingAverage()
    {
        loadingCount = 0;
        loadingPercentage = 0f;
        for (int condition = 0; condition < SequenceManager.conditionNumber; condition++)
        {
            for (int trial = 0; trial < Variables.Instance.TrialNumber; trial++)
            {
                loadingPercentage += WaveletsAPLoading[condition][trial];
                loadingPercentage += WaveletsMLLoading[condition][trial];
                loadingPercentage += PolarLoading[condition][trial];

                // Each cell adds three values. For example, 2 conditions × 3 trials give 18 values
                // in the average.
                loadingCount += 3;
            }
        }

        // If either dimension is zero, loadingCount stays 0 and the float division returns NaN.
        return (loadingPercentage / loadingCount);
    }
}
