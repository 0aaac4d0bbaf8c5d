// Stand-in for the Unity engine (UnityEngine.Events): the namespace that scripts import; no member of it is used yet.
namespace UnityEngine.Events
{
    public class UnityEvent { }
}
