using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDocCommons.Model.Enums;

namespace EverDoc.Helpers;

/// <summary>
/// Which detail view shows a document type: images as images, spreadsheets as tables, plain text
/// as text, and every other document as rendered pages.
/// </summary>
public static class DocumentViewerTypeHelper
{
    public static DocumentViewerType GetViewerType(DocumentType documentType)
    {
        switch (documentType)
        {
            case DocumentType.Gif:
            case DocumentType.Png:
            case DocumentType.Jpg:
            case DocumentType.Jpeg:
            case DocumentType.Bmp:
                return DocumentViewerType.Image;
            case DocumentType.Xls:
            case DocumentType.Xlsx:
            case DocumentType.Ods:
                return DocumentViewerType.Table;
            case DocumentType.Txt:
                return DocumentViewerType.Text;
            default:
                return DocumentViewerType.Document;
        }
    }

    public static bool IsForViewerType(DocumentType documentType, DocumentViewerType viewerType)
    {
        return GetViewerType(documentType) == viewerType;
    }

    /// <summary>
    /// The name of the detail view (<see cref="ViewNames"/>) that shows a document of this type.
    /// </summary>
    public static string ToViewName(this DocumentType documentType)
    {
        switch (GetViewerType(documentType))
        {
            case DocumentViewerType.Image:
                return ViewNames.DetailContentImageView;
            case DocumentViewerType.Table:
                return ViewNames.DetailContentTableView;
            case DocumentViewerType.Text:
                return ViewNames.DetailContentTextView;
            default:
                return ViewNames.DetailContentDocumentView;
        }
    }
}
