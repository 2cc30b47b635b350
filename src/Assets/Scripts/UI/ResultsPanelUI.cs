/*
 * Shows one results tab's content at a time by matching each content object to the toggle at the
 * same index. For the hCTSIB exercise it also shows lock icons and covers tabs after the third
 * with a lock panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultsPanelUI : MonoBehaviour {

	public Toggle[] TabsToggles;
	public GameObject[] LockIcon;
	public GameObject LockPanel;
	public GameObject[] TabsContent;

	public void TabsBehaviour() {
		switch (Variables.Instance.CurrentExercise) {
			case Variables.Exercises.hCTSIB:
				LockPanel.SetActive(GetSelectedTab() > 2);
				break;
		}

		// hide all normally but tabs
		for (int i = 0; i < this.TabsToggles.Length; i++) {
			// TabsContent is indexed by toggle position, so it needs at least as many entries as
			// TabsToggles.
			this.TabsContent[i].SetActive(this.TabsToggles[i].isOn);
		}
	}

	private void Start() {
		this.TabsBehaviour();

		foreach (GameObject item in LockIcon) {
			item.SetActive(Variables.Instance.CurrentExercise == Variables.Exercises.hCTSIB);
		}
	}

	private int GetSelectedTab() {
		int i = 0;
		foreach (Toggle item in TabsToggles) {
			if (item.isOn) return i;
			i++;
		}
		return 0;
	}
}
