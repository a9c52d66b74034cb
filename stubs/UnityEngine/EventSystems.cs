// Stand-in for UnityEngine.EventSystems: the EventSystem singleton, PointerEventData, RaycastResult.
namespace UnityEngine.EventSystems
{
    /// <summary>current always exists: made on first use (again after it is destroyed).</summary>
    public class EventSystem : MonoBehaviour
    {
        static EventSystem s_Current;
        public static EventSystem current => s_Current != null ? s_Current : s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
        /// <summary>Set by Button.Press to the pressed button's object, as a tap does.</summary>
        public GameObject currentSelectedGameObject { get; set; }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public MonoBehaviour module;
        public int index;
    }
}
