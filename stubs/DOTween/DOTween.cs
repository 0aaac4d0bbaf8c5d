// Stand-in for DOTween (DG.Tweening): the namespace only; the program imports it but calls nothing of it.
namespace DG.Tweening
{
    static class NamespaceMarker { }
}
