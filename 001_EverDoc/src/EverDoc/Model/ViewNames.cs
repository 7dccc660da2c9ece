/*
 * String constants that name views. Most use nameof, so the value equals the constant's own name,
 * but some of the values are spelled out differently.
 */
namespace EverDoc.Model;

public static class ViewNames
{
    public const string MainView = nameof(MainView);

    /// <summary>
    /// These four values drop the View suffix, so each differs from its constant name.
    /// </summary>
    public const string DetailContentImageView = "DetailContentImage";

    public const string DetailContentDocumentView = "DetailContentDocument";

    public const string DetailContentTableView = "DetailContentTable";

    public const string DetailContentTextView = "DetailContentText";

    public const string ScanView = nameof(ScanView);

    /// <summary>
    /// The value is SettingView, singular, unlike the constant name, so code that compares against
    /// the text must use this value.
    /// </summary>
    public const string SettingsView = "SettingView";

    public const string SettingsGeneralView = nameof(SettingsGeneralView);

    public const string SettingsStaticDataSourcesView = nameof(SettingsStaticDataSourcesView);

    public const string SettingsDataSourcesView = nameof(SettingsDataSourcesView);

    public const string SettingsKeywordView = nameof(SettingsKeywordView);

    public const string SettingsMobileView = nameof(SettingsMobileView);

    public const string SettingsSupportView = nameof(SettingsSupportView);

    public const string SettingsScannersView = nameof(SettingsScannersView);
}
