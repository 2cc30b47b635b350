/*
 * Declares references for the wavelet results view: a toggle with anterior-posterior and
 * medio-lateral panels, a set of trial titles for each panel, and six per-condition container
 * arrays per axis. Each axis also has a private jagged WaveletContainer field. The class holds
 * fields and a static instance field only, with no methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultsWavelets : MonoBehaviour
{
    [Header("Panel management")]
    public Toggle AxisSelectionToggle;
    public GameObject AnteriorPosteriorPanel;
    public GameObject MedioLateralPanel;

    [Header("Trial titles for AP panel")]
    public GameObject[] APTitles;

    [Header("Anterior posterior wavelet containers")]
    public WaveletContainer[] WaveletAPCond1;
    public WaveletContainer[] WaveletAPCond2;
    public WaveletContainer[] WaveletAPCond3;
    public WaveletContainer[] WaveletAPCond4;
    public WaveletContainer[] WaveletAPCond5;
    public WaveletContainer[] WaveletAPCond6;
    private WaveletContainer[][] WaveletAPContainer;

    [Header("Trial titles for ML panel")]
    public GameObject[] MLTitles;

    [Header("Medio lateral wavelet containers")]
    public WaveletContainer[] WaveletMLCond1;
    public WaveletContainer[] WaveletMLCond2;
    public WaveletContainer[] WaveletMLCond3;
    public WaveletContainer[] WaveletMLCond4;
    public WaveletContainer[] WaveletMLCond5;
    public WaveletContainer[] WaveletMLCond6;
    private WaveletContainer[][] WaveletMLContainer;

    public static ResultsWavelets instance;
}
