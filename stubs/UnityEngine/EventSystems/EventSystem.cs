// Stand-in for the Unity UI package (com.unity.ugui): UnityEngine.EventSystems. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped in this stub; Unity's BaseEventData keeps it and
        /// also offers selectedObject, used and Use().
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        public MoveDirection moveDir;
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    // Keeps the selected GameObject and tells the old and new selection's handlers, as Unity's does.
    // Sends no input events itself: the input module beside it turns the UI actions into OnMove/OnSubmit.
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private GameObject selected;
        private bool selecting;

        public static EventSystem current { get { return systems.Count > 0 ? systems[0] : null; } }
        public GameObject currentSelectedGameObject { get { return selected; } }
        public bool alreadySelecting { get { return selecting; } }

        private void OnEnable() { systems.Add(this); }
        private void OnDisable() { systems.Remove(this); }
        internal static void Reset() { systems.Clear(); }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            selecting = true;
            if (selected != this.selected)
            {
                BaseEventData data = new BaseEventData(this);
                Send<IDeselectHandler>(this.selected, h => h.OnDeselect(data));
                this.selected = selected;
                Send<ISelectHandler>(selected, h => h.OnSelect(data));
            }
            selecting = false;
        }

        internal static void Send<T>(GameObject go, System.Action<T> call) where T : class
        {
            if (go == null)
                return;
            foreach (Component c in go.GetComponents<Component>())
            {
                T handler = c as T;
                Behaviour b = c as Behaviour;
                if (handler == null || (b != null && !b.isActiveAndEnabled))
                    continue;
                try
                {
                    call(handler);
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }
}
