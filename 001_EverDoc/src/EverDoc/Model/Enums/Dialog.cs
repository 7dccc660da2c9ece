/*
 * Dialog identifiers, where None is zero, so an unset value reads as None.
 */
namespace EverDoc.Model.Enums;

public enum Dialog
{
    None,

    MobileFeatureIntroduction,

    MobileTutorial,

    FileInUse,

    Rescan,

    QRCode,

    Migration,

    Other
}
