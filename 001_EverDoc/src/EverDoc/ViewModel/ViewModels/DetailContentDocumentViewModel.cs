/*
 * Shows a document as rendered page images. Each new document resets the page, rotation and zoom,
 * releases the previous viewer, and builds a ConvertedPdf on a worker thread from the document's
 * type, path and password. When conversion reports Ready, the PDF is opened with PdfiumViewer into
 * _pdfDoc and the current page is drawn to PreviewImage. When it reports password protection, the
 * password dialog appears, and its OK button runs the same preparation again. Page, rotation and
 * zoom changes all re-render through LoadImage, which reads the shared _pdfDoc. Rename and delete
 * first ask which processes lock the file.
 */
using AbCommons.Commands;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Helpers;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using EverDoc.Services;
using EverDoc.View.Controls.InternalMessageBox;
using EverDocCommons.Model.Enums;
using PdfiumViewer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Image = System.Drawing.Image;

namespace EverDoc.ViewModel.ViewModels;

public sealed class DetailContentDocumentViewModel : DetailContentBaseViewModel
{
    /// <summary>
    /// Passed to each ConvertedPdf and used by DeleteFromArchive to remove the document.
    /// </summary>
    private readonly EverDocEnvironmentService _everDocEnvironmentService;

    // PreviewImage
    private BitmapSource _previewImage;
    private bool _showPasswordDialog;
    /// <summary>
    /// Converted PDF built on the worker thread. It is null before a conversion finishes and after
    /// DisposeViewer, and its FullPath is the file LoadPdf opens when status is Ready.
    /// </summary>
    private ConvertedPdf _pdf;
    /// <summary>
    /// Zero-based index into _pdfDoc's pages; Page adds one for display, so index 0 shows as page
    /// 1.
    /// </summary>
    private int _page;
    private PdfDocument _pdfDoc;
    private PdfRotation _currentRotation;
    /// <summary>
    /// Multiplier applied to the page size in LoadImage: 1.0 renders at the size PageSizes reports,
    /// 1.5 at half as large again in each dimension.
    /// </summary>
    private double _zoomLevel;

    protected override DocumentViewerType ViewerType => DocumentViewerType.Document;

    #region Page

    /// <summary>
    /// Computed from _page, so the page commands raise its change notification themselves.
    /// </summary>
    public int Page => _page + 1;
    public ICommand ShowNextPageCommand { get; }
    public ICommand ShowPreviousPageCommand { get; }

    #endregion

    #region Rotate

    public PdfRotation CurrentRotation
    {
        get => _currentRotation;
        set {
            // Re-renders only when SetProperty reports a change, so assigning the current rotation
            // draws nothing.
            if (SetProperty(ref _currentRotation, value))
                LoadImage(_page);
        }
    }
    public ICommand RotateClockwiseCommand { get; }
    public ICommand RotateCounterClockwiseCommand { get; }

    #endregion

    #region Zoom

    public double ZoomLevel
    {
        get => _zoomLevel;
        set
        {
            // Same rule as rotation: only a changed zoom level starts a new render of the current
            // page.
            if (SetProperty(ref _zoomLevel, value))
                LoadImage(_page);
        }
    }

    public ICommand ZoomInCommand { get; }
    public ICommand ZoomOutCommand { get; }

    #endregion

    public BitmapSource PreviewImage
    {
        get => _previewImage;
        // Assigned from LoadImage's worker thread, and cleared by DisposeViewer or when both
        // render attempts fail.
        set => SetProperty(ref _previewImage, value);
    }

    public bool ShowPasswordDialog
    {
        get => _showPasswordDialog;
        // Turned on when conversion or loading reports a password; OK and Cancel turn it off
        // again.
        private set => SetProperty(ref _showPasswordDialog, value);
    }

    public ICommand PasswordDialogCancelCommand { get; }
    public ICommand PasswordDialogOkCommand { get; }

    /// <inheritdoc ctor="" />
    public DetailContentDocumentViewModel(IAbLog log, IMessageHub messageHub, ILanguage language, EverDocViewModel everDocViewModel, EverDocEnvironmentService everDocEnvironmentService, GridSplitterViewModel gridSplitterViewModel)
        : base(log, messageHub, language, everDocViewModel, gridSplitterViewModel)
    {
        _everDocEnvironmentService = everDocEnvironmentService;
        // Next-page, rotate and zoom are enabled only once _pdfDoc is loaded; previous-page
        // depends only on _page. The page and load paths call InvalidateRequerySuggested so these
        // states are read again.
        ShowNextPageCommand = new RelayCommand(ShowNextPage, CanShowNextPage);
        ShowPreviousPageCommand = new RelayCommand(ShowPreviousPage, CanShowPreviousPage);
        // Cancelling the password dialog leaves the view through Back, which also releases the
        // viewer.
        PasswordDialogCancelCommand = new RelayCommand(Back);
        PasswordDialogOkCommand = new RelayCommand(PasswordDialogOk);
        RotateClockwiseCommand = new RelayCommand(RotateClockwise, CanRotateOrZoomPage);
        RotateCounterClockwiseCommand = new RelayCommand(RotateCounterClockwise, CanRotateOrZoomPage);
        ZoomInCommand = new RelayCommand(ZoomIn, CanRotateOrZoomPage);
        ZoomOutCommand = new RelayCommand(ZoomOut, CanRotateOrZoomPage);
    }

    protected override void Print(object obj)
        => DocumentViewModel?.PrintCommand.Execute(_pdfDoc);

    protected override void SetDocument(DocumentViewModel documentViewModel)
    {
        base.SetDocument(documentViewModel);

        // A null document only releases the viewer; any other one starts a fresh preparation.
        if (DocumentViewModel == null)
        {
            DisposeViewer();
            return;
        }

        PrepareDocument();
    }

    private void PrepareDocument()
    {
        // Fields are set directly instead of through CurrentRotation and ZoomLevel, whose setters
        // would start a render of the document being replaced.
        _page = 0;
        _currentRotation = PdfRotation.Rotate0;
        _zoomLevel = 1.0;
        // The previous document's PdfDocument and converted file are released before the next
        // conversion starts.
        DisposeViewer();

        Task.Factory.StartNew(() =>
        {
            // A password is passed only when PasswordSecured is set, which is how the retry after
            // the password dialog picks up the entered password.
            _pdf = new ConvertedPdf(_log, _everDocEnvironmentService, DocumentViewModel.Type, DocumentViewModel.FullFilePath,
                DocumentViewModel.PasswordSecured ? DocumentViewModel.Password : null);
        })
        .ContinueWith(a =>
        {
            // A faulted conversion is logged and shown as a document error; a null _pdf means
            // nothing was built, so the progress bar stays as it is.
            if (a.IsFaulted)
            {
                _log?.Error("Error while converting document", a.Exception);

                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    EverDocIMessageBox.Show(_language.GetTranslation("EverDoc.DetailContent.DocumentError"));
                    ShowProgressBar = false;
                });
                return;
            }

            if (_pdf == null)
                return;

            // The continuation is not bound to the UI thread, so everything that touches bound
            // state is dispatched.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                switch (_pdf.Status)
                {
                    case ConversionStatus.Ready:
                        // LoadPdf runs before the password is cleared, because it reads
                        // DocumentViewModel.Password to open the file.
                        LoadPdf(_pdf.FullPath);
                        DocumentViewModel.Password = null;
                        break;
                    case ConversionStatus.PasswordProtected:
                        // The rejected or missing password is dropped before the dialog asks for a
                        // new one; any other status only hides the progress bar.
                        DocumentViewModel.Password = null;
                        DocumentViewModel.PasswordSecured = true;
                        ShowPasswordDialog = true;
                        break;
                }

                ShowProgressBar = false;
            });
        });

        // When called on the UI thread, the dispatched callbacks that clear this can only run
        // after this method returns, so they cannot be overtaken by it.
        ShowProgressBar = true;
    }

    private void LoadPdf(string filename)
    {
        try
        {
            // A blank password opens the file without one.
            if (string.IsNullOrWhiteSpace(DocumentViewModel.Password))
                _pdfDoc = PdfDocument.Load(filename);
            else
                _pdfDoc = PdfDocument.Load(filename, DocumentViewModel.Password);

            // A document with no pages is turned into an exception so the general handler below
            // shows the document error.
            if (_pdfDoc.PageCount > 0)
                LoadImage(_page);
            else
                throw new Exception("Document has no pages.");

            CommandManager.InvalidateRequerySuggested();
        }
        catch (PdfException pdfEx)
        {
            // The password case is recognised only by the exception message, compared
            // case-insensitively.
            if (pdfEx.Message.Equals("Password required or incorrect password", StringComparison.OrdinalIgnoreCase))
            {
                _log?.Warn($"Document is password-protected. ({filename})");

                DocumentViewModel.PasswordSecured = true;
                ShowPasswordDialog = true;
            }
        }
        catch (Exception ex)
        {
            _log?.Error("Error while loading pdf", ex);

            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                EverDocIMessageBox.Show(_language.GetTranslation("EverDoc.DetailContent.DocumentError"));
            });
        }
    }

    /// <summary>
    /// Renders on a worker thread at the page size times ZoomLevel, with the current rotation.
    /// Example: a 612x792 page at zoom 1.5 gives 918x1188, and with Rotate90 the pair is swapped to
    /// 1188x918. If that fails, the page is drawn again through a dpi-only overload, and if that
    /// fails too the preview is cleared.
    /// </summary>
    private void LoadImage(int page)
    {
        Task.Factory.StartNew(() =>
        {
            ShowProgressBar = true;

            // -1 marks sizes not yet computed, so a failure while reading PageSizes logs as -1x-1.
            var width = -1;
            var height = -1;

            try
            {
                SizeF pageSize = _pdfDoc.PageSizes[page];
                width = (int)Math.Round(pageSize.Width * ZoomLevel);
                height = (int)Math.Round(pageSize.Height * ZoomLevel);

                // Quarter turns swap the output's sides, because the rendered bitmap is the
                // rotated page.
                if (CurrentRotation == PdfRotation.Rotate90 || CurrentRotation == PdfRotation.Rotate270)
                {
                    (width, height) = (height, width);
                }

                Image pageImage = _pdfDoc.Render(page, width, height, 96, 96, CurrentRotation, PdfRenderFlags.None);
                PreviewImage = ViewerHelper.BitmapToBitmapSource(pageImage);
            }
            catch (Exception ex)
            {
                _log?.Error($"Error while rendering pdf page #{page} at {width}x{height} (Rotation: {CurrentRotation}). Falling back to default dimensions...", ex);

                try
                {
                    // The fallback passes neither the computed size nor the rotation.
                    Image pageImage = _pdfDoc.Render(page, 96f, 96f, false);
                    PreviewImage = ViewerHelper.BitmapToBitmapSource(pageImage);
                }
                catch (Exception exc)
                {
                    _log?.Error($"Failed again to render page #{page} at default dimensions.", exc);

                    PreviewImage = null;
                }
            }
        })
        .ContinueWith(_ =>
        {
            // ContinueWith runs whether the render task succeeded or faulted, so the progress bar
            // is always hidden.
            ShowProgressBar = false;
        });
    }

    private void RotateClockwise(object obj)
        => CurrentRotation = (PdfRotation)(((int)CurrentRotation + 1) % 4);

    private void RotateCounterClockwise(object obj)
        => CurrentRotation = (PdfRotation)(((int)CurrentRotation + 3) % 4);

    private void ZoomIn(object obj)
        => ZoomLevel += 0.1;

    private void ZoomOut(object obj)
        => ZoomLevel = Math.Max(0.1, ZoomLevel - 0.1);

    private bool CanShowNextPage(object obj)
        => _pdfDoc?.PageCount > (_page + 1);

    private bool CanRotateOrZoomPage(object obj)
        => _pdfDoc != null;

    private void ShowNextPage(object obj)
    {
        _log?.Info("<ShowNextPageCommand>");

        // The index changes before rendering so LoadImage and Page both see the new page.
        _page++;
        LoadImage(_page);
        InvokePropertyChanged(nameof(Page));
        CommandManager.InvalidateRequerySuggested();
    }

    private bool CanShowPreviousPage(object obj)
        => _page > 0;

    private void ShowPreviousPage(object obj)
    {
        _log?.Info("<ShowPreviousPageCommand>");

        _page--;
        LoadImage(_page);
        InvokePropertyChanged(nameof(Page));
        CommandManager.InvalidateRequerySuggested();
    }

    protected override void Back(object obj)
    {
        // Hides the dialog and releases the PDF before the base navigation runs.
        ShowPasswordDialog = false;
        DisposeViewer();
        base.Back(obj);
    }

    private void PasswordDialogOk(object obj)
    {
        _log?.Info("<PasswordDialogOkCommand>");

        // With PasswordSecured already set, PrepareDocument passes DocumentViewModel.Password into
        // the new conversion.
        ShowPasswordDialog = false;
        ShowProgressBar = true;

        PrepareDocument();
    }

    /// <summary>
    /// Releases the PdfDocument, then the converted PDF, and clears the preview. Each field is
    /// nulled after disposal, so repeated calls do nothing more.
    /// </summary>
    public void DisposeViewer()
    {
        _pdfDoc?.Dispose();
        _pdfDoc = null;

        if (_pdf != null)
        {
            _pdf.Dispose();
            _pdf = null;
        }

        PreviewImage = null;
        GC.Collect();
    }

    /// <summary>
    /// A PDF is shown where it lies, which a rename changes; a converted document's temporary PDF
    /// stays where it is.
    /// </summary>
    private string PdfPath => DocumentViewModel.Type == DocumentType.Pdf ? DocumentViewModel.FullFilePath : _pdf.FullPath;

    /// <summary>
    /// Only a TextBox parameter is handled. A blank name, or one equal to the current name under
    /// ordinal comparison, only hides the box, so a change of letter case alone still counts as a
    /// rename.
    /// </summary>
    protected override void Rename(object obj)
    {
        if (obj is TextBox textBox)
        {
            string progressId = null;
            var newName = textBox.Text;

            if (!string.IsNullOrWhiteSpace(newName) && !newName.Equals(DocumentViewModel.Name, StringComparison.Ordinal))
            {
                // The open PDF is released before the lock check and the rename.
                _pdfDoc?.Dispose();

                Task<List<Process>>.Factory.StartNew(() => DocumentHelper.WhoIsLocking(DocumentViewModel.FullFilePath))
                .ContinueWith(task =>
                {
                    // Other processes hold the file, so the name stays as it was and the PDF is
                    // opened again by the continuation below.
                    if (task.Result.Count > 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(() =>
                        {
                            EverDocIMessageBox.Show(new FileInUsePanel(new ObservableCollection<Process>(task.Result)), MessageBoxButton.OK, _ =>
                            {
                                ShowProgressBar = false;
                            });
                        });
                    }
                    else
                    {
                        // progressId is a captured local, so the id set here reaches the final
                        // continuation; it stays null when the file is locked.
                        SetProgressText(ref progressId, string.Format(_language.GetTranslation("EverDoc.RenamingDocument"), newName));

                        DisableTextBox(textBox);
                        DocumentViewModel.Rename(newName);
                    }
                })
                .ContinueWith(_ =>
                {
                    // Runs on the captured synchronization context whether or not the rename
                    // happened, reopening the PDF that was released above from its current path.
                    LoadPdf(PdfPath);
                    FinalizeRenaming(progressId, textBox, DocumentViewModel.DataSourceId);
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                HideTextBox(textBox);
            }
        }
    }

    protected override void DeleteFromArchive(object obj)
    {
        // Asks which processes lock the file on a worker thread; the continuation runs on the
        // captured context, where the message boxes are shown.
        Task<List<Process>>.Factory.StartNew(() => DocumentHelper.WhoIsLocking(DocumentViewModel.FullFilePath))
        .ContinueWith(task =>
        {
            if (task.Result.Count > 0)
            {
                EverDocIMessageBox.Show(new FileInUsePanel(new ObservableCollection<Process>(task.Result)), MessageBoxButton.OK, _ =>
                {
                    ShowProgressBar = false;
                });
            }
            else
            {
                EverDocIMessageBox.Show(_language.GetTranslation("EverDoc.MainContent.DeleteFromArchiveQuestion"), IMessageBoxImage.Question, MessageBoxButton.YesNo, (result) =>
                {
                    if (result == MessageBoxResult.Yes)
                    {
                        // The viewer is released before the document is removed.
                        DisposeViewer();

                        Task.Factory.StartNew(() =>
                        {
                            _everDocEnvironmentService.RemoveDocument(DocumentViewModel.Document, true, true);
                        })
                        .ContinueWith(_ =>
                        {
                            // After removal, the owning data source's file list is refreshed and
                            // the main view is shown.
                            _everDocViewModel.DataSourceViewModels.FirstOrDefault(x => x.Guid == DocumentViewModel.DataSourceId)?.NotifyFilesChanged();
                            _messageHub.Publish(new SwitchView("MainView", ViewContainer.MainWindow));
                        });
                    }
                });
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }
}
