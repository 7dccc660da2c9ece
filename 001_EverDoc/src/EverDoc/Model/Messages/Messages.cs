using AbCommons.Helper;
using EverDoc.Model.Enums;
using EverDoc.ViewModel.ViewModels;
using System.Windows.Controls;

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

    /// <summary>
    /// Shows the view of the given name in the main window or in the settings view.
    /// </summary>
    public class SwitchView
    {
        public string View { get; }
        public ViewContainer ViewContainer { get; }

        public SwitchView(string view, ViewContainer viewContainer)
        {
            View = view;
            ViewContainer = viewContainer;
        }
    }

    /// <summary>
    /// Shows or hides a dialog over the main window.
    /// </summary>
    public class ShowDialog
    {
        public Dialog Dialog { get; }
        public bool Show { get; }

        public ShowDialog(Dialog dialog, bool show)
        {
            Dialog = dialog;
            Show = show;
        }
    }

    /// <summary>
    /// Adds a progress-bar text under an ID that RemoveProgressText takes away again.
    /// </summary>
    public class UpdateProgressText
    {
        public string ID { get; }
        public string Message { get; }
        public ProgressBarPriority Priority { get; }

        public UpdateProgressText(string id, string message, ProgressBarPriority priority)
        {
            ID = id;
            Message = message;
            Priority = priority;
        }
    }

    public class RemoveProgressText
    {
        public string ID { get; }

        public RemoveProgressText(string id)
        {
            ID = id;
        }
    }

    /// <summary>
    /// Clears the search text; TextBox is the search box, or null.
    /// </summary>
    public class ClearTextFilter
    {
        public TextBox TextBox { get; }

        public ClearTextFilter(TextBox textBox)
        {
            TextBox = textBox;
        }
    }

    /// <summary>
    /// Message with no data: rescan all data sources.
    /// </summary>
    public class RefreshDataSources
    {
    }

    /// <summary>
    /// Deletes the tag everywhere; carries the model tag.
    /// </summary>
    public class DeleteTag
    {
        public Tag Tag { get; }

        public DeleteTag(Tag tag)
        {
            Tag = tag;
        }
    }

    public class RenameTag
    {
        public TagViewModel TagViewModel { get; }
        public string NewName { get; }

        public RenameTag(TagViewModel tagViewModel, string newName)
        {
            TagViewModel = tagViewModel;
            NewName = newName;
        }
    }

    /// <summary>
    /// The tag view model whose filter, document link or new-source entry is to go.
    /// </summary>
    public class RemoveTagFilter
    {
        public TagViewModel TagViewModel { get; }

        public RemoveTagFilter(TagViewModel tagViewModel)
        {
            TagViewModel = tagViewModel;
        }
    }

    public class RemoveTagFromDocument
    {
        public TagViewModel TagViewModel { get; }

        public RemoveTagFromDocument(TagViewModel tagViewModel)
        {
            TagViewModel = tagViewModel;
        }
    }

    public class RemoveTagFromNewDataSource
    {
        public TagViewModel TagViewModel { get; }

        public RemoveTagFromNewDataSource(TagViewModel tagViewModel)
        {
            TagViewModel = tagViewModel;
        }
    }

    public class ShowImportReportControl
    {
    }

    public class ShowProgressBar
    {
        public bool Show { get; }

        public ShowProgressBar(bool show)
        {
            Show = show;
        }
    }
}
