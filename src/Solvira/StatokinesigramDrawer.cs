/*
 * Plots recorded 2D samples as a line trail during a trial and, on request, a confidence ellipse
 * from ConfidenceEllipse on a second LineRenderer. Both scale their points by canvasSize / 2, so
 * (0.1, -0.2) is drawn at (50, -100). SequenceManager feeds points each physics step and waits for
 * EllipseIsDone.
 */
using UnityEngine;
using LorreNix.MathFunctions;

public class StatokinesigramDrawer : MonoBehaviour
{
    public LineRenderer PositionsLineRenderer;
    public LineRenderer EllipseLineRenderer;
    public RenderTexture StatokinesigramRenderer;

    private readonly float canvasSize = 1000;
    private readonly float minDistToDraw = 0.005f;

    private Vector2 lastPoint;

    private MathUtilities.Ellipse ellipse;

    public static StatokinesigramDrawer instance;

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

    public void DrawPoint(Vector2 newPoint)
    {
        // Points within minDistToDraw of the last drawn point are skipped. lastPoint starts at the
        // origin and ClearPoints does not reset it.
        if (Vector2.Distance(newPoint, lastPoint) > minDistToDraw)
        {
            AddPosition(newPoint);
            lastPoint = newPoint;
        }
    }

    private void AddPosition(Vector2 newPoint)
    {
        PositionsLineRenderer.positionCount += 1;
        PositionsLineRenderer.SetPosition(PositionsLineRenderer.positionCount - 1, newPoint * canvasSize / 2);
    }

    public void ClearPoints()
    {
        PositionsLineRenderer.positionCount = 0;
        EllipseLineRenderer.positionCount = 0;
    }

    public void DrawEllipse(int condition, int trial)
    {
        // Reads the samples at trial - 1. EllipseIsDone is called even when no ellipse comes back,
        // so EndTrial's wait ends once the callback runs. Steps of 3.6 degrees give 100 ellipse
        // points.
        ConfidenceEllipse.StartCalculation(this, DataOutputManager.instance.GetValues(condition, trial - 1), (callbackEllipse) =>
        {
            if (callbackEllipse != null)
            {
                float step = 3.6f;
                for (float angle = 0f; angle < 360f; angle += step)
                {
                    AddEllipsePoint(callbackEllipse.GetCoordinatesFromAngle(Mathf.Deg2Rad * angle));
                }
            }
            SequenceManager.instance.EllipseIsDone();
        });
    }
    
    private void AddEllipsePoint(Vector2 newPoint)
    {
        EllipseLineRenderer.positionCount += 1;
        EllipseLineRenderer.SetPosition(EllipseLineRenderer.positionCount - 1, newPoint * canvasSize / 2);
    }
}
