/*
 * Holds Inspector references for a wavelet image and its time scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaveletContainer : MonoBehaviour {

	public RawImage WaveletImage;
	public Transform HorizontalTimeScale;
}
