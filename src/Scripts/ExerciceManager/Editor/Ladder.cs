/*
 * Builds graph axis graduations in both edit mode and play mode. Each Redraw destroys the previous
 * elements, then clones the label and bar templates, places them at even anchor positions, and
 * labels them with values across spaceSize. Redraw runs at Start and again on any Update while
 * triggerRedraw is set. It clears the flag itself, so setting the flag asks for one rebuild, and
 * subclasses override Redraw to change the placement.
 */
using UnityEngine;
using UnityEngine.UI;



/// <summary>
/// In the editor, Update runs when something in the scene changes, so ticking triggerRedraw in the
/// inspector rebuilds the ladder.
/// </summary>
[ExecuteInEditMode]
public class Ladder : MonoBehaviour
{
    public int verticalBarCount = 8;
    public int horizontalBarCount = 8;

    public RectTransform verticalLadderElement;
    public RectTransform horizontalLadderElement;
    public RectTransform verticalBarElement;
    public RectTransform horizontalBarElement;

    public Transform ladderVerticalContainer;
    public Transform ladderHorizontalContainer;
    public Transform barContainer;
    

    public bool triggerRedraw = true;

    public Rect spaceSize;

    public bool onlyIntLadderValues = false;

    // Use this for initialization
    void Start()
    {
        Redraw();
    }

    // Update is called once per frame
    void Update()
    {
        if (triggerRedraw)
        {
            Redraw();
        }
    }

    protected virtual void Redraw()
    {
        // Destroy past
        for (int i = ladderVerticalContainer.childCount - 1; i >= 0 ; i--)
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

        // With onlyIntLadderValues the range is widened to whole numbers: x 0.3 and width 2.4 give
        // Ceil(2.7) - Floor(0.3) = 3, counted from 0.
        float rangeWidth = onlyIntLadderValues ? (Mathf.Ceil(spaceSize.x + spaceSize.width) - Mathf.Floor(spaceSize.x)) : spaceSize.width;
        float rangeHeight = onlyIntLadderValues ? (Mathf.Ceil(spaceSize.y + spaceSize.height) - Mathf.Floor(spaceSize.y)) : spaceSize.height;

        for (int i = 0; i < verticalBarCount; i++)
        {
            // Element i sits at i / (count - 1), so 8 elements land at 0, 1/7, ... 1; a count of
            // at least 2 is needed for this to stay within 0..1.
            float normalPosition = ((float)i / (verticalBarCount - 1));
            RectTransform verticalLadder = Instantiate(verticalLadderElement, ladderVerticalContainer);
            RectTransform verticalBar = Instantiate(verticalBarElement, barContainer);


            // Equal min and max heights with x from 0 to 1 stretch the element across the full
            // width at that level.
            verticalLadder.anchorMin = verticalBar.anchorMin = new Vector2(0, normalPosition);
            verticalLadder.anchorMax = verticalBar.anchorMax = new Vector2(1, normalPosition);

            float rangeMin = onlyIntLadderValues ? Mathf.Floor(spaceSize.y) : spaceSize.y;

            Text text = verticalLadder.Find("Text")?.GetComponent<Text>();
            if (text)
            {
                // Each label is the value at its position: a y range starting at 0 with height 10
                // labels position 3/7 as 4.29 with F2.
                text.text = Mathf.Lerp(rangeMin, rangeMin + rangeHeight, normalPosition).ToString(onlyIntLadderValues ? "F0" : "F2");
            }
        }

        for (int i = 0; i < horizontalBarCount; i++)
        {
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

        // Clearing the flag stops Update from rebuilding on every frame.
        triggerRedraw = false;
    }
}
