/*
 * Viewer kinds for content, where Document is zero and the default.
 */
namespace EverDoc.Model.Enums;

public enum DocumentViewerType
{
    Document,

    Text,

    Image,

    Table
}
