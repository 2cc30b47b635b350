/*
 * Drives the analysis scene with point and key commands, and also calls the analyses'
 * StartCalculation methods directly to check their results: ellipse fit, spectrum peak, texture
 * thresholds, centre-of-gravity dots and ladder labels. Where a result comes back through a
 * callback, the test plays frames until it has arrived; since Scene.Frame joins the analyses'
 * worker threads, the values come out the same on every run. Each test builds its own
 * AnalysisScene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorreNix.MathFunctions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AnalysisTests : SceneTest
{
    /// <summary>
    /// Scene.Play turns the 10 seconds into Mathf.RoundToInt(10 / Time.fixedDeltaTime) frames and
    /// stops early once done is true. A callback that never fires therefore ends the wait after 10
    /// seconds and fails the assertions that follow.
    /// </summary>
    static void PlayUntil(Func<bool> done) => Scene.Play(10, done);

    /// <summary>
    /// Reads a ladder's graduations in child order, where each child's "Text" child holds one
    /// label, joined with spaces, for example "0.00 0.25 0.50 0.75 1.00".
    /// </summary>
    static string Labels(Transform container) => string.Join(" ", Enumerable.Range(0, container.childCount).Select(i => container.GetChild(i).Find("Text").GetComponent<Text>().text));

    [Fact]
    public void ReturnRunsEveryAnalysisAndBackspaceClearsThem()
    {
        AnalysisScene scene = new AnalysisScene();
        // Lays 100 points on two sine waves about (960, 540), 100 wide and 80 high, with the
        // vertical one twice as fast. This gives the trace spread on both axes before the analyses
        // run.
        for (int i = 0; i < 100; i++) scene.Execute("point " + (960 + 100 * Math.Sin(i / 8.0)) + " " + (540 + 80 * Math.Sin(i / 4.0)));
        Run(scene, "point 960 540", "point 960 540", "key Return", "wait 0.1");
        AnalysisTest analysis = scene.Analysis;
        Assert.NotNull(scene.Ellipse);
        Assert.All(new[] { analysis.waveletAP, analysis.waveletML, analysis.polar, analysis.fourierAPRawImage, analysis.fourierMLRawImage }, image => Assert.NotNull(image.texture));
        Assert.Equal(101, analysis.trace.Points.Length);
        Assert.Equal(new[] { 50, 50 }, new[] { analysis.fourierAPLineRenderer.Points.Length, analysis.fourierMLLineRenderer.Points.Length });
        Assert.Equal(0, analysis.progressionAP.fillAmount);
        // Both dot containers must hold a non-zero multiple of six children.
        Assert.All(new[] { analysis.containerStrategy, analysis.containerCoG }, dots => Assert.True(dots.childCount > 0 && dots.childCount % 6 == 0));

        Run(scene, "key Backspace");
        Assert.Null(scene.Ellipse);
        Assert.Empty(analysis.data);
        Assert.All(new[] { analysis.waveletAP, analysis.waveletML, analysis.polar }, image => Assert.Null(image.texture));
        // After Backspace the ML progress bar reads 1, while the ellipse, data and textures are
        // cleared.
        Assert.Equal(1, analysis.progressionML.fillAmount);
    }

    [Fact]
    public void ConfidenceEllipseLiesAlongTheSpreadOfThePoints()
    {
        AnalysisScene scene = new AnalysisScene();
        // The points climb y = x from 0 to 1.98 in steps of 0.02, each pushed 0.02 up or down in
        // turn. The mean x is therefore 49.5 / 50 = 0.99. Each point lies 0.02 / √2 off the
        // diagonal, a variance of 0.0002 across it, which sets the expected B.
        List<Vector2> points = Enumerable.Range(0, 100).Select(i => new Vector2(i / 50f, i / 50f + (i % 2 == 0 ? 0.02f : -0.02f))).ToList();
        MathUtilities.Ellipse ellipse = null;
        ConfidenceEllipse.StartCalculation(scene.Analysis, points, e => ellipse = e);
        PlayUntil(() => ellipse != null);
        Assert.Equal(0.99f, ellipse.Center.x, 3);
        // Spread along y = x puts the major axis at 45 degrees, and the small offset keeps A more
        // than ten times B.
        Assert.Equal(45, ellipse.Rotation * Mathf.Rad2Deg, 0);
        Assert.True(ellipse.A > 10 * ellipse.B);
        Assert.Equal(Mathf.Sqrt(4.6f * 0.0002f), ellipse.B, 3);
    }

    [Fact]
    public void FourierPeaksAtTheFrequencyOfTheTrace()
    {
        float frequency = 0;
        // The sine makes two cycles every 50 samples, so a peak at 2 means MaximalFrequency reads
        // the samples as 50 per second. No frame is played before the assertion, so the test
        // expects the callback to have run before StartCalculation returns.
        Fourier.StartCalculation(Enumerable.Range(0, 200).Select(i => Mathf.Sin(2 * Mathf.PI * 2 * i / 50f)).ToList(), spectrum => frequency = Fourier.MaximalFrequency(spectrum));
        Assert.Equal(2, frequency, 3);

        AnalysisScene scene = new AnalysisScene();
        // With only two trace points, key F still yields an AP texture, while the ML spectrum line
        // holds a single point.
        Run(scene, "point 960 540", "point 980 560", "key F", "wait 0.1");
        Assert.NotNull(scene.Analysis.fourierAPRawImage.texture);
        Assert.Single(scene.Analysis.fourierMLLineRenderer.Points);
    }

    [Fact]
    public void WaveletAndPolarTexturesAreWhiteBelowTheirThreshold()
    {
        AnalysisScene scene = new AnalysisScene();
        // The gradient blends dark blue into red and never reaches white, so any white pixel comes
        // from the threshold and not from the colour scale.
        Gradient colors = new Gradient { colorKeys = new[] { new GradientColorKey(new Color(0, 0, 0.5f), 0), new GradientColorKey(new Color(1, 0, 0), 1) } };
        Texture2D flat = null, swaying = null, polar = null;
        // A flat zero signal is expected to leave its whole texture white, while the sine beside
        // it must colour at least one pixel.
        Wavelet.StartCalculation(scene.Analysis, Enumerable.Repeat(0f, 100).ToList(), new Vector2Int(64, 32), colors, t => flat = t, null);
        Wavelet.StartCalculation(scene.Analysis, Enumerable.Range(0, 100).Select(i => Mathf.Sin(i / 4f)).ToList(), new Vector2Int(64, 32), colors, t => swaying = t, null);
        // A circle of radius 0.2 about (0.5, 0.5). For it, the 40 × 100 polar texture is expected
        // coloured across row 20 and white across row 40.
        List<Vector2> circle = Enumerable.Range(0, 100).Select(i => new Vector2(0.5f + 0.2f * Mathf.Cos(i / 10f), 0.5f + 0.2f * Mathf.Sin(i / 10f))).ToList();
        Polar.StartCalculation(scene.Analysis, circle, new Vector2Int(40, 100), colors, t => polar = t);
        PlayUntil(() => flat != null && swaying != null && polar != null);

        Assert.Equal(new[] { 64, 32, 64, 32, 40, 100 }, new[] { flat.width, flat.height, swaying.width, swaying.height, polar.width, polar.height });
        // Pixel i is read at column i % 64 and row i / 64, so each of the 2048 pixels is checked
        // once.
        Assert.All(Enumerable.Range(0, 64 * 32), i => Assert.Equal(Color.white, flat.GetPixel(i % 64, i / 64)));
        Assert.Contains(Enumerable.Range(0, 64 * 32), i => !swaying.GetPixel(i % 64, i / 64).Equals(Color.white));
        Assert.All(Enumerable.Range(0, 40), x => Assert.NotEqual(Color.white, polar.GetPixel(x, 20)));
        Assert.All(Enumerable.Range(0, 40), x => Assert.Equal(Color.white, polar.GetPixel(x, 40)));
    }

    [Fact]
    public void CenterOfGravityPlacesADotAPointOnlyForSixK()
    {
        AnalysisScene scene = new AnalysisScene();
        RectTransform container = scene.Analysis.containerCoG;
        // Twelve points spread along x at height 0.5. The last dot is named CoG6 and anchored at
        // its point, (11 / 12, 0.5).
        List<Vector2> points = Enumerable.Range(0, 12).Select(i => new Vector2(i / 12f, 0.5f)).ToList();
        CenterOfGravity.StartCalculation(points, container, scene.Analysis.templatesCoG);
        Assert.Equal(12, container.childCount);
        Assert.Equal("CoG6", container.GetChild(11).name);
        Assert.Equal(points[11], ((RectTransform)container.GetChild(11)).anchorMax);

        // Seven points, which is not a multiple of six, leave the child count at 12.
        CenterOfGravity.StartCalculation(points.Take(7).ToList(), container, scene.Analysis.templatesCoG);
        Assert.Equal(12, container.childCount);
    }

    [Fact]
    public void LaddersLabelTheirGraduations()
    {
        AnalysisScene scene = new AnalysisScene();
        Assert.Equal("0.00 0.25 0.50 0.75 1.00", Labels(scene.TraceLadder.ladderVerticalContainer));
        scene.TraceLadder.onlyIntLadderValues = true;
        // Sets a space starting at x 0.5 with width 3.2, and at y 1 with height 4. With integer
        // labels only, the axes then read 0 to 4 and 1 to 5, and one Scene.Frame lets the
        // requested redraw happen before the labels are read.
        scene.TraceLadder.spaceSize = new Rect(0.5f, 1, 3.2f, 4);
        scene.TraceLadder.triggerRedraw = true;
        Scene.Frame();
        Assert.Equal("0 1 2 3 4", Labels(scene.TraceLadder.ladderHorizontalContainer));
        Assert.Equal("1 2 3 4 5", Labels(scene.TraceLadder.ladderVerticalContainer));
        Assert.Equal(5 + 5, scene.TraceLadder.barContainer.childCount);

        Transform frequencies = scene.WaveletAxes.ladderVerticalContainer;
        Assert.Equal("0.25 0.5 1 2 4 8", Labels(frequencies));
        // The frequency axis is logarithmic. Its third graduation, 1, sits at 0.5 × log10(1 + 0.9
        // / 0.0989) = 0.5 × log10(10.10) ≈ 0.502 of the height.
        Assert.Equal(0.5f * Mathf.Log(1 + 0.9f / 0.0989f, 10), ((RectTransform)frequencies.GetChild(2)).anchorMin.y, 4);
        Assert.Equal("0 1 2 3 4 5 6 7 8", Labels(scene.WaveletAxes.ladderHorizontalContainer));
    }
}
