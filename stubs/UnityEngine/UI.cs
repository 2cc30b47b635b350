// Stand-in for Unity UI (UnityEngine.UI), UnityEvent (UnityEngine.Events) and Unity UI Extensions' UILineRenderer:
// the widgets hold their values, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray()) listener();
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = Color.white;
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class RawImage : Component
    {
        public Texture2D texture;
    }

    public class Text : Component
    {
        public string text = "";
    }

    public class Slider : Component
    {
        /// <summary>
        /// This stub has no minimum, maximum or clamping, unlike Unity's Slider, which keeps value
        /// within its range.
        /// </summary>
        public float value;
        public RectTransform fillRect;
    }

    public class Toggle : Component
    {
        public bool isOn;
    }

    public class ToggleGroup : Component { }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
    }

    public class Button : Component
    {
        public bool interactable = true;
        public ColorBlock colors;
        public readonly Events.UnityEvent onClick = new Events.UnityEvent();
    }

    public class Dropdown : Component
    {
        public int value;
    }

    public class InputField : Component
    {
        public string text = "";
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty in this stub, unlike Unity, which recomputes the layout under the given root at
        /// once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : Component
    {
        public Vector2[] Points = new Vector2[0];
    }
}
