/*
 * Represents one scanned page on the scan screen: its temporary file path, its thumbnail and the
 * file name it will be saved under. The name can be edited through a dialog. It is validated
 * against the folder and file format selected in the owning ScanContentViewModel.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Media;
using AbCommons.Commands;
using AbCommons.ViewModels;
using AbLog.Commons.Interfaces;
using EverDoc.View.Controls;
using EverDoc.View.Controls.InternalMessageBox;
using EverDoc.View.Controls.ValidationRules;

namespace EverDoc.ViewModel.ViewModels.Scan
{
    public sealed class ScanImageViewModel : BaseViewModel
    {
        private readonly IAbLog _log;
        private string _fileName;
        private readonly ScanContentViewModel _scanContentViewModel;

        public string FileName
        {
            get => _fileName;
            set => SetProperty(ref _fileName, value);
        }

        public string OriginalFilePath { get; }

        public ImageSource ThumbnailImageSource { get; }

        public ICommand RemoveFocusCommand { get; }
        public ICommand ChangeFileNameCommand { get; }

        public ScanImageViewModel(IAbLog log, ScanContentViewModel scanContentViewModel, string originalFilePath, ImageSource thumbnailImageSource)
        {
            _log = log;
            _scanContentViewModel = scanContentViewModel;
            // Invariant culture keeps the digits and separators of the default name the same
            // whatever the user's locale.
            FileName = "Scan_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);
            OriginalFilePath = originalFilePath;
            ThumbnailImageSource = thumbnailImageSource;
            ChangeFileNameCommand = new RelayCommand(ChangeFileName);
            RemoveFocusCommand = new RelayCommand(RemoveFocus);
        }

        private void ChangeFileName(object obj)
        {
            _log?.Info("<ChangeFileNameCommand>");
            var filenameMessageBoxPanel = new FileNameMessageBoxPanel();
            filenameMessageBoxPanel.TextBox.Text = FileName;
            // The name changes only inside the callback and only on OK, so Cancel keeps the old
            // name; InvalidateRequerySuggested makes WPF re-query CanExecute of commands that
            // depend on it.
            EverDocIMessageBox.Show(filenameMessageBoxPanel, System.Windows.MessageBoxButton.OKCancel, result =>
            {
                if (result == System.Windows.MessageBoxResult.OK)
                {
                    FileName = filenameMessageBoxPanel.TextBox.Text;
                    CommandManager.InvalidateRequerySuggested();
                }
            });
        }

        private static void RemoveFocus(object obj)
        {
            Keyboard.ClearFocus();
        }

        /// <summary>
        /// Raising PropertyChanged for FileName without changing it makes bindings re-read the
        /// value and re-run their validation rules.
        /// </summary>
        public void TriggerValidation()
        {
            InvokePropertyChanged(nameof(FileName));
        }

        public bool HasErrors()
        {
            // Requires SelectedDataSourceViewModel to be set; the check uses its folder and the
            // selected format's text in lowercase, and discards the validation message.
            return !FileNameValidationRule.IsValid(FileName, _scanContentViewModel.SelectedDataSourceViewModel.Folder, _scanContentViewModel.SelectedFileFormat.ToString().ToLower(), out _);

        }

    }
}
