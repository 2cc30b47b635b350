/*
 * Binds the settings menu to the shared Variables store. Each time Communication.OnInitialization
 * fires, stored settings are copied into the controls, and each public handler writes one
 * control's value back. Age and height text gate the Start button every frame and are clamped to
 * fixed ranges.
 */
using UnityEngine;
using UnityEngine.UI;
using Solvira.PatientManager;

public class UIManagerMenu : MonoBehaviour {

	public Dropdown TrialNumberGhostDropdown;
	public ToggleGroup TrialNumberTogglegroup;
	public Toggle[] TrialNumberToggle;

	public InputField AgeInputfield;
	public InputField HeightInputfield;
	public InputField ConditionDurationInputfield;
	public Toggle RandomSequenceToggle;
	public GameObject[] MotionVRSettings;
	public Toggle StableBetweenTrialsToggle;
	public Toggle APSwayToggle;
	public Toggle ResearchToggle;

	public Button StartButton;
	
	void Awake() {
		Communication.OnInitialization.AddListener(() => {
			Debug.Log("Init Menu");
			InitUI();
		});
	}

	private void InitUI() {
		ConditionDurationInputfield.text = Variables.Instance.ConditionDuration.ToString();
		RandomSequenceToggle.isOn = Variables.Instance.RandomSequenceOrder;
		foreach (GameObject go in MotionVRSettings) {
			go.SetActive(Variables.Instance.CurrentExercise == Variables.Exercises.SOT);
		}

		// The hidden dropdown holds the trial count as a zero-based index, so value 2 gives 3
		// trials and switches on TrialNumberToggle[2]; SetTrialNumber keeps the dropdown in step.
		Variables.Instance.TrialNumber = TrialNumberGhostDropdown.value + 1;
		TrialNumberToggle[Variables.Instance.TrialNumber - 1].isOn = true;
		
		StableBetweenTrialsToggle.isOn = Variables.Instance.StableBetweenTrials;
		// This one runs the other way: the toggle's current state overwrites the stored value.
		Variables.Instance.APSwayOnly = APSwayToggle.isOn;
	}

	void Update() {
		StartButton.interactable = (AgeInputfield.text != "" && HeightInputfield.text != "");
	}

	public void SetAgeFromInputfield() {
		// int.Parse throws on text that is not a whole number; empty text leaves the stored age
		// unchanged.
		if(AgeInputfield.text != "") Variables.Instance.Age = int.Parse(AgeInputfield.text);
	}
	public void SetHeightFromInputfield() {
		if(HeightInputfield.text != "") Variables.Instance.Size = int.Parse(HeightInputfield.text);
	}
	public void ClampAgeInputfield() {
		// Age is kept in 10 to 130, so "250" becomes "130" and "5" becomes "10"; empty text stays
		// empty.
		AgeInputfield.text = (AgeInputfield.text == "") ? "" : Mathf.Clamp(int.Parse(AgeInputfield.text), 10, 130).ToString();
	}
	public void ClampHeightInputfield() {
		HeightInputfield.text = (HeightInputfield.text == "") ? "" : Mathf.Clamp(int.Parse(HeightInputfield.text), 80, 230).ToString();
	}
	public void CalibrateHeightFromCamera() {
		// Camera height is scaled by 100, divided by Constant.averageEyeHeight and truncated
		// toward zero, then clamped to 80 to 230.
		HeightInputfield.text = ((int)(Camera.main.transform.position.y * 100 / Constant.averageEyeHeight)).ToString();
		ClampHeightInputfield();
	}
	public void SetTrialNumber(int number) {
		Variables.Instance.TrialNumber = number;
		TrialNumberGhostDropdown.value = number - 1;
	}
	public void SetDurationFromInputfield() {
		// Empty text resets the duration to 20.
		Variables.Instance.ConditionDuration = (ConditionDurationInputfield.text == "") ? 20 : int.Parse(ConditionDurationInputfield.text);
	}
	public void EnableRandomSequence(bool newValue) {
		Variables.Instance.RandomSequenceOrder = newValue;
	}
	public void EnableStableBetweenTrials(bool newValue) {
		Variables.Instance.StableBetweenTrials = newValue;
	}
	public void ToggleAnteroPosteriorOnly(bool newValue) {
		Variables.Instance.APSwayOnly = newValue;
	}
	public void ToggleResearch(bool newValue) {
		Variables.Instance.Research = newValue;
	}
}
