/*
 * Coordinates the condition panels on the left side. When the Communication initialization event
 * fires, each panel builds its trial feedbacks and resets its timer. HighlightPanel tints one
 * panel and dims all the others. A static instance is kept, and duplicates remove their own
 * component.
 */
using UnityEngine;
using Solvira.PatientManager;

public class LeftPanelUIManager : MonoBehaviour
{
    public ConditionUI[] ConditionPanels;

    public static LeftPanelUIManager instance;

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

    private void Start()
    {
        // Panels are built only when initialization is signalled, because InitializeFeedbacks
        // reads TrialNumber, which must be set by then.
        Communication.OnInitialization.AddListener(() =>
        {
            Debug.Log("Init LeftPanelUI");
            InitPanels();
            Debug.Log("LeftPanelUI OK");
        });
    }

    public void InitPanels()
    {
        foreach (ConditionUI panel in ConditionPanels)
        {
            panel.InitializeFeedbacks();
            panel.ResetTimerFeedBackSlider();
        }
    }

    public void HighlightPanel(int conditionNumber)
    {
        // conditionNumber is a 0-based index into ConditionPanels. Out-of-range values only log an
        // error and change no panel.
        if (conditionNumber < 0 || conditionNumber >= ConditionPanels.Length)
        {
            Debug.LogError("Condition number is not valid.");
            return;
        }

        // Dimming everything first ensures the requested panel is the only one left highlighted.
        LowLightAllPanel();
        ConditionPanels[conditionNumber].HighlightPanel();
    }

    private void LowLightAllPanel()
    {
        foreach (ConditionUI panel in ConditionPanels)
        {
            panel.LowLightPanel();
        }
    }
}
