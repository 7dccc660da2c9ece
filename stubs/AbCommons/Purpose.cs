// Stand-in for AbCommons.Models.Purpose of the maker's AbCommons library: what an edition is for.
namespace AbCommons.Models
{
    public enum Purpose
    {
        Home,
        Freeware
    }
}
