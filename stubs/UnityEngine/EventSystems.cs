// Stand-in for Unity's UnityEngine.EventSystems: the current EventSystem with its selected object (selecting an
// input field focuses it, leaving it ends its edit) and the object under the pointer (pointer enter/exit and drag
// events sent as Unity's input module sends them), pointer event data and the pointer handler interfaces.
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;
        GameObject m_Selected;
        bool m_Selecting;
        GameObject m_PointerEnter;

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

        /// <summary>
        /// Stand-in only: the pointer moves onto target (null: off every object). The objects it leaves, from the one it
        /// was on up to the parent both share, get pointer exit; those it enters, from target up to that parent, enter.
        /// </summary>
        public void SetPointerEnter(GameObject target)
        {
            if (target == m_PointerEnter) return;
            Transform common = target != null ? target.transform : null;
            while (common != null && (m_PointerEnter == null || !m_PointerEnter.transform.IsChildOf(common))) common = common.parent;
            PointerEventData data = new PointerEventData(this) { position = (target ?? m_PointerEnter).transform.position };
            for (Transform t = m_PointerEnter != null ? m_PointerEnter.transform : null; t != null && t != common; t = t.parent)
                foreach (IPointerExitHandler h in Handlers<IPointerExitHandler>(t.gameObject)) h.OnPointerExit(data);
            m_PointerEnter = target;
            for (Transform t = target != null ? target.transform : null; t != null && t != common; t = t.parent)
                foreach (IPointerEnterHandler h in Handlers<IPointerEnterHandler>(t.gameObject)) h.OnPointerEnter(data);
        }

        /// <summary>
        /// Stand-in only: the pointer, pressed on target, moves by delta pixels. The first object up from target that
        /// takes a drag gets begin drag, then drag; false when none does.
        /// </summary>
        public bool Drag(GameObject target, Vector2 delta)
        {
            Transform t = target.transform;
            while (t != null && !Handlers<IDragHandler>(t.gameObject).Any()) t = t.parent;
            if (t == null) return false;
            PointerEventData data = new PointerEventData(this) { position = target.transform.position };
            foreach (IBeginDragHandler h in Handlers<IBeginDragHandler>(t.gameObject)) h.OnBeginDrag(data);
            data.position += delta;
            foreach (IDragHandler h in Handlers<IDragHandler>(t.gameObject)) h.OnDrag(data);
            return true;
        }

        static T[] Handlers<T>(GameObject g)
        {
            return g.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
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
