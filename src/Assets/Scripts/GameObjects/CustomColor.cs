/*
 * Holds the palette colors set in the Inspector and exposes them through a static instance. The
 * first Awake claims the instance, and any later copy destroys only its own component, not its
 * GameObject.
 */
using UnityEngine;

public class CustomColor : MonoBehaviour
{
    [Header("Virtualis")]
    public Color BlueVirtualis;
    public Color OrangeVirtualis;
    public Color DarkGreyVirtualis;
    public Color GreyVirtualis;
    public Color LightGreyVirtualis;
    public Color RedVirtualis;

    [Header("Custom")]
    public Color WhiteBackgroundUI;
    public Color BlueHighlightedUI;
    public Color RedFallUI;

    public static CustomColor instance;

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
}
