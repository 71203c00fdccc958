// Stand-in for uGUI's layout, fitter, mask, effect and canvas-helper components (UnityEngine.UI): they keep
// their settings; with nothing drawn, no layout pass moves children. CanvasScaler sets its canvas's scale.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float minHeight = -1f;
        public float preferredWidth = -1f;
        public float preferredHeight = -1f;
        public float flexibleWidth = -1f;
        public float flexibleHeight = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true;
        public bool childForceExpandHeight = true;
        public bool childControlWidth = true;
        public bool childControlHeight = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100f, 100f);
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit;
        public FitMode verticalFit;
    }

    public class AspectRatioFitter : UIBehaviour { }

    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic = true;
    }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
    }

    public class Outline : Shadow { }

    public class GraphicRaycaster : UIBehaviour { }

    /// <summary>Works out the canvas scale each frame from the screen size and its mode, as Unity's does.</summary>
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode;
        public float scaleFactor = 1f;
        public Vector2 referenceResolution = new Vector2(800f, 600f);

        void OnEnable() { Handle(); }
        void Update() { Handle(); }

        void Handle()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas) return;
            float scale = scaleFactor;
            // Matched to the width, Unity's default.
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize && referenceResolution.x > 0f) scale = Screen.width / referenceResolution.x;
            // Set every time: it also drives the root canvas's rect to the screen (Canvas, not being a script, gets no OnEnable/Update here).
            canvas.scaleFactor = scale;
        }
    }
}
