/*
 * Records raw per-sample sensor data for research exports and resamples it on a fixed grid. The
 * initialization event allocates static storage per condition and trial.
 * DataOutputManager.AddValue appends rows through AddData while recording. RawDataSerializer later
 * calls GetSampledData, which resamples each trial and concatenates the results.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ResearchManager : MonoBehaviour
{
    public class TrialRawData
    {
        public List<RawData> RawData;

        public TrialRawData()
        {
            this.RawData = new List<RawData>();
        }
    }

    public class ConditionRawData
    {
        public TrialRawData[] TrialsData;

        public ConditionRawData(int trialNumber)
        {
            this.TrialsData = new TrialRawData[trialNumber];

            for(int j = 0; j < trialNumber; j++)
            {
                this.TrialsData[j] = new TrialRawData();
            }
        }
    }

    /// <summary>
    /// Static, so GetSampledData can read it without an instance. It stays null until the
    /// initialization event fires.
    /// </summary>
    private static ConditionRawData[] conditionsRawData;

    // Singleton Instance
    public static ResearchManager instance;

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

    void Start()
    {
        Solvira.PatientManager.Communication.OnInitialization.AddListener(() =>
        {
            Debug.Log("Init Research Manager");

            conditionsRawData = new ConditionRawData[SequenceManager.conditionNumber];

            for(int i = 0; i < SequenceManager.conditionNumber; i++)
            {
                conditionsRawData[i] = new ConditionRawData(Variables.Instance.TrialNumber);
            }

            Debug.Log("Research Manager OK");

        });
    }

    public void AddData(int condition, int trial, float time, Vector2 staticVRInputUA, Vector2 staticVRInputMM, Transform headset, Vector3 hipPosition, Vector3 motionVRRotation)
    {
        // Takes a 1-based trial and stores it as given, while the stored condition is shifted to
        // 1-based. The tick is time × 10^7 rounded, so 1.5 s becomes 15,000,000.
        conditionsRawData[condition].TrialsData[trial - 1].RawData.Add(new RawData(
            (long)Math.Round(time * 10000000),
            condition + 1,
            trial,
            time,
            staticVRInputUA,
            staticVRInputMM,
            headset,
            hipPosition,
            motionVRRotation
        ));
    }

    public static List<RawData> GetSampledData(float sampling = 90.0f)
    {
        List<RawData> sampledData = new List<RawData>();
        
        // Trials are appended in condition order, then trial order.
        for (int i = 0; i < SequenceManager.conditionNumber; i ++)
            for(int j = 0; j < Variables.Instance.TrialNumber; j++)
                sampledData.AddRange(SampleData(conditionsRawData[i].TrialsData[j].RawData, sampling));
        
        return sampledData;
    }

    public static List<RawData> SampleData(List<RawData> rawData, float sampling = 90.0f)
    {
        List<RawData> sampledData = new List<RawData>();

        // Produces ConditionDuration × sampling target times at i / sampling; 30 s at 90 Hz gives
        // 2700 targets.
        for (int i = 0; i < Variables.Instance.ConditionDuration * sampling; i++)
        {
            float targetTime = i / sampling;
            // Finds the first sample later than the target. When none exists, FindIndex returns
            // -1, which the clamp turns into 0.
            int nextIndex = Mathf.Clamp(rawData.FindIndex(x => x.Time > targetTime), 0, rawData.Count - 1);
            RawData nextValue = rawData[nextIndex];
            // When nextIndex is 0, the previous row is a default RawData with Condition 0. The
            // check below then drops the target, so targets before the second sample or after the
            // last are skipped. InverseLerp keeps alpha within [0, 1].
            RawData previousValue = nextIndex - 1 >= 0 ? rawData[nextIndex - 1] : new RawData();
            float alpha = Mathf.InverseLerp(previousValue.Time, nextValue.Time, targetTime);

            if (previousValue.Condition != 0 && nextValue.Condition != 0) {
                sampledData.Add(RawData.Lerp(previousValue, nextValue, alpha));
            }
        }

        return sampledData;
    }
}
