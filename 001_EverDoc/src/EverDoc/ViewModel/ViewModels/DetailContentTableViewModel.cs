/*
 * Shows a spreadsheet as a list of DataTables. Each preparation clears the list, asks on a worker
 * thread which processes lock the file, and otherwise reads it with ExcelUtilities using the
 * stored password. The last continuation runs on the captured synchronization context: it fills
 * DataTables and selects the first table, or on a password-protected result drops the password and
 * shows the dialog, whose OK repeats the same preparation. A locked file lists the locking
 * processes and switches to the main view once the box is closed.
 */
using AbCommons.Commands;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Helpers;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using EverDoc.View.Controls.InternalMessageBox;
using EverDocCommons.Model.Enums;
using EverDocEnvironment.Helper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace EverDoc.ViewModel.ViewModels;

public sealed class DetailContentTableViewModel : DetailContentBaseViewModel
{
    private bool _showPasswordDialog;
    private DataTable _selectedDataTable;

    protected override DocumentViewerType ViewerType => DocumentViewerType.Table;

    /// <summary>
    /// One entry per table of the loaded DataSet, in the order the set holds them.
    /// </summary>
    public ObservableCollection<DataTable> DataTables { get; } = [];

    public ICommand PasswordDialogCancelCommand { get; }
    public ICommand PasswordDialogOkCommand { get; }

    public bool ShowPasswordDialog
    {
        get => _showPasswordDialog;
        private set => SetProperty(ref _showPasswordDialog, value);
    }

    public DataTable SelectedDataTable
    {
        get => _selectedDataTable;
        set => SetProperty(ref _selectedDataTable, value);
    }

    /// <inheritdoc ctor="" />
    public DetailContentTableViewModel(IAbLog log, IMessageHub messageHub, ILanguage language, EverDocViewModel everDocViewModel, GridSplitterViewModel gridSplitterViewModel)
        : base(log, messageHub, language, everDocViewModel, gridSplitterViewModel)
    {
        PasswordDialogCancelCommand = new RelayCommand(Back);
        PasswordDialogOkCommand = new RelayCommand(PasswordDialogOk);
    }

    protected override void SetDocument(DocumentViewModel documentViewModel)
    {
        base.SetDocument(documentViewModel);

        if (DocumentViewModel != null)
        {
            PrepareDocument();
        }
        else
        {
            // A null document only hides the dialog; the tables already listed stay in DataTables.
            ShowPasswordDialog = false;
        }
    }

    private void PrepareDocument()
    {
        ShowProgressBar = true;
        DataTables.Clear();

        Task<List<Process>>.Factory.StartNew(() => DocumentHelper.WhoIsLocking(DocumentViewModel.FullFilePath))
        .ContinueWith(task =>
        {
            if (task.Result.Count > 0)
            {
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    EverDocIMessageBox.Show(new FileInUsePanel(new ObservableCollection<Process>(task.Result)), MessageBoxButton.OK, _ =>
                    {
                        ShowProgressBar = false;
                        _messageHub.Publish(new SwitchView("MainView", ViewContainer.MainWindow));
                    });
                });

                // The Unknown result with no DataSet leaves the last step with nothing to show, so
                // it only hides the progress bar.
                return new Tuple<MicrosoftOfficeConverterResult, DataSet>(MicrosoftOfficeConverterResult.Unknown, null);
            }
            else
            {
                return ExcelUtilities.GetDataSet(_log, DocumentViewModel.FullFilePath, DocumentViewModel.Password);
            }
        })
        .ContinueWith(result =>
        {
            var converterResult = result.Result.Item1;
            DataSet dataSet = result.Result.Item2;

            if (dataSet != null)
            {
                foreach (DataTable dataTable in dataSet.Tables)
                {
                    DataTables.Add(dataTable);
                }

                // The first table of the set is shown initially.
                SelectedDataTable = DataTables[0];
            }
            else if (converterResult == MicrosoftOfficeConverterResult.PasswordProtected)
            {
                // The rejected or missing password is dropped and the document is marked as
                // secured before the dialog asks again.
                DocumentViewModel.Password = null;
                DocumentViewModel.PasswordSecured = true;

                ShowPasswordDialog = true;
            }
            
            ShowProgressBar = false;
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    protected override void Back(object obj)
    {
        ShowPasswordDialog = false;

        // Clearing the stored password means a later opening starts without it.
        DocumentViewModel.Password = null;
        base.Back(obj);
    }

    private void PasswordDialogOk(object obj)
    {
        _log?.Info("<PasswordDialogOkCommand>");

        ShowPasswordDialog = false;
        // PrepareDocument reads DocumentViewModel.Password, which now holds the password just
        // entered.
        ShowProgressBar = true;

        PrepareDocument();
    }
}
