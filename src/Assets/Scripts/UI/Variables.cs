/*
 * Holds shared settings in one component. CurrentExercise is a plain field, while every other
 * property reads or writes a named parameter through GPv3 on each access, with no copy kept here.
 * Instance finds or creates the single component, and Awake keeps the first one alive across scene
 * loads. The string keys must match the names used for these parameters elsewhere.
 */
using UnityEngine;
using Solvira.PatientManager;

public class Variables : MonoBehaviour {

	public enum Exercises { SOT, CTSIB_VR, hCTSIB };
	/// <summary>
	/// Selects which exercise-specific controls the menu and the results panel show.
	/// </summary>
	public Exercises CurrentExercise = Exercises.SOT;

	// GPv3 parameters
	// trial/test config
	public int TrialNumber {
		get { return GPv3.GetParameter<int>("Trials number"); }
		set { GPv3.SetParameter("Trials number", value); }
	}
	public int Age {
		get { return GPv3.GetParameter<int>("Age"); }
		set { GPv3.SetParameter("Age", value); }
	}
	public int Size {
		get { return GPv3.GetParameter<int>("Height"); }
		set { GPv3.SetParameter("Height", value); }
	}
	public float ConditionDuration {
		get { return GPv3.GetParameter<float>("Trials duration"); }
		set { GPv3.SetParameter("Trials duration", value); }
	}
	public bool RandomSequenceOrder {
		get { return GPv3.GetParameter<bool>("Random sequence"); }
		set { GPv3.SetParameter("Random sequence", value); }
	}
	public float MotionVRAmplitude {
		get { return GPv3.GetParameter<float>("MotionVR amplitude"); }
		set { GPv3.SetParameter("MotionVR amplitude", value); }
	}
	public bool StableBetweenTrials {
		get { return GPv3.GetParameter<bool>("Stable between trials"); }
		set { GPv3.SetParameter("Stable between trials", value); }
	}
	public bool APSwayOnly {
		get { return GPv3.GetParameter<bool>("Anterior-posterior only"); }
		set { GPv3.SetParameter("Anterior-posterior only", value); }
	}

	// research project
	public bool Research {
		get { return GPv3.GetParameter<bool>("Research"); }
		set { GPv3.SetParameter("Research", value); }
	}
	public bool MotionV2Compatibility {
		get { return GPv3.GetParameter<bool>("MotionV2Compatibility"); }
		set { GPv3.SetParameter("MotionV2Compatibility", value); }
	}

	// question: norms choose
	public int NormsChoice {
		// Uses TryGetParameter with 1 passed as the default, unlike the other properties.
		get { return GPv3.TryGetParameter<int>("normsChoice", 1); }
		set { GPv3.TrySetParameter("normsChoice", value); }
	}


	public static Variables Instance {
		get {
			// An existing component in the scene is reused; otherwise a new GameObject named
			// "generated_Variables" is created with this component attached.
			if(instance == null) {
				instance = FindObjectOfType<Variables>();
				if(instance == null) {
					instance = new GameObject("generated_" + typeof(Variables)).AddComponent<Variables>();
				}
			}
			return instance;
		}
	}
	static Variables instance;

	private void Awake() {
		if(instance == null) {
			instance = this;
		} else {
			// A later duplicate destroys its whole GameObject, not just this component.
			Destroy(gameObject);
		}
		DontDestroyOnLoad(gameObject);

		Debug.Log(CurrentExercise);
		Debug.Log(Instance.CurrentExercise);
		Debug.Log(Instance.CurrentExercise);
		Debug.Log(Instance.CurrentExercise);
		Debug.Log(Instance.CurrentExercise);
		Debug.Log(Instance.CurrentExercise);
	}
}
