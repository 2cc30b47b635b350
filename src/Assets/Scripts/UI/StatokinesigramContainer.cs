/*
 * Fills one trial's result card with values from DataOutputManager.instance. The equilibrium score
 * is shown with no decimals, the velocity gets a translated label and one decimal, and a fall icon
 * is toggled. SetData runs all three for one condition and trial.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatokinesigramContainer : MonoBehaviour {

	public RawImage Statokinesigram;
	public Text EquilibriumScore;
	public Text Velocity;
	public RawImage FallIcon;
	
	public void SetData(int condition, int trial) {
		SetEquilibriumScore(condition, trial);
		SetVelocity(condition, trial);
		SetFall(condition, trial);
	}
	private void SetEquilibriumScore(int condition, int trial) {
		EquilibriumScore.text = "Score : " + (DataOutputManager.instance.GetEquilibrium(condition, trial)).ToString("F0") + "%";
	}
	private void SetVelocity(int condition, int trial) {
		Velocity.text = I2.Loc.LocalizationManager.GetTranslation("Velocity :") +
						(DataOutputManager.instance.GetTrialVelocity(condition, trial)).ToString("F1") + "°/s";
	}
	private void SetFall(int condition, int trial) {
		// The fall check passes trial + 1, while the score and velocity lookups pass trial
		// unchanged.
		FallIcon.gameObject.SetActive(DataOutputManager.instance.HasFallen(condition, trial + 1));
	}
}
