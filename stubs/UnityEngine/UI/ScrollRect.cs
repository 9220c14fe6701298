// Stand-in for UnityEngine.UI.ScrollRect: keeps the normalised scroll position (moving the content to match), drags move it, inertia decays the velocity frame by frame.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// The value is clamped to 0..1 here because this stub has no movement type. Unity's default
    /// elastic ScrollRect can move past the ends and report positions outside 0..1.
    /// </summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        private Vector2 m_Velocity;
        private bool m_Dragging;

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public bool inertia = true;
        public float decelerationRate = 0.135f;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        private RectTransform ViewRect { get { return viewport != null ? viewport : transform as RectTransform; } }

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { SetNormalizedPosition(value, 1); }
        }

        /// <summary>Content size beyond the viewport along an axis (0 when it fits).</summary>
        private float HiddenLength(int axis)
        {
            RectTransform view = ViewRect;
            if (content == null || view == null)
                return 0f;
            float c = axis == 0 ? content.rect.width : content.rect.height;
            float v = axis == 0 ? view.rect.width : view.rect.height;
            return Mathf.Max(0f, c - v);
        }

        /// <summary>Sets one axis (0 = horizontal, 1 = vertical) within 0..1, moves the content and fires onValueChanged on a change.</summary>
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            value = Mathf.Clamp01(value);
            if (m_NormalizedPosition[axis] == value)
                return;
            Vector2 p = m_NormalizedPosition;
            p[axis] = value;
            m_NormalizedPosition = p;
            if (content != null)
            {
                float hidden = HiddenLength(axis);
                Vector2 pos = content.anchoredPosition;
                if (axis == 0)
                    pos.x = -value * hidden;
                else
                    pos.y = (1f - value) * hidden;
                content.anchoredPosition = pos;
            }
            // onValueChanged fires at once for each axis that changes, so setting
            // normalizedPosition can fire it twice. Unity raises it once, from LateUpdate, in a
            // frame where the content moved.
            onValueChanged.Invoke(m_NormalizedPosition);
        }

        /// <summary>Moves the content by a distance in its own units.</summary>
        private void MoveBy(Vector2 delta)
        {
            if (horizontal && delta.x != 0f)
            {
                float hidden = HiddenLength(0);
                if (hidden > 0f)
                    SetNormalizedPosition(m_NormalizedPosition.x - delta.x / hidden, 0);
            }
            if (vertical && delta.y != 0f)
            {
                float hidden = HiddenLength(1);
                if (hidden > 0f)
                    SetNormalizedPosition(m_NormalizedPosition.y + delta.y / hidden, 1);
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive())
                return;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive())
                return;
            // The pointer delta is used as is, in screen pixels. Unity first converts the pointer
            // into the viewport's local space, so the two differ on a scaled canvas.
            Vector2 delta = eventData.delta;
            if (!horizontal)
                delta.x = 0f;
            if (!vertical)
                delta.y = 0f;
            MoveBy(delta);
            float dt = Time.unscaledDeltaTime;
            if (inertia && dt > 0f)
                m_Velocity = Vector2.Lerp(m_Velocity, delta / dt, dt * 10f);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            m_Dragging = false;
        }

        /// <summary>After a drag, the content coasts with the velocity, which decays by decelerationRate per second and stops at the ends.</summary>
        protected virtual void LateUpdate()
        {
            float dt = Time.unscaledDeltaTime;
            if (m_Dragging || dt <= 0f || m_Velocity == Vector2.zero)
                return;
            if (!inertia)
            {
                m_Velocity = Vector2.zero;
                return;
            }
            m_Velocity *= Mathf.Pow(decelerationRate, dt);
            if (Mathf.Abs(m_Velocity.x) < 1f)
                m_Velocity.x = 0f;
            if (Mathf.Abs(m_Velocity.y) < 1f)
                m_Velocity.y = 0f;
            MoveBy(m_Velocity * dt);
            // Content moving right lowers x, moving up raises y: stop at the end it runs into.
            if ((m_NormalizedPosition.x <= 0f && m_Velocity.x > 0f) || (m_NormalizedPosition.x >= 1f && m_Velocity.x < 0f))
                m_Velocity.x = 0f;
            if ((m_NormalizedPosition.y <= 0f && m_Velocity.y < 0f) || (m_NormalizedPosition.y >= 1f && m_Velocity.y > 0f))
                m_Velocity.y = 0f;
        }
    }
}
