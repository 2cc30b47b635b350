/*
 * Drives the analysis routines from the keyboard and mouse in a development scene. Holding A
 * records mouse positions as normalized screen points. Keys start ellipse, wavelet, polar,
 * Fourier, strategy and centre-of-gravity calculations, and their results are shown on UI images,
 * fill bars and line renderers. Return starts every calculation at once, and Backspace clears the
 * points and results. Key presses are gathered in both Update and FixedUpdate but acted on only in
 * FixedUpdate, and running calculations are aborted on quit.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;
using LorreNix.MathFunctions;
using static LorreNix.MathFunctions.MathUtilities;

public class AnalysisTest : MonoBehaviour
{
    public RawImage waveletAP;
    public RawImage waveletML;
    public RawImage polar;
    public Image progressionAP;
    public Image progressionML;
    Ellipse ellipse;

    public List<Vector2> data = new List<Vector2>();

    public Gradient waveletColors;
    public Gradient polarColors;

    public UILineRenderer fourierAPLineRenderer;
    public UILineRenderer fourierMLLineRenderer;
    public RawImage fourierAPRawImage;
    public RawImage fourierMLRawImage;

    public UILineRenderer trace;

    // Strategy Analysis
    public RectTransform containerStrategy;
    public List<RectTransform> templatesStrategy;

    // Center of Gravity
    public RectTransform containerCoG;
    public List<RectTransform> templatesCoG;

    // Use this for initialization
    void Start()
    {
        // Seeds Unity's generator from the millisecond part of the clock (0–999), which feeds the
        // random points built for the S and G keys.
        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
    }

    // Keys pressed since the last physics step: a frame can run no physics step, or several
    static readonly KeyCode[] commandKeys = { KeyCode.Return, KeyCode.E, KeyCode.Backspace, KeyCode.O, KeyCode.P, KeyCode.F, KeyCode.T, KeyCode.S, KeyCode.G };
    HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
    bool frameKeysTaken;

    void Update()
    {
        TakeFrameKeys();
        // FixedUpdate runs before Update within a frame, so the first physics step of a frame
        // collects that frame's keys, and the flag keeps this call from adding them a second time.
        // When no physics step ran, this call collects the keys, and they wait in keysDown for the
        // next step; resetting the flag opens collection for the next frame.
        frameKeysTaken = false;
    }

    // Takes the keys pressed in this frame once, whether the frame ran a physics step or not
    void TakeFrameKeys()
    {
        if (!frameKeysTaken)
        {
            keysDown.UnionWith(commandKeys.Where(key => Input.GetKeyDown(key)));
        }
        frameKeysTaken = true;
    }

    void FixedUpdate()
    {
        TakeFrameKeys();
        bool requestedUpdate = keysDown.Contains(KeyCode.Return);

        // Check Data
        {
            bool insert = Input.GetKey(KeyCode.A);

            if (insert)
            {
                // Points are stored divided by 1920×1080, so a mouse at (960, 540) is stored as
                // (0.5, 0.5). A point is added only when the mouse is more than one pixel from the
                // last stored point scaled back up.
                if (data.Count == 0 || Vector3.Distance(Input.mousePosition, new Vector2(data[data.Count - 1].x * 1920, data[data.Count - 1].y * 1080)) > 1)
                {
                    data.Add(new Vector2(Input.mousePosition.x / 1920, Input.mousePosition.y / 1080));
                }
            }
        }

        if (keysDown.Contains(KeyCode.E) || requestedUpdate)
        {

            // The result comes back through the callback and replaces the ellipse drawn in
            // OnDrawGizmos.
            ConfidenceEllipse.StartCalculation(this, data, (Ellipse output) =>
            {
                ellipse = output;
            });
        }

        if (keysDown.Contains(KeyCode.Backspace))
        {
            data.Clear();
            ellipse = null;
            waveletAP.texture = null;
            waveletML.texture = null;
            polar.texture = null;
            // Progress fills go back to 1, the value a running calculation shows at zero progress.
            progressionAP.fillAmount = 1;
            progressionML.fillAmount = 1;
        }

        if (keysDown.Contains(KeyCode.O) || requestedUpdate)
        {

            // The AP wavelet uses the y coordinates and the ML wavelet uses the x coordinates.
            // Progress f is shown as 1 - f, so the fill empties as f goes from 0 to 1.
            Wavelet.StartCalculation(this, data.Select(x => x.y).ToList(), new Vector2Int(1024, 1024), waveletColors, (Texture2D tex) =>
            {
                waveletAP.texture = tex;
            }, (float f)=> {
                progressionAP.fillAmount = 1-f;
                    });
            Wavelet.StartCalculation(this, data.Select(x => x.x).ToList(), new Vector2Int(1024, 1024), waveletColors, (Texture2D tex) =>
            {
                waveletML.texture = tex;
            }, (float f) => {
                progressionML.fillAmount = 1-f;
                    });
        }

        if (keysDown.Contains(KeyCode.P) || requestedUpdate)
        {
            Polar.StartCalculation(this, data, new Vector2Int(1024, 1024), polarColors, (Texture2D tex) =>
            {
                polar.texture = tex;
            });
        }

        if (keysDown.Contains(KeyCode.F) || requestedUpdate)
        {
            Fourier.StartCalculation(this, data.Select(x => x.y).ToList(), 1024, waveletColors, (Texture2D tex) =>
            {
                fourierAPRawImage.texture = tex;
            }, (System.Numerics.Complex[] array) =>
            {
                // Magnitudes are divided by the largest one, so the curve peaks at 1, and x
                // spreads the indices over 0..1, so in an array of 5 the entry at index 2 sits at
                // x 0.5. Index 0 is not written and stays at (0, 0).
                float maxAmp = Mathf.Max(array.Select(x=> {return (float)x.Magnitude; }).ToArray());

                Vector2[] pointsAP = new Vector2[array.Length];
                for (int i = 1; i < array.Length; i++)
                {
                    pointsAP[i] = new Vector2(i / (float)(array.Length - 1), (float)(array[i].Magnitude) / maxAmp);
                }

                fourierAPLineRenderer.Points = pointsAP;
            });

            Fourier.StartCalculation(this, data.Select(x => x.x).ToList(), 1024, waveletColors, (Texture2D tex) =>
            {
                fourierMLRawImage.texture = tex;
            }, (System.Numerics.Complex[] array) =>
            {
                float maxAmp = Mathf.Max(array.Select(x => { return (float)x.Magnitude; }).ToArray());

                Vector2[] pointsAP = new Vector2[array.Length];
                for (int i = 1; i < array.Length; i++)
                {
                    pointsAP[i] = new Vector2(i / (float)(array.Length - 1), (float)(array[i].Magnitude) / maxAmp);
                }

                fourierMLLineRenderer.Points = pointsAP;
            });
        }

        // The trace also refreshes on every step while A is held, so it follows the points as they
        // are recorded.
        if (keysDown.Contains(KeyCode.T) || requestedUpdate || Input.GetKey(KeyCode.A))
        {
            trace.Points = data.ToArray();
        }

        if (keysDown.Contains(KeyCode.S) || requestedUpdate)
        {
            List<Vector2> leftPoints = new List<Vector2>();
            List<Vector2> rightPoints = new List<Vector2>();
            List<float> limits = new List<float>();

            // The integer Random.Range excludes its maximum, so this builds 1 to 3 groups of six:
            // 6, 12 or 18 points. Left points fall in [0, 0.5] on both axes, right points in [0.5,
            // 1], and limits in [0, 1].
            int numberOfPointsType = UnityEngine.Random.Range(1, 4);

            for (int i = 0; i < numberOfPointsType * 6; i++)
            {
                leftPoints.Add(new Vector2(UnityEngine.Random.value / 2, UnityEngine.Random.value / 2));
                rightPoints.Add(new Vector2(0.5f + UnityEngine.Random.value / 2, 0.5f + UnityEngine.Random.value / 2));

                limits.Add(UnityEngine.Random.value);
            }

            StrategyAnalysis.StartCalculation(leftPoints, rightPoints, limits, containerStrategy, templatesStrategy);
        }

        if (keysDown.Contains(KeyCode.G) || requestedUpdate)
        {
            List<Vector2> points = new List<Vector2>();
            int numberOfPointsType = UnityEngine.Random.Range(1, 4);

            for ( int i = 0; i < numberOfPointsType * 6; i++)
            {
                // Averaging four uniform values on each axis keeps the points in 0..1 but clusters
                // them around 0.5.
                points.Add(0.25f * (
                    new Vector2(UnityEngine.Random.value, UnityEngine.Random.value) + 
                    new Vector2(UnityEngine.Random.value, UnityEngine.Random.value) +
                    new Vector2(UnityEngine.Random.value, UnityEngine.Random.value) +
                    new Vector2(UnityEngine.Random.value, UnityEngine.Random.value)
                    ));
            }

            CenterOfGravity.StartCalculation(points, containerCoG, templatesCoG);
        }

        // Clearing here means each collected press is acted on by one physics step only.
        keysDown.Clear();
    }

    private void OnApplicationQuit()
    {
        // In the editor this also runs when play mode stops.
        CalculationThread.AbortAll();
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        // The points are drawn in their stored 0..1 units, not in screen pixels.
        for (int i = 1; i < data.Count; i++)
        {
            Gizmos.DrawLine(new Vector3(data[i - 1].x, data[i - 1].y, 0), new Vector3(data[i].x, data[i].y, 0));
        }

        Gizmos.color = Color.red;

        if (ellipse != null)
        {
            // Draws the ellipse as dashes of 3.6 degrees, about 100 around the whole curve,
            // converting each angle to radians for GetCoordinatesFromAngle.
            float dashAngle = 3.6f;

            for (float angle = 0f; angle < 360; angle+= dashAngle)
            {
                Gizmos.DrawLine(ellipse.GetCoordinatesFromAngle(angle * Mathf.Deg2Rad), ellipse.GetCoordinatesFromAngle((angle + dashAngle) * Mathf.Deg2Rad));
            }
        }
    }
}
