// Stand-in for Unity's events (UnityEngine.Events): the namespace only, for files that import it and call nothing of it.
namespace UnityEngine.Events
{
    static class EventsNamespaceMarker { }
}
