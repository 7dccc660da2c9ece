using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace EverDocCommons.Contracts;

/// <summary>
/// Information about a compatible scanning sources relayed to the service client.
/// </summary>
[DataContract]
public sealed class ListScannersResult
{
    /// <summary>
    /// A collection of compatible scanning sources.
    /// </summary>
    [DataMember]
    public IEnumerable<TwainScannerInfo> Scanners { get; set; }
        = Enumerable.Empty<TwainScannerInfo>();

    /// <summary>
    /// Indicates whether scanning sources were located by the service.
    /// </summary>
    [DataMember]
    public bool IsSuccess { get; set; }

    /// <summary>
    /// An error message if no scanning sources were located.
    /// </summary>
    [DataMember]
    public string ErrorMessage { get; set; }
}
