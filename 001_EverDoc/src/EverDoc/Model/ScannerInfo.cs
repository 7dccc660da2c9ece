using EverDoc.Model.Enums;

namespace EverDoc.Model;

/// <summary>
/// A scanner as a driver reports it: the driver's id for the device, its name and version, and
/// whether WIA or the TWAIN bridge drives it.
/// </summary>
public sealed class ScannerInfo
{
    public string DeviceID { get; }

    public string Name { get; }

    public ScannerDriverType DriverType { get; }

    public string Version { get; }

    public ScannerInfo(string deviceId, string name, ScannerDriverType driverType, string version)
    {
        DeviceID = deviceId;
        Name = name;
        DriverType = driverType;
        Version = version;
    }

    public override string ToString() => Name;
}
