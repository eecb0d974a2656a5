// Stand-in for Unity's UI (uGUI): UnityEngine.EventSystems. Nothing is drawn, so a UI raycast hits nothing;
// EventSystem.current is the scene's event system, made on first use when the scene has none.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static EventSystem currentSystem;
        public static EventSystem current
        {
            get { return currentSystem ? currentSystem : (currentSystem = new GameObject("EventSystem").AddComponent<EventSystem>()); }
            set { currentSystem = value; }
        }
        void OnEnable() { currentSystem = this; }
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.Clear(); }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
