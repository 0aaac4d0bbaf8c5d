// Stand-in for TextMesh Pro (TMPro): the namespace only; the debugger windows import it but call nothing of it.
namespace TMPro
{
    static class NamespaceMarker { }
}
