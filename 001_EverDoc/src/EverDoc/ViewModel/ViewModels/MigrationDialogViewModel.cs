/*
 * Closes the migration dialog for good: the OK command turns off the setting that shows it, saves
 * the settings, then publishes a message to hide the dialog.
 */
using AbCommons.Commands;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDocCommons.Model;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using System.Windows.Input;

namespace EverDoc.ViewModel.ViewModels
{
    public sealed class MigrationDialogViewModel : EverDocBaseViewModel
    {
        private readonly AppSettings _appSettings;

        public ICommand OkCommand { get; }

        public MigrationDialogViewModel(IAbLog log, IMessageHub messageHub, AppSettings appSettings) : base(log, messageHub)
        {
            _appSettings = appSettings;

            OkCommand = new RelayCommand(Ok);
        }

        private void Ok(object obj)
        {
            _log?.Info("<OkCommand>");

            // The flag is stored through Save before any handler of the hide message runs.
            _appSettings.ShowMigrationDialog = false;
            _appSettings.Save();
            _messageHub.Publish(new ShowDialog(Dialog.Migration, false));
        }
    }
}
