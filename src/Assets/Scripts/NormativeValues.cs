/*
 * Holds one age band's reference condition scores and derives ratios from them. Unlike
 * DataOutputManager, the ratios are percentages and are not clamped. A zero denominator returns
 * 100.
 */
using UnityEngine;

public class NormativeValues : MonoBehaviour
{
    private int ageMin;
    private int ageMax;
    float[] ConditionScores;

    public NormativeValues(int minAge, int maxAge, float[] Condition)
    {
        ageMin = minAge;
        ageMax = maxAge;
        this.ConditionScores = Condition;
    }

    public bool checkAge(int age)
    {
        // Both age limits are inclusive, so a band of 20 to 30 accepts 20 and 30.
        return this.ageMin <= age && age <= this.ageMax;
    }

    public float GetConditionScore(int condition)
    {
        return this.ConditionScores[condition];
    }

    public float GetAverage()
    {
        float average = 0;

        foreach(float f in this.ConditionScores)
            average += f;

        return average / this.ConditionScores.Length;
    }

    public float GetSomatosensory()
    {   
        if(this.ConditionScores[0] == 0)
            return 100.0f;
        else
            return ((this.ConditionScores[1] / this.ConditionScores[0]) * 100);
    }

    public float GetVisual()
    {
        if(this.ConditionScores[0] == 0)
            return 100.0f;
        else
            return ((this.ConditionScores[3] / this.ConditionScores[0]) * 100);
    }

    public float GetVestibular()
    {
        if(this.ConditionScores[0] == 0)
            return 100.0f;
        else
            return ((this.ConditionScores[4] / this.ConditionScores[0]) * 100);
    }
    
    public float GetVisualDependence()
    {
        if(this.ConditionScores[1] + this.ConditionScores[4] == 0)
            return 100.0f;
        else
            return ((this.ConditionScores[2] + this.ConditionScores[5]) / (this.ConditionScores[1] + this.ConditionScores[4]) * 100);
    }
}
