/*
 * Gives the UI one list of scanners from two sources: WIA devices read in process and TWAIN
 * devices read through TwainClientService. A scan request goes to whichever source the chosen
 * scanner came from. The list is cached and refreshed only on request, under a semaphore. IsBusy
 * and its event let the UI show that work is in progress.
 */
using AbCommons.Models;
using Autofac;
using AbLog.Commons.Interfaces;
using EverDoc.Helpers;
using EverDocCommons.Model.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDoc.View.Controls.InternalMessageBox;
using EverDoc.ViewModel.ViewModels;
using System.Collections;
using EverDoc.Model.Messages;
using MessageHub = Easy.MessageHub.MessageHub;

namespace EverDoc.Services
{
    public sealed class ScannerService
    {
        /// <summary>
        /// Static with one slot, so concurrent refreshes from any instance run one at a time, and a
        /// waiter without forceRefresh gets the finished cache.
        /// </summary>
        private static readonly SemaphoreSlim _scannersSemaphore = new SemaphoreSlim(1, 1);

        private readonly IAbLog _log;
        private readonly TwainClientService _twainClientService;
        private bool _isBusy;
        public event EventHandler IsBusyChanged;
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    IsBusyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private readonly List<ScannerInfo> _scannerInfos = new List<ScannerInfo>();

        public ScannerService(IAbLog log, TwainClientService twainClientService)
        {
            _log = log;
            _twainClientService = twainClientService;
        }

        public async Task<IEnumerable<ScannerInfo>> GetScanners(bool forceRefresh = false)
        {
            // Set before waiting on the semaphore, so the UI shows busy even while queued behind
            // another refresh.
            IsBusy = true;

            await _scannersSemaphore.WaitAsync();
            try
            {
                // Returns a copy of the cached list, so a later forced refresh does not change it
                // under the caller.
                if (!forceRefresh && _scannerInfos.Count > 0) return _scannerInfos.ToList();

                try
                {
                    // Cleared first, then filled with WIA entries followed by TWAIN ones; if the
                    // TWAIN call throws, the WIA entries already added stay and are returned.
                    _scannerInfos.Clear();
                    IEnumerable<ScannerInfo> wiaScanners = Helpers.WiaHelper.GetScanners(_log);
                    _scannerInfos.AddRange(wiaScanners);
                    IEnumerable<ScannerInfo> twainScanners = await _twainClientService.ListScanners();
                    _scannerInfos.AddRange(twainScanners);
                }
                catch (Exception ex)
                {
                    _log?.Error("Error while initializing scanners", ex);
                }
                return _scannerInfos.ToList();
            }
            finally
            {
                IsBusy = false;
                _scannersSemaphore.Release();
            }
        }

        public async Task<IEnumerable<string>> ScanPages(ScannerInfo scanner, IntPtr windowHandle, string tempPath = null, ScanFileFormat fileFormat = ScanFileFormat.JPEG)
        {
            IEnumerable<string> scannedFiles = Enumerable.Empty<string>();

            IsBusy = true;
            try
            {
                // WiaOverTwain goes through the TWAIN bridge like plain TWAIN; any other driver
                // type leaves the empty result.
                switch (scanner.DriverType)
                {
                    case ScannerDriverType.Wia:
                        scannedFiles = Helpers.WiaHelper.CapturePages(scanner.DeviceID, windowHandle, tempPath, _log);
                        break;
                    case ScannerDriverType.WiaOverTwain:
                    case ScannerDriverType.Twain:
                        scannedFiles = await _twainClientService.ScanPages(scanner, windowHandle, tempPath, fileFormat);
                        break;
                }
            }
            finally
            {
                // Reset in finally so a failed scan does not leave the UI stuck busy; exceptions
                // still reach the caller.
                IsBusy = false;
            }

            return scannedFiles;
        }
    }
}
