/*
 * Holds one scanned image for the scan screen: its full-size image stream, its thumbnail and an
 * editable file name that starts as a timestamp. Renaming goes through a message-box panel, and a
 * confirmed name is written back here. The parent ScanContentViewModel is then told to re-raise
 * CanClearOrSave. HasErrors checks the name against the parent's selected folder and file format.
 */
using System;
using System.Windows.Input;
using Everdoc.ViewModels.Commands;
using Everdoc.Controls.InternalMessageBox;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using System.IO;
using Everdoc.Controls.ValidationRules;
using System.Windows.Controls;

namespace Everdoc.ViewModels.Scan
{
    public class ScanImageViewModel : Utils.ViewModelBase
    {
        #region Fields

        private string _fileName;
        private ScanContentViewModel _scanContentViewModel;

        #endregion

        #region Properties

        public ICommand RemoveFocusCommand { get; set; }
        public ICommand ChangeFileNameCommand { get; set; }

        public MemoryStream OriginalImageStream { get; private set; }

        public ImageSource ThumbnailImageSource { get; private set; }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
                InvokePropertyChanged("FileName");
            }
        }

        #endregion

        #region Constructor

        public ScanImageViewModel(ScanContentViewModel scanContentViewModel, MemoryStream originalImageStream, ImageSource thumbnailImageSource)
        {
            _scanContentViewModel = scanContentViewModel;
            // Invariant culture keeps the format the same under any user locale; two scans made in
            // the same second get the same default name.
            this.FileName = "Scan_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);
            OriginalImageStream = originalImageStream;
            ThumbnailImageSource = thumbnailImageSource;

            RemoveFocusCommand = new RelayCommand(RemoveFocus, null);
            ChangeFileNameCommand = new RelayCommand(ChangeFileName, null);
        }

        #endregion

        #region Private Methods

        private void ChangeFileName(object obj)
        {
            var fileNameMessageBoxPanel = new FileNameMessageBoxPanel();
            fileNameMessageBoxPanel.TextBox.Text = FileName;
            EverDocIMessageBox.Show(fileNameMessageBoxPanel, MessageBoxButton.OKCancel, (result) =>
            {
                if (result == MessageBoxResult.OK)
                {
                    // The typed text is stored as is; checking it is left to HasErrors and the
                    // bound validation rules.
                    this.FileName = fileNameMessageBoxPanel.TextBox.Text;
                    // Raised on the parent so its bindings re-read CanClearOrSave after a rename.
                    _scanContentViewModel.InvokePropertyChanged("CanClearOrSave");
                }
            }
            );
        }

        private void RemoveFocus(object obj)
        {
            Keyboard.ClearFocus();
        }

        #endregion

        #region Public Methods

        public void TriggerValidation()
        {
            // Re-raising the change without a new value makes bindings run their validation rules
            // again.
            this.InvokePropertyChanged("FileName");
        }

        public bool HasErrors()
        {
            string errorMessage = null;
            // Throws if the parent has no selected data source; the extension is the format name
            // lowercased, and the error message is discarded.
            return !FileNameValidationRule.IsValid(FileName, _scanContentViewModel.SelectedDataSourceViewModel.Folder, _scanContentViewModel.SelectedFileFormat.ToString().ToLower(), out errorMessage);
        }

        #endregion
    }
}
