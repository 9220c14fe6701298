// Stand-in for TextMeshPro: text components keep their text and settings; text info lists one quad per character (fixed advance of half the font size); nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        TopJustified = 264,
        TopFlush = 272,
        TopGeoAligned = 288,
        Left = 513,
        Center = 514,
        Right = 516,
        Justified = 520,
        Flush = 528,
        CenterGeoAligned = 544,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
        BottomJustified = 1032,
        BottomFlush = 1040,
        BottomGeoAligned = 1056,
        BaselineLeft = 2049,
        Baseline = 2050,
        BaselineRight = 2052,
        BaselineJustified = 2056,
        BaselineFlush = 2064,
        BaselineGeoAligned = 2080,
        MidlineLeft = 4097,
        Midline = 4098,
        MidlineRight = 4100,
        MidlineJustified = 4104,
        MidlineFlush = 4112,
        MidlineGeoAligned = 4128,
        CaplineLeft = 8193,
        Capline = 8194,
        CaplineRight = 8196,
        CaplineJustified = 8200,
        CaplineFlush = 8208,
        CaplineGeoAligned = 8224
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64,
        Superscript = 128,
        Subscript = 256,
        Highlight = 512
    }

    /// <summary>A font asset: its material, the characters it holds and its fallbacks.</summary>
    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
        /// <summary>Unicode values of the characters in the asset; empty for a blank placeholder.</summary>
        public List<uint> characterTable = new List<uint>();
        public List<TMP_FontAsset> fallbackFontAssets = new List<TMP_FontAsset>();

        /// <summary>
        /// True when the asset (or, if asked, a fallback) holds the character. A placeholder with no
        /// character table stands for a full dynamic font: every printable character is there.
        /// </summary>
        public bool HasCharacter(char character, bool searchFallbacks = false, bool tryAddCharacter = false)
        {
            // tryAddCharacter is ignored here; in TextMeshPro it can add a missing character to a
            // dynamic font asset.
            return HasCharacter(character, searchFallbacks, new HashSet<TMP_FontAsset>());
        }

        private bool HasCharacter(char character, bool searchFallbacks, HashSet<TMP_FontAsset> visited)
        {
            if (!visited.Add(this))
                return false;
            // An empty character table counts as holding every printable character in this stub,
            // whereas TextMeshPro looks the character up in its table.
            if (characterTable.Count == 0 ? !char.IsControl(character) && !char.IsSurrogate(character) : characterTable.Contains(character))
                return true;
            if (!searchFallbacks || fallbackFontAssets == null)
                return false;
            foreach (TMP_FontAsset fallback in fallbackFontAssets)
            {
                if (fallback != null && fallback.HasCharacter(character, true, visited))
                    return true;
            }
            return false;
        }
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int vertexIndex;
        public int materialReferenceIndex;
        public bool isVisible;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
    }

    /// <summary>Base of the TextMeshPro components.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;
        protected TMP_TextInfo m_textInfo;
        private Material m_FontMaterialInstance;

        public TMP_FontAsset font;
        public float fontSizeMin = 18f;
        public float fontSizeMax = 72f;
        /// <summary>
        /// Auto-sizing has no effect in this stub: layout always uses fontSize, while TextMeshPro
        /// picks a size between fontSizeMin and fontSizeMax.
        /// </summary>
        public bool enableAutoSizing;
        public FontStyles fontStyle = FontStyles.Normal;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public bool havePropertiesChanged;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                if (m_text == value)
                    return;
                m_text = value ?? string.Empty;
                havePropertiesChanged = true;
            }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; havePropertiesChanged = true; }
        }

        /// <summary>An instance of the shared font material, made on first use as TextMeshPro does.</summary>
        public virtual Material fontMaterial
        {
            get
            {
                if (m_FontMaterialInstance == null)
                {
                    Material source = font != null ? font.material : null;
                    m_FontMaterialInstance = source != null ? new Material(source) : new Material(Shader.Find("TextMeshPro/Distance Field"));
                }
                return m_FontMaterialInstance;
            }
            set { m_FontMaterialInstance = value; }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        private string VisibleText
        {
            // Anything between angle brackets is dropped here; TextMeshPro removes only the tags
            // it recognises and shows the rest as text.
            get { return System.Text.RegularExpressions.Regex.Replace(m_text, "<[^>]*>", string.Empty); }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null)
                    ForceMeshUpdate();
                return m_textInfo;
            }
        }

        /// <summary>Lays the text out again: one quad of four vertices per visible character (tags removed), on a fixed advance.</summary>
        public virtual void ForceMeshUpdate()
        {
            string visible = VisibleText;
            int count = visible.Length;
            TMP_TextInfo info = new TMP_TextInfo();
            info.characterCount = count;
            info.characterInfo = new TMP_CharacterInfo[count];
            TMP_MeshInfo mesh = new TMP_MeshInfo();
            mesh.vertices = new Vector3[count * 4];
            // Every character, whatever its glyph, advances half the font size and lines never
            // wrap; TextMeshPro measures glyphs from the font asset. For example, "ab" at size 36
            // gives quads spanning x 0 to 18 and 18 to 36.
            float advance = m_fontSize * 0.5f;
            float x = 0f;
            float y = 0f;
            for (int i = 0; i < count; i++)
            {
                char ch = visible[i];
                info.characterInfo[i] = new TMP_CharacterInfo { character = ch, vertexIndex = i * 4, materialReferenceIndex = 0, isVisible = !char.IsWhiteSpace(ch) };
                mesh.vertices[i * 4] = new Vector3(x, y - m_fontSize, 0f);
                mesh.vertices[i * 4 + 1] = new Vector3(x, y, 0f);
                mesh.vertices[i * 4 + 2] = new Vector3(x + advance, y, 0f);
                mesh.vertices[i * 4 + 3] = new Vector3(x + advance, y - m_fontSize, 0f);
                if (ch == '\n')
                {
                    x = 0f;
                    y -= m_fontSize;
                }
                else
                {
                    x += advance;
                }
            }
            info.meshInfo = new TMP_MeshInfo[] { mesh };
            m_textInfo = info;
            havePropertiesChanged = false;
        }

        /// <summary>Pushes changed vertices to the mesh; nothing is drawn.</summary>
        public virtual void UpdateVertexData()
        {
        }

        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in VisibleText.Split('\n'))
                    longest = Math.Max(longest, line.Length);
                return longest * m_fontSize * 0.5f;
            }
        }

        public virtual float preferredHeight
        {
            get { return VisibleText.Split('\n').Length * m_fontSize; }
        }
    }

    public class TextMeshProUGUI : TMP_Text, ILayoutElement
    {
        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth { get { return 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    /// <summary>The extra mesh of a text that uses more than one material.</summary>
    public class TMP_SubMeshUI : MaskableGraphic
    {
    }
}
