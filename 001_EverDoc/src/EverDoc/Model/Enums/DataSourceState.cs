/*
 * States of a data source, where Unknown is zero and the default.
 */
namespace EverDoc.Model.Enums;

public enum DataSourceState
{
    Unknown,

    FolderNotFound,

    Ready,

    Scanning,

    ScanAbort,

    Disabled
}
