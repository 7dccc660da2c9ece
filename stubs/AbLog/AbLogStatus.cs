// Stand-in for AbLog.Commons.Enumerations.AbLogStatus of the maker's AbLog library.
namespace AbLog.Commons.Enumerations
{
    public enum AbLogStatus
    {
        Initialized
    }
}
