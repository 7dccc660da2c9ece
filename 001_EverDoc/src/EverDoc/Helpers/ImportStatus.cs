/*
 * Outcome values for an import, where Unknown is zero and the default.
 */
namespace EverDoc.Helpers;

public enum ImportStatus
{
    Unknown,

    Success,

    NotSupported,

    AlreadyExists,

    Ignored
}
