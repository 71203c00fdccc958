// Stand-in for Unity's Canvas and the text enums
// (TextAnchor, wrap modes): a root overlay canvas covers the screen divided by its scale factor.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum StandaloneRenderResize { Enabled, Disabled }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public bool overrideSorting;
        public int sortingOrder;
        public StandaloneRenderResize updateRectTransformForStandalone;
        float m_ScaleFactor = 1f;
        Vector2 m_DrivenScreen;

        public bool isRootCanvas { get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; } }

        /// <summary>On a root screen-space canvas this also sizes its rect to the screen over the factor.</summary>
        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value > 0f ? value : 1f; DriveRootRect(); }
        }

        void OnEnable() { DriveRootRect(); }
        void Update() { if (m_DrivenScreen != new Vector2(Screen.width, Screen.height)) DriveRootRect(); }

        void DriveRootRect()
        {
            if (renderMode == RenderMode.WorldSpace || !isRootCanvas) return;
            RectTransform rt = transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
            m_DrivenScreen = new Vector2(Screen.width, Screen.height);
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height) / m_ScaleFactor;
            rt.localScale = new Vector3(m_ScaleFactor, m_ScaleFactor, m_ScaleFactor);
            rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        }
    }
}
