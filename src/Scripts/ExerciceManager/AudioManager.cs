/*
 * Keeps one AudioManager reachable through the static instance and plays spoken eye-open or
 * eye-close prompts on the voice source, choosing the French clip only when the localization
 * language is exactly "French" and the English clip for every other language.
 */
using UnityEngine;
using I2.Loc;

public class AudioManager : MonoBehaviour
{
    /// <summary> AudioSource for our voices </summary>
    public AudioSource VoiceAudioSource;

    public AudioClip FR_EyesOpenAudioClip;
    public AudioClip FR_EyesCloseAudioClip;
    public AudioClip EN_EyesOpenAudioClip;
    public AudioClip EN_EyesCloseAudioClip;

    /// <summary> Instance of this class </summary>
    public static AudioManager instance;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // A second copy destroys only this component, not its GameObject, so the first
            // registered instance stays the one callers reach.
            Destroy(this);
        }
    }

    public void PlayOpenEyes()
    {
        if(LocalizationManager.CurrentLanguage == "French")
        {
            VoiceAudioSource.PlayOneShot(FR_EyesOpenAudioClip);
            return;
        }

        VoiceAudioSource.PlayOneShot(EN_EyesOpenAudioClip);
    }

    public void PlayCloseEyes()
    {
        if (LocalizationManager.CurrentLanguage == "French")
        {
            VoiceAudioSource.PlayOneShot(FR_EyesCloseAudioClip);
            return;
        }

        VoiceAudioSource.PlayOneShot(EN_EyesCloseAudioClip);
    }
}
