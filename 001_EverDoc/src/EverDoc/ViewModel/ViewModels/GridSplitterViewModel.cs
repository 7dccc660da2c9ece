/*
 * Holds the widths of the main and detail panes for grid splitters, loaded from AppSettings at
 * construction and written back by Save. If a stored width cannot be made into a GridLength, that
 * width falls back to 238 and the fallback is saved at once. The logo margin follows the main
 * width.
 */
using AbCommons.ViewModels;
using AbLog.Commons.Interfaces;
using EverDocCommons.Model;
using System;
using System.Windows;

namespace EverDoc.ViewModel.ViewModels
{
    public sealed class GridSplitterViewModel : BaseViewModel
    {
        // Program references
        private readonly IAbLog _log;

        // Application settings
        private readonly AppSettings _appSettings;

        private GridLength _mainContentWidth;
        private GridLength _detailContentWidth;

        public GridLength MainContentWidth
        {
            get => _mainContentWidth;
            set
            {
                _mainContentWidth = value;
                InvokePropertyChanged("MainContentWidth");

                // Geen idee waarom corner overlap image niet automatisch naar rechts schuift...
                InvokePropertyChanged(nameof(EverDocLogoMargin));
            }
        }

        /// <summary>
        /// The left offset tracks the main pane. A width of 238 gives a margin of 252.
        /// </summary>
        public Thickness EverDocLogoMargin => new Thickness(MainContentWidth.Value + 14, 0, 0, 0);
        
        public GridLength DetailContentWidth
        {
            get => _detailContentWidth;
            set
            {
                _detailContentWidth = value;
                InvokePropertyChanged("DetailContentWidth");
            }
        }

        public GridSplitterViewModel(IAbLog log, AppSettings appSettings)
        {
            _log = log;
            _appSettings = appSettings;

            // The GridLength constructor throws for negative, NaN or infinite values, so a bad
            // stored width ends up here.
            try
            {
                MainContentWidth = new GridLength(_appSettings.MainContentWidth);
            }
            catch (Exception exception)
            {
                _log?.Error("Could not read MainContentWidth", exception);
                MainContentWidth = new GridLength(238);
                // The setting is corrected and saved as well, so the next start reads a valid
                // value.
                _appSettings.MainContentWidth = 238;
                _appSettings.Save();
            }
            
            try
            {
                DetailContentWidth = new GridLength(_appSettings.DetailContentWidth);
            }
            catch (Exception exception)
            {
                _log?.Error("Could not read DetailContentWidth", exception);
                DetailContentWidth = new GridLength(238);
                _appSettings.DetailContentWidth = 238;
                _appSettings.Save();
            }
        }

        /// <summary>
        /// Writes back only the numeric Value of each width, not its unit type.
        /// </summary>
        public void Save()
        {
            _appSettings.MainContentWidth = MainContentWidth.Value;
            _appSettings.DetailContentWidth = DetailContentWidth.Value;
            _appSettings.Save();
        }
    }
}
