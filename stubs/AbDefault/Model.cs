// Stand-in for the namespace AbDefault.Model of the maker's AbDefault library; the code only imports
// it, and a namespace exists only with a type in it.
namespace AbDefault.Model
{
    internal static class NamespaceMarker
    {
    }
}
