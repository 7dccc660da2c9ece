// Stand-in for the AppInformation overloads of AbCommons.Helper.ApplicationPathHelper (maker's
// AbCommons library) and for the folder of the running program.
using System;
using System.IO;
using AbCommons.Models;

namespace AbCommons.Helper
{
    public static partial class ApplicationPathHelper
    {
        /// <summary>The folder the running program was started from.</summary>
        public static string GetApplicationPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        public static string GetApplicationLocalAppDataPath(AppInformation appInformation)
        {
            return GetApplicationLocalAppDataPath(appInformation.CompanyName, appInformation.ProductName);
        }

        public static string GetApplicationJsonSettingsPath(AppInformation appInformation)
        {
            return GetApplicationJsonSettingsPath(appInformation.CompanyName, appInformation.ProductName);
        }
    }
}
