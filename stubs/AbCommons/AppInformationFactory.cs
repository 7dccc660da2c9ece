// Stand-in for AbCommons.Factories.AppInformationFactory of the maker's AbCommons library: builds
// the AppInformation from an application's settings properties (their default values): company
// "CompanyName", product "AppName", version "AppVersion" (invariant number, e.g. "5.00") and the
// optional feature flags named as the AppFeatures properties.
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
            string Read(string name) => (additionalProperties?[name] ?? properties?[name])?.DefaultValue as string;

            string Require(string name) => Read(name) ?? throw new ConfigurationErrorsException($"The application settings have no property '{name}'.");

            var appInformation = new AppInformation(
                Require("CompanyName"),
                Require("AppName"),
                double.Parse(Require("AppVersion"), NumberStyles.Float, CultureInfo.InvariantCulture),
                IsDebugBuild(Assembly.GetEntryAssembly()));

            bool.TryParse(Read(nameof(AppFeatures.LiteRegistration)), out var liteRegistration);
            bool.TryParse(Read(nameof(AppFeatures.Advertisements)), out var advertisements);
            bool.TryParse(Read(nameof(AppFeatures.TipScreen)), out var tipScreen);
            bool.TryParse(Read(nameof(AppFeatures.Expires)), out var expires);
            appInformation.Features.LiteRegistration = liteRegistration;
            appInformation.Features.Advertisements = advertisements;
            appInformation.Features.TipScreen = tipScreen;
            appInformation.Features.Expires = expires;

            return appInformation;
        }

        private static bool IsDebugBuild(Assembly assembly)
        {
            return assembly?.GetCustomAttribute<DebuggableAttribute>()?.IsJITOptimizerDisabled == true;
        }
    }
}
