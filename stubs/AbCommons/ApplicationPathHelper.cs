// Stand-in for AbCommons.Helper.ApplicationPathHelper of the maker's AbCommons library: where an
// application keeps its data, and the folder of the running program.
using System;
using System.IO;
using AbCommons.Models;

namespace AbCommons.Helper
{
    public static class ApplicationPathHelper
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

        public static string GetApplicationLocalAppDataPath(AppInformation appInformation)
        {
            return GetApplicationLocalAppDataPath(appInformation.CompanyName, appInformation.ProductName);
        }

        public static string GetApplicationJsonSettingsPath(AppInformation appInformation)
        {
            return GetApplicationJsonSettingsPath(appInformation.CompanyName, appInformation.ProductName);
        }

        /// <summary>The folder the running program was started from.</summary>
        public static string GetApplicationPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
