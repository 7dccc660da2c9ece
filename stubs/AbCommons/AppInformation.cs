// Stand-in for AbCommons.Models.AppInformation of the maker's AbCommons library: who the running
// application is (company, product, version), what it is for and which product features it has.
namespace AbCommons.Models
{
    public class AppInformation
    {
        public AppInformation(string companyName, string productName, double version, bool debugMode)
        {
            CompanyName = companyName;
            ProductName = productName;
            Version = version;
            DebugMode = debugMode;
        }

        public string CompanyName { get; }

        public string ProductName { get; }

        public double Version { get; }

        /// <summary>True when the running program is a debug build.</summary>
        public bool DebugMode { get; }

        public Purpose Purpose { get; set; }

        public AppFeatures Features { get; } = new AppFeatures();
    }
}
