// Stand-in for the namespace AbCloud of the maker's AbCloud library; the code only imports it, and
// a namespace exists only with a type in it.
namespace AbCloud
{
    internal static class NamespaceMarker
    {
    }
}
