// Stand-in for AbCommons.Factories.AppInformationFactory of the maker's AbCommons library: builds
// the AppInformation from an application's settings properties (their default values): company
// "CompanyName", product "AppName" and version "AppVersion" (invariant number, e.g. "5.00"). The
// applications set the feature flags themselves.
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using AbCommons.Models;

namespace AbCommons.Factories
{
    public static class AppInformationFactory
    {
        public static AppInformation Create(SettingsPropertyCollection properties)
        {
            return Create(properties, null);
        }

        /// <summary>A property in <paramref name="additionalProperties"/> wins over one of the same name in <paramref name="properties"/>.</summary>
        public static AppInformation Create(SettingsPropertyCollection properties, SettingsPropertyCollection additionalProperties)
        {
            string Require(string name) => (additionalProperties?[name] ?? properties?[name])?.DefaultValue as string
                ?? throw new ConfigurationErrorsException($"The application settings have no property '{name}'.");

            return new AppInformation(
                Require("CompanyName"),
                Require("AppName"),
                double.Parse(Require("AppVersion"), NumberStyles.Float, CultureInfo.InvariantCulture),
                IsDebugBuild(Assembly.GetEntryAssembly()));
        }

        private static bool IsDebugBuild(Assembly assembly)
        {
            return assembly?.GetCustomAttribute<DebuggableAttribute>()?.IsJITOptimizerDisabled == true;
        }
    }
}
