/*
 * View model of the document detail screen: holds the shown AbDocumentItem and its preview, pages
 * through PDF previews, adds and removes keywords, and offers commands to open, locate, print,
 * read by OCR, delete and leave the document. Setting DocumentItem resets the page state; the page
 * commands render a page through PdfUtilities, then refresh the environment's sources and the
 * document's images before rereading PagePreview. Keyword changes are written through the database
 * operations first and mirrored in memory only after that, followed by change notifications and
 * EverdocEnvironment.RefreshTags. Commands are created lazily on first read and cached in their
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using AbGui;
using AbGui.Commands;
using AbGui.InternalMessageBox;
using AbSettings;
using Everdoc.BasicFunction;
using Everdoc.Controls.AbControls;
using Everdoc.Controls.Content;
using Everdoc.Controls.Sidebar;
using Everdoc.database;
using Everdoc.Models;
using Everdoc.Models.Enums;
using Everdoc.Utils;
using Everdoc.Utils.Environment;
using Everdoc.ViewModels.Commands;
using PrinterPlusPlusSDK;

namespace Everdoc.ViewModels
{
    internal class DetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Set to true in the constructor and readonly, so every command built here can always
        /// execute.
        /// </summary>
        private readonly bool _canExecute;
        /// <summary>
        /// One-based page number shared by the next and previous commands; it is reset to the
        /// first page when another document is shown.
        /// </summary>
        private int _page = 1;
        private ICommand _addKeywordCommand;
        private ICommand _backCommand;
        private ICommand _deleteFromArchiveCommand;
        private AbDocumentItem _documentItem;
        private ICommand _exportCommand;
        private string _newKeywordText;
        private BitmapImage _preview;
        private ICommand _printCommand;
        private ICommand _removeTagFromDocumentCommand;
        private ICommand _openFolderCommand;
        private ICommand _nextPageCommand;
        private ICommand _previousPageCommand;
        private int currentPage;
        private bool _nextPageAvailable;
        private bool _previousPageAvailable;
        private ICommand _extractTextCommand;

        public DetailViewModel()
        {
            _canExecute = true;
        }

        public AbDocumentItem DocumentItem
        {
            get { return _documentItem; }
            set
            {
                // A different item resets the page to 1 and the paging flags; setting the same
                // item again changes nothing. The item must be non-null, as its UnderlyingObject
                // is read at once.
                if (!Equals(_documentItem, value))
                {
                    _documentItem = value;
                    _page = 1;
                    PreviewImage = _documentItem.UnderlyingObject.PagePreview;

                    InvokePropertyChanged("DocumentItem");
                    _documentItem.UnderlyingObject.RefreshImages();
                    // The document's Type is converted to int and mapped onto the DocumentType
                    // enum by value to tell PDFs from other files.
                    var documentType = (Models.Enums.DocumentType) ((int) _documentItem.UnderlyingObject.Type);
                    if (documentType == Models.Enums.DocumentType.Pdf)
                    {
                        // Only a PDF with at least one page turns on forward paging; a PDF
                        // reporting zero pages leaves both flags as they were for the last
                        // document.
                        if (_documentItem.UnderlyingObject.Pages > 0)
                        {
                            NextPageAvailable = true;
                            PreviousPageAvailable = false;
                        }
                    }
                    else
                    {
                        NextPageAvailable = false;
                        PreviousPageAvailable = false;
                    }
                }
            }
        }

        public bool NextPageAvailable
        {
            get { return _nextPageAvailable; }
            // Raises PropertyChanged on every set, even when the value doesn't change.
            set
            {
                _nextPageAvailable = value;
                InvokePropertyChanged("NextPageAvailable");
            }
        }
        public bool PreviousPageAvailable
        {
            get { return _previousPageAvailable; }
            set
            {
                _previousPageAvailable = value;
                InvokePropertyChanged("PreviousPageAvailable");
            }
        }

        public string NewKeywordText
        {
            get { return _newKeywordText; }
            set
            {
                if (_newKeywordText != value)
                {
                    _newKeywordText = value;
                    InvokePropertyChanged("NewKeywordText");
                }
            }
        }

        public string DocumentType
        {
            get
            {
                // Returns the Type as invariant-culture text, so the format doesn't follow the
                // user's locale; empty when no document is set.
                if(_documentItem == null)
                {
                    return string.Empty;
                }
                return _documentItem.UnderlyingObject.Type.ToString(CultureInfo.InvariantCulture);
            }
        }

        public ICommand BackCommand
        {
            get
            {
                if (_backCommand == null)
                {
                    // Goes back to the main content and sidebar; the predicate just returns
                    // _canExecute.
                    _backCommand = new RelayCommand(obj =>
                    {
                        GoToMainView();
                    }, o => _canExecute);
                }
                return _backCommand;
            }
        }

        public ICommand AddKeywordCommand
        {
            get
            {
                if (_addKeywordCommand == null)
                    _addKeywordCommand = new CommandHandler(AddKeyword, _canExecute);
                return _addKeywordCommand;
            }
        }

        public BitmapImage PreviewImage
        {
            get { return _preview; }
            set
            {
                if (_preview != value)
                {
                    _preview = value;
                    InvokePropertyChanged("PreviewImage");
                }
            }
        }

        public ICommand RemoveTagFromDocumentCommand
        {
            get
            {
                return _removeTagFromDocumentCommand ?? (
                    _removeTagFromDocumentCommand = new DelegateCommand(
                    obj =>
                    {
                        // The command parameter must be the AbTagControl clicked; any other
                        // parameter does nothing.
                        var control = obj as AbTagControl;

                        if (control != null)
                        {
                            // The document is looked up by Guid in the filtered library, so a
                            // document not in the current filter result is left unchanged.
                            var doc = EverdocEnvironment.Instance.FilteredLibrary.FirstOrDefault(x => x.Guid == _documentItem.UnderlyingObject.Guid);
                            if (doc != null)
                            {
                                var tag = EverdocEnvironment.Instance.Tags.FirstOrDefault(x => x.Name == control.TagName);
                                // The database row goes first; the in-memory tag list changes only
                                // when Remove reports success. If that list holds no tag of this
                                // name, FindIndex gives -1 and RemoveAt throws.
                                if (tag != null)
                                    if (DbDocumentTagsOperations.Remove(DocumentItem.UnderlyingObject, tag))
                                    {
                                        doc.Tags.RemoveAt(doc.Tags.FindIndex(x => x.Name == tag.Name));
                                        InvokePropertyChanged("DocumentItem");
                                        InvokePropertyChanged("NewKeywordText");

                                        EverdocEnvironment.Instance.RefreshTags();
                                    }
                            }
                        }
                    }));
            }
        }

        public ICommand ExportCommand
        {
            get
            {
                return _exportCommand ?? (
                    _exportCommand = new CommandHandler(
                    () =>
                    {
                        // Starts the file by its path, which opens it in the application the
                        // system links to its extension.
                        Process.Start(_documentItem.UnderlyingObject.FullFilePath);
                    }, _canExecute));
            }
        }

        public ICommand OpenFolderCommand
        {
            get { return _openFolderCommand ?? (_openFolderCommand = new CommandHandler(()=>
            {
                // "/select," makes Explorer open the folder with this file highlighted; the quotes
                // keep a path with spaces as one argument.
                Process.Start("explorer.exe", "/select, \"" + _documentItem.UnderlyingObject.FullFilePath + "\"");
            },_canExecute));}
        }

        public ICommand PrintCommand
        {
            get
            {
                return _printCommand ?? (
                    _printCommand = new CommandHandler(
                    () =>
                    {
                        // Hands the file path, with the name "EverDoc", to the SDK Processor built
                        // around an EverDocProcessor; the inner braces are only a block.
                        var p = new PrinterPlusPlusSDK.Processor(new EverDocProcessor());
                        {
                            p.Process("EverDoc", _documentItem.UnderlyingObject.FullFilePath);
                        }
                    }, _canExecute));
            }
        }

        public ICommand DeleteFromArchiveCommand
        {
            get
            {
                return _deleteFromArchiveCommand ?? (_deleteFromArchiveCommand = new CommandHandler(
                                                         () =>
                                                         IMessageBox.Show(
                                                             C.L.EverDoc_MainContent_DeleteFromArchiveQuestion, IMessageBoxImage.Question, System.Windows.MessageBoxButton.YesNo,
                                                         result =>
                                                         {
                                                             switch (result)
                                                             {
                                                                 case System.Windows.MessageBoxResult.Yes:
                                                                     {
                                                                         EverdocEnvironment.Instance.
                                                                             RemoveDocument(_documentItem.UnderlyingObject);
                                                                         GoToMainView();
                                                                     }
                                                                     break;
                                                                 default:
                                                                     break;
                                                             }
                                                         }), _canExecute));
            }
        }

        public ICommand ExtractTextCommand
        {
            get
            {
                return _extractTextCommand ?? (_extractTextCommand = new CommandHandler(() =>
                {
                    // OCR runs on PreviewImage, so only the page shown at the moment is read.
                    string text = ImageHelper.GetTextFromImage(PreviewImage);
                    string filename = Path.GetTempFileName();
                    // The temp file gets the disclaimer and two line breaks first, then the
                    // recognized text is appended below it.
                    File.WriteAllText(filename, C.L.OCRDisclamer + System.Environment.NewLine + System.Environment.NewLine);
                    File.AppendAllText(filename, text);
                    var notepad = Process.Start("notepad", filename);
                    // Process.Start can return null when no new process is started, and then no
                    // cleanup is hooked.
                    if (notepad != null)
                    {
                        notepad.Exited += (sender, args) => File.Delete(filename);
                        // Exited fires only with EnableRaisingEvents set; the handler deletes the
                        // temp file once Notepad closes.
                        notepad.EnableRaisingEvents = true;
                    }
                }, _canExecute));
            }
        }


        public ICommand NextPageCommand
        {
            get { return _nextPageCommand ?? (_nextPageCommand = new CommandHandler(() =>
            {
                // _page is raised before the test: on page 2 of 3 it becomes 3, page 3 is rendered
                // and NextPageAvailable becomes 3 < 3, false. On the last page it rises to Pages +
                // 1 and the else branch runs, so a later previous step lands on the last page
                // again.
                if ((_page = _page + 1) <= DocumentItem.UnderlyingObject.Pages)
                {
                    // Renders the requested page for this document's Guid; the preview changes
                    // only if rendering reports success.
                    bool imagesGenerated = PdfUtilities.GenerateImages(DocumentItem.UnderlyingObject.FullFilePath, DocumentItem.UnderlyingObject.Guid, _page);
                    if (imagesGenerated)
                    {
                        EverdocEnvironment.Instance.RefreshSources();
                        DocumentItem.UnderlyingObject.RefreshImages();
                        PreviewImage = DocumentItem.UnderlyingObject.PagePreview;

                        // The PreviewImage setter raises only when the reference changes, so this
                        // extra event makes bindings reload even if the same image object comes
                        // back.
                        InvokePropertyChanged("PreviewImage");
                    }

                    // A later page can go back, and the last page can't go further.
                    PreviousPageAvailable = true;
                    NextPageAvailable = _page < DocumentItem.UnderlyingObject.Pages;
                }
                else
                {
                    NextPageAvailable = false;
                    InvokePropertyChanged("NextPageAvailable");
                }
            },_canExecute)); }
        }
        public ICommand PreviousPageCommand
        {
            get { return _previousPageCommand ?? (_previousPageCommand = new CommandHandler(() =>
            {
                // _page is lowered before the test: from 2 it becomes 1, page 1 is rendered and
                // PreviousPageAvailable becomes false. On page 1 it drops to 0 and the else branch
                // runs, so a later next step goes to page 1.
                if ((_page = _page - 1) > 0)
                {
                    bool imagesGenerated = PdfUtilities.GenerateImages(DocumentItem.UnderlyingObject.FullFilePath, DocumentItem.UnderlyingObject.Guid, _page);
                    if (imagesGenerated)
                    {
                        EverdocEnvironment.Instance.RefreshSources();
                        DocumentItem.UnderlyingObject.RefreshImages();
                        PreviewImage = DocumentItem.UnderlyingObject.PagePreview;

                        InvokePropertyChanged("PreviewImage");
                    }

                    // An earlier page can go forward, and the first page can't go further back.
                    NextPageAvailable = true;
                    // Going back from page 2 to 1 gives 1 > 1, false, turning backward paging off.
                    PreviousPageAvailable = _page > 1;
                }
                else
                {
                    PreviousPageAvailable = false;
                    InvokePropertyChanged("PreviousPageAvailable");
                }
            }, _canExecute)); }
        }

        public void AddKeyword(string keyword)
        {
            // Written to the field, so no change event is raised here; the parameterless overload
            // clears the text through the property afterwards, which does raise it.
            _newKeywordText = keyword;
            AddKeyword();
        }

        public void AddKeyword()
        {
            // IsNullOrWhiteSpace already rejects null and empty text, so blank input changes
            // nothing.
            if (!string.IsNullOrEmpty(NewKeywordText) && !string.IsNullOrWhiteSpace(NewKeywordText))
            {
                // An existing tag of this name is reused; otherwise a tag with a new Guid and a
                // random opaque colour, each channel 0–255, is created and registered with the
                // environment.
                var tag = DbTagOperations.FindByName(NewKeywordText);

                if (tag == null)
                {
                    var random = new Random();
                    tag = new Tag(NewKeywordText, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)))
                        {Guid = Guid.NewGuid().ToString()};
                    EverdocEnvironment.Instance.AddTag(tag);
                }

                // Tags are compared by name, so a keyword the document already has isn't inserted
                // twice; the text is still cleared and the tag list refreshed in that case.
                if (DocumentItem.Tags != null && DocumentItem.Tags.Count(x => x.Name == tag.Name) == 0)
                {
                    // The database row is written before the in-memory list changes, so both stay
                    // in step.
                    DbDocumentTagsOperations.Insert(DocumentItem.UnderlyingObject, tag);
                    DocumentItem.Tags.Add(tag);
                }

                NewKeywordText = string.Empty;

                InvokePropertyChanged("DocumentItem");
                InvokePropertyChanged("NewKeywordText");
                EverdocEnvironment.Instance.RefreshTags();
            }
        }

        private void GoToMainView()
        {
            // Both panes are switched, so the main content and its matching sidebar are shown
            // together.
            GlobalFormSwitcher.Instance.SwitchTo<daMainContent>(null, null, FormSwitcher.MoveingTypes.SwitchPoint);
            GlobalFormSwitcher.Instance.SwitchTo<daMainSidebar>(null, null, FormSwitcher.MoveingTypes.SwitchPoint);
        }

        public void Refresh()
        {
            // Lets callers re-raise the bindings and reload the tag list after tags change outside
            // this view model.
            InvokePropertyChanged("DocumentItem");
            InvokePropertyChanged("NewKeywordText");

            EverdocEnvironment.Instance.RefreshTags();
        }
    }
}
