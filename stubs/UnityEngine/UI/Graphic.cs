// Stand-in for UnityEngine.UI graphics (Graphic, Image, RawImage, Text, masks, effects, raycaster, scaler): they keep their values and draw nothing; the raycaster hit-tests rectangles.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        /// <summary>The material used while none is set, shared by all graphics as in Unity.</summary>
        private static Material DefaultMaterial
        {
            get
            {
                if (s_DefaultUI == null)
                    s_DefaultUI = new Material(Shader.Find("UI/Default"));
                return s_DefaultUI;
            }
        }

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material material { get { return m_Material != null ? m_Material : DefaultMaterial; } set { m_Material = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        /// <summary>Enabling a graphic registers it with its canvas again, as in Unity.</summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            GraphicRegistry.Include(this);
        }

        protected override void OnDestroy()
        {
            GraphicRegistry.Include(this);
            base.OnDestroy();
        }

        /// <summary>
        /// An empty body here; in Unity it marks the layout, vertices and material dirty so the
        /// graphic is rebuilt.
        /// </summary>
        public virtual void SetAllDirty()
        {
        }

        /// <summary>A graphic without a size of its own keeps its rect.</summary>
        public virtual void SetNativeSize()
        {
        }

        /// <summary>True unless a raycast filter (a CanvasGroup, a mask or a game filter) up the hierarchy refuses the point.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
                return false;
            bool ignoreParentGroups = false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (Component c in t.GetComponents<Component>())
                {
                    ICanvasRaycastFilter filter = c as ICanvasRaycastFilter;
                    if (filter == null)
                        continue;
                    Behaviour b = c as Behaviour;
                    if (b != null && !b.enabled)
                        continue;
                    CanvasGroup group = c as CanvasGroup;
                    if (group != null)
                    {
                        if (ignoreParentGroups)
                            continue;
                        if (group.ignoreParentGroups)
                            ignoreParentGroups = true;
                    }
                    if (!filter.IsRaycastLocationValid(sp, eventCamera))
                        return false;
                }
                if (t.GetComponent<Canvas>() != null && t.GetComponent<Canvas>().overrideSorting)
                    break;
            }
            return true;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>
    /// Which graphics take raycasts. The raycaster walks each canvas's children (the console host
    /// sends no parent-change messages), so only the graphics a caller unregistered while enabled
    /// are kept here; they take no raycasts until they are enabled again.
    /// </summary>
    public class GraphicRegistry
    {
        private static readonly HashSet<Graphic> s_Excluded = new HashSet<Graphic>();

        public static void UnregisterGraphicForCanvas(Canvas c, Graphic graphic)
        {
            // The canvas argument is ignored, so the exclusion holds whatever canvas the graphic
            // is under; Unity drops the graphic only from that canvas's list.
            if (graphic != null && graphic.isActiveAndEnabled)
                s_Excluded.Add(graphic);
        }

        internal static void Include(Graphic graphic)
        {
            s_Excluded.Remove(graphic);
        }

        internal static bool IsExcluded(Graphic graphic)
        {
            return s_Excluded.Contains(graphic);
        }
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        public enum OriginHorizontal
        {
            Left = 0,
            Right = 1
        }

        [SerializeField] private Sprite m_Sprite;
        private Sprite m_OverrideSprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Type type = Type.Simple;
        public int fillOrigin;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        /// <summary>Shown instead of the sprite while set; reads back the sprite when unset.</summary>
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        public override void SetNativeSize()
        {
            Sprite s = overrideSprite;
            if (s == null || rectTransform == null)
                return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            // The sprite's rect is used in pixels as it stands; Unity divides it by the
            // pixels-per-unit ratio of sprite and canvas.
            rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth { get { return 0f; } }
        /// <summary>
        /// These are raw sprite pixels again, without Unity's pixels-per-unit scaling.
        /// </summary>
        public virtual float preferredWidth { get { return overrideSprite == null ? 0f : overrideSprite.rect.width; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return overrideSprite == null ? 0f : overrideSprite.rect.height; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }

        public override void SetNativeSize()
        {
            if (m_Texture == null || rectTransform == null)
                return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            // Unity multiplies the texture size by the uvRect width and height; this stub has no
            // uvRect and takes the whole texture.
            rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
        }
    }

    /// <summary>Legacy UI text. Its preferred size is measured with a fixed advance of half the font size per character.</summary>
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = string.Empty;

        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle = FontStyle.Normal;
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public HorizontalWrapMode horizontalOverflow = HorizontalWrapMode.Wrap;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        private string[] Lines
        {
            get { return System.Text.RegularExpressions.Regex.Replace(m_Text, "<[^>]*>", string.Empty).Split('\n'); }
        }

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

        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in Lines)
                    longest = Math.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }

        /// <summary>Lines after wrapping to the rect's width (when wrapping) times the line height.</summary>
        public virtual float preferredHeight
        {
            get
            {
                float width = rectTransform != null ? rectTransform.rect.width : 0f;
                float advance = fontSize * 0.5f;
                int lines = 0;
                foreach (string line in Lines)
                {
                    if (horizontalOverflow == HorizontalWrapMode.Wrap && width > 0f && advance > 0f)
                        lines += Math.Max(1, (int)Math.Ceiling(line.Length * advance / width));
                    else
                        lines++;
                }
                // A fixed 1.15 line height and a half-size advance stand in for the font metrics
                // that Unity's text generator uses. For example, at size 14 with wrapping, two
                // lines of 40 characters in a 140-wide rect each need ceil(40*7/140) = 2 lines,
                // giving 4 * 14 * 1.15 = 64.4.
                return lines * fontSize * 1.15f;
            }
        }
    }

    public class Mask : UIBehaviour, ICanvasRaycastFilter
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>Points outside the mask's rect are refused.</summary>
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }
    }

    public class RectMask2D : UIBehaviour, ICanvasRaycastFilter
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
    }

    public class Outline : Shadow
    {
    }

    /// <summary>Hit-tests the rects of its canvas's raycast-target graphics against the pointer position.</summary>
    public class GraphicRaycaster : BaseRaycaster
    {
        private Canvas Canvas { get { return GetComponent<Canvas>(); } }

        public override Camera eventCamera
        {
            get
            {
                Canvas c = Canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null))
                    return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override int sortOrderPriority
        {
            get { Canvas c = Canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority; }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = Canvas;
            if (c == null)
                return;
            Camera cam = eventCamera;
            Graphic[] graphics = c.GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic g = graphics[i];
                if (!g.raycastTarget || g.rectTransform == null || GraphicRegistry.IsExcluded(g) || g.GetComponentInParent<Canvas>() != c)
                    continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam))
                    continue;
                if (!g.Raycast(eventData.position, cam))
                    continue;
                // depth is the graphic's index in the hierarchy walk, and hits are left unsorted;
                // Unity takes each graphic's drawn depth and sorts hits front to back.
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = 0f,
                    depth = i,
                    sortingOrder = c.sortingOrder,
                    screenPosition = eventData.position,
                    worldPosition = g.transform.position
                });
            }
        }
    }

    /// <summary>
    /// No scaling happens here; Unity's CanvasScaler sets the canvas scale factor.
    /// </summary>
    public class CanvasScaler : UIBehaviour
    {
    }
}
