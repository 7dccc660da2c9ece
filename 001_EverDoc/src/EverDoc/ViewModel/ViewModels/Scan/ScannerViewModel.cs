/*
 * Wraps a ScannerInfo for display, or stands in as a named placeholder with no device. It refines
 * the driver type, strips driver prefixes from the shown name and derives a key for remembering
 * the scanner.
 */
using System.Text.RegularExpressions;
using AbCommons.ViewModels;
using EverDoc.Model;
using EverDoc.Model.Enums;

namespace EverDoc.ViewModel.ViewModels.Scan
{
    public sealed class ScannerViewModel : BaseViewModel
    {
        private readonly ScannerInfo _scannerInfo;
        private readonly ScannerDriverType _driverType;
        private string _name;
        private bool _isFavorite;
        private string _displayName;

        public bool IsPlaceHolder { get; }
        public string Name => _name;
        public string Version => _scannerInfo?.Version;
        public string DeviceID => _scannerInfo?.DeviceID;
        public ScannerDriverType DriverType => _driverType;
        internal string PermanentId { get; }
        internal ScannerInfo ScannerInfo => _scannerInfo;

        public string DisplayName
        {
            get => _displayName;
            private set => SetProperty(ref _displayName, value);
        }

        public bool IsFavorite
        {
            // A placeholder is never a favorite, whatever value was set.
            get => _isFavorite && !IsPlaceHolder;
            set => SetProperty(ref _isFavorite, value);
        }

        public ScannerViewModel(ScannerInfo scannerInfo)
        {
            _scannerInfo = scannerInfo;
            _name = _scannerInfo.Name;
            _driverType = _scannerInfo.DriverType;
            // A TWAIN device whose name starts with "WIA-" is shown as WiaOverTwain;
            // ScannerService still scans it through the TWAIN bridge.
            if (_driverType == ScannerDriverType.Twain && _scannerInfo.Name.StartsWith("WIA-"))
            {
                _driverType = ScannerDriverType.WiaOverTwain;
            }
            SetName(_scannerInfo.Name);
            // Uses the original driver type, so WiaOverTwain entries are keyed by name. TWAIN
            // DeviceIDs come from the bridge and are not carried over when it restarts, while
            // names are.
            PermanentId = _scannerInfo.DriverType == ScannerDriverType.Wia ? _scannerInfo.DeviceID : _scannerInfo.Name;
        }

        /// <summary>
        /// For a placeholder, Version and DeviceID are null and DisplayName keeps any prefix, since
        /// SetName is not called.
        /// </summary>
        public ScannerViewModel(string name)
        {
            _name = name;
            DisplayName = name;
            IsPlaceHolder = true;
        }

        public void SetName(string name)
        {
            _name = name;
            // For example, "TW-Office Scanner" shows as "Office Scanner"; only one leading prefix
            // is removed, and the match is case-sensitive.
            DisplayName = _prefixRegex.Replace(_name, string.Empty);
        }

        public override string ToString()
        {
            return Name + ", " + Version;
        }

        // Strips the "TW-" or "WIA-" prefix leaving only the driver's name
        private static readonly Regex _prefixRegex = new Regex("^(TW-|WIA-)", RegexOptions.Compiled);
    }
}
