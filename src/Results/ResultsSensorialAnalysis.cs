/*
 * Fills the sensory analysis results view. Awake groups the six per-condition slider arrays and
 * the six marker arrays into jagged arrays indexed [condition][trial]. ProcessSensorialAnalysis
 * then sets the per-trial equilibrium sliders and the composite, places the normative markers and
 * fills four synthesis bars (somatosensory, visual, vestibular, visual dependence) with percentage
 * labels. Every value bar is orange when below its normative value and blue otherwise. Markers are
 * placed by setting the anchor y to the normative value as a 0-to-1 fraction of the bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultsSensorialAnalysis : MonoBehaviour
{
    [Header("Chart value sliders")]
    public Slider[] SliderCond1;
    public Slider[] SliderCond2;
    public Slider[] SliderCond3;
    public Slider[] SliderCond4;
    public Slider[] SliderCond5;
    public Slider[] SliderCond6;
    public Slider SliderComposite;

    [Header("Normative markers")]
    public RectTransform[] NormativeMarker1;
    public RectTransform[] NormativeMarker2;
    public RectTransform[] NormativeMarker3;
    public RectTransform[] NormativeMarker4;
    public RectTransform[] NormativeMarker5;
    public RectTransform[] NormativeMarker6;
    public RectTransform NormativeMarkerComposite;
    private Slider[][] SliderCond;
    private RectTransform[][] NormativeMarker;

    [Header("Synthesis")]
    public Text[] SynthesisTexts;
    public Slider[] SynthesisSliders;
    public RectTransform[] SynthesisNormativeMarker;

    public Text[] SynthesisNormativeValuesText;

    public static ResultsSensorialAnalysis instance;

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

        // Six slots are written below, so SequenceManager.conditionNumber must be at least six or
        // the assignments throw.
        SliderCond = new Slider[SequenceManager.conditionNumber][];

        SliderCond[0] = SliderCond1;
        SliderCond[1] = SliderCond2;
        SliderCond[2] = SliderCond3;
        SliderCond[3] = SliderCond4;
        SliderCond[4] = SliderCond5;
        SliderCond[5] = SliderCond6;

        NormativeMarker = new RectTransform[SequenceManager.conditionNumber][];

        NormativeMarker[0] = NormativeMarker1;
        NormativeMarker[1] = NormativeMarker2;
        NormativeMarker[2] = NormativeMarker3;
        NormativeMarker[3] = NormativeMarker4;
        NormativeMarker[4] = NormativeMarker5;
        NormativeMarker[5] = NormativeMarker6;
    }

    // ==========================================================================
    public void ProcessSensorialAnalysis()
    {
        SetEquilibriumSliders();
        SetNormativeValues();
        SetSynthesisSliders();
    }

    private void SetEquilibriumSliders()
    {
        float compositeScore = 0;
        for (int condition = 0; condition < SequenceManager.conditionNumber; condition++)
        {
            // Three trial slots exist per condition, and the parent objects of slots past
            // TrialNumber are hidden.
            for (int trial = 0; trial < 3; trial++)
            {
                SliderCond[condition][trial].transform.parent.gameObject.SetActive(trial < Variables.Instance.TrialNumber);

                if (trial < Variables.Instance.TrialNumber)
                {
                    // The chained assignment sets the slider and also adds that same equilibrium
                    // value to compositeScore.
                    compositeScore += SliderCond[condition][trial].value = DataOutputManager.instance.GetEquilibrium(condition, trial);
                    // Compares the raw equilibrium with the condition's normative score. For
                    // example, 0.6 against a norm of 0.7 turns the bar orange.
                    SliderCond[condition][trial].fillRect.GetComponent<Image>().color = DataOutputManager.instance.GetEquilibrium(condition, trial) < Constant.GetNormativeValues().GetConditionScore(condition) ? CustomColor.instance.OrangeVirtualis : CustomColor.instance.BlueVirtualis;
                }
            }
        }

        // The composite comes ready-made from DataOutputManager and is not derived from the
        // per-trial loop.
        SliderComposite.value = DataOutputManager.instance.GetCompositeScore();
        // Compares the slider's own value, which Unity clamps to the slider range, against the
        // normative average.
        SliderComposite.fillRect.GetComponent<Image>().color = SliderComposite.value < Constant.GetNormativeValues().GetAverage() ? CustomColor.instance.OrangeVirtualis : CustomColor.instance.BlueVirtualis;
    }

    private void SetSynthesisSliders()
    {
        Text text = SynthesisTexts[0];
        float percent;
        // The ratio is clamped to 0 to 1, stored on the slider and shown as a whole percent. For
        // example, 0.456 becomes "46%".
        SynthesisSliders[0].value = percent = Mathf.Clamp01(DataOutputManager.instance.GetSomatosensory());
        percent *= 100f;
        text.text = percent.ToString("F0") + "%";
        // The same orange-below-norm rule is applied, against the somatosensory normative
        // fraction.
        SynthesisSliders[0].fillRect.GetComponent<Image>().color = SynthesisSliders[0].value < Constant.GetNormativeValues().GetSomatosensory() ? CustomColor.instance.OrangeVirtualis : CustomColor.instance.BlueVirtualis;

        text = SynthesisTexts[1];
        SynthesisSliders[1].value = percent = Mathf.Clamp01(DataOutputManager.instance.GetVisual());
        percent *= 100f;
        text.text = percent.ToString("F0") + "%";
        SynthesisSliders[1].fillRect.GetComponent<Image>().color = SynthesisSliders[1].value < Constant.GetNormativeValues().GetVisual() ? CustomColor.instance.OrangeVirtualis : CustomColor.instance.BlueVirtualis;

        text = SynthesisTexts[2];
        SynthesisSliders[2].value = percent = Mathf.Clamp01(DataOutputManager.instance.GetVestibular());
        percent *= 100f;
        text.text = percent.ToString("F0") + "%";
        SynthesisSliders[2].fillRect.GetComponent<Image>().color = SynthesisSliders[2].value < Constant.GetNormativeValues().GetVestibular() ? CustomColor.instance.OrangeVirtualis : CustomColor.instance.BlueVirtualis;

        text = SynthesisTexts[3];
        SynthesisSliders[3].value = percent = Mathf.Clamp01(DataOutputManager.instance.GetVisualDependence());
        percent *= 100f;
        text.text = percent.ToString("F0") + "%";
        SynthesisSliders[3].fillRect.GetComponent<Image>().color = SynthesisSliders[3].value < Constant.GetNormativeValues().GetVisualDependence() ? CustomColor.instance.OrangeVirtualis : CustomColor.instance.BlueVirtualis;
    }

    private void SetNormativeValues()
    {
        for (int condition = 0; condition < SequenceManager.conditionNumber; condition++)
        {
            // Only trials below TrialNumber get a marker, matching the sliders that are shown.
            for (int trial = 0; trial < Variables.Instance.TrialNumber; trial++)
            {
                // Equal min and max y with full x span makes the marker a horizontal line at that
                // fraction of the bar height. For example, a norm of 0.7 sits 70 percent up.
                NormativeMarker[condition][trial].anchorMin = new Vector2(0, Constant.GetNormativeValues().GetConditionScore(condition));
                NormativeMarker[condition][trial].anchorMax = new Vector2(1, Constant.GetNormativeValues().GetConditionScore(condition));
            }
        }

        // The age-based composite norm is in percent, so it is divided by 100. For example, 70
        // becomes an anchor at 0.7.
        NormativeMarkerComposite.anchorMin = new Vector2(0, Constant.GetCompositeScore(Variables.Instance.Age) / 100f);
        NormativeMarkerComposite.anchorMax = new Vector2(1, Constant.GetCompositeScore(Variables.Instance.Age) / 100f);

        SynthesisNormativeMarker[0].anchorMin = new Vector2(0, Constant.GetNormativeValues().GetSomatosensory());
        SynthesisNormativeMarker[0].anchorMax = new Vector2(1, Constant.GetNormativeValues().GetSomatosensory());

        // The normative fraction is shown as a whole percent. For example, 0.45 becomes "45%".
        SynthesisNormativeValuesText[0].text = (Constant.GetNormativeValues().GetSomatosensory() * 100).ToString("F0") + "%";

        SynthesisNormativeMarker[1].anchorMin = new Vector2(0, Constant.GetNormativeValues().GetVisual());
        SynthesisNormativeMarker[1].anchorMax = new Vector2(1, Constant.GetNormativeValues().GetVisual());

        SynthesisNormativeValuesText[1].text = (Constant.GetNormativeValues().GetVisual() * 100).ToString("F0") + "%";

        SynthesisNormativeMarker[2].anchorMin = new Vector2(0, Constant.GetNormativeValues().GetVestibular());
        SynthesisNormativeMarker[2].anchorMax = new Vector2(1, Constant.GetNormativeValues().GetVestibular());

        SynthesisNormativeValuesText[2].text = (Constant.GetNormativeValues().GetVestibular() * 100).ToString("F0") + "%";

        SynthesisNormativeMarker[3].anchorMin = new Vector2(0, Constant.GetNormativeValues().GetVisualDependence());
        SynthesisNormativeMarker[3].anchorMax = new Vector2(1, Constant.GetNormativeValues().GetVisualDependence());

        SynthesisNormativeValuesText[3].text = (Constant.GetNormativeValues().GetVisualDependence() * 100).ToString("F0") + "%";
    }
}
