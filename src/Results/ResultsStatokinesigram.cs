/*
 * Declares references for the statokinesigram results view: trial titles, six per-condition
 * container arrays, a private jagged grouping field and a static instance field. It holds no
 * methods.
 */
using UnityEngine;

public class ResultsStatokinesigram : MonoBehaviour
{
    public GameObject[] Titles;

    public StatokinesigramContainer[] StatoCond1;
    public StatokinesigramContainer[] StatoCond2;
    public StatokinesigramContainer[] StatoCond3;
    public StatokinesigramContainer[] StatoCond4;
    public StatokinesigramContainer[] StatoCond5;
    public StatokinesigramContainer[] StatoCond6;
    private StatokinesigramContainer[][] StatoContainers;

    public static ResultsStatokinesigram instance;
}
