/*
 * Page orientation values, where PageCorrect is zero and the default.
 */
namespace EverDoc.Helpers.PageOrientation;

public enum DocumentInspectorPageOrientation
{
    PageCorrect,

    PageUpsideDown,

    PageRotatedLeft,

    PageRotatedRight,

    Undetectable
}
