// Stand-in for the Unity engine's ScrollRect, layout groups and CanvasScaler (settings, no layout pass).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }

        // 1 shows the top of the content, 0 its bottom; the content moves up by the hidden height.
        public float verticalNormalizedPosition
        {
            get
            {
                float hidden = HiddenHeight();
                // Unity measures the content bounds against the viewport, but here only the two
                // rect heights and the anchored y count; e.g. content 500 high in a 200 view hides
                // 300, so y 150 reads 0.5.
                return hidden > 0f ? 1f - m_Content.anchoredPosition.y / hidden : 1f;
            }
            set
            {
                if (m_Content == null) return;
                Vector2 p = m_Content.anchoredPosition;
                p.y = (1f - Mathf.Clamp01(value)) * HiddenHeight();
                m_Content.anchoredPosition = p;
            }
        }

        private float HiddenHeight()
        {
            if (m_Content == null) return 0f;
            RectTransform view = transform as RectTransform;
            return Mathf.Max(0f, m_Content.rect.height - (view != null ? view.rect.height : 0f));
        }
    }

    public abstract class LayoutGroup : UIBehaviour { }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] private float m_MatchWidthOrHeight;

        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
    }
}
