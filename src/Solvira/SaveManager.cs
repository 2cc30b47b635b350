/*
 * Collects per-trial equilibrium scores, norms, velocities and recorded samples from
 * DataOutputManager and Constant into public fields, then passes each one to GPv3.SetResult before
 * Communication pushes parameters and results. ExportData is the entry point: FormatData must fill
 * the fields first, because SetResults reads them and, when NormsChoice is 1, derives corrected
 * scores, ratios and a composite from them. The per-trial lists are condition-major, one entry per
 * condition and trial, following the loops over SequenceManager.conditionNumber and
 * Variables.Instance.TrialNumber.
 */
using UnityEngine;
using System.Collections.Generic;
using Solvira.PatientManager;
using LorreNix.MathFunctions;
using System.Linq;
using System.Runtime.Serialization.Formatters;

public class SaveManager : MonoBehaviour
{

    /// <summary>
    /// The score of condition c, trial t sits at c * TrialNumber + t; with 3 trials, condition 2
    /// trial 1 is index 7.
    /// </summary>
    public List<int> equilibrium;
    /// <summary>
    /// Same layout as equilibrium, but each entry repeats its condition's normative score, so all
    /// trials of one condition hold the same value.
    /// </summary>
    public List<int> equilibrium_normes;
    public int composite;
    public int composite_norme;
    public List<float> velocities;
    /// <summary>
    /// Fixed order of somatosensory, visual, vestibular and visual dependence, which results_normes
    /// also follows.
    /// </summary>
    public int[] results;
    public int[] results_normes;
    public List<Vector2[]> data;

    public static SaveManager instance;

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

    public void ExportData()
    {
        // Must run before SetResults, which reads the fields filled here. The Communication calls
        // come last, after every value has been passed to GPv3.SetResult.
        FormatData();

        SetResults();

        Communication.UpdateAllParameters();
        Communication.UpdateAllResults();

        Debug.Log("Data sent to GPv3 !");
    }

    private void FormatData()
    {
        equilibrium = new List<int>();
        equilibrium_normes = new List<int>();
        velocities = new List<float>();
        data = new List<Vector2[]>();

        for (int condition = 0; condition < SequenceManager.conditionNumber; condition++)
        {
            for (int trial = 0; trial < Variables.Instance.TrialNumber; trial++)
            {
                // The (int) casts drop any fractional part, so 72.9 would be stored as 72.
                equilibrium.Add((int)DataOutputManager.instance.GetEquilibrium(condition, trial));
                equilibrium_normes.Add((int)Constant.GetNormativeValues().GetConditionScore(condition));
                velocities.Add(DataOutputManager.instance.GetTrialVelocity(condition, trial));
                data.Add(DataOutputManager.instance.GetValues(condition, trial).ToArray());
            }
        }

        composite = (int)DataOutputManager.instance.GetCompositeScore();
        // The composite norm is looked up by Variables.Instance.Age. The other norms come from
        // GetNormativeValues, which takes no age argument.
        composite_norme = (int)Constant.GetCompositeScore(Variables.Instance.Age);
        results = new int[] { (int)GetSomatosensory(), (int)GetVisual(), (int)GetVestibular(), (int)GetVisualDependence() };
        results_normes = new int[] { (int)Constant.GetNormativeValues().GetSomatosensory(), (int)Constant.GetNormativeValues().GetVisual(), (int)Constant.GetNormativeValues().GetVestibular(), (int)Constant.GetNormativeValues().GetVisualDependence() };
    }

    private void SetResults()
    {
        // NormsChoice 1 sends rescaled scores, and any other value sends the FormatData values
        // unchanged. In both branches the equilibrium norms, the composite norm, the velocities
        // and the sample data go out as collected.
        if (Variables.Instance.NormsChoice == 1)
        {
            // One multiplier per condition, indexed by condition number, so it needs
            // conditionNumber entries.
            float[] slopes = { 1.1f, 1.05f, 1.05f, 1.2f, 1.1f, 1.05f };
            int[] correctedEquilibrium = equilibrium.ToArray();

            for (int i = 0; i < SequenceManager.conditionNumber; i++)
            {
                for (int j = 0; j < Variables.Instance.TrialNumber; j++)
                {
                    // Each score is scaled, clamped to 0..100 and rounded. A condition 0 score of
                    // 60 becomes 66, and a condition 3 score of 90 becomes 108, then 100.
                    correctedEquilibrium[i * Variables.Instance.TrialNumber + j] = Mathf.RoundToInt(Mathf.Clamp(slopes[i] * correctedEquilibrium[i * Variables.Instance.TrialNumber + j], 0, 100));
                }
            }

            // Rebuilt from the corrected scores, not by rescaling composite.
            int correctedComposite = ComputeComposite(correctedEquilibrium, Variables.Instance.TrialNumber);

            // Each entry is a ratio of condition averages times 100, in the order of results:
            // condition 1 over 0, 3 over 0, 4 over 0, then conditions 2 plus 5 over 1 plus 4.
            // Averages of 60 for condition 1 and 80 for condition 0 give 75.
            int[] correctedResults = {
            Mathf.RoundToInt(100 * (float)correctedEquilibrium.ToList().GetRange(Variables.Instance.TrialNumber, Variables.Instance.TrialNumber).Average() / (float)correctedEquilibrium.ToList().GetRange(0, Variables.Instance.TrialNumber).Average()),
            Mathf.RoundToInt(100 * (float)correctedEquilibrium.ToList().GetRange(3 * Variables.Instance.TrialNumber, Variables.Instance.TrialNumber).Average() / (float)correctedEquilibrium.ToList().GetRange(0, Variables.Instance.TrialNumber).Average()),
            Mathf.RoundToInt(100 * (float)correctedEquilibrium.ToList().GetRange(4 * Variables.Instance.TrialNumber, Variables.Instance.TrialNumber).Average() / (float)correctedEquilibrium.ToList().GetRange(0, Variables.Instance.TrialNumber).Average()),
            Mathf.RoundToInt(100 * (float) (correctedEquilibrium.ToList().GetRange(2 * Variables.Instance.TrialNumber, Variables.Instance.TrialNumber).Average() + correctedEquilibrium.ToList().GetRange(5 * Variables.Instance.TrialNumber, Variables.Instance.TrialNumber).Average()) / (float)(correctedEquilibrium.ToList().GetRange(Variables.Instance.TrialNumber, Variables.Instance.TrialNumber).Average() + correctedEquilibrium.ToList().GetRange(4 * Variables.Instance.TrialNumber, Variables.Instance.TrialNumber).Average()))
            };

            // Caps ratios whose numerator average exceeds the denominator average.
            correctedResults = correctedResults.Select(x => Mathf.Clamp(x, 0, 100)).ToArray();

            int[] correctedResults_normes = results_normes.ToArray();
            // Only the last norm, visual dependence, drops to 87.5 percent, so 80 becomes 70. The
            // other three norms pass unchanged.
            correctedResults_normes[correctedResults_normes.Length - 1] = Mathf.RoundToInt(correctedResults_normes[correctedResults_normes.Length - 1] * 0.875f);

            GPv3.SetResult<object>("equilibrium", correctedEquilibrium);
            GPv3.SetResult<object>("equilibrium_normes", equilibrium_normes.ToArray());

            GPv3.SetResult("composite", correctedComposite);
            GPv3.SetResult("composite_norme", composite_norme);

            GPv3.SetResult<object>("velocities", velocities.ToArray());
            GPv3.SetResult<object>("results", correctedResults);
            GPv3.SetResult<object>("results_normes", correctedResults_normes);
            Debug.Log("Correction: Equilibrium from [" + string.Join(", ", equilibrium.ToArray()) + "] to [" + string.Join(", ", correctedEquilibrium.ToArray()) + "]");
            Debug.Log("Correction: Composite from [" + composite.ToString() + "] to [" + correctedComposite.ToString() + "]");
            Debug.Log("Correction: Results from [" + string.Join(", ", results.ToArray()) + "] to [" + string.Join(", ", correctedResults.ToArray()) + "]");
        }
        else
        {
            GPv3.SetResult<object>("equilibrium", equilibrium.ToArray());
            GPv3.SetResult<object>("equilibrium_normes", equilibrium_normes.ToArray());
            GPv3.SetResult("composite", composite);
            GPv3.SetResult("composite_norme", composite_norme);
            GPv3.SetResult<object>("velocities", velocities.ToArray());
            GPv3.SetResult<object>("results", results);
            GPv3.SetResult<object>("results_normes", results_normes);
        }

        // Each trial's Vector2 samples are copied into SerializableVector2 objects, keeping the
        // order of data.
        List<SerializableVector2[]> new_data = new List<SerializableVector2[]>();
        foreach (Vector2[] datum in data)
        {
            new_data.Add(datum.Select(v => new SerializableVector2(v.x, v.y)).ToArray());
        }
        GPv3.SetResult<object>("data", new_data.ToArray());
    }

    /// <summary>
    /// Each of these getters scales a DataOutputManager value by 100, so 0.85 becomes 85.
    /// </summary>
    public float GetSomatosensory()
    {
        return DataOutputManager.instance.GetSomatosensory() * 100;
    }

    public float GetVisual()
    {
        return DataOutputManager.instance.GetVisual() * 100;
    }

    public float GetVestibular()
    {
        return DataOutputManager.instance.GetVestibular() * 100;
    }

    public float GetVisualDependence()
    {
        return DataOutputManager.instance.GetVisualDependence() * 100;
    }

    /// <summary>
    /// Reduces conditions 0 and 1 to one average each, then takes the mean of those two values plus
    /// every single score from index 2 * trials on. With 3 trials that is 12 single scores and 2
    /// averages, 14 values in all, so each of the first two conditions weighs like one trial.
    /// trials must be positive and the array must hold at least 2 * trials entries, since GetRange
    /// throws on a short array and Average throws on an empty range.
    /// </summary>
    internal static int ComputeComposite(int[] correctedEquilibrium, int trials)
    {
        double firstConditionAverage = correctedEquilibrium.ToList().GetRange(0, trials).Average();
        double secondConditionAverage = correctedEquilibrium.ToList().GetRange(trials, trials).Average();
        List<double> scores = correctedEquilibrium.ToList().GetRange(trials * 2, correctedEquilibrium.Length - trials * 2).Select(x => (double)x).ToList();
        scores.Add(firstConditionAverage);
        scores.Add(secondConditionAverage);
        return Mathf.RoundToInt((float)scores.Average());
    }

    [System.Serializable]
    public class SerializableVector2
    {
        public float x;
        public float y;

        public SerializableVector2() { }

        public SerializableVector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
