/*
 * Holds the normative tables and composite scores that a patient's result is compared against,
 * picked by age and by the NormsChoice stored on the shared Variables instance. With NormsChoice
 * 0, three adult tables covering 20–59, 60–69 and 70–79 apply; any other choice uses the banded
 * table that starts at age 3. GetNormativeValues() reads the stored age and returns its band, and
 * GetCompositeScore follows the same age bands to return a single score.
 */
using UnityEngine;
using System.Linq;

/// <summary> Variable containing all the normative values </summary>
public static class Constant
{
    /// <summary>
    /// Fraction of the head position taken as the centre of gravity by
    /// DataInputManager.GetCoGFromHeadset.
    /// </summary>
    public const float gravityCenterRatio = 0.5527f;
    public const float averageEyeHeight = 0.9380094f;

    public static readonly NormativeValues Normative2059 = new NormativeValues(20, 59, new float[]{ 93.991f, 92.045f, 91.494f, 82.451f, 69.196f, 67.185f, 79.787f });
    public static readonly NormativeValues Normative6069 = new NormativeValues(60, 69, new float[]{ 93.679f, 91.025f, 88.895f, 85.185f, 65.250f, 64.731f });
    public static readonly NormativeValues Normative7079 = new NormativeValues(70, 79, new float[]{ 89.483f, 85.799f, 88.202f, 77.679f, 61.631f, 53.03f });

    public static readonly NormativeValues[] normativeValues = 
    {
        new NormativeValues(3, 4, new float[]{ 62.9f, 65.3f, 42.1f, 15.6f, 2.8f, 1.4f }),
        new NormativeValues(5, 6, new float[]{ 69.2f, 61.8f, 58.2f, 34.5f, 8.8f, 6.1f }),
        new NormativeValues(7, 8, new float[]{ 80.4f, 71.6f, 73.4f, 43.9f, 8.4f, 11.1f }),
        new NormativeValues(9, 10, new float[]{ 81.6f, 77.5f, 76.5f, 47.9f, 25.4f, 6.8f }),
        new NormativeValues(11, 13, new float[]{ 86.6f, 85.7f, 82.2f, 52.2f, 21.8f, 23.3f }),
        new NormativeValues(14, 15, new float[]{ 87.2f, 86.8f, 83.3f, 67.5f, 28.7f, 29.9f }),
        new NormativeValues(16, 59, new float[]{ 90, 85, 86, 70, 52, 48 }),
        new NormativeValues(60, 69, new float[]{ 90, 86, 80, 77, 51, 49 }),
        new NormativeValues(70, 79, new float[]{ 70, 63, 82, 69, 45, 27 }),
    };

    /// <summary>
    /// With NormsChoice 0, ages under 60 get the 20–59 table, children included; 60–69 get the
    /// middle table, and 70 or over get the 70–79 table. Otherwise ages under 3 get the first band,
    /// ages 3–79 get the first band whose checkAge returns true, or the last band if none does, and
    /// ages over 79 get the last band, so age 85 uses the 70–79 values.
    /// </summary>
    private static NormativeValues GetNormativeValues(int age)
    {
        if (Variables.Instance.NormsChoice == 0)
        {
            if (age < 60)
                return Normative2059;
            else if (age >= 70)
                return Normative7079;
            else
                return Normative6069;
        }

        if (age < 3)
            return normativeValues[0];

        if (age <= 79)
            return normativeValues.ToList().Find(x => x.checkAge(age)) ?? normativeValues[normativeValues.Length - 1];

        return normativeValues[normativeValues.Length - 1];
    }

    /// <summary>
    /// Follows the same bands as GetNormativeValues. For example, with NormsChoice not 0, age 12
    /// fails the &lt;= 10 test and passes &lt;= 13, so it returns 58.6; every age over 69 returns
    /// 64.
    /// </summary>
    public static float GetCompositeScore(int age)
    {
        if(Variables.Instance.NormsChoice == 0)
        {
            if (age < 60)
                return 79.787f;
            else if (age >= 70)
                return 72.85f;
            else
                return 77.589f;
        }

        if (age < 3)
            return 31.7f;

        if (age <= 4)
            return 39.8f;

        if (age <= 6)
            return 39.8f;

        if (age <= 8)
            return 48.1f;

        if (age <= 10)
            return 52.6f;

        if (age <= 13)
            return 58.6f;

        if (age <= 15)
            return 63.9f;

        if (age <= 59)
            return 70;

        if (age <= 69)
            return 68;

        return 64;
    }

    public static NormativeValues GetNormativeValues()
    {
        return GetNormativeValues(Variables.Instance.Age);
    }
}
