// Stand-in for Odin Inspector (Sirenix.OdinInspector): the namespace only; the program imports it but calls nothing of it.
namespace Sirenix.OdinInspector
{
    static class NamespaceMarker { }
}
