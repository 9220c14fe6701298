// Stand-in for UnityEngine.UI layout: elements, groups and fitters keep their settings and report preferred sizes from their children; a rebuild applies the size fitters (children are not positioned).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;
        [SerializeField] private float m_FlexibleWidth = -1f;
        [SerializeField] private float m_FlexibleHeight = -1f;
        [SerializeField] private int m_LayoutPriority = 1;

        public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
        public virtual float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; } }
        public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; } }
        public virtual int layoutPriority { get { return m_LayoutPriority; } set { m_LayoutPriority = value; } }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }

    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutController
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }

        /// <summary>Active children that take part in layout.</summary>
        protected List<RectTransform> rectChildren
        {
            get
            {
                List<RectTransform> list = new List<RectTransform>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    RectTransform rt = transform.GetChild(i) as RectTransform;
                    if (rt == null || !rt.gameObject.activeInHierarchy)
                        continue;
                    bool ignored = false;
                    foreach (Component c in rt.GetComponents<Component>())
                    {
                        ILayoutIgnorer ig = c as ILayoutIgnorer;
                        Behaviour b = c as Behaviour;
                        if (ig != null && ig.ignoreLayout && (b == null || b.isActiveAndEnabled))
                            ignored = true;
                    }
                    if (!ignored)
                        list.Add(rt);
                }
                return list;
            }
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth { get { return GetTotal(0, true); } }
        public virtual float preferredWidth { get { return GetTotal(0, false); } }
        /// <summary>
        /// Flexible sizes are always -1 here; Unity's layout groups add up their children's
        /// flexible sizes.
        /// </summary>
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return GetTotal(1, true); } }
        public virtual float preferredHeight { get { return GetTotal(1, false); } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }

        /// <summary>The group's own size along an axis (0 = width) from its children and padding.</summary>
        protected abstract float GetTotal(int axis, bool min);

        /// <summary>
        /// Empty here, so children are never positioned or sized; Unity's groups place each child
        /// along both axes.
        /// </summary>
        public virtual void SetLayoutHorizontal()
        {
        }

        public virtual void SetLayoutVertical()
        {
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }
        public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; } }
        public bool childControlWidth { get { return m_ChildControlWidth; } set { m_ChildControlWidth = value; } }
        public bool childControlHeight { get { return m_ChildControlHeight; } set { m_ChildControlHeight = value; } }

        /// <summary>Along the group's axis the children add up with spacing; across it the largest counts.</summary>
        protected float GetTotal(int axis, bool min, bool isVertical)
        {
            List<RectTransform> children = rectChildren;
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            bool alongAxis = (axis == 1) == isVertical;
            float total = 0f;
            foreach (RectTransform child in children)
            {
                float size = controlSize
                    ? (min ? LayoutUtility.GetMinSize(child, axis) : LayoutUtility.GetPreferredSize(child, axis))
                    : (axis == 0 ? child.sizeDelta.x : child.sizeDelta.y);
                total = alongAxis ? total + size : Mathf.Max(total, size);
            }
            if (alongAxis && children.Count > 1)
                total += m_Spacing * (children.Count - 1);
            return total + pad;
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override float GetTotal(int axis, bool min)
        {
            return GetTotal(axis, min, false);
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override float GetTotal(int axis, bool min)
        {
            return GetTotal(axis, min, true);
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Constraint constraint = Constraint.Flexible;

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }

        /// <summary>Columns and rows as Unity counts them: fixed by the constraint, else a square-ish grid (preferred) or one cell (min).</summary>
        protected override float GetTotal(int axis, bool min)
        {
            int count = rectChildren.Count;
            int columns;
            int rows;
            if (constraint == Constraint.FixedColumnCount)
            {
                columns = m_ConstraintCount;
                rows = Mathf.CeilToInt(count / (float)columns - 0.001f);
            }
            else if (constraint == Constraint.FixedRowCount)
            {
                rows = m_ConstraintCount;
                columns = Mathf.CeilToInt(count / (float)rows - 0.001f);
            }
            else
            {
                // For height, Unity counts flexible-grid rows from how many columns fit the
                // group's current width; here the rows follow the square-ish column count. For
                // example, 5 children give 3 columns and ceil(5/3 - 0.001) = 2 rows, so with
                // 100-wide cells and no spacing or padding the width is 300.
                columns = min ? 1 : Mathf.CeilToInt(Mathf.Sqrt(count));
                rows = min ? 1 : Mathf.CeilToInt(count / (float)Math.Max(1, columns) - 0.001f);
            }
            if (axis == 0)
                return padding.horizontal + (m_CellSize.x + m_Spacing.x) * columns - m_Spacing.x;
            return padding.vertical + (m_CellSize.y + m_Spacing.y) * rows - m_Spacing.y;
        }
    }

    public class ContentSizeFitter : UIBehaviour, ILayoutController
    {
        public enum FitMode
        {
            Unconstrained = 0,
            MinSize = 1,
            PreferredSize = 2
        }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }
        public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; } }

        private void Fit(int axis)
        {
            RectTransform rt = transform as RectTransform;
            FitMode mode = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            if (rt == null || mode == FitMode.Unconstrained)
                return;
            float size = mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }

        public virtual void SetLayoutHorizontal()
        {
            Fit(0);
        }

        public virtual void SetLayoutVertical()
        {
            Fit(1);
        }
    }

    public class LayoutRebuilder
    {
        /// <summary>Applies the size fitters under the root, deepest first, so parents see their children's new sizes.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
                return;
            List<ILayoutController> controllers = new List<ILayoutController>();
            foreach (Component c in layoutRoot.GetComponentsInChildren<Component>())
            {
                ILayoutController lc = c as ILayoutController;
                Behaviour b = c as Behaviour;
                if (lc != null && (b == null || b.isActiveAndEnabled))
                    controllers.Add(lc);
            }
            // Unity first gathers layout inputs from the leaves up, then runs every controller's
            // horizontal pass from the root down, then does the same for vertical; here each
            // controller sets both axes in turn, in reverse hierarchy order.
            for (int i = controllers.Count - 1; i >= 0; i--)
            {
                controllers[i].SetLayoutHorizontal();
                controllers[i].SetLayoutVertical();
            }
        }

        /// <summary>Unity rebuilds before the next render; here it happens at once.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            // The rebuild starts at the given rect; Unity first climbs to the topmost parent
            // layout group and rebuilds from there.
            ForceRebuildLayoutImmediate(rect);
        }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        }

        public static float GetMinWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.minWidth, 0f); }
        public static float GetMinHeight(RectTransform rect) { return GetLayoutProperty(rect, e => e.minHeight, 0f); }
        public static float GetPreferredWidth(RectTransform rect) { return Mathf.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0f)); }
        public static float GetPreferredHeight(RectTransform rect) { return Mathf.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0f)); }

        /// <summary>As Unity: among the enabled layout elements the highest priority wins; at equal priority the largest value; negative values are ignored.</summary>
        private static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null)
                return 0f;
            float min = defaultValue;
            int maxPriority = int.MinValue;
            foreach (Component c in rect.GetComponents<Component>())
            {
                ILayoutElement layoutComp = c as ILayoutElement;
                Behaviour b = c as Behaviour;
                if (layoutComp == null || (b != null && !b.isActiveAndEnabled))
                    continue;
                int priority = layoutComp.layoutPriority;
                if (priority < maxPriority)
                    continue;
                float prop = property(layoutComp);
                if (prop < 0f)
                    continue;
                if (priority > maxPriority)
                {
                    min = prop;
                    maxPriority = priority;
                }
                else if (prop > min)
                {
                    min = prop;
                }
            }
            return min;
        }
    }
}
