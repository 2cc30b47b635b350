/*
 * Runs an assessment as a flat sequence of condition indices, one entry per trial. StartTrial sets
 * up the next entry, Update times it, and FixedUpdate records and draws one sample per physics
 * step. EndTrial then waits for StatokinesigramDrawer to report its ellipse before scoring the
 * trial and advancing. currentSequenceIndex points at the running entry until EndTrial increments
 * it, and trialsPerCondition counts trials started per condition, so RestartPreviousTrial must
 * roll both back together. Once the last entry is done, the next StartTrial exports through
 * SaveManager and quits.
 */
using System.Collections;
using UnityEngine;

public class SequenceManager : MonoBehaviour
{
    public const int conditionNumber = 6;

    private int[] ConditionsSequence;
    private int currentSequenceIndex;
    private int currentCondition;
    /// <summary>
    /// Counts trials started per condition, so once SetNextTrial runs, a condition's first trial
    /// reads 1, not 0.
    /// </summary>
    private int[] trialsPerCondition;
    private bool sequenceIsRunning;
    private float elapsedTime;
    public static SequenceManager instance;
    private bool ellipseDone;

    private void OnDisable()
    {
        Debug.Log("Sequence manager disabled");
    }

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

        // The sequence is built only when Communication raises OnInitialization.
        // InitConditionsSequence must run before InitVariables, which reads its first entry.
        Solvira.PatientManager.Communication.OnInitialization.AddListener(() =>
        {
            InitConditionsSequence();
            InitVariables();
        });
    }

    private void Update()
    {
        if (sequenceIsRunning)
        {
            elapsedTime += Time.deltaTime;
            // Shows the elapsed fraction of ConditionDuration, so 5 s of 20 s gives 0.25.
            SetCurrentTimerSlider(elapsedTime / Variables.Instance.ConditionDuration);
            if (elapsedTime >= Variables.Instance.ConditionDuration)
            {
                // EndTrial clears sequenceIsRunning before its first yield, so the coroutine is
                // not started again on the next frame.
                StartCoroutine(EndTrial());
            }
        }
    }

    private void FixedUpdate()
    {
        if (sequenceIsRunning)
        {
            DataOutputManager.instance.AddValue(elapsedTime, DataInputManager.instance.GetCurrentData(), currentCondition, GetCurrentTrialNumber());
            StatokinesigramDrawer.instance.DrawPoint(DataOutputManager.instance.GetLastValue(currentCondition, GetCurrentTrialNumber()));
        }
    }

    public int GetCurrentCondition()
    {
        return currentCondition;
    }

    public int GetNextCondition()
    {
        if (!AssessmentIsOver())
        {
            return ConditionsSequence[currentSequenceIndex];
        }
        else
        {
            // After all entries have run, returns the current condition plus one, capped at 5.
            return (Mathf.Min(Mathf.Min(GetCurrentCondition() + 1, conditionNumber - 1), conditionNumber));
        }
    }

    public int GetPreviousCondition()
    {
        // While a trial runs the index still points at it, so this returns the condition of the
        // trial before it, or 0 at the start.
        if (currentSequenceIndex > 0)
        {
            return (ConditionsSequence[currentSequenceIndex - 1]);
        }
        else
        {
            return 0;
        }
    }

    public int GetCurrentTrialNumber()
    {
        return trialsPerCondition[currentCondition];
    }

    public int GetPreviousTrialNumber(int condition)
    {
        return (trialsPerCondition[condition] - 1);
    }

    public bool AssessmentIsOver()
    {
        return (currentSequenceIndex >= ConditionsSequence.Length);
    }

    private void InitConditionsSequence()
    {
        // Filled condition-major, so TrialNumber 2 gives 0,0,1,1,2,2,3,3,4,4,5,5 before any
        // shuffle.
        ConditionsSequence = new int[(Variables.Instance.TrialNumber * conditionNumber)];
        int seqIndex = 0;

        for (int condition = 0; condition < conditionNumber; condition++)
        {
            for (int trial = 0; trial < Variables.Instance.TrialNumber; trial++)
            {
                ConditionsSequence[seqIndex] = condition;
                seqIndex++;
            }
        }

        if (Variables.Instance.RandomSequenceOrder)
        {
            RandomizeSequence(ConditionsSequence);
        }
    }

    private void InitVariables()
    {
        currentSequenceIndex = 0;
        currentCondition = ConditionsSequence[currentSequenceIndex];
        trialsPerCondition = new int[conditionNumber];
        elapsedTime = 0;
    }

    private void InitCondition()
    {
        // The close-eyes cue plays when entering condition 1 or 4 from any other condition, and
        // the open-eyes cue when leaving them. Moving between 1 and 4 plays nothing.
        if ((currentCondition == 1 || currentCondition == 4) && (GetPreviousCondition() != 4 && GetPreviousCondition() != 1)) 
            AudioManager.instance.PlayCloseEyes();
        else if ((currentCondition != 1 && currentCondition != 4) && (GetPreviousCondition() == 4 || GetPreviousCondition() == 1))
            AudioManager.instance.PlayOpenEyes();

        CameraEventsManager.instance.SetBlackFiler(currentCondition == 1 || currentCondition == 4);
        CameraEventsManager.instance.SetSwayReferencedCamera(currentCondition == 2 || currentCondition == 5);
        // In the SOT exercise, sway referencing is switched on for conditions 3 to 5, and
        // SetNextTrial switches it off for 0 to 2.
        if (Variables.Instance.CurrentExercise == Variables.Exercises.SOT && currentCondition > 2)
        {
            MotionVREventsManager.instance.EnableSwayReferenced();
        }
    }

    private static void RandomizeSequence(int[] array)
    {
        int n = array.Length;
        while (n > 1)
        {
            // A Fisher–Yates shuffle. Random.Range excludes its upper bound, so k runs from 0 to
            // the decremented n.
            int k = Random.Range(0, n--);
            int temp = array[n];
            array[n] = array[k];
            array[k] = temp;
        }

        // The first 0 is moved to the front, then the first 1 to index 1, so a randomized sequence
        // always opens with conditions 0 and 1. By then no 1 can sit at index 0.
        int pos = System.Array.IndexOf(array, 0);
        int temp2 = array[0];
        array[0] = array[pos];
        array[pos] = temp2;

        int pos2 = System.Array.IndexOf(array, 1);
        int temp3 = array[1];
        array[1] = array[pos2];
        array[pos2] = temp3;
    }

    private void SetNextTrial()
    {
        currentCondition = ConditionsSequence[currentSequenceIndex];
        // Incremented before the UI refresh, so the blinking LED is that of the trial about to
        // run.
        trialsPerCondition[currentCondition]++;
        RefreshConditionsUI();
        if (Variables.Instance.CurrentExercise == Variables.Exercises.SOT && currentCondition < 3)
        {
            MotionVREventsManager.instance.DisableSwayReferenced();
        }
    }

    public void StartTrial()
    {
        UIManager.instance.FallButton.SetActive(true);
        if (!AssessmentIsOver())
        {
            // SetNextTrial must come before InitCondition, which reads the updated
            // currentCondition.
            SetNextTrial();
            InitCondition();
            sequenceIsRunning = true;
        }
        else
        {
            StartCoroutine(EndOfAssessment());
        }
    }

    IEnumerator EndTrial()
    {
        sequenceIsRunning = false;
        elapsedTime = 0;

        UIManager.instance.FallButton.SetActive(false);
        if (Variables.Instance.StableBetweenTrials) MotionVREventsManager.instance.DisableSwayReferenced();

        StatokinesigramDrawer.instance.DrawEllipse(currentCondition, GetCurrentTrialNumber());

        // StatokinesigramDrawer calls EllipseIsDone from its callback. The flag is reset
        // afterwards so the next trial waits again.
        while (!ellipseDone)
        {
            yield return new WaitForEndOfFrame();
        }

        ellipseDone = false;
        EquilibriumScore.instance.SetEquilibriumScore(currentCondition, GetCurrentTrialNumber());
        DataOutputManager.instance.SetVelocity(currentCondition, GetCurrentTrialNumber());

        StatokinesigramDrawer.instance.ClearPoints();

        // Advancing the index leaves currentCondition as it is, so MarkCurrentTrialDone still
        // addresses the finished trial.
        currentSequenceIndex++;
        MarkCurrentTrialDone();

        if (currentSequenceIndex < ConditionsSequence.Length)
        {
            CameraEventsManager.instance.ResetCameraSettings();
        }
        else
        {
            MotionVREventsManager.instance.DisableSwayReferenced();
        }
        UIManager.instance.NotificationEndTrial.SetActive(true);
    }

    /// <summary>
    /// Needs at least one finished trial, since it steps currentSequenceIndex back by one and at 0
    /// would read index -1. UI, positions and fall flag are cleared while the count still names the
    /// trial being undone. The count is then decremented, so StartTrial's SetNextTrial brings it
    /// back to the same number.
    /// </summary>
    public void RestartPreviousTrial()
    {
        MarkCurrentTrialUndone();
        DataOutputManager.instance.ClearPositions(currentCondition, GetCurrentTrialNumber());
        DataOutputManager.instance.SetFall(false, currentCondition, GetCurrentTrialNumber());
        RefreshConditionsUI();
        trialsPerCondition[currentCondition]--;
        currentCondition = ConditionsSequence[--currentSequenceIndex];
        StartTrial();
    }

    public void SetFall(int condition, int trial, bool hasFallen)
    {
        DataOutputManager.instance.SetFall(hasFallen, condition, trial);
        LeftPanelUIManager.instance.ConditionPanels[condition].SetFall(condition, trial, hasFallen);
    }

    public bool ToggleFall(int condition, int trial)
    {
        bool hasFallen = !DataOutputManager.instance.HasFallen(condition, trial);
        SetFall(condition, trial, hasFallen);
        return hasFallen;
    }

    public void InterruptTrial()
    {
        // Marks the running trial as a fall, then ends it early through the usual EndTrial path.
        SetFall(currentCondition, GetCurrentTrialNumber(), true);
        StartCoroutine(EndTrial());
    }

    IEnumerator EndOfAssessment()
    {
        MotionVREventsManager.instance.ParkMotionVR();
        UIManager.instance.PlatformPanel.SetActive(false);
        // The export runs two frames after parking and hiding the panel. Application.Quit has no
        // effect inside the Unity Editor.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        SaveManager.instance.ExportData();

        if (Variables.Instance.Research)
        {
            RawDataSerializer.instance.ExportFile();
        }

        Application.Quit();
    }

    public void EllipseIsDone()
    {
        ellipseDone = true;
    }

    private void RefreshConditionsUI()
    {
        HighlightCurrentCondition();
        HighlightCurrentTrial();
    }

    private void HighlightCurrentCondition()
    {
        LeftPanelUIManager.instance.HighlightPanel(currentCondition);
    }

    private void HighlightCurrentTrial()
    {
        LeftPanelUIManager.instance.ConditionPanels[currentCondition].BlinkLED(GetCurrentTrialNumber());
    }

    private void MarkCurrentTrialDone()
    {
        LeftPanelUIManager.instance.ConditionPanels[currentCondition].SetLEDValidated(GetCurrentTrialNumber());
        // The score is read at the trial count minus one, so count 1 reads trial 0.
        LeftPanelUIManager.instance.ConditionPanels[currentCondition].SetScore(currentCondition, GetCurrentTrialNumber(), DataOutputManager.instance.GetEquilibrium(GetCurrentCondition(), GetCurrentTrialNumber() - 1));
    }

    private void MarkCurrentTrialUndone()
    {
        LeftPanelUIManager.instance.ConditionPanels[currentCondition].SetLEDOff(GetCurrentTrialNumber());
        LeftPanelUIManager.instance.ConditionPanels[currentCondition].SetScore(currentCondition, GetCurrentTrialNumber(), 0);
    }

    private void SetCurrentTimerSlider(float newValue)
    {
        LeftPanelUIManager.instance.ConditionPanels[currentCondition].SetTimerFeedbackSlider(newValue);
    }
}
