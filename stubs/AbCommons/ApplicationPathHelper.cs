// Stand-in for AbCommons.Helper.ApplicationPathHelper of the maker's AbCommons library: where an
// application keeps its data.
using System;
using System.IO;

namespace AbCommons.Helper
{
    public static partial class ApplicationPathHelper
    {
        /// <summary>&lt;LocalApplicationData&gt;/&lt;company&gt;/&lt;product&gt;.</summary>
        public static string GetApplicationLocalAppDataPath(string company, string product)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), company, product);
        }

        /// <summary>The JSON settings file in the application's local data folder.</summary>
        public static string GetApplicationJsonSettingsPath(string company, string product)
        {
            return Path.Combine(GetApplicationLocalAppDataPath(company, product), "settings.json");
        }
    }
}
