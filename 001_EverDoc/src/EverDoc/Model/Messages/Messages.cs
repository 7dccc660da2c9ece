using AbCommons.Helper;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.Model.Messages
{
    /// <summary>
    /// Message asking for a tag's color to be changed. Color is passed on as the raw string given.
    /// </summary>
    public class ChangeTagColor
    {
        public TagViewModel TagViewModel { get;}
        public string Color { get; }

        public ChangeTagColor(TagViewModel tagViewModel, string color)
        {
            TagViewModel = tagViewModel;
            Color = color;
        }
    }

    /// <summary>
    /// Message asking for the scanner list to be updated. ForceRefresh is the only setter here and
    /// can still change after it is sent.
    /// </summary>
    public sealed class UpdateAvailableScanners
    {
        public bool ForceRefresh
        {
            get; set;
        }
        
        public UpdateAvailableScanners(bool forceRefresh)
        {
            ForceRefresh = forceRefresh;
        }
    }

    /// <summary>
    /// Message with no data, sent only as a signal.
    /// </summary>
    public class ResetDateFilter
    {
        public ResetDateFilter()
        {
        }
    }

    public class HideImportReportControl
    {
        public HideImportReportControl()
        {
            
        }
    }

    /// <summary>
    /// Start and stop messages for a data source's file system watcher. Both carry the view model
    /// they refer to.
    /// </summary>
    public class StopFileSystemWatcher
    {
        public DataSourceViewModel DataSourceViewModel { get; }

        public StopFileSystemWatcher(DataSourceViewModel dataSourceViewModel)
        {
            DataSourceViewModel = dataSourceViewModel;
        }
    }

    public class StartFileSystemWatcher
    {
        public DataSourceViewModel DataSourceViewModel { get; }

        public StartFileSystemWatcher(DataSourceViewModel dataSourceViewModel)
        {
            DataSourceViewModel = dataSourceViewModel;
        }
    }
}
