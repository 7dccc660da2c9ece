// Stand-in for the namespace AbLanguage.Managers of the maker's AbLanguage library; the code only
// imports it, and a namespace exists only with a type in it.
namespace AbLanguage.Managers
{
    internal static class NamespaceMarker
    {
    }
}
