/*
 * Wraps one document model for WPF binding. It exposes the model's fields, keeps a name-sorted
 * list of tag view models in step with the model's tag collection through the dispatcher, and runs
 * the clipboard, delete, open, explorer, rescan and print commands. Tag, rename and date edits go
 * through the environment service and then notify the matching DataSourceViewModel, which is found
 * by DataSourceId in the parent's list. Printing depends on the document type: text goes through
 * an in-memory XPS package, PDF and office types go through a converted PDF rendered by PDFium,
 * and every other type is printed as a bitmap. A password-protected conversion waits for the UI to
 * answer ContextMenuPrintPasswordRequired through one of the two On... methods.
 */
using AbCommons.Commands;
using AbCommons.ViewModels;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Database;
using EverDoc.Helpers;
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using EverDoc.Services;
using EverDoc.View.Controls.InternalMessageBox;
using PdfiumViewer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using Path = System.IO.Path;
using PrintDialog = System.Windows.Forms.PrintDialog;
using PrintQueue = System.Printing.PrintQueue;
using PrintServer = System.Printing.PrintServer;
using DrawingPrintDocument = System.Drawing.Printing.PrintDocument;
using DocumentType = EverDocCommons.Model.Enums.DocumentType;
using ZetaLongPaths;

namespace EverDoc.ViewModel.ViewModels
{
    /// <summary>
    /// Most value properties read straight through to the wrapped model; only PathInDataSource is
    /// cached here.
    /// </summary>
    public sealed class DocumentViewModel : BaseViewModel
    {
        private readonly IAbLog _log;
        private readonly IMessageHub _messageHub;
        private readonly EverDocViewModel _everDocViewModel;
        private readonly DataSourceService _dataSourceService;
        private readonly EverDocEnvironmentService _everDocEnvironmentService;
        private readonly ILanguage _language;
        /// <summary>
        /// Edits made directly on this model skip the change notices that the wrapping setters
        /// raise.
        /// </summary>
        public readonly Document Document;
        private bool _isSelected;

        public bool PrintFromContextMenu { get; set; }
        /// <summary>
        /// Raised during the PDF password loop; the other two events are raised through the On...
        /// methods below and end that loop's wait.
        /// </summary>
        public event EventHandler ContextMenuPrintPasswordRequired;
        public event EventHandler ContextMenuPrintPasswordEntered;
        public event EventHandler ContextMenuPrintPasswordCanceled;

        /// <summary>
        /// Gives one sort key for the document's tags: the alphabetically first tag name, or null
        /// when there are none. For tags "Tax" and "Bank" the result is "Bank".
        /// </summary>
        public string TagViewModelForSorting
        {
            get
            {
                if (TagViewModels == null || TagViewModels.Count == 0) return null;
                else if (TagViewModels.Count == 1) return TagViewModels[0].Name;
                else
                {
                    var tagViewModels = TagViewModels.OrderBy(tvm => tvm.Name);
                    return tagViewModels.First().Name;
                }
            }
        }
        public string Guid => Document.Guid;
        public string Name => Document.Name;
        public string FullFilePath => Document.FullFilePath;
        /// <summary>
        /// Computed on first read and cached in the field below; UpdatePath drops the cache so the
        /// next read recomputes it against the current data source folder.
        /// </summary>
        public string PathInDataSource
        {
            get
            {
                if (_pathInDataSource == null) _pathInDataSource = GetPathInDataSource();
                return _pathInDataSource;
            }
        }
        private string _pathInDataSource;
        /// <summary>
        /// Casts the model's stored numeric type onto the commons enum; Print switches on this
        /// value to choose how the file is printed.
        /// </summary>
        public DocumentType Type => (DocumentType)Document.Type;
        public string TypeString => Type.ToString();
        public DateTime CreatedAt => Document.CreatedAt;
        public string ShortFileName => Document.ShortFileName;
        public string DataSourceId => Document.DataSourceID;
        public int Pages => Document.Pages;
        /// <summary>
        /// PrintDocumentFile reads this flag to decide whether Password is handed to the PDF
        /// conversion.
        /// </summary>
        public bool PasswordSecured
        {
            get => Document.PasswordSecured;
            set
            {
                Document.PasswordSecured = value;
                InvokePropertyChanged(nameof(PasswordSecured));
            }
        }
        /// <summary>
        /// In the print password loop this property carries the entered password: the handlers in
        /// PrintDocumentFile read it when the entered event fires, so it has to be set before that
        /// event is raised.
        /// </summary>
        public string Password
        {
            get => Document.Password;
            set
            {
                Document.Password = value;
                InvokePropertyChanged(nameof(Password));
            }
        }
        /// <summary>
        /// Writes straight to the model's Rescan flag and, unlike the password properties, raises
        /// no change notice.
        /// </summary>
        public bool MarkForRescan
        {
            get => Document.Rescan;
            set => Document.Rescan = value;
        }
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
        public ObservableCollection<TagViewModel> TagViewModels { get; private set; }
        #region Commands
        public ICommand CopyToClipboardCommand { get; private set; }
        public ICommand DeleteFromArchiveCommand { get; private set; }
        public ICommand OpenCommand { get; private set; }
        public ICommand OpenFolderCommand { get; private set; }
        public ICommand RescanCommand { get; private set; }
        public ICommand PrintCommand { get; private set; }
        #endregion

        /// <summary>
        /// The tag dictionary fills the model's tags only if they are not initialized yet, so a
        /// model that already holds its tags keeps them. everDocViewModel may be null; then the tag
        /// lookups, the data source lookups and their notifications are all skipped.
        /// </summary>
        public DocumentViewModel(IAbLog log, IMessageHub messageHub, ILanguage language, EverDocViewModel everDocViewModel,
            DataSourceService dataSourceService, EverDocEnvironmentService everDocEnvironmentService, Document document,
            IDictionary<string, IEnumerable<Tag>> documentTags = null)
        {
            _log = log;
            _messageHub = messageHub;
            _language = language;
            _everDocViewModel = everDocViewModel;
            _dataSourceService = dataSourceService;
            _everDocEnvironmentService = everDocEnvironmentService;
            Document = document;
            if (documentTags != null && !Document.AreTagsInitialized()) Document.InitTagsFromDictionary(documentTags);

            #region Initialize TagViewModels
            if (_everDocViewModel != null)
            {
                // Only tags with a view model in the shared list appear here, sorted by name. With
                // no parent view model the list starts empty and stays so.
                IOrderedEnumerable<TagViewModel> sortedTagViewModelsForDocument = _everDocViewModel.TagViewModels.Where(tvm => Document.Tags.Any(t => t.Guid == tvm.Tag.Guid)).OrderBy(tvm => tvm.Name);
                TagViewModels = new ObservableCollection<TagViewModel>(sortedTagViewModelsForDocument);
            }
            else TagViewModels = new ObservableCollection<TagViewModel>();

            // The handler is an anonymous delegate that is never detached, so the model's tag
            // collection keeps this view model reachable for as long as the collection lives.
            // Every branch ends in the Replace case, which raises PropertyChanged for
            // TagViewModels at once on the raising thread.
            Document.Tags.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (e.NewItems != null)
                        {
                            // The collection event can be raised off the UI thread, so the bound
                            // collection is only touched through the dispatcher. The work is
                            // queued, so the PropertyChanged raised further down can reach the UI
                            // before the tag list itself has changed; the list's own change
                            // notice follows.
                            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate
                            {
                                foreach (Tag tag in e.NewItems)
                                {
                                    // A tag with no view model in the shared list, or no shared
                                    // list, is not shown. The others are inserted at their place
                                    // by name, so the list stays sorted in the instance that the
                                    // views and the detail view's listener are bound to.
                                    TagViewModel tagViewModel = _everDocViewModel?.TagViewModels.FirstOrDefault(tvm => tvm.Tag.Guid == tag.Guid);
                                    // The insert index is the count of leading entries whose name
                                    // sorts at or before the new one. With [Bank, Tax] and a new
                                    // "Rent": Bank counts, Tax stops the scan, so the index is 1
                                    // and the list becomes [Bank, Rent, Tax]. An equal name lands
                                    // after its twin.
                                    if (tagViewModel != null)
                                        TagViewModels.Insert(TagViewModels.TakeWhile(tvm => string.Compare(tvm.Name, tagViewModel.Name) <= 0).Count(), tagViewModel);
                                }
                            });
                        }
                        // Falls into Replace so the property change notice is raised for adds too.
                        goto case NotifyCollectionChangedAction.Replace;
                    case NotifyCollectionChangedAction.Remove:
                        if (e.OldItems != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate
                            {
                                foreach (Tag tag in e.OldItems)
                                {
                                    // If the removed tag has no entry here, FirstOrDefault gives
                                    // null and Remove(null) just returns false, so the list is
                                    // left unchanged.
                                    TagViewModel tagViewModel = TagViewModels.FirstOrDefault(tvm => tvm.Tag.Guid == tag.Guid);
                                    TagViewModels.Remove(tagViewModel);
                                }
                                // Filtering is redone after removals and resets, so a filter on
                                // the removed tag drops this document; adds raise only the
                                // property notice here, since AddNewTag and AddTag notify the data
                                // source themselves.
                                GetDataSourceViewModel()?.SetFilteredFiles();
                            });
                        }
                        goto case NotifyCollectionChangedAction.Replace;
                    case NotifyCollectionChangedAction.Reset:
                        // A reset empties the shown list entirely and does not refill it from the
                        // model's tags.
                        Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate
                        {
                            TagViewModels.Clear();
                            GetDataSourceViewModel()?.SetFilteredFiles();
                        });
                        goto case NotifyCollectionChangedAction.Replace;
                    case NotifyCollectionChangedAction.Replace:
                    case NotifyCollectionChangedAction.Move:
                        InvokePropertyChanged(nameof(TagViewModels));
                        break;
                    default:
                        // Reached only by values outside the five defined actions, all of which
                        // are handled above.
                        throw new NotSupportedException($"{e.Action} is not a supported {nameof(NotifyCollectionChangedAction)} value");
                }

            };
            #endregion
            InitCommands();
        }

        #region General
        /// <summary>
        /// Only the open command has a can-execute check. The delete command always passes false,
        /// so a delete started from here never switches back to the main view.
        /// </summary>
        private void InitCommands()
        {
            CopyToClipboardCommand = new RelayCommand(CopyToClipboard);
            DeleteFromArchiveCommand = new RelayCommand(o => DeleteFromArchive(o, false));
            OpenCommand = new RelayCommand(Open, CanOpen);
            OpenFolderCommand = new RelayCommand(OpenFolder);
            RescanCommand = new RelayCommand(Rescan);
            PrintCommand = new RelayCommand(async o => await Print(o));
        }
        /// <summary>
        /// Initializes the ObservableCollection of TagViewModels for data binding in the UI.
        /// </summary>
        public void InitTagViewModels(ObservableCollection<TagViewModel> tagViewModels)
        {
            TagViewModels = new ObservableCollection<TagViewModel>(tagViewModels.Where(tvm => Document.Tags.Any(t => t.Guid == tvm.Tag.Guid)));
        }

        /// <summary>
        /// Called by the UI after ContextMenuPrintPasswordRequired; this method and the cancel
        /// method below end the wait inside PrintDocumentFile, so the password must already be in
        /// Password when this is called.
        /// </summary>
        public void OnContextMenuPrintPasswordEntered()
        {
            ContextMenuPrintPasswordEntered?.Invoke(this, EventArgs.Empty);
        }

        public void OnContextMenuPrintPasswordCanceled()
        {
            ContextMenuPrintPasswordCanceled?.Invoke(this, EventArgs.Empty);
        }
        #region Tag Methods
        /// <summary>
        /// Order matters: the tag is registered with the environment service, the document-tag link
        /// is written to the database, and only then is the tag added to the model, which fires the
        /// collection handler. The new tag shows here only if a view model for it is in the
        /// parent's shared list when the queued insert runs. Blank or whitespace names do nothing.
        /// </summary>
        public void AddNewTag(string tagName)
        {
            if (!string.IsNullOrWhiteSpace(tagName))
            {
                Tag newTag = new Tag(tagName);
                _everDocEnvironmentService.AddTag(newTag);

                DbDocumentTagsOperations.Insert(Document, newTag);
                Document.Tags.Add(newTag);
                GetDataSourceViewModel()?.NotifyFilesChanged();
            }
        }

        /// <summary>
        /// Matches the parent's data source view models by Guid against DataSourceId. The result is
        /// null when there is no parent or no match, which is why callers use null-conditional
        /// calls.
        /// </summary>
        private DataSourceViewModel GetDataSourceViewModel()
        {
            return _everDocViewModel?.DataSourceViewModels.FirstOrDefault(dsvm => dsvm.Guid == DataSourceId);
        }

        private string GetPathInDataSource()
        {
            DataSourceViewModel dataSourceViewModel = GetDataSourceViewModel();
            if (dataSourceViewModel != null)
            {
                // Strips the data source folder text wherever it occurs in the document's folder
                // path. With Path "C:\Docs\Bills\Tax" and Folder "C:\Docs" the result is
                // "\Bills\Tax"; a document directly in the folder gives an empty string, shown as
                // "\".
                var result = Document.Path.Replace(dataSourceViewModel.Folder, "");
                return string.IsNullOrWhiteSpace(result) ? "\\" : result;
            }
            // Without a matching data source the root marker is returned, and it stays cached like
            // a real result until UpdatePath.
            return "\\";
        }

        public void AddTag(TagViewModel tagViewModel)
        {
            // The data source is notified only when the service call returns true.
            if (tagViewModel != null && _everDocEnvironmentService.AddTagToDocument(Document, tagViewModel.Tag))
            {
                GetDataSourceViewModel()?.NotifyFilesChanged();
            }
        }

        public void RemoveTagFromDocument(TagViewModel tagViewModel)
        {
            if (tagViewModel != null)
            {
                // A false result is logged at Info level and leaves the view untouched.
                if (_everDocEnvironmentService.RemoveTagFromDocument(Document, tagViewModel.Tag))
                {
                    GetDataSourceViewModel()?.NotifyFilesChanged();
                }
                else
                {
                    _log?.Info($"Tag \"{tagViewModel.Name}\" not found in document \"{Document.FullFilePath}\"");
                }
            }
        }
        #endregion

        #endregion
        #region Edit
        #region Rename

        /// <summary>
        /// Renames the document's file <em>and</em> the document's model's name.
        /// </summary>
        /// <param name="newName">The document's new name.</param>
        public void Rename(string newName)
        {
            // The steps run in order: fill in a missing extension, skip an unchanged name, reject
            // a name already taken in the same folder, reject invalid characters, then rename the
            // file in the library map and finally the model. Each rejection shows its message
            // through a queued dispatcher call and returns at once, so the method never waits for
            // the message box.
            if (!string.IsNullOrWhiteSpace(newName))
            {
                if (string.IsNullOrWhiteSpace(ZlpPathHelper.GetExtension(newName)))
                {
                    // A name without an extension keeps the current one, so "Invoice" for
                    // "scan.pdf" becomes "Invoice.pdf".
                    newName += ZlpPathHelper.GetExtension(Name);
                }

                // The comparison ignores case, so "SCAN.pdf" for "scan.pdf" counts as unchanged
                // and nothing is renamed.
                if (newName.ToLower().Equals(Name.ToLower())) return;

                if (ZlpIOHelper.FileExists(ZlpPathHelper.Combine(Document.Path, newName)))
                {
                    Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate
                    {
                        EverDocIMessageBox.Show(_language.GetTranslation("EverDoc.DetailContent.FileAlreadyExists"));
                    });
                    return;
                }

                // The invalid file name characters include the path separators, so a new name
                // cannot move the file into another folder.
                var invalidChars = Path.GetInvalidFileNameChars();
                var isInvalid = newName.ToCharArray().Any(c => invalidChars.Contains(c));
                if (isInvalid)
                {
                    Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate
                    {
                        EverDocIMessageBox.Show(_language.GetTranslation("EverDoc.IllegalCharactersInFileName"));
                    });
                    return;
                }
                var newFullPath = ZlpPathHelper.Combine(Document.Path, newName);
                // The file is renamed through the library map first; if that returns false the
                // model keeps its old name and nothing is notified.
                if (!_everDocEnvironmentService.LibraryMap.RenameDocument(FullFilePath, newFullPath)) return;
                // Name, ShortFileName and FullFilePath are refreshed only when the model rename
                // succeeds; PathInDataSource needs no refresh because the folder stays the same.
                if (Document.Rename(newName))
                {
                    InvokePropertyChanged(nameof(Name));
                    InvokePropertyChanged(nameof(ShortFileName));
                    InvokePropertyChanged(nameof(FullFilePath));
                }
            }
        }
        #endregion
        #region Update Creation Date
        /// <summary>
        /// Changes the document's creation date.
        /// </summary>
        /// <param name="date">The document's new creation date.</param>
        public void UpdateCreationDate(DateTime date)
        {
            // The lock check runs in a task. If any process holds the file, a panel lists those
            // processes and the date is left as it is; otherwise the creation time is set and any
            // failure is only logged. The last continuation uses the caller's synchronization
            // context, so this must be called from a thread that has one, such as the UI thread.
            // That continuation runs in both cases to refresh CreatedAt and re-filter the files.
            Task.Factory.StartNew(() => DocumentHelper.WhoIsLocking(Document.FullFilePath))
                .ContinueWith(task =>
                {
                    if (task.Result.Count > 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate
                        {
                            EverDocIMessageBox.Show(new FileInUsePanel(new ObservableCollection<Process>(task.Result)),
                                MessageBoxButton.OK, result => { });
                        });
                    }
                    else
                    {
                        try
                        {
                            Document.SetCreationTime(date);
                        }
                        catch (Exception ex)
                        {
                            _log?.Error("Error while setting new creation date", ex);
                        }
                    }
                }).ContinueWith(a =>
                {
                    InvokePropertyChanged(nameof(CreatedAt));
                    GetDataSourceViewModel()?.SetFilteredFiles();
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        #endregion
        #region Update Path
        /// <summary>
        /// Clears the Path in DataSource and forces an update in the UI for the binding PathInDataSource.
        /// </summary>
        public void UpdatePath()
        {
            // Clearing the cache alone does not reach bound views; the notice makes them read the
            // property again, which recomputes it.
            _pathInDataSource = null;
            InvokePropertyChanged(nameof(PathInDataSource));
        }
        #endregion
        #endregion
        #region Commands
        public override string ToString()
        {
            return Name;
        }
        #region Copy to Clipboard
        private void CopyToClipboard(object obj)
        {
            _log?.Info("<CopyToClipboardCommand>");
            // A file drop list puts the file itself on the clipboard, so pasting in Explorer
            // copies the file rather than its path text.
            Clipboard.SetFileDropList(new StringCollection { FullFilePath });
        }
        #endregion

        #region Delete from Archive
        /// <summary>
        /// Works in three stages. The lock check runs in a task. Then the busy panel or the yes/no
        /// question is shown on the caller's synchronization context. On Yes, the removal runs in a
        /// further task.
        /// </summary>
        public void DeleteFromArchive(object obj, bool GoToMainView = false)
        {
            _log?.Info("<DeleteFromArchiveCommand>");
            Task.Factory.StartNew(() => DocumentHelper.WhoIsLocking(FullFilePath))
                .ContinueWith(task =>
                {
                    if (task.Result.Count > 0)
                    {
                        EverDocIMessageBox.Show(new FileInUsePanel(new ObservableCollection<Process>(task.Result)),
                            MessageBoxButton.OK, result => { });
                    }
                    else
                    {
                        EverDocIMessageBox.Show(_language.GetTranslation("EverDoc.MainContent.DeleteFromArchiveQuestion"), IMessageBoxImage.Question, MessageBoxButton.YesNo, delegate (MessageBoxResult result)
                        {

                            if (result == MessageBoxResult.Yes)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    // The two flags are passed through unchanged. The continuation
                                    // below runs however this task ends, so the data source is
                                    // notified even after a failed removal, and the view switches
                                    // only when GoToMainView was set.
                                    _everDocEnvironmentService.RemoveDocument(Document, true, true);
                                }).ContinueWith(a =>
                                {
                                    GetDataSourceViewModel()?.NotifyFilesChanged();
                                    if (GoToMainView)
                                    {
                                        _messageHub.Publish(new SwitchView("MainView", ViewContainer.MainWindow));
                                    }
                                });
                            }
                        });
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        #endregion
        #region Open
        /// <summary>
        /// The open command is enabled only while the file exists on disk.
        /// </summary>
        private bool CanOpen(object obj)
        {
            return ZlpIOHelper.FileExists(FullFilePath);
        }
        private void Open(object obj)
        {
            _log?.Info($"<OpenCommand> Opening '{FullFilePath}'...");
            Process.Start(FullFilePath);
        }
        #endregion
        #region Open Folder
        private void OpenFolder(object obj)
        {
            _log?.Info($"<OpenFolderCommand> Showing '{FullFilePath}' in Explorer...");
            // Explorer's /select switch opens the containing folder with the file highlighted; the
            // quotes keep paths with spaces together.
            string argument = $"/select, \"{FullFilePath}\"";
            Process.Start("explorer.exe", argument);
        }
        #endregion
        #region Rescan
        /// <summary>
        /// A fresh id links the progress text to its removal. The removal is published in a
        /// continuation that runs however the rescan task ends, so a failed rescan still clears its
        /// progress entry. The index is optimized and saved after each single-document rescan.
        /// </summary>
        private void Rescan(object obj)
        {
            _log?.Info("<RescanCommand>");
            var processId = System.Guid.NewGuid().ToString();
            Task.Factory.StartNew(() =>
            {
                _messageHub.Publish(new UpdateProgressText(processId, string.Format(_language.GetTranslation("EverDoc.RescanningDocument"), Document.Name), ProgressBarPriority.FileScan));

                _dataSourceService.RescanDocument(Document);
                _everDocEnvironmentService.LibraryIndex.OptimizeIndexAndSave();
            }).ContinueWith(a =>
            {
                _messageHub.Publish(new RemoveProgressText(processId));
            });
        }
        #endregion
        #region Print

        /// <summary>
        /// obj may carry an already loaded preview: a BitmapImage for images or a PdfDocument for
        /// PDF-based types. Anything else makes the print path load the file itself.
        /// PrintFromContextMenu is reset after every path returns, including a canceled password
        /// prompt, which returns normally.
        /// </summary>
        private async Task Print(object obj)
        {
            // The WinForms dialog picks the printer for all three paths. Each path shows the
            // dialog itself, so nothing prints when the user cancels it.
            System.Windows.Forms.PrintDialog printDialog = new System.Windows.Forms.PrintDialog();

            // Types other than Text, PDF and the converted office formats are printed as images.
            switch (Type)
            {
                case DocumentType.Txt:
                    PrintTextFile(printDialog);
                    break;
                case DocumentType.Pdf:
                case DocumentType.Doc:
                case DocumentType.Docx:
                case DocumentType.Rtf:
                case DocumentType.Xls:
                case DocumentType.Xlsx:
                case DocumentType.Odt:
                    await PrintDocumentFile(obj, printDialog);
                    break;
                default:
                    PrintImageFile(obj, printDialog);
                    break;
            }

            PrintFromContextMenu = false;
        }

        private void PrintImageFile(object obj, PrintDialog printDialog)
        {
            _log?.Info("Printing Image...");

            // Alloc Memory + Prevent Memory Leak
            var previewImage = obj as BitmapImage;
            // Without a passed preview the image is loaded from the document's file.
            if (previewImage == null) previewImage = ImageHelper.FromFile(Document);

            // The bitmap stays alive until the using block ends, which is after Print returns, so
            // the PrintPage handler can still draw it.
            using (Bitmap bitmap = BitmapImageToBitmap(previewImage))
            {
                // Create print Document
                DrawingPrintDocument printableDocument = new DrawingPrintDocument();
                // Avoid top/left Offset Print Issue
                printableDocument.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

                printableDocument.PrintPage += (sender, e) =>
                {
                    // DrawImage scales the bitmap to fill the margin rectangle, which the zero
                    // margins make the whole page, so the aspect ratio is not kept.
                    e.Graphics.DrawImage(bitmap, e.MarginBounds);
                };
                printDialog.Document = printableDocument;

                if (printDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The handler never sets HasMorePages, so exactly one page is printed.
                    printableDocument.Print();
                }
            }

            // Avoid Memory Leak - Garbage Collector
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }


        /// <summary>
        /// Converts the WPF image to a GDI+ bitmap by encoding it as BMP into memory and decoding
        /// that stream with System.Drawing, because PrintPage draws System.Drawing images. The
        /// caller owns and disposes the returned bitmap.
        /// </summary>
        private static Bitmap BitmapImageToBitmap(BitmapImage previewImage)
        {
            using (var outStream = new MemoryStream())
            {
                var enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(previewImage));
                enc.Save(outStream);
                outStream.Seek(0, SeekOrigin.Begin); // Reset the memory stream to position 0.
                // A GDI+ Bitmap read from a stream needs the stream while it lives, so a copy that
                // doesn't is returned before the stream is disposed.
                using (var streamBitmap = new Bitmap(outStream))
                    return new Bitmap(streamBitmap);
            }
        }
        /// <summary>
        /// The text comes from the text extraction service. It is laid out as a WPF FlowDocument,
        /// written to an XPS package held in memory, and printed from that package's fixed document
        /// sequence.
        /// </summary>
        private void PrintTextFile(PrintDialog printDialog)
        {
            _log?.Info("Printing Text...");

            TextExtractionService textExtractionService = new TextExtractionService(_log);
            string documentText = textExtractionService.GetTextFromDocument(_everDocEnvironmentService, Document, false);

            FlowDocument printableDocument = new FlowDocument(new Paragraph { Inlines = { documentText } });

            if (printDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (Package package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite))
                    {
                        // Registering the package under this pack URI lets XpsDocument resolve it;
                        // the entry is removed once the XPS document has been disposed.
                        string packageUriPath = "pack://temp.xps";
                        PackageStore.AddPackage(new Uri(packageUriPath), package);

                        using (XpsDocument xpsDocument = new XpsDocument(package, CompressionOption.Normal, packageUriPath))
                        {
                            XpsDocument.CreateXpsDocumentWriter(xpsDocument).Write(((IDocumentPaginatorSource)printableDocument).DocumentPaginator);

                            // Only the printer name chosen in the WinForms dialog reaches the WPF
                            // print queue.
                            var printQueue = new PrintQueue(new PrintServer(), printDialog.PrinterSettings.PrinterName);
                            System.Windows.Controls.PrintDialog wpfPrintDialog = new System.Windows.Controls.PrintDialog() { PrintQueue = printQueue };
                            wpfPrintDialog.PrintDocument(xpsDocument.GetFixedDocumentSequence().DocumentPaginator, "Text Print");
                        }
                        PackageStore.RemovePackage(new Uri(packageUriPath));
                    }
                }
            }
        }
        /// <summary>
        /// Uses the PdfDocument passed in, or else converts the file to a PDF in a task and loads
        /// that. PDFium's print document is then shown in the WinForms dialog. Any exception,
        /// including a failed conversion or load, is logged and ends the method without printing.
        /// </summary>
        private async Task PrintDocumentFile(object obj, PrintDialog printDialog)
        {
            _log?.Info($"Printing {Type}...");

            try
            {
                ConvertedPdf pdf;
                PdfDocument doc = obj as PdfDocument;
                if (doc == null)
                {
                    // Office documents will be converted with a 3rd party tool into a pdf file, which has to be loaded.
                    pdf = await Task.Run(() =>
                           new ConvertedPdf(_log, _everDocEnvironmentService, Type, FullFilePath, PasswordSecured ? Password : null));
                    // A protected result starts a loop. The UI is asked for a password, the method
                    // waits for the entered or canceled event, and the conversion is retried with
                    // the returned password until the status is no longer PasswordProtected.
                    // Cancel returns without printing.
                    if (pdf.Status == ConversionStatus.PasswordProtected)
                    {
                        do
                        {
                            // Raised on the UI thread, which waits for it to finish, and called
                            // without a null check. A subscriber must therefore be attached before
                            // a protected document is printed; otherwise the exception ends in the
                            // catch below.
                            Application.Current.Dispatcher.Invoke(() =>
                                ContextMenuPrintPasswordRequired.Invoke(this, new EventArgs())
                            );

                            bool isCanceled = false;

                            // The lambda returns the completion source's task, which Task.Run
                            // unwraps, so the await lasts until one of the two events fires. Both
                            // handlers complete it with the current Password value, and the cancel
                            // handler sets the captured flag first.
                            string newPassword = await Task.Run(() =>
                            {
                                var tcs = new TaskCompletionSource<string>();

                                EventHandler handler = null;
                                handler = (sender, e) =>
                                {
                                    // The guard keeps a later event from setting an already
                                    // completed result, which would throw.
                                    if (!tcs.Task.IsCompleted)
                                    {
                                        tcs.SetResult(Password);
                                    }
                                    // Cleanup
                                    ContextMenuPrintPasswordEntered -= handler;
                                };
                                EventHandler cancelHandler = null;
                                cancelHandler = (sender, e) =>
                                {
                                    isCanceled = true;
                                    if (!tcs.Task.IsCompleted)
                                    {
                                        tcs.SetResult(Password);
                                    }
                                    // Cleanup
                                    ContextMenuPrintPasswordCanceled -= cancelHandler;
                                };
                                ContextMenuPrintPasswordCanceled += cancelHandler;
                                ContextMenuPrintPasswordEntered += handler;
                                return tcs.Task;
                            });

                            // Checked after the await, so the flag set by the cancel handler is
                            // seen here.
                            if (isCanceled == true)
                            {
                                return;
                            }

                            try
                            {
                                // A failed attempt keeps the earlier pdf, which still needs a
                                // password, so the loop prompts again; an Error ends it.
                                pdf = new ConvertedPdf(_log, _everDocEnvironmentService, Type, FullFilePath, newPassword);
                            }
                            catch (Exception)
                            {
                            }
                        } while (pdf.Status == ConversionStatus.PasswordProtected);

                        // Opened with the Password property, the same value that the handlers
                        // returned.
                        doc = PdfDocument.Load(pdf.FullPath, Password);
                    }
                    else
                    {
                        // In the unprotected case the converted file is opened with no password.
                        doc = PdfDocument.Load(pdf.FullPath);
                    }
                }
                // Get PDFium printDocument
                var printableDocument = doc.CreatePrintDocument();
                // Replace PrinterSettings
                printableDocument.PrinterSettings = new PrinterSettings();

                // Apply Size of PDFium
                SizeF size = doc.PageSizes[0];
                // PDFium page sizes are in points (1/72 inch), but PaperSize expects hundredths of
                // an inch, so a 595×842 A4 page becomes 826×1169.
                PageSettings pageSettings = new PageSettings
                {
                    PaperSize = new PaperSize("Custom", (int)Math.Round(size.Width * 100 / 72), (int)Math.Round(size.Height * 100 / 72))
                };

                // The paper size in the default page settings comes from the first page only.
                printableDocument.DefaultPageSettings = pageSettings;


                printDialog.Document = printableDocument;
                // Lets the user choose a page range in the dialog.
                printDialog.AllowSomePages = true;
                if (printDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    printDialog.Document.Print();
                }
            }
            catch (Exception ex)
            {
                // Only the message text is logged; the user sees no dialog.
                _log?.Error("Failed to print Document... Error Message: " + ex.Message);
            }
        }
        #endregion
        #endregion
    }
}
