/*
 * Progress bar priority levels, numbered 0 to 4 in declaration order, with Unknown first.
 */
namespace EverDoc.Model.Enums;

public enum ProgressBarPriority
{
    Unknown,

    General,

    DataSourceScan,

    Mobile,

    FileScan,
}
