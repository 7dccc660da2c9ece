// Stand-in for AbCommons.AbCoreInfo of the maker's AbCommons library: the version of the maker's
// core library.
namespace AbCommons
{
    public static class AbCoreInfo
    {
        /// <summary>"major.minor.build" of this library.</summary>
        public static string VersionFormatted => typeof(AbCoreInfo).Assembly.GetName().Version.ToString(3);
    }
}
