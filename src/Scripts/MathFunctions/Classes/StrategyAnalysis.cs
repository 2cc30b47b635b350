/*
 * Places copies of six marker templates inside a UI container at normalized positions derived from
 * a pair of bounds and an equilibrium value. The single-entry overload computes a position and
 * hands it to its callback synchronously. The list overload clears the container and then
 * instantiates one marker per entry through that callback.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LorreNix.MathFunctions
{
    public class StrategyAnalysis
    {
        public static void StartCalculation(Vector2 minBound, Vector2 maxBound, float equilibrium, CalculationThread.CallBackVector2 callBack_normalizedPosition)
        {
            // x grows as the bounds get closer: it is 1 minus the distance between them, clamped
            // to 0..1. Bounds (0,0) and (0.3,0.4) are 0.5 apart, giving 0.5. y is the equilibrium
            // clamped to 0..1.
            float boundsInclusion = Mathf.Clamp01(1 - (maxBound - minBound).magnitude);
            if (callBack_normalizedPosition != null)
            {
                callBack_normalizedPosition(new Vector2(boundsInclusion, Mathf.Clamp01(equilibrium)));
            }
        }

        public static void StartCalculation(List<Vector2> minBounds, List<Vector2> maxBounds, List<float> equilibriums, RectTransform container, List<RectTransform> templates)
        {
            // Does nothing unless the three lists are non-empty, equal in length and multiples of
            // six, and exactly six templates are given.
            if (minBounds == null || minBounds.Count == 0 || minBounds.Count % 6 != 0 || maxBounds == null || maxBounds.Count == 0 || maxBounds.Count % 6 != 0 || equilibriums == null || equilibriums.Count == 0 || equilibriums.Count % 6 != 0 || templates == null || templates.Count != 6 || equilibriums.Count != maxBounds.Count || maxBounds.Count != minBounds.Count)
            {
                return;
            }

            int count = Mathf.RoundToInt(minBounds.Count / 6f);
            // Children are destroyed from last to first so the remaining indices stay valid.
            for (int i = container.childCount - 1; i >= 0; i--)
            {
                Object.DestroyImmediate(container.GetChild(i).gameObject);
            }

            for (int i = 0; i < count * 6; i++)
            {
                // Entries come in six consecutive groups of count each; for example, 12 entries
                // give count 2, so entries 0-1 use template 0 and entries 2-3 use template 1.
                int templateIndex = Mathf.FloorToInt(i / (float)count);
                StartCalculation(minBounds[i], maxBounds[i], equilibriums[i], delegate (Vector2 vector2)
                {
                    // A missing template is skipped, and setting both anchors to the same point
                    // pins the marker at that normalized spot in the container.
                    if (templates[templateIndex])
                    {
                        RectTransform rectTransform = Object.Instantiate(templates[templateIndex], container);
                        rectTransform.anchorMin = rectTransform.anchorMax = vector2;
                    }
                });
            }
        }
    }
}
