/*
 * Pulses the attached RectTransform's scale between 0.5 and 1 along a sine of Time.time × 5.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewUpdateNotification : MonoBehaviour
{
    private RectTransform rect;
    private float newScale;

    void Start()
    {
        this.rect = this.GetComponent<RectTransform>();
    }

    void Update()
    {
        if(rect != null)
        {
            this.newScale = Mathf.Lerp(0.5f, 1.0f, (Mathf.Sin(Time.time * 5) + 1) / 2);
            rect.localScale = new Vector2(this.newScale, this.newScale);
        }
    }
}
