/*
 * Conversion states, where an unset value reads as Unknown, the zero member.
 */
namespace EverDoc.Model.Enums;

public enum ConversionStatus
{
    Unknown,

    Ready,

    Error,

    PasswordProtected
}
