// Stand-in for the enums and the exception of PdfiumViewer (a PDFium-based renderer that is not
// served): page rotation in quarter turns, render options, and the error the loader throws.
using System;

namespace PdfiumViewer
{
    /// <summary>Quarter turns clockwise; the values 0 to 3 follow the turn.</summary>
    public enum PdfRotation
    {
        Rotate0 = 0,
        Rotate90 = 1,
        Rotate180 = 2,
        Rotate270 = 3
    }

    [Flags]
    public enum PdfRenderFlags
    {
        None = 0
    }

    public class PdfException : Exception
    {
        public PdfException(string message) : base(message)
        {
        }

        public PdfException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
