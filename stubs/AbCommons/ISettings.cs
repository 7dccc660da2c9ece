// Stand-in for AbCommons.Interfaces.ISettings of the maker's AbCommons library: the settings an
// application keeps.
namespace AbCommons.Interfaces
{
    public interface ISettings
    {
    }
}
