/*
 * Builds, as children of the base class's inactive root, every component AnalysisTest reads: raw
 * images, fill images, line renderers, two dot containers with six templates each, and two axis
 * ladders. Templates for labels, bars and dots go under one inactive Templates object. The root is
 * switched on and one frame is played only after every field is set. The "point x y" command sets
 * the mouse position and presses A. Show prints counts, the private ellipse, the Fourier peaks and
 * fill amounts, writes each texture to a PNG, and lists the dots and the ladder labels.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LorreNix.MathFunctions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

// The AnalysisTest development scene as Unity would load it, with a Ladder and a WaveletLadder as axes
public class AnalysisScene : Scene
{
    public AnalysisTest Analysis;
    public Ladder TraceLadder;
    public WaveletLadder WaveletAxes;

    public AnalysisScene()
    {
        // Created inactive, so everything parented here stays out of the active hierarchy.
        Transform templates = Object("Templates", null, false).transform;
        Analysis = Add<AnalysisTest>("AnalysisTest");
        Analysis.waveletAP = Add<RawImage>("WaveletAP");
        Analysis.waveletML = Add<RawImage>("WaveletML");
        Analysis.polar = Add<RawImage>("Polar");
        Analysis.progressionAP = Add<Image>("ProgressionAP");
        Analysis.progressionML = Add<Image>("ProgressionML");
        // Keys spaces these four colours at times 0, 1/3, 2/3 and 1.
        Analysis.waveletColors = new Gradient { colorKeys = Keys(new Color(0, 0, 0.5f), new Color(0, 0.8f, 1), new Color(1, 1, 0), new Color(1, 0, 0)) };
        // Seven keys at steps of 1/6, with red at both ends, so times 0 and 1 give the same
        // colour.
        Analysis.polarColors = new Gradient { colorKeys = Keys(Color.red, new Color(1, 1, 0), new Color(0, 1, 0), new Color(0, 1, 1), new Color(0, 0, 1), Color.magenta, Color.red) };
        Analysis.fourierAPLineRenderer = Add<UILineRenderer>("FourierAPLine");
        Analysis.fourierMLLineRenderer = Add<UILineRenderer>("FourierMLLine");
        Analysis.fourierAPRawImage = Add<RawImage>("FourierAP");
        Analysis.fourierMLRawImage = Add<RawImage>("FourierML");
        Analysis.trace = Add<UILineRenderer>("Trace");
        Analysis.containerStrategy = (RectTransform)Object("StrategyDots").transform;
        // Range(1, 6) yields 1 to 6, giving templates Strategy1 to Strategy6, all under the
        // inactive templates object.
        Analysis.templatesStrategy = Enumerable.Range(1, 6).Select(i => (RectTransform)Add<Image>("Strategy" + i, templates).transform).ToList();
        Analysis.containerCoG = (RectTransform)Object("CoGDots").transform;
        Analysis.templatesCoG = Enumerable.Range(1, 6).Select(i => (RectTransform)Add<Image>("CoG" + i, templates).transform).ToList();

        TraceLadder = Axes<Ladder>("TraceAxes", templates, new Rect(0, 0, 1, 1));
        TraceLadder.verticalBarCount = TraceLadder.horizontalBarCount = 5;
        WaveletAxes = Axes<WaveletLadder>("WaveletAxes", templates, new Rect(0, 0, 8, 1));
        WaveletAxes.horizontalBarCount = 9;
        WaveletAxes.onlyIntLadderValues = true;

        // The root stays inactive until every reference above is assigned; one frame then runs so
        // the scene starts in a settled state.
        root.SetActive(true);
        Frame();
    }

    /// <summary>
    /// Key i gets time i / (n - 1), spreading the keys evenly from 0 to 1; for example, 4 colours
    /// give 0, 0.333, 0.667 and 1.
    /// </summary>
    static GradientColorKey[] Keys(params Color[] colors) => colors.Select((c, i) => new GradientColorKey(c, i / (float)(colors.Length - 1))).ToArray();

    /// <summary>
    /// Each call makes its own label and bar templates under the shared templates object, while the
    /// three containers are children of the ladder itself; Labels in Show reads the two label
    /// containers.
    /// </summary>
    T Axes<T>(string name, Transform templates, Rect space) where T : Ladder, new()
    {
        T ladder = Add<T>(name);
        ladder.verticalLadderElement = Label("VerticalLabel", templates);
        ladder.horizontalLadderElement = Label("HorizontalLabel", templates);
        ladder.verticalBarElement = (RectTransform)Object("VerticalBar", templates).transform;
        ladder.horizontalBarElement = (RectTransform)Object("HorizontalBar", templates).transform;
        ladder.ladderVerticalContainer = Object("VerticalLabels", ladder.transform).transform;
        ladder.ladderHorizontalContainer = Object("HorizontalLabels", ladder.transform).transform;
        ladder.barContainer = Object("Bars", ladder.transform).transform;
        ladder.spaceSize = space;
        return ladder;
    }

    /// <summary>
    /// The Text child must keep the name "Text", because Labels looks it up by that name.
    /// </summary>
    RectTransform Label(string name, Transform parent)
    {
        RectTransform label = (RectTransform)Object(name, parent).transform;
        Add<Text>("Text", label);
        return label;
    }

    // The inspector's debug view shows the private ellipse field
    public MathUtilities.Ellipse Ellipse => (MathUtilities.Ellipse)typeof(AnalysisTest).GetField("ellipse", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Analysis);

    /// <summary>
    /// "point 120 45" moves the mouse to (120, 45) and presses A; the base Execute plays a frame
    /// afterwards. Any other first word returns false, so the base prints "Unknown command". A
    /// missing or non-numeric coordinate throws, and the base prints the exception.
    /// </summary>
    protected override bool Execute(string[] words)
    {
        if (words[0] != "point") return false;
        Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0);
        Input.PressKey(KeyCode.A);
        return true;
    }

    protected override void Show()
    {
        MathUtilities.Ellipse ellipse = Ellipse;
        Console.WriteLine("Data: " + Analysis.data.Count + " points; trace: " + Analysis.trace.Points.Length + " points");
        // Rotation is converted to degrees with Rad2Deg; the radii are printed to four decimals.
        Console.WriteLine(ellipse == null ? "Ellipse: none" : "Ellipse: centre " + ellipse.Center + ", radii " + ellipse.A.ToString("F4") + " and " + ellipse.B.ToString("F4") + ", rotation " + (ellipse.Rotation * Mathf.Rad2Deg).ToString("F1") + " deg");
        foreach (UILineRenderer line in new[] { Analysis.fourierAPLineRenderer, Analysis.fourierMLLineRenderer })
        {
            // The highest y wins; on ties, the stable OrderByDescending keeps the earliest point.
            // An empty line gives the default (0, 0).
            Vector2 peak = line.Points.OrderByDescending(p => p.y).FirstOrDefault();
            // IndexOf compares by value, so it finds the first point equal to the peak. On an
            // empty line it gives -1, which is never printed because of the Length > 1 test.
            int index = Array.IndexOf(line.Points, peak);
            // The sample rate is 1 / fixedDeltaTime, so a step of 0.02 s passes 50; twice the
            // point count is passed as the second argument.
            Console.WriteLine(line.name + ": " + line.Points.Length + " points" + (line.Points.Length > 1 ? ", peak at point " + index + " (" + Fourier.FourierIndexToFrequency(index, 2 * line.Points.Length, 1 / Time.fixedDeltaTime).ToString("F2") + " Hz)" : ""));
        }
        Console.WriteLine("Progress fill: AP " + Analysis.progressionAP.fillAmount.ToString("F2") + ", ML " + Analysis.progressionML.fillAmount.ToString("F2"));
        foreach (RawImage image in new[] { Analysis.waveletAP, Analysis.waveletML, Analysis.polar, Analysis.fourierAPRawImage, Analysis.fourierMLRawImage })
        {
            if (image.texture == null)
            {
                Console.WriteLine(image.name + ": no texture");
                continue;
            }
            // The file is named after the image object and written to the current directory, so
            // each show overwrites the previous file.
            File.WriteAllBytes(image.name + ".png", image.texture.EncodeToPNG());
            Console.WriteLine(image.name + ": " + image.texture.width + "x" + image.texture.height + " texture written to " + Path.GetFullPath(image.name + ".png"));
        }
        foreach (Transform container in new[] { Analysis.containerStrategy, Analysis.containerCoG })
        {
            // Children are grouped by name and printed as count then name, in order of first
            // appearance.
            Console.WriteLine(container.name + ": " + string.Join(", ", Enumerable.Range(0, container.childCount).Select(container.GetChild).GroupBy(d => d.name).Select(g => g.Count() + " " + g.Key)));
        }
        foreach (Ladder ladder in new[] { TraceLadder, WaveletAxes })
        {
            Console.WriteLine(ladder.name + ": vertical " + Labels(ladder.ladderVerticalContainer) + "; horizontal " + Labels(ladder.ladderHorizontalContainer));
        }
    }

    /// <summary>
    /// A child with no "Text" child makes Find return null, and GetComponent then throws; the base
    /// Execute prints the exception.
    /// </summary>
    static string Labels(Transform container) => string.Join(" ", Enumerable.Range(0, container.childCount).Select(i => container.GetChild(i).Find("Text").GetComponent<Text>().text));
}
