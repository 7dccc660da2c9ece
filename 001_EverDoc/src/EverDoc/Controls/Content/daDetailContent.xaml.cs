/*
 * Shows a document's preview image and enables text extraction only for image documents. Refresh
 * reads both from the DetailViewModel in the DataContext, so it must be called again whenever that
 * context or its document changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Everdoc.Models.Enums;
using Everdoc.Properties;
using Everdoc.Utils.Config;
using Everdoc.ViewModels;
using Hoot.Content;

namespace Everdoc.Controls.Content
{
    /// <summary>
    /// Interaction logic for daDetailContent.xaml
    /// </summary>
    public partial class daDetailContent
    {
        public daDetailContent()
        {
            InitializeComponent();
            // Marking the event handled stops the preview scroll viewer from opening a context
            // menu.
            ScrollViewerPreview.ContextMenuOpening += (sender, args) => args.Handled = true;
        }

        public void Refresh()
        {
            // When the DataContext is not a DetailViewModel, nothing is updated, so the previous
            // image and button state remain.
            var detailViewModel = DataContext as DetailViewModel;
            if (detailViewModel != null)
            {
                pdfImage.Source = detailViewModel.PreviewImage;
                var imageTypes = new List<DocumentType>
                                {
                                    DocumentType.Bmp,
                                    DocumentType.Png,
                                    DocumentType.Gif,
                                    DocumentType.Jpeg,
                                    DocumentType.Jpg
                                };
                // Only Bmp, Png, Gif, Jpeg and Jpg documents enable the button; every other type
                // leaves it disabled and dimmed to 0.8 opacity.
                if (imageTypes.Contains((DocumentType)detailViewModel.DocumentItem.UnderlyingObject.Type))
                {
                    ButtonExtractText.IsEnabled = true;
                    ButtonExtractText.Opacity = 1.0;
                }
                else
                {
                    ButtonExtractText.IsEnabled = false;
                    ButtonExtractText.Opacity = 0.8;
                }
            }
        }
    }
}
