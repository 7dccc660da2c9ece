/*
 * Backs a scanner settings view by loading scanners from the scanner service, sorting them by
 * display name and then driver type, and marking those whose permanent ids are saved as
 * favourites. It also writes favourite changes back to the app settings. The view should run the
 * loaded command first, because that stores the window handle later passed to preview scans.
 * Commands that use the scanner service are disabled while it reports busy. Each preview scan is
 * wrapped in show and hide dialog messages on the message hub.
 */
using AbCommons.Commands;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using EverDoc.Services;
using EverDocCommons.Model;
using EverDocCommons.Model.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;

namespace EverDoc.ViewModel.ViewModels.Scan
{
    public sealed class SettingsScannersViewModel : EverDocBaseViewModel
    {


        #region Private Fields
        private readonly AppSettings _appSettings;
        private readonly ScannerService _scannerService;
        private readonly ObservableCollection<ScannerViewModel> _scannerViewModels;
        /// <summary>
        /// Set only in OnLoaded; before that it is IntPtr.Zero when passed to ScanPages.
        /// </summary>
        private IntPtr _windowHandle;
        private bool _isListingScanners;
        #endregion

        #region Public Properties
        public bool IsListingScanners
        {
            get => _isListingScanners;
            private set => SetProperty(ref _isListingScanners, value);
        }
        public ICollectionView ScannerViewModels { get; }

        public IntPtr WindowHandle { get; set; }
        #endregion

        #region Commands
        public ICommand LoadedCommand { get; }
        public ICommand RefreshScannersCommand { get; }
        public ICommand PreviewScanDialogCommand { get; }
        #endregion

        #region Constructors

        public SettingsScannersViewModel(IAbLog log, IMessageHub messageHub, AppSettings appSettings, ScannerService scannerService) : base(log, messageHub)
        {
            _appSettings = appSettings;
            _scannerService = scannerService;
            // WPF re-queries CanExecute only on its own triggers, so without this the refresh and
            // preview commands would not enable or disable when the service's busy state changes.
            _scannerService.IsBusyChanged += (s, e) =>
            {
                CommandManager.InvalidateRequerySuggested();
            };
            _scannerViewModels = new ObservableCollection<ScannerViewModel>();
            // The default view wraps the live collection, so items added later are sorted by the
            // descriptions below, and DriverType only orders scanners with equal DisplayName.
            ScannerViewModels = CollectionViewSource.GetDefaultView(_scannerViewModels);
            ScannerViewModels.SortDescriptions.Add(new SortDescription(nameof(ScannerViewModel.DisplayName), ListSortDirection.Ascending));
            ScannerViewModels.SortDescriptions.Add(new SortDescription(nameof(ScannerViewModel.DriverType), ListSortDirection.Ascending));

            LoadedCommand = new RelayCommandGeneric<Window>(async (wnd) => await OnLoaded(wnd));
            // Refresh passes true to force a new listing, while the initial load passes false.
            RefreshScannersCommand = new RelayCommand(async _ => await InitializeScannerViewModels(true), _ => !_scannerService.IsBusy);
            PreviewScanDialogCommand = new RelayCommandGeneric<ScannerViewModel>(async svm => await PreviewScanDialog(svm), _ => !_scannerService.IsBusy);
        }
        #endregion

        #region Section Commands Methods



        private async Task OnLoaded(Window window)
        {
            _windowHandle = new WindowInteropHelper(window).Handle;
            await InitializeScannerViewModels(false);
        }

        private async Task InitializeScannerViewModels(bool forceRefresh)
        {
            _log?.Info("<RefreshScannersCommand>");
            // Stays true for the whole fetch and is reset in finally even if GetScanners throws.
            IsListingScanners = true;
            try
            {
                // Clearing before the await leaves the list empty while scanners are being
                // fetched.
                _scannerViewModels.Clear();
                var scanners = await _scannerService.GetScanners(forceRefresh);
                var favorites = new HashSet<string>(_appSettings.FavoriteScanners);
                foreach (var svm in scanners.Select(si => new ScannerViewModel(si)))
                {
                    // IsFavorite is set before the handler is attached, so loading the saved state
                    // does not trigger a settings write.
                    svm.IsFavorite = favorites.Contains(svm.PermanentId);
                    svm.PropertyChanged += Scanner_PropertyChanged;
                    _scannerViewModels.Add(svm);
                }
            }
            finally
            {
                IsListingScanners = false;
            }
        }

        private async Task PreviewScanDialog(ScannerViewModel scanner)
        {
            _log?.Info("<PreviewScanDialogCommand>");
            _messageHub.Publish(new ShowDialog(Dialog.Other, true));
            try
            {
                // The hide message in finally is published even if the scan throws, so the dialog
                // is not left shown.
                await _scannerService.ScanPages(scanner.ScannerInfo, _windowHandle);
            }
            finally
            {
                _messageHub.Publish(new ShowDialog(Dialog.Other, false));
            }
        }
        #endregion

        #region Private Methods
        private void Scanner_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsFavorite changes are saved; for example, saved [A, X], loaded A and B, and B
            // starred gives [X, A, B], with X kept, A dropped, then A re-added from the loaded
            // list.
            if (e.PropertyName != nameof(ScannerViewModel.IsFavorite))
            {
                return;
            }
            // The favourites list is rebuilt from the whole loaded list; saved ids of scanners that
            // are not loaded now (e.g. disconnected) are kept.
            _appSettings.FavoriteScanners = _appSettings.FavoriteScanners.Where(id => _scannerViewModels.All(svm => svm.PermanentId != id))
                .Concat(_scannerViewModels.Where(svm => svm.IsFavorite).Select(svm => svm.PermanentId)).ToList();
            // Announces the change on the message hub after the settings list has been replaced.
            _messageHub.Publish(new UpdateAvailableScanners(false));
        }
        #endregion
    }
}
