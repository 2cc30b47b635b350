/*
 * Drives the feedback widgets of one condition panel: a per-trial LED image, a per-trial chart
 * slider, a background tint and a timer slider. InitializeFeedbacks must run before any LED or
 * chart call, because it fills the LED and slider arrays from the children of TrialFeedbacks.
 * Public LED and chart methods take 1-based trial numbers and subtract one to index those arrays.
 * The LED methods share one blink coroutine reference, so only one LED of the panel blinks at a
 * time. Chart updates animate the slider toward a target over 0.3 seconds and color its fill from
 * fall and normative checks.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ConditionUI : MonoBehaviour
{
    public Image BackgroundImage;
    public GameObject[] TrialFeedbacks;
    private Slider[] ChartTrialFeedbackSlider;
    private Image[] LEDTrialFeedbackImage;
    /// <summary>
    /// Never reset, so a new blink starts from whatever on or off phase the previous blink stopped
    /// in.
    /// </summary>
    private bool isLEDOn = false;
    public Slider TimerFeedbackSlider;

    private IEnumerator BlinkingLEDCoroutine = null;

    // =================================FEEDBACKS======================================

    public void InitializeFeedbacks()
    {
        LEDTrialFeedbackImage = new Image[Variables.Instance.TrialNumber];
        ChartTrialFeedbackSlider = new Slider[Variables.Instance.TrialNumber];

        // Exactly three feedback slots are walked. Slots at index TrialNumber and above are hidden
        // and get no array entry.
        for (int i = 0; i < 3; i++)
        {
            TrialFeedbacks[i].SetActive(i < Variables.Instance.TrialNumber);

            if (i < Variables.Instance.TrialNumber)
            {
                // Relies on the slot's hierarchy order: child 0 holds the LED image and child 1
                // holds the chart slider.
                LEDTrialFeedbackImage[i] = TrialFeedbacks[i].transform.GetChild(0).GetComponent<Image>();
                ChartTrialFeedbackSlider[i] = TrialFeedbacks[i].transform.GetChild(1).GetComponent<Slider>();
            }
        }
    }

    // ================================PANEL BEHAVIOUR========================================
    public void HighlightPanel()
    {
        BackgroundImage.color = CustomColor.instance.BlueHighlightedUI;
    }

    public void LowLightPanel()
    {
        Color lowlightColor = CustomColor.instance.WhiteBackgroundUI;
        // Uses the shared white at 40 percent opacity, so a non-selected panel looks dimmed.
        lowlightColor.a = 0.4f;
        BackgroundImage.color = lowlightColor;
    }

    // =================================LED BEHAVIOUR======================================

    public void SetLEDValidated(int trialNumber)
    {
        if (BlinkingLEDCoroutine != null)
        {
            StopCoroutine(BlinkingLEDCoroutine);
        }

        // Clearing the reference is what lets the next BlinkLED call start a fresh coroutine.
        BlinkingLEDCoroutine = null;

        // Trial numbers are 1-based here, so trial 1 colors index 0.
        LEDTrialFeedbackImage[trialNumber - 1].color = CustomColor.instance.BlueVirtualis;
    }

    public void SetLEDOff(int trialNumber)
    {
        if (BlinkingLEDCoroutine != null)
        {
            StopCoroutine(BlinkingLEDCoroutine);
        }

        BlinkingLEDCoroutine = null;

        LEDTrialFeedbackImage[trialNumber - 1].color = CustomColor.instance.LightGreyVirtualis;
    }

    public void BlinkLED(int trialNumber)
    {
        // Does nothing while a blink is running, even when the call is for a different trial, so
        // coroutines never stack.
        if (BlinkingLEDCoroutine == null)
        {
            // Stores the enumerator as it is started, so StopCoroutine can later stop this exact
            // instance.
            StartCoroutine(BlinkingLEDCoroutine = BlinkLEDCoroutine(trialNumber - 1));
        }
    }

    /// <summary>
    /// Takes the 0-based index that BlinkLED has already converted.
    /// </summary>
    private IEnumerator BlinkLEDCoroutine(int trialNumber)
    {
        // Acts as a period in seconds: each on or off phase lasts about one second, so a full
        // blink takes about two.
        float frequency = 1.0f;

        while (true)
        {
            isLEDOn = !isLEDOn;

            LEDTrialFeedbackImage[trialNumber].color = isLEDOn ? CustomColor.instance.OrangeVirtualis : CustomColor.instance.LightGreyVirtualis;

            // Adds up frame delta times, yielding once per frame, until at least one second has
            // passed.
            for (float elapsedTime = 0; elapsedTime < frequency; elapsedTime += Time.deltaTime)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    // ==========================CHART FEEDBACK BEHAVIOUR===============================

    public void SetFall(int condition, int trial, bool isFall)
    {
        // A fall paints the fill red and sends the bar to 0. Otherwise the fill is blue and the
        // bar animates to the stored equilibrium, which is read with the 0-based trial index.
        ChartTrialFeedbackSlider[trial - 1].fillRect.GetComponent<Image>().color = isFall ? CustomColor.instance.RedVirtualis : CustomColor.instance.BlueVirtualis;

        if (isFall)
        {
            StartCoroutine(LerpChartToScore(trial, 0));
        }
        else
        {
            StartCoroutine(LerpChartToScore(trial, DataOutputManager.instance.GetEquilibrium(condition, trial - 1)));
        }
    }

    public void SetScore(int condition, int trial, float score)
    {
        StartCoroutine(LerpChartToScore(trial, score));
        // The fill color follows a priority: red if the trial is recorded as a fall, else orange
        // when the score is below the condition's normative score, else blue.
        ChartTrialFeedbackSlider[trial - 1].fillRect.GetComponent<Image>().color =
            DataOutputManager.instance.HasFallen(condition, trial) ?
            CustomColor.instance.RedVirtualis :
            score < Constant.GetNormativeValues().GetConditionScore(condition) ? CustomColor.instance.OrangeVirtualis : CustomColor.instance.BlueVirtualis;
    }

    /// <summary>
    /// trialNumber is 1-based, like in the public chart methods.
    /// </summary>
    private IEnumerator LerpChartToScore(int trialNumber, float score)
    {
        float startValue = ChartTrialFeedbackSlider[trialNumber - 1].value;
        float duration = 0.3f;

        // The fraction elapsed/duration grows from 0 toward 1. For example, at 0.15 s the bar sits
        // halfway between its start value and the score.
        for (float elapsedTime = 0; elapsedTime < duration; elapsedTime += Time.deltaTime)
        {
            ChartTrialFeedbackSlider[trialNumber - 1].value = Mathf.Lerp(startValue, score, elapsedTime / duration);
            yield return new WaitForEndOfFrame();
        }

        // The loop stops before the fraction reaches 1, so the slider is set exactly to the score
        // here.
        ChartTrialFeedbackSlider[trialNumber - 1].value = score;
    }

    // =======================TIMER FEEDBACK BEHAVIOUR=====================

    public void SetTimerFeedbackSlider(float newValue)
    {
        TimerFeedbackSlider.value = newValue;
    }

    public void ResetTimerFeedBackSlider()
    {
        // Zero is the empty position of the timer bar.
        SetTimerFeedbackSlider(0);
    }
}
