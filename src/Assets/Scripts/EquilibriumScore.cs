using UnityEngine;

/// <summary>
/// Singleton that turns a trial's recorded sway into a 0 to 100 score stored in DataOutputManager.
/// </summary>
public class EquilibriumScore : MonoBehaviour
{
    // Singleton Instance
    public static EquilibriumScore instance;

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

    /// <summary>
    /// One-based trial, as HasFallen and the min/max accessors expect.
    /// </summary>
    public void SetEquilibriumScore(int condition, int trial)
    {
        // Set the equilibrium value / trial by resetting this to 0 if the patient fell or can be compute with the vectors provided if not.
        if(DataOutputManager.instance.HasFallen(condition, trial))
        {
            DataOutputManager.instance.SetEquilibrium(0.0f, condition, trial);
        }
        else
        {
            // Uses the diagonal of the per-axis bounding box of the trial.
            Vector2 max = DataOutputManager.instance.ValueToPosition(DataOutputManager.instance.GetMaxValues(condition, trial));
            Vector2 min = DataOutputManager.instance.ValueToPosition(DataOutputManager.instance.GetMinValues(condition, trial));

            float distance = Vector2.Distance(max, min);

            // Convert this distance in an angle and compare it with the standard values provided
            DataOutputManager.instance.SetEquilibrium((12.5f - DataOutputManager.instance.SwayAngleFromDistance(distance)) / 12.5f * 100, condition, trial);
        }
    }

    /// <summary>
    /// Has no effect once the trial is marked fallen.
    /// </summary>
    public void SetEquilibriumScorToZero(int condition, int trial)
    {
        DataOutputManager.instance.SetEquilibrium(0.0f, condition, trial);
    }
}
