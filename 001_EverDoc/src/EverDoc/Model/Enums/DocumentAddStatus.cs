/*
 * Result codes for adding a document, where an unset value reads as Unknown, the zero member.
 */
namespace EverDoc.Model.Enums
{
    public enum DocumentAddStatus
    {
        Unknown,

        Success,

        Error,

        FileTypeNotSupported,

        AlreadyExists,

        NoFileTypeFound,

        Ignored,

        InUse
    }
}
