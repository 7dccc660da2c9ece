using System.Runtime.Serialization;

namespace EverDocCommons.Contracts;

/// <summary>
/// A compatible scanning source as the bridge lists it to the service client.
/// </summary>
[DataContract]
public sealed class TwainScannerInfo
{
    [DataMember]
    public int Id { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string Version { get; set; }

    [DataMember]
    public string ProtocolVersion { get; set; }
}
