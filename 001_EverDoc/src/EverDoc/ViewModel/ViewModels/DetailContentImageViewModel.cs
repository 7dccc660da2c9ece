/*
 * Shows an image document. SetDocument loads a BitmapImage through ImageHelper on a worker thread,
 * publishes it through PreviewImage and StretchDirection, and reports out-of-memory and other
 * loading errors in a message box. StretchDirection lets high-resolution images be enlarged as
 * well as shrunk, while others are only shrunk to fit.
 */
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Helpers;
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDoc.View.Controls.InternalMessageBox;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ZetaLongPaths;

namespace EverDoc.ViewModel.ViewModels;

public sealed class DetailContentImageViewModel : DetailContentBaseViewModel
{
    private BitmapImage _previewImage;
    protected override DocumentViewerType ViewerType => DocumentViewerType.Image;

    public BitmapImage PreviewImage
    {
        get => _previewImage;
        set
        {
            // On a different value, the old image is dropped and a collection is forced before the
            // new one is stored.
            if (_previewImage != value)
            {
                _previewImage = null;
                GC.Collect();
                _previewImage = value;
                InvokePropertyChanged(nameof(StretchDirection));
            }
        }
    }

    /// <summary>
    /// Subtracting 1 moves the threshold to 97 dpi: 96 or 97 keeps DownOnly, 97.5 gives 96.5 &gt;
    /// 96 and so Both. Either axis above it is enough, and a null image counts as DownOnly.
    /// </summary>
    public StretchDirection StretchDirection =>
        _previewImage == null || (_previewImage.DpiX - 1 <= 96 && _previewImage.DpiY - 1 <= 96)
            ? StretchDirection.DownOnly
            : StretchDirection.Both;

    /// <inheritdoc ctor="" />
    public DetailContentImageViewModel(IAbLog log, IMessageHub messageHub, ILanguage language, EverDocViewModel everDocViewModel, GridSplitterViewModel gridSplitterViewModel)
        : base(log, messageHub, language, everDocViewModel, gridSplitterViewModel)
    {
    }

    protected override void SetDocument(DocumentViewModel documentViewModel)
    {
        base.SetDocument(documentViewModel);

        Document document = DocumentViewModel?.Document;
        if (document != null)
        {
            // Set before the worker starts, so its clearing comes after it.
            ShowProgressBar = true;

            Task.Run(() =>
            {
                try
                {
                    // Sets the field directly from the worker thread, skipping the setter's
                    // collection, and raises the change notifications itself.
                    _previewImage = ImageHelper.FromFile(document);
                    InvokePropertyChanged(nameof(PreviewImage));
                    InvokePropertyChanged(nameof(StretchDirection));
                }
                catch (OutOfMemoryException omEx)
                {
                    // Both sizes are divided as integers, so the MB values are whole: 5,500,000
                    // bytes logs as 5.00.
                    var fileSize = new ZlpFileInfo(document.FullFilePath).Length;
                    long privateMemory = Process.GetCurrentProcess()?.PrivateMemorySize64 ?? 0;

                    _log?.Error($"Out of memory exception while loading preview image.\nFile size: {fileSize/1024/1024:N2} MB\nPrivate bytes: {privateMemory/1024/1024:N2} MB", omEx);

                    Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        EverDocIMessageBox.Show(
                            _language.GetTranslation("EverDoc.OutOfMemoryError"),
                            IMessageBoxImage.Error, MessageBoxButton.OK, null);
                    });
                }
                catch (Exception ex)
                {
                    _log?.Error("Error while loading preview image", ex);

                    Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        EverDocIMessageBox.Show(_language.GetTranslation("EverDoc.DetailContent.DocumentError"));
                    });
                }

                // Also reached after a loading error, so the progress bar never stays on.
                ShowProgressBar = false;
            });
        }
    }

    protected override void Back(object obj)
    {
        // Stops listening for tag changes and releases the image before the base navigation.
        UnlistenForDocumentTagsChanges();
        PreviewImage = null;
        base.Back(obj);
    }

    protected override void Print(object obj)
        => DocumentViewModel?.PrintCommand.Execute(PreviewImage);
}
