/*
 * Exposes a process collection to a panel; it keeps the reference it is given, so changes made
 * through the caller's collection show up here.
 */
using AbCommons.ViewModels;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace EverDoc.ViewModel.ViewModels
{
    public sealed class FileInUsePanelViewModel : BaseViewModel
    {
        public ObservableCollection<Process> Processes { get; set; }

        public FileInUsePanelViewModel(ObservableCollection<Process> processes)
        {
            Processes = processes;
        }
    }
}
