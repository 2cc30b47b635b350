/*
 * Declares references for the polar results view: trial titles, six per-condition image arrays, a
 * jagged container, horizontal time scales and a static instance field. It holds no methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultsPolars : MonoBehaviour
{
    public GameObject[] Titles;

    public RawImage[] PolarCond1;
    public RawImage[] PolarCond2;
    public RawImage[] PolarCond3;
    public RawImage[] PolarCond4;
    public RawImage[] PolarCond5;
    public RawImage[] PolarCond6;
    public RawImage[][] PolarContainer;

    public Transform[] HorizontalTimeScales;

    public static ResultsPolars instance;
}
