/*
 * Holds the strategy results container and its template rects behind a static instance. A
 * duplicate removes only its own component.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResultsStrategy : MonoBehaviour
{
    public RectTransform containerStrategy;
    public List<RectTransform> templatesStrategy;

    public static ResultsStrategy instance;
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
