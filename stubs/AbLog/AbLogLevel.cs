// Stand-in for AbLog.Commons.Enumerations.AbLogLevel of the maker's AbLog library: the lowest level
// a log writes. Callers use both spellings.
namespace AbLog.Commons.Enumerations
{
    public enum AbLogLevel
    {
        Debug = 0,
        DEBUG = Debug,
        Info = 1,
        INFO = Info
    }
}
