// Stand-in for Unity's event system (UnityEngine.EventSystems): pointer events that a raycaster (or a test) hands to click handlers.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
        public Vector3 worldPosition;
    }

    public class PointerEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public InputButton button;
        public Vector2 position;
        public RaycastResult pointerPressRaycast;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        // Sends a click to the handlers on the object, or on its nearest parent that has one (as the event system does).
        public static GameObject ExecuteClick(GameObject target, PointerEventData data)
        {
            for (var t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                var handlers = t.gameObject.GetComponents<IPointerClickHandler>();
                if (handlers.Length == 0) continue;
                foreach (var h in handlers) h.OnPointerClick(data);
                return t.gameObject;
            }
            return null;
        }
    }
}
