/*
 * Backs one data source's entry in the folder list. It watches the data source view model's Files,
 * FilteredFiles and Enabled changes and keeps each filtered document's PropertyChanged hooked, so
 * the master check box, the toggle-button visibility and Hide stay in step with per-document
 * selection. Four bulk commands act on the selected filtered documents after a confirmation dialog
 * and run their work on a background task. They share _bulkOperationCounter, which disables all
 * four while any of them is running. Context-menu printing goes through SelectedDocument, whose
 * password-required event opens the inline password dialog that the OK and Cancel commands close.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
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
using EverDoc.View.Controls.AbControls;
using EverDoc.View.Controls.InternalMessageBox;
using EverDoc.View.Views;

namespace EverDoc.ViewModel.ViewModels
{
	public sealed class AbFolderListItemViewModel : EverDocBaseViewModel
	{
		private readonly EverDocEnvironmentService _everDocEnvironmentService;
		private readonly DataSourceService _dataSourceService;
		private readonly EverDocViewModel _everDocViewModel;
		private readonly MainContentViewModel _mainContentViewModel;
		private readonly ILanguage _language;

		private DocumentViewModel _selectedDocument;
		private bool _showToggleButton;
		private bool _checkAll;
		/// <summary>
		/// Set only while the CheckAll setter pushes its value into each document, so
		/// UpdateCheckAll, reached through each document's IsSelected notification, does not
		/// recompute _checkAll from a half-updated list.
		/// </summary>
		private bool _changingCheckAll;
		/// <summary>
		/// Number of bulk tasks still running. Its value is changed with Interlocked because the
		/// decrement happens in a task continuation rather than on the UI thread.
		/// </summary>
		private int _bulkOperationCounter;
		private Visibility _showPasswordDialog;

		/// <summary>
		/// FolderListItem behaviours
		/// </summary>
		public event EventHandler ToggleControlTriggered;

		/// <summary>
		/// ViewModel for the Data Source for this FolderListItem
		/// </summary>
		public DataSourceViewModel DataSourceViewModel { get; }

		/// <summary>
		/// Show helper content, when there are no files for this Data Source. Describes how to add files to this Data Source.
		/// </summary>
		public bool ShowHowToAddFiles { get; }

		public ICommand TriggerVisibilityCommand { get; private set; }

		public ICommand ScrollToDataSourceCommand { get; private set; }

		public ICommand ShowSettingsCommand { get; private set; }

		public ICommand ShowDetailsCommand { get; private set; }
		public ICommand ToggleDataGridCommand { get; private set; }
		public ICommand AddKeyWordsToMarkedDocumentsCommand { get; private set; }
		public ICommand DeleteMarkedDocumentsCommand { get; private set; }
		public ICommand ReimportMarkedDocumentsCommand { get; private set; }
		public ICommand RemoveAllKeywordsFromMarkedDocumentsCommand { get; private set; }
		public ICommand PrintCommand { get; private set; }
		public ICommand PasswordDialogCancelCommand { get; private set; }
		public ICommand PasswordDialogOkCommand { get; private set; }

		public Visibility ShowPasswordDialog
		{
			get => _showPasswordDialog;
			set => SetProperty(ref _showPasswordDialog, value);
		}

		public bool ShowToggleButton
		{
			get => _showToggleButton;
			set => SetProperty(ref _showToggleButton, value);
		}

		public bool CheckAll
		{
			get => _checkAll;
			set
			{
				_checkAll = value;
				// The guard suppresses the per-document UpdateCheckAll calls; both CheckAll and
				// AnyDocumentChecked are raised once after the loop instead.
				_changingCheckAll = true;
				foreach (var dvm in DataSourceViewModel.FilteredFiles)
				{
					dvm.IsSelected = _checkAll;
				}
				_changingCheckAll = false;
				InvokePropertyChanged(nameof(CheckAll));
				InvokePropertyChanged(nameof(AnyDocumentChecked));
			}
		}

		public bool AnyDocumentChecked
		{
			// Computed on every read and never stored, so bindings only refresh when CheckAll or
			// UpdateCheckAll raises its change notification.
			get => DataSourceViewModel.FilteredFiles.Any(dvm => dvm.IsSelected);
		}

		/// <summary>
		/// Hide this FolderListItem if:<br/>
		/// - this Data Source is turned off<br/>
		/// - there is any active filter<br/>
		/// - there are 0 documents that match the filter
		/// </summary>
		public bool Hide
		{
			get
			{
				if (DataSourceViewModel.Enabled == 0) return true;
				// With no filter active, an enabled source with zero documents still shows.
				// Example: 0 filters and 0 filtered files gives false, while 1 filter and 0
				// filtered files gives true.
				if (_mainContentViewModel.AllFilters.Count > 0 && DataSourceViewModel.FilteredFiles.Count == 0) return true;
				return false;
			}
		}

		public DocumentViewModel SelectedDocument
		{
			get => _selectedDocument;
			set
			{
				if (_selectedDocument != value)
				{
					// Unhooks the previous document so that only the current selection can open
					// the password dialog. The equality check above prevents hooking the same
					// document twice.
					if (_selectedDocument != null)
					{
						_selectedDocument.ContextMenuPrintPasswordRequired -= OnContextMenuPrintPasswordRequired;
					}
					_selectedDocument = value;
					InvokePropertyChanged(nameof(SelectedDocument));
					if (_selectedDocument != null)
					{
						_selectedDocument.ContextMenuPrintPasswordRequired += OnContextMenuPrintPasswordRequired;
					}
				}
			}
		}

		/// <summary>
		/// Returns the height of this FolderListItem when its DataGrid is not showing
		/// </summary>
		public double CollapsedFolderListItemHeight
		{
			get
			{
				// Counts Files (all documents), whereas ShowToggleButton counts FilteredFiles.
				// Example: 0 files gives the empty height, 3 files the three-or-less height, and 4
				// files the default height.
				if (DataSourceViewModel.Files.Count == 0) return AbFolderListItem.CollapsedEmptyFolderListItemDefaultHeight;
				if (DataSourceViewModel.Files.Count < MinimumDocumentCountForToggleButton) return AbFolderListItem.CollapsedFolderListItemWith3ItemsOrLessDefaultHeight;
				return AbFolderListItem.CollapsedFolderListItemDefaultHeight;
			}
		}

		/// <summary>
		/// The minimum count of documents, where the toggle button for showing or hiding the DataGrid shows
		/// </summary>
		public static readonly int MinimumDocumentCountForToggleButton = 4;

		/// <summary>
		/// Factory taking only the two per-item arguments; the constructor's other parameters are
		/// not part of the delegate.
		/// </summary>
		public delegate AbFolderListItemViewModel Factory(MainContentViewModel mainContentViewModel, DataSourceViewModel dataSourceViewModel);

		public AbFolderListItemViewModel(
			IAbLog log,
			IMessageHub messageHub,
			EverDocEnvironmentService everDocEnvironmentService,
			DataSourceService dataSourceService,
			EverDocViewModel everDocViewModel,
			MainContentViewModel mainContentViewModel,
			ILanguage language,
			DataSourceViewModel dataSourceViewModel) : base(log, messageHub)
		{
			_everDocEnvironmentService = everDocEnvironmentService;
			_dataSourceService = dataSourceService;
			_everDocViewModel = everDocViewModel;
			_mainContentViewModel = mainContentViewModel;
			_language = language;
			DataSourceViewModel = dataSourceViewModel;
			DataSourceViewModel.PropertyChanged += OnDataSourceViewModelPropertyChanged;
			DataSourceViewModel.Files.CollectionChanged += OnFilesCollectionsChanged;
			ShowPasswordDialog = Visibility.Collapsed;
			// Fixed at construction from IsEverDocLibrary and never updated afterwards.
			ShowHowToAddFiles = DataSourceViewModel.IsEverDocLibrary;
			ListenToDocumentSelectionEvent();
			UpdateToggleButtonVisibility();
			InitCommands();
		}

		/// <summary>
		/// Clears any earlier password before showing the dialog so it opens empty. Only the
		/// current SelectedDocument is hooked to this handler.
		/// </summary>
		private void OnContextMenuPrintPasswordRequired(object sender, EventArgs e)
		{
			SelectedDocument.Password = "";
			ShowPasswordDialog = Visibility.Visible;
		}

		private void InitCommands()
		{
			TriggerVisibilityCommand = new RelayCommand(TriggerVisibility);
			ScrollToDataSourceCommand = new RelayCommand(ScrollToDataSource);
			ShowSettingsCommand = new RelayCommand(ShowSettings);
			ShowDetailsCommand = new RelayCommand(ShowDetails);
			ToggleDataGridCommand = new RelayCommand(ToggleDataGrid);
			AddKeyWordsToMarkedDocumentsCommand = new RelayCommand(AddKeyWordsToMarkedDocuments, CanExecuteBulkOperation);
			DeleteMarkedDocumentsCommand = new RelayCommand(DeleteMarkedDocuments, CanExecuteBulkOperation);
			ReimportMarkedDocumentsCommand = new RelayCommand(ReimportMarkedDocuments, CanExecuteBulkOperation);
			RemoveAllKeywordsFromMarkedDocumentsCommand = new RelayCommand(RemoveAllKeywordsFromMarkedDocuments, CanExecuteBulkOperation);
			// Checks the installed printers each time the command's can-execute state is
			// evaluated.
			PrintCommand = new RelayCommand(Print, o => CanPrint(o, _log));
			PasswordDialogCancelCommand = new RelayCommand(PasswordDialogCancel);
			PasswordDialogOkCommand = new RelayCommand(PasswordDialogOk);

		}


		private void PasswordDialogOk(object obj)
		{
			// An empty password leaves the dialog open and does nothing. A non-empty one closes
			// the dialog and hands control back to the document.
			if (!String.IsNullOrEmpty(SelectedDocument.Password))
			{
				ShowPasswordDialog = Visibility.Collapsed;
				SelectedDocument.OnContextMenuPrintPasswordEntered();
			}
		}

		private void PasswordDialogCancel(object obj)
		{
			ShowPasswordDialog = Visibility.Collapsed;
			SelectedDocument.Password = "";
			SelectedDocument.OnContextMenuPrintPasswordCanceled();
		}

		private static bool CanPrint(object obj, IAbLog log)
		{
			return PrinterHelper.CheckInstalledPrinters(log);
		}

		private void Print(object obj)
		{
			_log?.Info("<PrintCommand>");
			// The flag is set before the document's own PrintCommand runs. When no document is
			// selected, nothing is printed.
			if (SelectedDocument != null) SelectedDocument.PrintFromContextMenu = true;
			SelectedDocument?.PrintCommand.Execute(obj);
		}

		private bool CanExecuteBulkOperation(object obj)
		{
			// Any running bulk task disables all four bulk commands at once, because they share
			// this check.
			return _bulkOperationCounter <= 0;
		}

		/// <summary>
		/// The document count of the collection changed, so update the data sources visibility and the check all state
		/// </summary>
		private void OnFilesCollectionsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateToggleButtonVisibility();
			UpdateCheckAll();
		}

		private void UpdateToggleButtonVisibility()
		{
			// Example: 4 filtered documents show the button, 3 hide it.
			ShowToggleButton = DataSourceViewModel.FilteredFiles.Count >= MinimumDocumentCountForToggleButton;
		}

		/// <summary>
		/// Is any document unchecked => uncheck the big checkbox. Is every document checked => check the big checkbox
		/// </summary>
		private void UpdateCheckAll()
		{
			if (_changingCheckAll) return;
			// All returns true on an empty sequence, so an empty filtered list leaves the master
			// box checked.
			_checkAll = DataSourceViewModel.FilteredFiles.All(dvm => dvm.IsSelected);
			InvokePropertyChanged(nameof(CheckAll));
			InvokePropertyChanged(nameof(AnyDocumentChecked));
		}

		private void AddKeyWordsToMarkedDocuments(object obj)
		{
			_log?.Info("<AddKeyWordsToMarkedDocumentsCommand>");
			// A deferred query, not a list, so it is evaluated again inside the dialog callback
			// and the task. It reflects the selection at those moments rather than at the moment
			// of the click.
			var selectedDocuments = DataSourceViewModel.FilteredFiles.Where(dvm => dvm.IsSelected);
			var vm = new AddKeyWordsPanelViewModel(_log, _messageHub, _everDocViewModel, _everDocEnvironmentService);
			EverDocIMessageBox.Show(new AddKeyWordsPanel(vm), MessageBoxButton.OKCancel, result =>
			{
				if (result == MessageBoxResult.OK && selectedDocuments.Any() && vm.AttachedTagItems.Count != 0)
				{
					// Counted before the task starts, so the bulk commands are off at once.
					// ContinueWith runs even when the task faults, so the decrement still happens
					// after an exception.
					Interlocked.Increment(ref _bulkOperationCounter);
					Task.Factory.StartNew(() =>
					{
						var id = Guid.NewGuid().ToString();
						_messageHub.Publish(new UpdateProgressText(id, _language.GetTranslation("EverDoc.MainWindow.AddingTags"), ProgressBarPriority.General));
						var documents = selectedDocuments.Select(dvm => dvm.Document);
						var tags = vm.AttachedTagItems.Select(tvm => tvm.Tag);
						// Count() enumerates the deferred query once more, on the background
						// thread.
						_log?.Info($"Adding {vm.AttachedTagItems.Count} tags to {selectedDocuments.Count()} selected documents (new method)...");
						_everDocEnvironmentService.AddTagsToDocuments(documents, tags);
						_messageHub.Publish(new RemoveProgressText(id));
					}).ContinueWith(a =>
					{
						// Raises a "Files" notification and then releases the counter so the bulk
						// commands become usable again.
						InvokePropertyChangedStatic("Files");
						Interlocked.Decrement(ref _bulkOperationCounter);
					});
				}
			});
		}

		private void DeleteMarkedDocuments(object obj)
		{
			_log?.Info("<DeleteMarkedDocumentsCommand>");
			// ToList freezes the selection before the dialog opens, so selection changes made
			// while it is open do not change what gets deleted.
			var documents = DataSourceViewModel.FilteredFiles.Where(dvm => dvm.IsSelected).ToList();
			EverDocIMessageBox.Show(_language.GetTranslation("EverDoc.Main.DeleteDocumentsDesc"), IMessageBoxImage.Warning, MessageBoxButton.YesNo, result =>
			{
				if (result == MessageBoxResult.Yes && documents.Any())
				{
					Interlocked.Increment(ref _bulkOperationCounter);
					Task.Factory.StartNew(() =>
					{
						foreach (var dvm in documents)
						{
							_everDocEnvironmentService.RemoveDocument(dvm.Document, true, true);
						}
					}).ContinueWith(a =>
					{
						// Runs whether or not a removal threw, so the counter is always released
						// once the task finishes.
						InvokePropertyChangedStatic("Files");
						Interlocked.Decrement(ref _bulkOperationCounter);
					});
				}
			});
		}

		private void ReimportMarkedDocuments(object obj)
		{
			_log?.Info("<ReimportMarkedDocumentsCommand>");
			// Snapshot of the selection, taken for the same reason as in DeleteMarkedDocuments.
			var documents = DataSourceViewModel.FilteredFiles.Where(dvm => dvm.IsSelected).ToList();
			EverDocIMessageBox.Show(_language.GetTranslation("EverDoc.Main.RescanDocumentsDesc"), IMessageBoxImage.Question, MessageBoxButton.YesNo, result =>
			{
				if (result == MessageBoxResult.Yes && documents.Count != 0)
				{
					Interlocked.Increment(ref _bulkOperationCounter);
					Task.Factory.StartNew(() =>
					{
						// Every document is flagged for rescan and saved before any rescan starts.
						// If a rescan throws, the remaining documents are not rescanned but stay
						// flagged in the database.
						foreach (var dvm in documents)
						{
							dvm.MarkForRescan = true;
							DbDocumentOperations.Update(dvm.Document);
						}
						foreach (var dvm in documents)
						{
							// Each document gets its own progress entry, removed after that
							// document's rescan.
							var id = Guid.NewGuid().ToString();
							_messageHub.Publish(new UpdateProgressText(id, string.Format(_language.GetTranslation("EverDoc.RescanningDocument"), dvm.Document.Name), ProgressBarPriority.FileScan));
							_dataSourceService.RescanDocument(dvm.Document);
							_messageHub.Publish(new RemoveProgressText(id));
						}
					}).ContinueWith(a =>
					{
						// The index is optimized once, after all rescans, not once per document.
						_everDocEnvironmentService.LibraryIndex.OptimizeIndexAndSave();
						Interlocked.Decrement(ref _bulkOperationCounter);
					});
				}
			});
		}

		private void RemoveAllKeywordsFromMarkedDocuments(object obj)
		{
			_log?.Info("<RemoveAllKeywordsFromMarkedDocumentsCommand>");
			// Skips selected documents that have no tags. Like the query in
			// AddKeyWordsToMarkedDocuments, it is deferred and evaluated inside the callback and
			// the task.
			var selectedDocuments = DataSourceViewModel.FilteredFiles.Where(dvm => dvm.IsSelected && dvm.TagViewModels.Any());
			EverDocIMessageBox.Show(_language.GetTranslation("EverDoc.Main.RemoveKeywordsDesc"), IMessageBoxImage.Question, MessageBoxButton.YesNo, result =>
			{
				if (result == MessageBoxResult.Yes && selectedDocuments.Any())
				{
					Interlocked.Increment(ref _bulkOperationCounter);
					Task.Factory.StartNew(() =>
					{
						var id = Guid.NewGuid().ToString();
						_messageHub.Publish(new UpdateProgressText(id, _language.GetTranslation("EverDoc.MainWindow.RemovingTags"), ProgressBarPriority.General));
						var documents = selectedDocuments.Select(dvm => dvm.Document);
						_everDocEnvironmentService.RemoveAllTagsFromDocuments(documents);
						_messageHub.Publish(new RemoveProgressText(id));
					}).ContinueWith(a =>
					{
						InvokePropertyChangedStatic("Files");
						Interlocked.Decrement(ref _bulkOperationCounter);
					});
				}
			});
		}

		private void OnDataSourceViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A Files change means a new document list, so the filtered list is rebuilt and the
			// selection listeners are attached again.
			if (e.PropertyName.Equals(nameof(DataSourceViewModel.Files)))
			{
				DataSourceViewModel.SetFilteredFiles();
				// Refresh the listeners
				ListenToDocumentSelectionEvent();
			}
			if (e.PropertyName.Equals(nameof(DataSourceViewModel.FilteredFiles)))
			{
				UpdateToggleButtonVisibility();
				UpdateCheckAll();
				// Refresh the listeners
				ListenToDocumentSelectionEvent();
				// A new filtered count can change the second Hide condition.
				InvokePropertyChanged(nameof(Hide));
			}
			if (e.PropertyName.Equals(nameof(DataSourceViewModel.Enabled)))
			{
				InvokePropertyChanged(nameof(Hide));
			}
		}

		private void ListenToDocumentSelectionEvent()
		{
			foreach (var dvm in DataSourceViewModel.FilteredFiles)
			{
				// Removing before adding keeps at most one subscription per document, however
				// often this runs.
				dvm.PropertyChanged -= OnDocumentPropertyChanged;
				dvm.PropertyChanged += OnDocumentPropertyChanged;
			}
		}

		private void OnDocumentPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only IsSelected changes affect the master check box; other document properties are
			// ignored.
			if (e.PropertyName.Equals(nameof(DocumentViewModel.IsSelected)))
			{
				UpdateCheckAll();
			}
		}

		#region Commands

		private void ShowDetails(object obj)
		{
			_log?.Info("<ShowDetailsCommand>");
			_messageHub.Publish(new ShowDocument(SelectedDocument));
		}

		private void ShowSettings(object obj)
		{
			_log?.Info("<ShowSettingsCommand>");
			_messageHub.Publish(new SwitchView("SettingView", ViewContainer.MainWindow));
			// Two messages in order: the first switches the main window to settings, the second
			// picks the sub-view (Ordner sources get SettingsDataSourcesView, all others
			// SettingsStaticDataSourcesView).
			_messageHub.Publish(new SwitchView(DataSourceViewModel.SourceType == DataSourceType.Ordner ? "SettingsDataSourcesView" : "SettingsStaticDataSourcesView", ViewContainer.SettingsView));
		}

		private void ToggleDataGrid(object obj)
		{
			_log?.Info("<ToggleDataGridCommand>");
			// The event carries no data; the subscriber performs the actual show or hide of the
			// grid.
			ToggleControlTriggered?.Invoke(this, EventArgs.Empty);
		}

		private void TriggerVisibility(object obj)
		{
			_log?.Info("<TriggerVisibilityCommand>");
			DataSourceViewModel.Visible = !DataSourceViewModel.Visible;
		}

		private void ScrollToDataSource(object obj)
		{
			_log?.Info("<ScrollToDataSourceCommand>");
			// Expands a collapsed item before scrolling to it.
			if (!DataSourceViewModel.Visible) TriggerVisibility(obj);
			MainView.ItemsControlInstance.VirtualizedScrollIntoView(_log, this);
		}

		#endregion
	}
}
