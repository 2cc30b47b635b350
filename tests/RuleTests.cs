/*
 * These tests check the assessment's scoring and analysis rules against numbers worked out by
 * hand. They cover normative sensory ratios, regression and tilt, strategy dots, age-banded norms,
 * equilibrium and velocity from recorded sway, trial averages, and research resampling. Each test
 * builds its scene through the SceneTest helpers, which write parameters.json in a fresh temp
 * folder. Results are then read from shared singletons such as DataOutputManager.instance and
 * Variables.Instance, so the tests depend on test parallelization being disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorreNix.MathFunctions;
using Solvira.PatientManager;
using UnityEngine;
using Xunit;

public class RuleTests : SceneTest
{
    [Fact]
    public void NormativeValuesGiveSensoryRatiosAndGuardAgainstZero()
    {
        // With condition norms 80, 60, 70, 40, 20, 30 the expected ratios are 60/80, 40/80 and
        // 20/80 as percentages, and (70+30)/(60+20)=125% for visual dependence.
        NormativeValues norms = new NormativeValues(20, 59, new float[] { 80, 60, 70, 40, 20, 30 });
        Assert.Equal(new[] { 75f, 50f, 25f, 125f }, new[] { norms.GetSomatosensory(), norms.GetVisual(), norms.GetVestibular(), norms.GetVisualDependence() });

        // Conditions 1, 2 and 5 are zero here, so every ratio's denominator is zero, and each
        // ratio is expected to fall back to 100.
        NormativeValues zeros = new NormativeValues(20, 59, new float[] { 0, 0, 70, 40, 0, 30 });
        Assert.Equal(new[] { 100f, 100f, 100f, 100f }, new[] { zeros.GetSomatosensory(), zeros.GetVisual(), zeros.GetVestibular(), zeros.GetVisualDependence() });
    }

    [Fact]
    public void LinearRegressionFindsTheLineAndAVerticalSlopeTiltsAQuarterTurn()
    {
        // The three points lie exactly on y = 2x + 1.
        MathUtilities.GetLinearRegression(new List<Vector2> { new Vector2(0, 1), new Vector2(1, 3), new Vector2(2, 5) }, out float slope, out float origin);
        Assert.Equal(2, slope, 4);
        Assert.Equal(1, origin, 4);

        // Infinite slopes must give ±π/2 rather than NaN, and slope 1 gives π/4, as an arctangent
        // would.
        Assert.Equal(Mathf.PI / 2, MathUtilities.GetLineTilt(float.PositiveInfinity), 5);
        Assert.Equal(-Mathf.PI / 2, MathUtilities.GetLineTilt(float.NegativeInfinity), 5);
        Assert.Equal(Mathf.PI / 4, MathUtilities.GetLineTilt(1), 5);
    }

    [Fact]
    public void StrategyPlacesADotFromBoundsAndEquilibriumOnlyForListsOfSixK()
    {
        Vector2 dot = Vector2.zero;
        // The dot only comes back through the callback; the expected x, 0.5, is the length of the
        // second vector (0.3, 0.4).
        StrategyAnalysis.StartCalculation(Vector2.zero, new Vector2(0.3f, 0.4f), 1.2f, v => dot = v);
        Assert.Equal(0.5f, dot.x, 5);
        Assert.Equal(1f, dot.y, 5);

        RectTransform container = (RectTransform)new GameObject("Dots").transform;
        List<RectTransform> templates = Enumerable.Range(0, 6).Select(i => (RectTransform)new GameObject("Template" + i).transform).ToList();
        List<Vector2> five = Enumerable.Repeat(Vector2.zero, 5).ToList();
        // Five entries are not a multiple of six, so no dot is added to the container.
        StrategyAnalysis.StartCalculation(five, five, new List<float> { 0, 0, 0, 0, 0 }, container, templates);
        Assert.Equal(0, container.childCount);

        List<Vector2> six = Enumerable.Repeat(Vector2.zero, 6).ToList();
        // Six entries give six dots; the sixth keeps its template's name unchanged and has
        // anchorMin (0, 0.5).
        StrategyAnalysis.StartCalculation(six, Enumerable.Repeat(new Vector2(0.6f, 0.8f), 6).ToList(), Enumerable.Repeat(0.5f, 6).ToList(), container, templates);
        Assert.Equal(6, container.childCount);
        Assert.Equal(new Vector2(0, 0.5f), ((RectTransform)container.GetChild(5)).anchorMin);
        Assert.Equal("Template5", container.GetChild(5).name);
    }

    [Theory]
    [InlineData(0, 30, 93.991f, 79.787f)]
    [InlineData(0, 65, 93.679f, 77.589f)]
    [InlineData(0, 75, 89.483f, 72.85f)]
    [InlineData(1, 2, 62.9f, 31.7f)]
    [InlineData(1, 4, 62.9f, 39.8f)]
    [InlineData(1, 6, 69.2f, 39.8f)]
    [InlineData(1, 8, 80.4f, 48.1f)]
    [InlineData(1, 10, 81.6f, 52.6f)]
    [InlineData(1, 13, 86.6f, 58.6f)]
    [InlineData(1, 15, 87.2f, 63.9f)]
    [InlineData(1, 59, 90f, 70f)]
    [InlineData(1, 69, 90f, 68f)]
    [InlineData(1, 79, 70f, 64f)]
    [InlineData(1, 95, 70f, 64f)]
    public void NormsFollowTheAgeBandAndTheNormsChoice(int normsChoice, int age, float firstConditionNorm, float compositeNorm)
    {
        // Assessment writes normsChoice into parameters.json, and the age is set afterwards,
        // before the norms are read.
        Assessment(normsChoice: normsChoice);
        Variables.Instance.Age = age;
        Assert.Equal(firstConditionNorm, Constant.GetNormativeValues().GetConditionScore(0));
        Assert.Equal(compositeNorm, Constant.GetCompositeScore(age));
    }

    [Fact]
    public void EquilibriumScoreComesFromTheSwayRangeAndIsZeroWhenFallen()
    {
        Started();
        DataOutputManager output = DataOutputManager.instance;
        // Two samples give sway ranges of 0.2 in x (-0.1 to 0.1) and 0.2 in y (0 to 0.2).
        output.AddValue(0, new Vector2(-0.1f, 0), 0, 1);
        output.AddValue(0.02f, new Vector2(0.1f, 0.2f), 0, 1);
        EquilibriumScore.instance.SetEquilibriumScore(0, 1);
        // The x and y ranges are scaled by 18.35 and 11.9 and combined by Pythagoras.
        double range = Math.Sqrt(Math.Pow(0.2 * 18.35, 2) + Math.Pow(0.2 * 11.9, 2));
        // The range becomes an angle, asin(range / (175 × 0.5527)) in degrees, where 175 is the
        // height Started enters. That angle is scored as a percentage of a 12.5 degree limit.
        Assert.Equal((12.5 - Math.Asin(range / (175 * 0.5527)) * 180 / Math.PI) / 12.5 * 100, output.GetEquilibrium(0, 0), 2);

        // Once the trial is marked as a fall, the score is expected to be 0 whatever the sway.
        output.SetFall(true, 0, 1);
        EquilibriumScore.instance.SetEquilibriumScore(0, 1);
        Assert.Equal(0, output.GetEquilibrium(0, 0));
    }

    [Fact]
    public void VelocityAddsTheSwayAnglesOverTheDurationAndRefusesAnEmptyTrial()
    {
        Started();
        DataOutputManager output = DataOutputManager.instance;
        // The path moves 0.1 in x and then 0.1 in y, giving scaled steps of 1.835 and 1.19.
        output.AddValue(0, Vector2.zero, 1, 1);
        output.AddValue(0.02f, new Vector2(0.1f, 0), 1, 1);
        output.AddValue(0.04f, new Vector2(0.1f, 0.1f), 1, 1);
        output.SetVelocity(1, 1);
        double angles = (Math.Asin(1.835 / (175 * 0.5527)) + Math.Asin(1.19 / (175 * 0.5527))) * 180 / Math.PI;
        // The summed step angles are divided by 4, the trial duration Assessment sets.
        Assert.Equal(angles / 4, output.GetTrialVelocity(1, 0), 3);

        // Condition 2 has no samples, so computing its velocity must throw.
        Assert.Throws<Exception>(() => output.SetVelocity(2, 1));
    }

    [Fact]
    public void CompositeAndSensoryRatiosAverageTheTrialsAndGuardAgainstZero()
    {
        Run(Assessment(trials: 2), "age 45", "height 175", "start");
        DataOutputManager output = DataOutputManager.instance;
        // Rows are conditions 1 to 6 and columns are trials 1 and 2.
        float[,] scores = { { 80, 60 }, { 50, 30 }, { 40, 60 }, { 70, 30 }, { 20, 40 }, { 10, 30 } };
        for (int condition = 0; condition < 6; condition++)
            for (int trial = 1; trial <= 2; trial++) output.SetEquilibrium(scores[condition, trial - 1], condition, trial);

        // The expected composite averages ten terms: the means of conditions 1 and 2 (70 and 40)
        // and each trial of conditions 3 to 6.
        Assert.Equal((70 + 40 + 40 + 60 + 70 + 30 + 20 + 40 + 10 + 30) / 10f, output.GetCompositeScore(), 4);
        // Condition means are 70, 40, 50, 50, 30 and 20. Visual dependence is (50+20)/(40+30) = 1.
        Assert.Equal(new[] { 40 / 70f, 50 / 70f, 30 / 70f, 1f }, new[] { output.GetSomatosensory(), output.GetVisual(), output.GetVestibular(), output.GetVisualDependence() });

        for (int trial = 1; trial <= 2; trial++)
        {
            output.SetFall(true, 0, trial);
            output.SetFall(true, 1, trial);
            output.SetFall(true, 4, trial);
        }
        // Falls zero conditions 1, 2 and 5. Somatosensory and vestibular are then 0, visual is 50,
        // and visual dependence stays 1.
        Assert.Equal(new[] { 0f, 50f, 0f, 1f }, new[] { output.GetSomatosensory(), output.GetVisual(), output.GetVestibular(), output.GetVisualDependence() });
    }

    [Fact]
    public void ResearchSamplesInterpolateBetweenRecordedSamplesAndStopAtTheLast()
    {
        Assessment();
        // A 0.1 second duration with samples at 0 and 0.05 s, where x = 20t.
        Variables.Instance.ConditionDuration = 0.1f;
        List<RawData> raw = new[] { 0f, 0.05f }.Select(t => new RawData(0, 1, 1, t, new Vector2(t * 20, 0), Vector2.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero)).ToList();
        List<RawData> sampled = ResearchManager.SampleData(raw);
        // Samples come every 1/90 s; a sixth at 5/90 would pass the last recording at 0.05, so
        // there are five.
        Assert.Equal(5, sampled.Count);
        // At t = 1/90 the interpolated x is 20/90.
        Assert.Equal(20 / 90f, sampled[1].StaticVRInputUA.x, 4);
        Assert.Equal(4 / 90f, sampled[4].Time, 4);
    }
}
