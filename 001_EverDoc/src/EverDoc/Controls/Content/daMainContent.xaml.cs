/*
 * Imports files dropped onto this control into the Everdoc library. The drop handler walks the
 * dropped paths one at a time. Each path whose extension names a DocumentType in the text
 * processors' supported types becomes a Document and is wrapped in a ConvertedPdf. It then gets
 * preview images and text written into the shared library index, and is saved and added to
 * EverdocEnvironment.Instance.EverdocLibrary. Unsupported files and any exception both end in the
 * same not-supported message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

using Everdoc.Models;
using Everdoc.Models.Enums;
using Everdoc.Utils;
using Everdoc.Utils.Constants;
using Everdoc.Utils.Environment;

namespace Everdoc.Controls.Content
{
    /// <summary>
    /// Interaction logic for daMainContent.xaml
    /// </summary>
    public partial class daMainContent : UserControl
    {
        #region Constructors

        /// <summary>
        /// Constructs main content UI and initializes its components.
        /// </summary>
        public daMainContent()
        {
            InitializeComponent();
        }
        #endregion
        #region Misc Methods

        /// <summary>
        /// Allows every drop effect when a drag enters, so the drop is not refused before
        /// UIElement_OnDrop runs.
        /// </summary>
        private void UIElement_OnDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.All;
        }

        private void UIElement_OnDrop(object sender, DragEventArgs e)
        {
            try
            {
                // With autoConvert true, a file drop arrives as an array of full paths; any other
                // dragged data yields null and the handler does nothing.
                var droppedFilePaths = e.Data.GetData(DataFormats.FileDrop, true) as string[];

                if (droppedFilePaths != null)
                    foreach (string droppedFilePath in droppedFilePaths)
                    {
                        string extension = System.IO.Path.GetExtension(droppedFilePath);
                        if (extension != null)
                        {
                            // The extension is matched to DocumentType without its leading dot and
                            // ignoring case, so ".JPG" becomes "JPG" and parses as
                            // DocumentType.Jpg. No extension, or one with no enum member, is
                            // treated as an unsupported type.
                            if (Enum.TryParse(extension.TrimStart('.'), true, out DocumentType docType) && EverdocEnvironment.Instance.TextProcessors.SupportedFileTypes.Contains(docType))
                            {
                                //we add only files that are processed by text document processors
                                Document document = Document.FromFile(droppedFilePath);
                                // A null Document returns from the whole handler, so files later
                                // in the same drop are not processed.
                                if (document == null) return;
                                // The ConvertedPdf is disposed at the end of this file's
                                // processing. Its Filename gives the page count for every type
                                // and, for non-image types, the images and indexed text too.
                                using (var pdfDoc = new ConvertedPdf(document))
                                {
                                    // Image types take their content from the original file rather
                                    // than the PDF. The file is loaded as a Bitmap, and its text
                                    // from ImageHelper is indexed under the original path. Preview
                                    // images are made from the same bitmap and keyed by the
                                    // document Guid.
                                    if (new List<DocumentType>
                                    {
                                        DocumentType.Gif,
                                        DocumentType.Jpeg,
                                        DocumentType.Jpg,
                                        DocumentType.Png,
                                        DocumentType.Bmp
                                    }.Contains((DocumentType)document.Type))
                                    {
                                        using (var bmp = new System.Drawing.Bitmap(document.FullFilePath))
                                        {
                                            var str = ImageHelper.GetTextFromImage(bmp);
                                            EverdocEnvironment.Instance.LibraryIndex.Index(new hOOt.Document(new FileInfo(document.FullFilePath), str), false);
                                            ImageHelper.CreateImagesFromBitmap(bmp, document.Guid);
                                        }
                                    }
                                    else
                                    {
                                        //Create images for the first page only
                                        PdfUtilities.GenerateImages(pdfDoc.Filename, document.Guid, 1);
                                        // Non-image documents are indexed under the converted
                                        // PDF's path, not the dropped file's, with all text read
                                        // from that PDF.
                                        EverdocEnvironment.Instance.LibraryIndex.Index(new hOOt.Document(new FileInfo(pdfDoc.Filename), PdfUtilities.GetAllTextFromDocument(pdfDoc.Filename)), false);
                                    }

                                    // The index is optimized and saved after each file, not once
                                    // per drop.
                                    EverdocEnvironment.Instance.LibraryIndex.OptimizeIndex();
                                    EverdocEnvironment.Instance.LibraryIndex.Save();

                                    // The document is saved before it is added to the library,
                                    // after which RefreshSources updates the environment's
                                    // sources.
                                    document.DataSourceID = EverdocEnvironment.Instance.EverdocLibrary.Guid;
                                    document.Pages = PdfUtilities.GetPageCount(pdfDoc.Filename);
                                    document.Save();
                                    EverdocEnvironment.Instance.EverdocLibrary.AddDocument(document);
                                    EverdocEnvironment.Instance.RefreshSources();
                                }
                            }
                            else
                            {
                                // Shown once for each dropped file whose type is not supported;
                                // the loop then goes on with the next file.
                                AbGui.InternalMessageBox.IMessageBox.Show(C.L.FileTypeNotSupported);
                            }
                        }
                    }
            }
            catch (Exception ex)
            {
                // Any exception, from reading the drop to saving a document, stops the remaining
                // files, shows the same not-supported message and is then logged.
                AbGui.InternalMessageBox.IMessageBox.Show(C.L.FileTypeNotSupported);
                AbSettings.G.log(ex);
            }
        }

        #endregion
    }
}
