using System;

namespace EverDoc.Model.Exceptions;

/// <summary>
/// The map file of the full-text index could not be read; HootMap.Load then tries the backup.
/// </summary>
public class HootMapException : Exception
{
    public HootMapException(string message)
        : base(message)
    {
    }
}
