// Engine stand-in: UnityEngine.UI components with the fields the game sets (Image, Text, Slider, ScrollRect, Mask, GridLayoutGroup, CanvasScaler).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;

        /// <summary>Sizes the rect to the sprite's pixel size.</summary>
        public void SetNativeSize()
        {
            if (sprite != null) rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Slider : UIBehaviour
    {
        public float minValue = 0, maxValue = 1;
        [SerializeField] float m_Value;

        public float value
        {
            get { return m_Value; }
            // Only clamps here; Unity's setter also raises onValueChanged.
            set { m_Value = Mathf.Clamp(value, minValue, maxValue); }
        }
    }

    /// <summary>A drag moves the content along the allowed axes.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content, viewport;
        [SerializeField] bool m_Horizontal = true, m_Vertical = true;

        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        /// <summary>
        /// Adds the raw pointer delta with no bounds or elasticity; Unity drags in the view's local
        /// space and limits content movement.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (content == null || !IsActive()) return;
            Vector2 d = eventData.delta;
            if (!m_Horizontal) d.x = 0;
            if (!m_Vertical) d.y = 0;
            content.anchoredPosition += d;
        }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public bool IsActive() { return isActiveAndEnabled; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour { }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour { }
}
