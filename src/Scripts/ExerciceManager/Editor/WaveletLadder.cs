/*
 * Draws the ladder for a wavelet graph. Horizontal graduations are spaced evenly as in Ladder,
 * while vertical ones mark the fixed frequencies 0.25 to 8 on a logarithmic scale and are labelled
 * with the frequency itself. verticalBarCount and the vertical part of spaceSize play no part
 * here.
 */
using UnityEngine;
using UnityEngine.UI;



public class WaveletLadder : Ladder
{
    protected override void Redraw()
    {

        // Destroy past
        for (int i = ladderVerticalContainer.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(ladderVerticalContainer.GetChild(i).gameObject);
        }
        for (int i = ladderHorizontalContainer.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(ladderHorizontalContainer.GetChild(i).gameObject);
        }
        for (int i = barContainer.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(barContainer.GetChild(i).gameObject);
        }

        float rangeWidth = onlyIntLadderValues ? (Mathf.Ceil(spaceSize.x + spaceSize.width) - Mathf.Floor(spaceSize.x)) : spaceSize.width;
        float[] waveletFrequencies = new float[] { 0.25f, 0.5f, 1, 2, 4, 8 };

        for (int i = 0; i < waveletFrequencies.Length; i++)
        {
            // The position is 0.5 * log10(1 + (f - 0.1) / 0.0989): f = 0.25 gives about 0.20, f =
            // 1 gives 0.5 * log10(10.1) ≈ 0.502, and f = 8 gives about 0.954.
            float normalPosition = 0.5f * Mathf.Log(1 + ((waveletFrequencies[i] - 0.1f) / 0.0989f), 10);
            // NaN appears only when the log argument is negative, meaning frequencies below about
            // 0.0011; such a value is pinned to the bottom, and none of the listed frequencies
            // reach it.
            if(float.IsNaN(normalPosition))
            {
                normalPosition = 0;
            }

            RectTransform verticalLadder = Instantiate(verticalLadderElement, ladderVerticalContainer);
            RectTransform verticalBar = Instantiate(verticalBarElement, barContainer);


            verticalLadder.anchorMin = verticalBar.anchorMin = new Vector2(0, normalPosition);
            verticalLadder.anchorMax = verticalBar.anchorMax = new Vector2(1, normalPosition);

            Text text = verticalLadder.Find("Text")?.GetComponent<Text>();
            if (text)
            {
                // The default ToString uses the current culture, so the decimal separator follows
                // the system settings.
                text.text = waveletFrequencies[i].ToString();
            }
        }

        for (int i = 0; i < horizontalBarCount; i++)
        {
            // Horizontal graduations use the same even spacing and labels as Ladder.Redraw.
            float normalPosition = ((float)i / (horizontalBarCount - 1));
            RectTransform horizontalLadder = Instantiate(horizontalLadderElement, ladderHorizontalContainer);
            RectTransform horizontalBar = Instantiate(horizontalBarElement, barContainer);

            horizontalLadder.anchorMin = horizontalBar.anchorMin = new Vector2(normalPosition, 0);
            horizontalLadder.anchorMax = horizontalBar.anchorMax = new Vector2(normalPosition, 1);

            float rangeMin = onlyIntLadderValues ? Mathf.Floor(spaceSize.x) : spaceSize.x;

            Text text = horizontalLadder.Find("Text")?.GetComponent<Text>();
            if (text)
            {
                text.text = Mathf.Lerp(rangeMin, rangeMin + rangeWidth, normalPosition).ToString(onlyIntLadderValues ? "F0" : "F2");
            }
        }

        triggerRedraw = false;
    }
}
