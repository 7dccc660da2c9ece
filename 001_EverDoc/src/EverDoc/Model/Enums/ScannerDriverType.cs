/*
 * Scanner driver kinds, where Uninitialized is zero, so unset values read as Uninitialized.
 */
namespace EverDoc.Model.Enums;

public enum ScannerDriverType
{
    Uninitialized,

    Wia,

    Twain,

    WiaOverTwain
}
