/*
 * Two view containers: MainWindow, which is zero and the default, and SettingsView.
 */
namespace EverDoc.Model.Enums;

public enum ViewContainer
{
    MainWindow,
    SettingsView
}
