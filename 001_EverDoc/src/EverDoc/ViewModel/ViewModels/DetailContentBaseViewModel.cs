/*
 * Backs a WPF document detail screen. It holds the open document, keeps the list of tags that can
 * still be added to it, and exposes commands for tagging, renaming, changing the creation date,
 * deleting, printing and going back. A document arrives through the DocumentViewModel setter or a
 * ShowDocument message. SetDocument detaches the old document's listeners and drops a document of
 * the wrong viewer type, then InitTagCollections builds AvailableTagItems and listens to both the
 * document's tags and the global tag list in EverDocViewModel. Renaming checks file locks and
 * renames on a worker task, then finishes on the captured synchronization context, reporting
 * progress through message hub messages.
 */
namespace EverDoc.ViewModel.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using AbCommons.Commands;
    using AbLanguage.Interface;
    using AbLog.Commons.Interfaces;
    using Easy.MessageHub;
    using EverDoc;
    using EverDoc.Helpers;
    using EverDoc.Model.Enums;
    using EverDoc.Model.Messages;
    using EverDoc.View.Controls.InternalMessageBox;

    /// <summary>
    /// Контент детализации документа
    /// </summary>
    public abstract class DetailContentBaseViewModel : EverDocBaseViewModel
    {
        /// <summary>
        /// Provides functionality for internalization
        /// </summary>
        protected readonly ILanguage _language;

        /// <summary>
        /// view model, который содержит список из всех тегов и источников данных
        /// </summary>
        protected readonly EverDocViewModel _everDocViewModel;

        /// <summary>
        /// показывает список для выбора тегов, которые не закреплены за текущим документом
        /// </summary>
        private ObservableCollection<TagViewModel> _availableTagItems;

        /// <summary>
        /// Each command is bound in the constructor to a private or virtual handler below; only
        /// PrintCommand has a can-execute check.
        /// </summary>
        public ICommand AddTagCommand { get; }

        public ICommand BackCommand { get; }

        public ICommand CancelRenameCommand { get; }

        public ICommand RemoveTagFromDocumentCommand { get; }

        public ICommand DeleteFromArchiveCommand { get; }

        public ICommand PrepareRenameCommand { get; }

        public ICommand UpdateCreationDateCommand { get; }

        public ICommand DatePickerDialogCommand { get; }

        public ICommand RenameCommand { get; }

        public ICommand PrintCommand { get; }

        /// <summary>
        /// показывает список для выбора тегов, которые не закреплены за текущим документом
        /// </summary>
        public ObservableCollection<TagViewModel> AvailableTagItems
        {
            get
            {
                // Holds the global tags minus the current document's tags. The instance is
                // replaced when a document is set and edited in place by the two
                // collection-changed handlers after that.
                return this._availableTagItems;
            }

            private set
            {
                this.SetProperty(ref _availableTagItems, value);
            }
        }

        /// <summary>
        /// описывает свойства грида, по которому можно передвигать окно просмотра документа и списка тегов
        /// </summary>
        public GridSplitterViewModel GridSplitterViewModel { get; }

        /// <summary>
        /// Gets and sets the selected document
        /// </summary>
        private DocumentViewModel _documentViewModel;

        /// <summary>
        /// Writes go through SetDocument, so even a plain assignment detaches the old listeners,
        /// checks the viewer type and rebuilds the tag lists.
        /// </summary>
        public DocumentViewModel DocumentViewModel
        {
            get => _documentViewModel;
            set => this.SetDocument(value);
        }

        /// <summary>
        /// Each subclass names the viewer it serves. SetDocument passes this to
        /// DocumentViewerTypeHelper.IsForViewerType, and a document that does not match is treated
        /// as null.
        /// </summary>
        protected abstract DocumentViewerType ViewerType { get; }

        /// <summary>
        /// true - значит показать progressBar, иначе спрятать
        /// </summary>
        private bool _showProgressBar = true;

        /// <summary>
        /// Starts as true, so the bar shows until something sets it to false. SetProgressText turns
        /// it on, and FinalizeRenaming or the file-in-use panel callback turns it off.
        /// </summary>
        public bool ShowProgressBar
        {
            get => this._showProgressBar;
            set => this.SetProperty(ref _showProgressBar, value);
        }

        private bool _showDatePickerDialog;

        /// <summary>
        /// Opened by UpdateCreationDate and closed by DatePickerDialog whatever the dialog returns.
        /// </summary>
        public bool ShowDatePickerDialog
        {
            get => this._showDatePickerDialog;
            set => this.SetProperty(ref _showDatePickerDialog, value);
        }

        /// <summary>
        /// хранит значение выбранного тега
        /// </summary>
        private string _selectedNewTagItem;

        public string SelectedNewTagItem
        {
            get => this._selectedNewTagItem;
            // The setter adds the chosen tag at once. For example, picking "Invoices" when the
            // document has no tag with that exact (case-sensitive) name runs AddTagCommand and
            // resets the field to null without raising a change notification. If the document
            // already has the tag, the value stays stored and nothing is added.
            set
            {
                _selectedNewTagItem = value;

                if (_selectedNewTagItem != null
                    && !DocumentViewModel.TagViewModels.Any(tvm => tvm.Name.Equals(_selectedNewTagItem)))
                {
                    this.AddTagCommand.Execute(_selectedNewTagItem);
                    _selectedNewTagItem = null;
                }
            }
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="DetailContentBaseViewModel"/> класс.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="messageHub"></param>
        /// <param name="language"></param>
        /// <param name="everDocViewModel"></param>
        /// <param name="gridSplitterViewModel"></param>
        protected DetailContentBaseViewModel(IAbLog log, IMessageHub messageHub, ILanguage language, EverDocViewModel everDocViewModel, GridSplitterViewModel gridSplitterViewModel) : base(log, messageHub)
        {
            _language = language;
            _everDocViewModel = everDocViewModel;
            this.GridSplitterViewModel = gridSplitterViewModel;
            this.AddTagCommand = new RelayCommand(AddTag);
            this.BackCommand = new RelayCommand(Back);
            this.RemoveTagFromDocumentCommand = new RelayCommand(RemoveTagFromDocument);
            this.DeleteFromArchiveCommand = new RelayCommand(DeleteFromArchive);
            this.PrepareRenameCommand = new RelayCommand(PrepareRename);
            this.RenameCommand = new RelayCommand(Rename);
            this.CancelRenameCommand = new RelayCommand(CancelRename);
            this.UpdateCreationDateCommand = new RelayCommand(UpdateCreationDate);
            this.DatePickerDialogCommand = new RelayCommand(DatePickerDialog);
            // The can-execute check ignores its argument and only asks PrinterHelper whether
            // printers are installed, so Print is disabled on a machine with none.
            this.PrintCommand = new RelayCommand(Print, obj => CanPrint(obj, _log));
        }

        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
            // Lets other views remove a tag from this document by message, sending it through the
            // same handler as the command.
            this._messageHub.Subscribe<RemoveTagFromDocument>(msg => this.RemoveTagFromDocument(msg.TagViewModel));
            // The document that the main window opens (a missing file is not opened); a view
            // model for another viewer type lets its document go.
            this._messageHub.Subscribe<ShowDocument>(msg =>
            {
                if (msg.DocumentViewModel != null && ZetaLongPaths.ZlpIOHelper.FileExists(msg.DocumentViewModel.FullFilePath))
                {
                    this.DocumentViewModel = msg.DocumentViewModel;
                }
            });
        }

        /// <summary>
        /// <para>Инициализация коллекций с тегами:</para>
        /// 1. availableTagItems - используется для отображения списка с тегами, которые можно добавить к текущему документу.
        /// <para>Данная коллекция - разность между всеми тегами и тегами, которые закреплены за текущим документом.</para>
        /// 
        /// 2. tagItems - используется для отображения прикрепленных к документу тегов
        /// </summary>
        private void InitTagCollections()
        {
            // Except relies on TagViewModel equality and also drops duplicates. For example,
            // global tags {A, B, C} with document tags {B} give {A, C}. A new collection instance
            // is assigned, so bindings get a property change rather than a reset.
            this.AvailableTagItems = new ObservableCollection<TagViewModel>(this._everDocViewModel.TagViewModels.Except(this.DocumentViewModel.TagViewModels));
            // Must run after DocumentViewModel is set, since ListenForDocumentTagsChanges has no
            // null guard. SetDocument calls this method only for a non-null document.
            ListenForDocumentTagsChanges();

            // Both listeners are attached each time a new document is set and detached when it is
            // left. Meanwhile, AvailableTagItems follows changes to the global list and to the
            // document's list.
            this._everDocViewModel.TagViewModels.CollectionChanged += OnGlobalTagsCollectionChanged;
        }

        /// <summary>
        /// Установка открываемого документа.
        /// </summary>
        /// <param name="documentViewModel"></param>
        protected virtual void SetDocument(DocumentViewModel documentViewModel)
        {
            // Leaving a document, or switching to a different one, first detaches the tag listeners
            // and clears its password. Setting the same instance again skips this.
            if (_documentViewModel != null && documentViewModel != _documentViewModel)
            {
                // Must happen before SetProperty replaces the backing field, because
                // UnlistenForDocumentTagsChanges reads DocumentViewModel. Run later, it would
                // detach from the new document and leave the old one's handler attached.
                this.UnlistenForDocumentTagsChanges();
                this._everDocViewModel.TagViewModels.CollectionChanged -= OnGlobalTagsCollectionChanged;

                // null password when opening another document (only for documents opened internally - i.e. withoutShowPasswordDialog = false)
                _documentViewModel.Password = null;
            }

            // A document that this screen's viewer cannot show replaces the current one with null,
            // so the screen is left empty and not stale.
            if (documentViewModel != null && !DocumentViewerTypeHelper.IsForViewerType(documentViewModel.Type, this.ViewerType))
            {
                documentViewModel = null;
            }

            // Tag collections are rebuilt only when SetProperty reports a change to a non-null
            // document. Setting the same instance again does not add duplicate handlers.
            if (this.SetProperty(ref _documentViewModel, documentViewModel, nameof(DocumentViewModel)))
            {
                if (documentViewModel != null)
                {
                    this.InitTagCollections();
                }
            }
        }

        protected void ListenForDocumentTagsChanges()
        {
            // Adds a handler without checking whether one is already attached. Calls must be
            // paired with UnlistenForDocumentTagsChanges on the same document.
            this.DocumentViewModel.TagViewModels.CollectionChanged += OnDocumentTagsCollectionChanged;
        }

        protected void UnlistenForDocumentTagsChanges()
        {
            // Returns quietly when no document is open, as when SetDocument runs for the first
            // time.
            if (this.DocumentViewModel == null)
            {
                return;
            }
            this.DocumentViewModel.TagViewModels.CollectionChanged -= OnDocumentTagsCollectionChanged;
        }

        private void OnDocumentTagsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add and Remove are queued on the UI dispatcher and run later. Reset rebuilds the
            // list right away on the calling thread. Replace and Move leave the list unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        // исключаем элемент из списка тегов, которые можно добавить к текущему документу
                        Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                        {
                            foreach (TagViewModel tvm in e.NewItems)
                            {
                                // A tag added to the document leaves the choosable list. Remove
                                // has no effect if the tag was not listed.
                                this.AvailableTagItems.Remove(tvm);
                            }
                        }));
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        // возвращаем тег удаленный из текущего документа в список доступных тегов
                        Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                        {
                            foreach (TagViewModel tvm in e.OldItems)
                            {
                                // A tag removed from the document becomes choosable again. Add
                                // does not check for an existing copy.
                                this.AvailableTagItems.Add(tvm);
                            }
                        }));
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    this.AvailableTagItems.Clear();
                    // Recomputes the difference from scratch, the same way InitTagCollections
                    // does, instead of trying to work out what the reset changed.
                    foreach (var item in _everDocViewModel.TagViewModels.Except(this.DocumentViewModel?.TagViewModels))
                    {
                        this.AvailableTagItems.Add(item);
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    throw new NotSupportedException(string.Format("{0} is not a supported {1} value", e.Action, nameof(NotifyCollectionChangedAction)));
            }
        }

        protected virtual void Back(object obj)
        {
            // The optional TextBox is the rename box; clearing and collapsing it means a
            // half-typed name does not show on the next document.
            _log?.Info("<BackCommand>");

            if (obj is TextBox textBox)
            {
                textBox.Text = "";
                textBox.Visibility = Visibility.Collapsed;
            }

            // Setting null goes through SetDocument, which detaches the tag listeners and clears
            // the password of the document being left.
            this.DocumentViewModel = null;
            this._messageHub.Publish(new SwitchView("MainView", ViewContainer.MainWindow));
        }

        private void PrepareRename(object obj)
        {
            _log?.Info("<PrepareRenameCommand>");

            if (obj is TextBox textBox)
            {
                // Fills the box with the current name and selects all of it, so typing replaces
                // the whole name.
                textBox.Text = this.DocumentViewModel.Name;
                textBox.Visibility = Visibility.Visible;
                textBox.Focus();
                textBox.SelectAll();
            }
        }

        private void OnGlobalTagsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Mirrors OnDocumentTagsCollectionChanged for the global list. A new global tag
            // becomes choosable, and a deleted global tag is taken off the list.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        // добавляем доступный тег в список тегов, которые можно добавить к текущему документу
                        Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                        {
                            foreach (TagViewModel tvm in e.NewItems)
                            {
                                this.AvailableTagItems.Add(tvm);
                            }
                        }));
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        // удаляем тег из списка тегов, которые можно добавить к текущему документу
                        Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                        {
                            foreach (TagViewModel tvm in e.OldItems)
                            {
                                this.AvailableTagItems.Remove(tvm);
                            }
                        }));
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    this.AvailableTagItems.Clear();
                    foreach (var item in _everDocViewModel.TagViewModels.Except(this.DocumentViewModel?.TagViewModels))
                    {
                        this.AvailableTagItems.Add(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    throw new NotSupportedException(string.Format("{0} is not a supported {1} value", e.Action, nameof(NotifyCollectionChangedAction)));
            }
        }

        private void CancelRename(object obj)
        {
            _log?.Info("<CancelRenameCommand>");

            if (obj is TextBox textBox)
            {
                // HideTextBox puts the current name back, so an edit that was cancelled is not
                // kept.
                HideTextBox(textBox);
            }
        }

        /// <summary>
        /// переименование документа
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void Rename(object obj)
        {
            _log?.Info("<RenameCommand>");

            var textBox = obj as TextBox;
            if (textBox != null)
            {
                string progressId = null;
                var newName = textBox.Text;
                // A rename runs only for non-blank text that differs ordinally. For example,
                // "Report" to "report" goes ahead, but "Report" to "Report" or to spaces just
                // hides the box.
                if (!string.IsNullOrWhiteSpace(newName) && !newName.Equals(this.DocumentViewModel.Name, StringComparison.Ordinal))
                {
                    // WhoIsLocking runs on a worker task. Its list of processes decides whether
                    // the rename can go on.
                    Task<List<Process>>.Factory.StartNew(() => DocumentHelper.WhoIsLocking(DocumentViewModel.FullFilePath)).ContinueWith(task =>
                    {
                        // If any process holds the file, the FileInUsePanel lists those processes
                        // and the rename is skipped. Its OK callback hides the progress bar.
                        if (task.Result.Count > 0)
                        {
                            // This runs on a worker thread, so the panel is shown through the
                            // dispatcher.
                            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                            {
                                EverDocIMessageBox.Show(new FileInUsePanel(new ObservableCollection<Process>(task.Result)), MessageBoxButton.OK, r =>
                                {
                                    this.ShowProgressBar = false;
                                });
                            }));
                            return;
                        }

                        // SetProgressText writes the new GUID into the captured progressId, which
                        // the second continuation later passes to FinalizeRenaming.
                        this.SetProgressText(ref progressId, string.Format(_language.GetTranslation("EverDoc.RenamingDocument"), newName));

                        // This continuation runs off the UI thread, so the box is disabled through
                        // the dispatcher while DocumentViewModel.Rename runs right here.
                        DisableTextBox(textBox);

                        DocumentViewModel.Rename(newName);
                    }).ContinueWith(a =>
                    {
                        // Runs after the first continuation ends, including when it returned early
                        // for a locked file, in which case progressId is still null. It is
                        // scheduled on the context captured when Rename ran, so it can touch the
                        // TextBox directly. The data source id is read from DocumentViewModel at
                        // that point.
                        this.FinalizeRenaming(progressId, textBox, this.DocumentViewModel.DataSourceId);
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    //Отмена переименования - возврат
                    HideTextBox(textBox);
                }
            }
        }

        public void SetProgressText(ref string progressId, string text)
        {
            // Each call makes a fresh id. The caller keeps it through the ref parameter so the
            // same entry can be removed later with RemoveProgressText.
            progressId = Guid.NewGuid().ToString();
            _messageHub.Publish(new UpdateProgressText(progressId, text, ProgressBarPriority.FileScan));
            this.ShowProgressBar = true;
        }

        public void FinalizeRenaming(string progressId, TextBox textBox = null, string dataSourceId = null)
        {
            // Re-enables the box that DisableTextBox turned off and hides it.
            if (textBox != null)
            {
                textBox.IsEnabled = true;
                textBox.Visibility = Visibility.Collapsed;
            }

            if (!string.IsNullOrWhiteSpace(dataSourceId))
            {
                // Finds the data source whose Guid matches the id and tells it its files changed.
                // Nothing happens if there is no match or the id is blank.
                _everDocViewModel.DataSourceViewModels.FirstOrDefault(dvm => dataSourceId.Equals(dvm.Guid))?.NotifyFilesChanged();
            }

            _messageHub.Publish(new RemoveProgressText(progressId));
            this.ShowProgressBar = false;
        }

        /// <summary>
        /// добавление тега, если он есть в списке всех тегов, иначе создается новый тег
        /// </summary>
        /// <param name="obj"></param>
        private void AddTag(object obj)
        {
            _log?.Info($"<AddTagCommand> [{obj}]");

            string tagName = obj as string;

            if (!string.IsNullOrWhiteSpace(tagName))
            {
                // Looks only among choosable tags, with a case-sensitive exact name match. A name
                // found there reuses the existing tag. Any other name goes to AddNewTag, including
                // one that is already on the document.
                TagViewModel tag = AvailableTagItems.FirstOrDefault(tvm => tvm.Name.Equals(tagName));

                if (tag != null)
                {
                    DocumentViewModel.AddTag(tag);
                }
                else
                {
                    DocumentViewModel.AddNewTag(tagName);
                }
            }
        }

        private void RemoveTagFromDocument(object obj)
        {
            // Does nothing without an open document or when the argument is not a TagViewModel. A
            // RemoveTagFromDocument message can arrive at any time.
            if (DocumentViewModel != null)
            {
                var tag = obj as TagViewModel;
                if (tag != null)
                {
                    _log?.Info($"<RemoveTagFromDocumentCommand> [{tag.Name}]");

                    DocumentViewModel.RemoveTagFromDocument(tag);
                }
            }
        }

        protected virtual void DeleteFromArchive(object obj)
        {
            _log?.Info("<DeleteFromArchiveCommand>");

            // Passes the command parameter and a fixed true straight to the document. Subclasses
            // can override this to add their own steps.
            this.DocumentViewModel.DeleteFromArchive(obj, true);
        }

        protected void UpdateCreationDate(object obj)
        {
            _log?.Info("<UpdateCreationDateCommand>");

            // Only opens the dialog. The date is applied in DatePickerDialog when the dialog
            // returns.
            this.ShowDatePickerDialog = true;
        }

        private void DatePickerDialog(object obj)
        {
            _log?.Info("<DatePickerDialogCommand>");

            // Any argument that is not a DateTime, such as a cancel, just closes the dialog. A
            // date equal to CreatedAt is not written again.
            if (obj is DateTime date)
            {
                if (this.DocumentViewModel.CreatedAt != date)
                {
                    this.DocumentViewModel.UpdateCreationDate(date);
                }
            }

            this.ShowDatePickerDialog = false;
        }

        public static void ShowFileInUseDialog(IAbLog log, List<Process> processes, TextBox textBox = null)
        {
            // The static helper is safe to call from a worker thread because it marshals the
            // dialog and the box collapse onto the UI dispatcher.
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                FileInUseDialogViewModel vm = new FileInUseDialogViewModel(log);
                vm.Show(processes);

                if (textBox != null)
                {
                    textBox.Visibility = Visibility.Collapsed;
                }
            }));
        }

        public static void DisableTextBox(TextBox textBox)
        {
            // Queued on the dispatcher, so the box is disabled a little after the call returns,
            // not right away.
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                textBox.IsEnabled = false;
            }));
        }

        public void HideTextBox(TextBox textBox)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                // Reads DocumentViewModel.Name when the queued action runs, not when HideTextBox
                // is called.
                textBox.Text = this.DocumentViewModel.Name;
                textBox.IsEnabled = true;
                textBox.Visibility = Visibility.Collapsed;
            }));
        }

        protected static bool CanPrint(object obj, IAbLog log)
        {
            return PrinterHelper.CheckInstalledPrinters(log);
        }

        protected virtual void Print(object obj)
        {
            // Passes printing to the document's own PrintCommand. It does nothing when no document
            // is open.
            this.DocumentViewModel?.PrintCommand.Execute(obj);
        }
    }
}
