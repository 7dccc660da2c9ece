using System;

namespace EverDoc.Model.Exceptions;

/// <summary>
/// Thrown while the environment starts up; App absorbs it (also as the inner exception of the
/// container build) and tells the user once the main window is shown.
/// </summary>
public class EverDocInitializationFailedException : Exception
{
    public InitializationFailedReason Reason { get; }

    public EverDocInitializationFailedException(InitializationFailedReason reason)
        : this($"EverDoc initialization failed ({reason})", reason)
    {
    }

    public EverDocInitializationFailedException(string message, InitializationFailedReason reason)
        : base(message)
    {
        Reason = reason;
    }
}
