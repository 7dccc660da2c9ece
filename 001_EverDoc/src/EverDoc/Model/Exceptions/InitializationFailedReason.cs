namespace EverDoc.Model.Exceptions;

/// <summary>
/// Unknown is 0, the default reason when none is given.
/// </summary>
public enum InitializationFailedReason
{
    // Unknown
    Unknown,

    // Hoot
    HootIndex,

    HootMap,

    // Main window
    MainWindowNull
}
