// Stand-in for Unity text enums, Font, the debug GUILayout and the grayscale image effect: they keep their values and draw nothing.
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public sealed class Font : Object
    {
    }

    /// <summary>Immediate-mode GUI for the debug overlay: nothing is drawn and no button is ever pressed.</summary>
    public class GUILayoutOption
    {
        internal readonly string m_Kind;
        internal readonly float m_Value;

        internal GUILayoutOption(string kind, float value)
        {
            m_Kind = kind;
            m_Value = value;
        }
    }

    public class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
    }
}

namespace UnityStandardAssets.ImageEffects
{
    using UnityEngine;

    /// <summary>Base of the standard image effects: keeps its shader and draws nothing.</summary>
    public class ImageEffectBase : MonoBehaviour
    {
        public Shader shader;
    }
}

/// <summary>The grayscale camera effect (the game names it without a namespace): keeps its ramp settings.</summary>
public class Grayscale : UnityStandardAssets.ImageEffects.ImageEffectBase
{
}
