/*
 * Data source kinds, where Dropbox is zero, so an unset value reads as Dropbox.
 */
namespace EverDoc.Model.Enums;

public enum DataSourceType
{
    Dropbox,

    OneDrive,

    GoogleDrive,

    Ordner,

    EverDocLibrary
}
