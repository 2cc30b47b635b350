/*
 * Each time the object is enabled, its RectTransform's layout is rebuilt immediately.
 */
using UnityEngine;
using UnityEngine.UI;

public class RefreshLayout : MonoBehaviour
{
    private void OnEnable() 
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(this.GetComponent<RectTransform>());
    }
}
