// Stand-in for Unity UI and TextMeshPro: components that hold their state and draw nothing.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        /// <summary>
        /// This is null unless a RectTransform was added first; in Unity, Graphic requires a
        /// RectTransform and adds one along with it.
        /// </summary>
        public RectTransform rectTransform => transform as RectTransform;
    }
    public class Image : Graphic { public Sprite sprite { get; set; } public bool preserveAspect { get; set; } }
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
    }
    public class Selectable : Behaviour { public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic }; public bool interactable { get; set; } = true; }
    public class Button : Selectable { }
}

namespace TMPro
{
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1 }
    public enum TextAlignmentOptions { Center = 514, Left = 513, Right = 516, Top = 258, Bottom = 1026 }
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextWrappingModes textWrappingMode { get; set; }
        public float outlineWidth { get; set; }
        public Color outlineColor { get; set; }
    }
    public class TextMeshProUGUI : TMP_Text { }
}
