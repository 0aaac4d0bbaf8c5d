// Stand-in for Odin Serializer (Sirenix.Serialization): the namespace only; the program imports it but calls nothing of it.
namespace Sirenix.Serialization
{
    static class NamespaceMarker { }
}
