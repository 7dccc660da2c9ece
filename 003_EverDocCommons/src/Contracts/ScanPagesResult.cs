using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EverDocCommons.Contracts;

/// <summary>
/// Information about a scanning session relayed to the service client.
/// </summary>
[DataContract]
public sealed class ScanPagesResult
{
    /// <summary>
    /// The paths to any PNG files distilled from the scanning operation.
    /// </summary>
    [DataMember]
    public IEnumerable<string> ImagePaths { get; set; }

    /// <summary>
    /// Indicates whether a scanning session was successful.
    /// </summary>
    [DataMember]
    public bool IsSuccess { get; set; }

    /// <summary>
    /// An error message if an operation of the session was unsuccessful.
    /// </summary>
    [DataMember]
    public string ErrorMessage { get; set; }
}
