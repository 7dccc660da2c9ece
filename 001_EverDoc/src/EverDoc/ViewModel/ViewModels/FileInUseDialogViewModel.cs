/*
 * Backs a dialog that lists processes holding a file. Show appends the given processes and opens
 * the dialog, and the OK command closes it and empties the list. The list is emptied only on OK,
 * so a second Show before OK adds to the processes already listed.
 */
using AbCommons.Commands;
using AbCommons.ViewModels;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;

namespace EverDoc.ViewModel.ViewModels
{
    public sealed class FileInUseDialogViewModel : BaseViewModel
    {
        // Program references
        private readonly IAbLog _log;

        private bool _showDialog;

        public bool ShowDialog
        {
            get => _showDialog;
            set
            {
                _showDialog = value;
                InvokePropertyChanged("ShowDialog");
            }
        }

        public ICommand InUseDialogOkCommand { get; }
        public ObservableCollection<Process> Processes { get; private set; } = new ObservableCollection<Process>();

        public FileInUseDialogViewModel(IAbLog log)
        {
            _log = log;
            InUseDialogOkCommand = new RelayCommand(InUseDialogOk);
        }

        public void Show(List<Process> processes)
        {
            foreach (Process process in processes)
            {
                Processes.Add(process);
            }
            // Raised by hand after the loop, in addition to the collection's own per-item
            // notifications.
            InvokePropertyChanged(nameof(Processes));
            ShowDialog = true;
        }

        private void InUseDialogOk(object obj)
        {
            _log?.Info("<InUseDialogOkCommand>");
            // Hidden first, then cleared, so the list stays filled until the dialog closes.
            ShowDialog = false;
            Processes.Clear();
        }
    }
}
