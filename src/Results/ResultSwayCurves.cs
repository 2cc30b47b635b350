/*
 * Draws the sway curves of the results view, one LineRenderer per trial and condition. Awake hides
 * trial columns past TrialNumber and groups the three per-trial arrays into Curves, indexed
 * [trial][condition]. DrawCurves plots elapsed time along x and each sample's distance from the
 * origin along y, inside the rect of the renderer's parent.
 */
using UnityEngine;

public class ResultSwayCurves : MonoBehaviour
{
    public GameObject[] TrialColumns;

    public LineRenderer[] CurvesTrial1;
    public LineRenderer[] CurvesTrial2;
    public LineRenderer[] CurvesTrial3;
    private LineRenderer[][] Curves;

    public static ResultSwayCurves instance;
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

        // Exactly three columns are expected, and columns at index TrialNumber and above are
        // hidden.
        for (int trial = 0; trial < 3; trial++)
        {
            TrialColumns[trial].SetActive(trial < Variables.Instance.TrialNumber);
        }

        Curves = new LineRenderer[3][];
        Curves[0] = CurvesTrial1;
        Curves[1] = CurvesTrial2;
        Curves[2] = CurvesTrial3;
    }

    public void DrawCurves()
    {
        for (int trial = 0; trial < Variables.Instance.TrialNumber; trial++)
        {
            for (int condition = 0; condition < SequenceManager.conditionNumber; condition++)
            {
                Curves[trial][condition].positionCount = DataOutputManager.instance.GetPositions(condition, trial).Count;

                for (int i = 0; i < Curves[trial][condition].positionCount; i++)
                {
                    // Time divided by ConditionDuration gives the x fraction of the parent width.
                    // For example, 15 s of 30 lands at half width, and Lerp clamps later samples
                    // to the right edge.
                    float x = Mathf.Lerp(0, Curves[trial][condition].transform.parent.GetComponent<RectTransform>().rect.width, DataOutputManager.instance.GetPositions(condition, trial)[i].Time / Variables.Instance.ConditionDuration);
                    // y is the sample's magnitude as a fraction of the parent height. Magnitudes
                    // above 1 are clamped to the top.
                    float y = Mathf.Lerp(0, Curves[trial][condition].transform.parent.GetComponent<RectTransform>().rect.height, Vector2.Distance(Vector2.zero, DataOutputManager.instance.GetPositions(condition, trial)[i].Value));
                    Curves[trial][condition].SetPosition(i, new Vector2(x, y));
                }
            }
        }
    }
}
