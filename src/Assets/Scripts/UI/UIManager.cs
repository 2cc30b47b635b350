/*
 * Singleton that hides the results panel, end-of-trial notice and fall button at startup, then
 * shows the notice each time Communication.OnInitialization fires.
 */
using UnityEngine;
using UnityEngine.Events;
using Solvira.PatientManager;

public class UIManager : MonoBehaviour {

	public GameObject FallButton;
	public GameObject NotificationEndTrial;
	public GameObject PlatformPanel;
	public GameObject ResultsPanel;

	public static UIManager instance; // singleton

	void Awake() {
		if(instance == null) {
			instance = this;
		}else {
			// A second instance removes only this component and leaves its GameObject in place.
			Destroy(this);
		}

		ResultsPanel.SetActive(false);
		NotificationEndTrial.SetActive(false);
	}

	private void Start() {
		Communication.OnInitialization.AddListener(() => NotificationEndTrial.SetActive(true));
		FallButton.SetActive(false);
	}
}
