/*
 * Runs the screen shown between sequences. Each time it is enabled, it shows the icons and texts
 * of the next condition and decides whether the warning panel and the release-motion button
 * appear. Except on the first enable, it also shows the fall and restart buttons for the trial
 * just finished. ToggleFall flips the fall mark of that previous trial through SequenceManager and
 * recolors the button, and disabling the screen resets the button color. Once the assessment is
 * over, the next button shows the localized Results label.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class NotificationNextSequence : MonoBehaviour
{
    public Image VisionIcon;
    public Image SupportIcon;
    public Text VisionDescription;
    public Text SupportDescription;

    public GameObject WarningPanel;
    public Text WarningText;

    public Button ReleaseMotionButton;
    public Button FallButton;
    public Button RestartButton;
    public Button NextButton;

    /// <summary>
    /// The first enable has no finished trial, so the fall and restart buttons stay hidden then.
    /// </summary>
    private bool firstStart = true;

    private void Start()
    {
        ReleaseMotionButton.gameObject.SetActive(false);
        // Unity runs Start after the first OnEnable, so this text is chosen once, from the
        // exercise type, for the object's lifetime.
        WarningText.text = Variables.Instance.CurrentExercise == Variables.Exercises.SOT ? LocalizationManager.GetTranslation("Warning MotionVR") : LocalizationManager.GetTranslation("Warning Balance Pad");
    }

    void OnEnable()
    {
        DescribeNextCondition();
        SetWarning();

        ReleaseButtonBehaviour();

        // The fall button appears only when the previous trial is not already recorded as a fall.
        // The trial passed is the previous trial number plus one.
        FallButton.gameObject.SetActive(!firstStart && !DataOutputManager.instance.HasFallen(SequenceManager.instance.GetPreviousCondition(), SequenceManager.instance.GetPreviousTrialNumber(SequenceManager.instance.GetPreviousCondition()) + 1));
        RestartButton.gameObject.SetActive(!firstStart);

        if (!firstStart && SequenceManager.instance.AssessmentIsOver())
        {
            NextButton.GetComponentInChildren<Text>().text = LocalizationManager.GetTranslation("Results");
        }

        firstStart = false;
    }

    void OnDisable()
    {
        ResetFallButton();
    }

    // =====================================================================

    private void DescribeNextCondition()
    {
        VisionIcon.sprite = ConditionIconsManager.instance.GetVisionIconFromNextCondition();
        SupportIcon.sprite = ConditionIconsManager.instance.GetSupportIconFromNextCondition();

        VisionDescription.text = ConditionIconsManager.instance.GetVisionTextFromNextCondition();
        SupportDescription.text = ConditionIconsManager.instance.GetSupportTextFromNextCondition();
    }

    private void SetWarning()
    {
        // && binds tighter than ||, so the warning shows in two cases: when the assessment is not
        // over and the current condition is past 2, or when the current condition is 2 and the
        // current trial equals TrialNumber. For example, condition 2 at trial 3 of 3 shows it even
        // if AssessmentIsOver is true.
        WarningPanel.SetActive(!SequenceManager.instance.AssessmentIsOver() && SequenceManager.instance.GetCurrentCondition() > 2 || SequenceManager.instance.GetCurrentCondition() == 2 && SequenceManager.instance.GetCurrentTrialNumber() == Variables.Instance.TrialNumber);
    }

    // ========================================================
    public void ToggleFall()
    {
        // ToggleFall returns the new fall state, which then drives the button color.
        FallButtonBehaviour(SequenceManager.instance.ToggleFall(SequenceManager.instance.GetPreviousCondition(), SequenceManager.instance.GetPreviousTrialNumber(SequenceManager.instance.GetPreviousCondition()) + 1));
    }

    private void FallButtonBehaviour(bool fall)
    {
        ColorBlock cb = FallButton.colors;
        // Setting the highlighted color too keeps hovering from showing a stale color.
        cb.normalColor = cb.highlightedColor = fall ? CustomColor.instance.RedFallUI : Color.white;
        FallButton.colors = cb;
    }

    private void ResetFallButton()
    {
        ColorBlock cb = FallButton.colors;
        cb.normalColor = cb.highlightedColor = Color.white;
        FallButton.colors = cb;
    }

    // ==================================================================

    private void ReleaseButtonBehaviour()
    {
        // The release-motion button exists only for SOT.
        if (Variables.Instance.CurrentExercise == Variables.Exercises.SOT)
        {
            // Two cases show the button. In the first, the order is not random and the last trial
            // of condition 2 was reached. In the second, StableBetweenTrials is on, the current
            // condition is past 2 and the assessment is not over.
            if (!Variables.Instance.RandomSequenceOrder && SequenceManager.instance.GetCurrentCondition() == 2 && SequenceManager.instance.GetCurrentTrialNumber() == Variables.Instance.TrialNumber || Variables.Instance.StableBetweenTrials && SequenceManager.instance.GetCurrentCondition() > 2 && !SequenceManager.instance.AssessmentIsOver())
            {
                // OnEnable only ever shows the button. It stays visible until DisableReleaseButton
                // hides it.
                ReleaseMotionButton.gameObject.SetActive(true);
                // Restart stays usable in the condition-2 case but is locked in later conditions
                // until DisableReleaseButton runs.
                RestartButton.interactable = SequenceManager.instance.GetCurrentCondition() == 2;
            }
        }
    }

    public void DisableReleaseButton()
    {
        ReleaseMotionButton.gameObject.SetActive(false);
        RestartButton.interactable = true;
    }
}
