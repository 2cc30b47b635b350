/*
 * Stores per-condition, per-trial balance recordings and derives scores from them. A single
 * instance keeps a jagged array of trials, each holding timestamped position samples, a fall flag,
 * an equilibrium score and a velocity. The array is allocated when the initialization event fires.
 * Callers then push samples with AddValue, mark falls, and call SetVelocity and SetEquilibrium
 * once a trial ends. The getters average those values into condition, composite and sensory
 * ratios. Note that trial indexing differs between methods: some take a 1-based trial and subtract
 * one, others index the array directly with a 0-based trial.
 */
using UnityEngine;
using System.Collections.Generic;

public class DataOutputManager : MonoBehaviour
{
    public Gradient WaveletColors;
    public Gradient PolarColors;
    
    // Singleton Instance
    public static DataOutputManager instance;

    /// <summary>
    /// Indexed as [condition].TrialsOutput[trial]. It stays null until the initialization event
    /// below fires, so every accessor needs that event to have run first.
    /// </summary>
    private ConditionOutputData[] conditionOutput;

    // Output Material
    public struct Position
    {
        public float Time;
        public Vector2 Value;

        public Position(float time, Vector2 value)
        {
            this.Time = time;
            this.Value = value;
        }
    }

    /// <summary>
    /// Allocates a TrialOutputData for every slot up front, so indexed lookups into TrialsOutput
    /// never return null.
    /// </summary>
    public class ConditionOutputData
    {
        public TrialOutputData[] TrialsOutput;

        public ConditionOutputData(int trialNumber)
        {
            this.TrialsOutput = new TrialOutputData[trialNumber];

            for(int j = 0; j < trialNumber; j++)
            {
                this.TrialsOutput[j] = new TrialOutputData();
            }
        }
    }

    public class TrialOutputData
    {
        /// <summary>
        /// Samples are kept in call order. Velocity and the min/max/farthest/closest queries all
        /// walk this list.
        /// </summary>
        public List<Position> Positions;
        public bool Fall;
        /// <summary>
        /// EquilibriumScore and Velocity stay at 0 until SetEquilibrium or SetVelocity writes them.
        /// </summary>
        public float EquilibriumScore;
        public float Velocity;

        public TrialOutputData()
        {
            this.Positions = new List<Position>();
            this.Fall = false;
        }
    }

    /// <summary>
    /// The first instance becomes the singleton. Destroy(this) removes only the duplicate
    /// component, not its GameObject.
    /// </summary>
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

    // Start is called before the first frame update
    void Start()
    {
        // Each time the event fires, a fresh array replaces the old one and all previously stored
        // samples and scores are dropped. Its sizes come from SequenceManager.conditionNumber and
        // Variables.Instance.TrialNumber at that moment.
        Solvira.PatientManager.Communication.OnInitialization.AddListener(() =>
        {
            this.conditionOutput = new ConditionOutputData[SequenceManager.conditionNumber];

            for(int i = 0; i < SequenceManager.conditionNumber; i++)
            {
                this.conditionOutput[i] = new ConditionOutputData(Variables.Instance.TrialNumber);
            }
        });
    }

    // Return all positions stored for once condition / trial
    public List<Position> GetPositions(int condition, int trial)
    {
        // Both indices are 0-based here. The live list is returned, so changes made by the caller
        // alter the stored data.
        return this.conditionOutput[condition].TrialsOutput[trial].Positions;
    }

    // Return all positions normalized / trial
    public List<Vector2> GetPositions01(int condition, int trial)
    {
        List<Vector2> values = new List<Vector2>();

        // Each value is mapped from [-1, 1] to [0, 1]; for example (-1, 0.5) becomes (0, 0.75).
        for(int i = 0; i < GetPositions(condition, trial).Count; i++)
        {
            values.Add(this.Normalize01(this.conditionOutput[condition].TrialsOutput[trial].Positions[i].Value));
        }

        return values;
    }

    // Return the average / trial
    public Vector2 GetPositionsAverage(int condition, int trial)
    {
        Vector2 average = Vector2.zero;
        int count = 0;

        // Sums every sample value and divides by the count. With no samples this is 0/0, so both
        // components come out NaN.
        foreach(Position position in this.GetPositions(condition, trial))
        {
            average += position.Value;
            count ++;
        }

        return average /= count;
    }

    // Get a condition values
    public List<Vector2> GetValues(int condition, int trial)
    {
        List<Vector2> values = new List<Vector2>();

        foreach(Position position in this.conditionOutput[condition].TrialsOutput[trial].Positions)
        {
            values.Add(position.Value);
        }

        return values;
    }

    // Check if the patient has fallen
    public bool HasFallen(int condition, int trial)
    {
        // Takes a 1-based trial and reads slot trial - 1.
        return this.conditionOutput[condition].TrialsOutput[trial - 1].Fall;
    }

    // Return the velocity of a trial
    public float GetTrialVelocity(int condition, int trial)
    {
        return this.conditionOutput[condition].TrialsOutput[trial].Velocity;
    }

    // Return the average velocity of a condition
    public float GetConditionVelocity(int condition)
    {
        float velocity = 0;

        // Runs i from 1 to TrialNumber and passes i - 1, so every 0-based trial is visited once.
        // The sum is then divided by TrialNumber.
        for(int i = 1; i <= Variables.Instance.TrialNumber; i++)
        {
            velocity += this.GetTrialVelocity(condition, i-1);
        }

        return velocity /= Variables.Instance.TrialNumber;
    }

    // Return the computed equilibrium score
    public float GetEquilibrium(int condition, int trial)
    {
        // Takes a 0-based trial. A trial flagged as fallen contributes 0 whatever score was
        // stored.
        if(!this.conditionOutput[condition].TrialsOutput[trial].Fall)
            return this.conditionOutput[condition].TrialsOutput[trial].EquilibriumScore;
        else
            return 0;
    }

    // Return the average values of a condition according to the condition
    public float GetAverage(int condition)
    {
        float average = 0;

        // Fallen trials count as 0 but still count in the divisor. With 3 trials scoring 80, 0 and
        // 70, the result is 50.
        for(int i = 0; i < Variables.Instance.TrialNumber; i++)
        {
            average += this.GetEquilibrium(condition, i);
        }

        return average / Variables.Instance.TrialNumber;
    }

    // Return the composite score over all conditions
    public float GetCompositeScore()
    {
        float average = 0;

        // Conditions 0 and 1 each add one term, their trial average. Every condition from 2 onward
        // adds each trial score separately. The divisor 2 + 4 * TrialNumber counts those terms
        // only when there are six conditions. For example, with 3 trials that is 2 averages plus
        // 12 trial scores, divided by 14.
        average += this.GetAverage(0);
        average += this.GetAverage(1);

        for(int i = 2; i < SequenceManager.conditionNumber; i++)
        {
            for(int j = 0; j < Variables.Instance.TrialNumber; j++)
            {
                average += this.GetEquilibrium(i, j);
            }
        }

        return average / (2 + Variables.Instance.TrialNumber * 4);
    }

    // Push a new value into a specific condition
    public void AddValue(float currentTime, Vector2 newPosition, int condition, int trial)
    {
        // Takes a 1-based trial. In research mode the same 1-based trial and time are also
        // forwarded to ResearchManager, together with the current sensor, headset, tracker and
        // motion readings.
        this.conditionOutput[condition].TrialsOutput[trial - 1].Positions.Add(new Position(currentTime, newPosition));

        if(Variables.Instance.Research)
            ResearchManager.instance.AddData(condition, trial, currentTime, Solvira.Device.Platform.StaticVR.GetCoP(), Solvira.Device.Platform.StaticVR.GetRealCoP(), DataInputManager.instance.MainCamera, DataInputManager.instance.GetTrackerPosition(), MotionVREventsManager.instance.GetMotionVRAngles());
    }

    // Set the stability score obtained by the patient
    public void SetEquilibrium(float score, int condition, int trial)
    {
        // Takes a 1-based trial. Once the trial is flagged as fallen, the write is skipped and the
        // stored score is kept. Otherwise the score is clamped to [0, 100], so 130 becomes 100 and
        // -20 becomes 0.
        if(!this.HasFallen(condition, trial))
            this.conditionOutput[condition].TrialsOutput[trial - 1].EquilibriumScore = Mathf.Clamp(score, 0, 100);
    }

    public void SetFall(bool fall, int condition, int trial)
    {
        this.conditionOutput[condition].TrialsOutput[trial - 1].Fall = fall;
    }

    /// <summary>
    /// Flips the 1-based trial's fall flag and returns the new state read back from storage.
    /// </summary>
    public bool ToggleFall(int condition, int trial)
    {
        this.SetFall(!this.HasFallen(condition, trial), condition, trial);
        return this.HasFallen(condition, trial);
    }

    /// <summary>
    /// Takes a 1-based trial. Velocity is the total sway angle between consecutive samples, divided
    /// by the configured condition duration rather than the recorded time span.
    /// </summary>
    public void SetVelocity(int condition, int trial)
    {
        if(this.conditionOutput[condition].TrialsOutput[trial - 1].Positions.Count == 0)
            throw new System.Exception("Trying to set Velocity of an empty trial.");

        float distances = 0.0f;
        Vector2 lastValue = this.ValueToPosition(this.conditionOutput[condition].TrialsOutput[trial - 1].Positions[0].Value);

        // On the first iteration lastValue equals the first sample, so the first step adds asin(0)
        // = 0. After that, each pair of neighbouring samples is converted to positions and their
        // distance to an angle.
        foreach(Position position in this.conditionOutput[condition].TrialsOutput[trial - 1].Positions)
        {
            distances += this.DistanceToSwayAngle(Vector2.Distance(lastValue, ValueToPosition(position.Value)));
            lastValue = this.ValueToPosition(position.Value);
        }

        this.conditionOutput[condition].TrialsOutput[trial - 1].Velocity = distances / Variables.Instance.ConditionDuration;
    }

    // Get last condition value
    public Vector2 GetLastValue(int condition, int trial)
    {
        // Returns the most recently added sample of a 1-based trial. An empty list makes the List
        // indexer throw.
        return this.conditionOutput[condition].TrialsOutput[trial - 1].Positions[this.conditionOutput[condition].TrialsOutput[trial - 1].Positions.Count - 1].Value;
    }

    // Get the view farthest from whitin a recording of a trial
    public Vector2 GetFarthestValues(int condition, int trial)
    {
        // Keeps the sample with the largest distance from the origin. The comparison is strict, so
        // ties keep the earlier sample. An empty trial, or one whose samples all sit at the
        // origin, returns (0, 0).
        Vector2 result = Vector2.zero;
        float distance = 0;

        foreach(Position position in this.conditionOutput[condition].TrialsOutput[trial - 1].Positions)
        {
            float tempDistance = Vector2.Distance(Vector2.zero, position.Value);

            if(tempDistance > distance)
            {
                result = position.Value;
                distance = tempDistance;
            }
        }

        return result;
    }

    // Get the view closest from whitin a recording of a trial
    public Vector2 GetClosestValues(int condition, int trial)
    {
        // Starts from infinity, so an empty trial returns (+inf, +inf). Ties keep the earlier
        // sample.
        Vector2 result = Vector2.one * float.PositiveInfinity;
        float distance = float.PositiveInfinity;

        foreach(Position position in this.conditionOutput[condition].TrialsOutput[trial - 1].Positions)
        {
            float tempDistance = Vector2.Distance(Vector2.zero, position.Value);

            if(tempDistance < distance)
            {
                result = position.Value;
                distance = tempDistance;
            }
        }

        return result;
    }

    // Get max values from a recording of a trial
    public Vector2 GetMaxValues(int condition, int trial)
    {
        // Each axis is maximised on its own, so the result may not match any recorded sample. For
        // example, (0.2, -0.5) and (-0.1, 0.3) give (0.2, 0.3). An empty trial returns (-inf,
        // -inf).
        Vector2 result = Vector2.one * float.NegativeInfinity;

        foreach(Position position in this.conditionOutput[condition].TrialsOutput[trial - 1].Positions)
        {
            if(position.Value.x > result.x)
                result.x = position.Value.x;

            if(position.Value.y > result.y)
                result.y = position.Value.y;
        }

        return result;
    }
    
    public Vector2 GetMinValues(int condition, int trial)
    {
        // Per-axis minimum, mirroring GetMaxValues. An empty trial returns (+inf, +inf).
        Vector2 result = Vector2.one * float.PositiveInfinity;

        foreach(Position position in this.conditionOutput[condition].TrialsOutput[trial - 1].Positions)
        {
            if(position.Value.x < result.x)
                result.x = position.Value.x;

            if(position.Value.y < result.y)
                result.y = position.Value.y;
        }

        return result;
    }

    public void ClearPositions(int condition, int trial)
    {
        this.conditionOutput[condition].TrialsOutput[trial - 1].Positions.Clear();
    }

    // Process the sway angle from the distance delta AP / ML
    public float SwayAngleFromDistance(float distance)
    {
        // Returns asin(distance / (Size * gravityCenterRatio)) in degrees. A distance equal to
        // half that denominator gives 30. A ratio above 1 makes Mathf.Asin return NaN. The formula
        // is the same as DistanceToSwayAngle.
        return (Mathf.Asin(distance / (Variables.Instance.Size * Constant.gravityCenterRatio)) * Mathf.Rad2Deg);
    }

    public Vector2 ValueToPosition(Vector2 value)
    {
        // Scales x by StaticVRHalfWidth and y by StaticVRHalfLength, both times 100. For example,
        // (0.5, -1) maps to (50 × half width, -100 × half length).
        return new Vector2(DataInputManager.instance.StaticVRHalfWidth * value.x * 100.0f, DataInputManager.instance.StaticVRHalfLength * value.y * 100.0f);
    }

    // Send Data To Process
    public void ProcessAllAnalysis()
    {
        ResultsSensorialAnalysis.instance.ProcessSensorialAnalysis();
    }

    public float GetSomatosensory()
    {   
        // Divides the condition 1 average by the condition 0 average and clamps the result to [0,
        // 1]; 60 / 80 gives 0.75. When the condition 0 average is 0, the condition 1 average is
        // returned unclamped.
        if(this.GetAverage(0) != 0)
            return Mathf.Clamp01(this.GetAverage(1) / this.GetAverage(0));
        else
            return this.GetAverage(1);
    }

    public float GetVisual()
    {
        // Same ratio as GetSomatosensory, using condition 3 against condition 0.
        if(this.GetAverage(0) != 0)
            return Mathf.Clamp01(this.GetAverage(3) / this.GetAverage(0));
        else
            return this.GetAverage(3);
    }

    public float GetVestibular()
    {
        // Same ratio as GetSomatosensory, using condition 4 against condition 0.
        if(this.GetAverage(0) != 0)
            return Mathf.Clamp01(this.GetAverage(4) / this.GetAverage(0));
        else
            return this.GetAverage(4);
    }
    
    public float GetVisualDependence()
    {
        // Divides the sum of the condition 2 and 5 averages by the sum of the condition 1 and 4
        // averages, clamped to [0, 1]. A zero denominator instead clamps the numerator sum itself.
        if(this.GetAverage(1) + this.GetAverage(4) != 0)
            return Mathf.Clamp01((this.GetAverage(2) + this.GetAverage(5)) / (this.GetAverage(1) + this.GetAverage(4)));
        else
            return Mathf.Clamp01(this.GetAverage(2) + this.GetAverage(5));
    }

    public Vector2 Normalize01(Vector2 input)
    {
        return (input + Vector2.one) / 2.0f;
    }

    // Process the sway angle from the distance delta AP / ML
    public float DistanceToSwayAngle(float distance)
    {
        return (Mathf.Asin(distance / (Variables.Instance.Size * Constant.gravityCenterRatio)) * Mathf.Rad2Deg);
    }
}
