// Stand-in for Unity's UnityEngine.EventSystems: the current EventSystem with its selected object (selecting an
// input field focuses it, leaving it ends its edit), pointer event data and the pointer handler interfaces.
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;
        GameObject m_Selected;
        bool m_Selecting;

        /// <summary>The enabled EventSystem; the scene is built in code, so one is made when none exists yet.</summary>
        public static EventSystem current
        {
            get
            {
                if (s_Current == null) new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_Current;
            }
        }

        public GameObject currentSelectedGameObject { get { return m_Selected; } }

        void OnEnable() { if (s_Current == null) s_Current = this; }
        void OnDisable() { if (s_Current == this) s_Current = null; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_Selecting || selected == m_Selected) return;
            m_Selecting = true;
            GameObject previous = m_Selected;
            m_Selected = selected;
            if (previous != null)
                foreach (Selectable s in previous.GetComponents<Selectable>()) s.OnDeselectInternal();
            if (selected != null)
                foreach (InputField f in selected.GetComponents<InputField>()) f.ActivateInputField();
            m_Selecting = false;
        }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
}
