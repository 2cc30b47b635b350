/*
 * Maps one of the six condition indices to the two settings it encodes. Vision comes from
 * condition % 3: 0 normal, 1 closed eyes, 2 sway referenced. Support is stable below 3 and sway
 * referenced from 3. Both are returned as sprites or as text through
 * LocalizationManager.GetTranslation. The NextCondition variants call
 * SequenceManager.GetNextCondition, so they need its instance and a built sequence.
 */
using I2.Loc;
using UnityEngine;

public class ConditionIconsManager : MonoBehaviour
{
    public Sprite[] VisionIcon;
    public Sprite[] SupportIcon;

    public static ConditionIconsManager instance;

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

    public Sprite GetVisionIconFromCondition(int condition)
    {
        // VisionIcon needs three sprites in vision order, and condition 4 maps to index 1, like
        // condition 1.
        return VisionIcon[condition % 3];
    }

    public Sprite GetVisionIconFromNextCondition()
    {
        return VisionIcon[SequenceManager.instance.GetNextCondition() % 3];
    }

    public Sprite GetSupportIconFromCondition(int condition)
    {
        // Any value of 3 or more, not only 3 to 5, gets the second sprite.
        if (condition >= 3)
        {
            return SupportIcon[1];
        }
        else
        {
            return SupportIcon[0];
        }
    }

    public Sprite GetSupportIconFromNextCondition()
    {
        if (SequenceManager.instance.GetNextCondition() >= 3)
        {
            return SupportIcon[1];
        }
        else
        {
            return SupportIcon[0];
        }
    }

    public string GetVisionTextFromNextCondition()
    {
        return GetVisionTextFromCondition(SequenceManager.instance.GetNextCondition());
    }

    public string GetVisionTextFromCondition(int condition)
    {
        switch (condition)
        {
            case 0:
            case 3:
                return LocalizationManager.GetTranslation("Normal vision");
            case 1:
            case 4:
                return LocalizationManager.GetTranslation("Closed eyes");
            case 2:
            case 5:
                return LocalizationManager.GetTranslation("Sway referenced vision");
        }
        // Values outside 0 to 5 return an empty string rather than a translation.
        return "";
    }

    public string GetSupportTextFromNextCondition()
    {
        return GetSupportTextFromCondition(SequenceManager.instance.GetNextCondition());
    }

    public string GetSupportTextFromCondition(int condition)
    {
        switch (condition)
        {
            case 0:
            case 1:
            case 2:
                return LocalizationManager.GetTranslation("Stable support");
            case 3:
            case 4:
            case 5:
                return LocalizationManager.GetTranslation("Sway referenced support");
        }
        return "";
    }
}
