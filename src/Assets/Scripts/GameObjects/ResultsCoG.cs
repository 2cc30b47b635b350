/*
 * Holds the center-of-gravity results container and its template rects behind a static instance. A
 * duplicate removes only its own component.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResultsCoG : MonoBehaviour
{
    public RectTransform containerCoG;
    public List<RectTransform> templatesCoG;

    public static ResultsCoG instance;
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
}
