using System.Windows;
using System.Windows.Controls;
using Autofac;
using EverDoc.Helpers;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.View.Views
{
    /// <summary>
    /// The main view: filters on the left, the data sources with their documents on the right.
    /// Files dropped on it go into the library (the drop handling of the older daMainContent).
    /// </summary>
    public partial class MainView
    {
        /// <summary>
        /// The list of data sources; the folder items size and scroll themselves against it.
        /// </summary>
        public static ItemsControl ItemsControlInstance { get; private set; }

        public MainView()
        {
            LanguageHelper.BindToCurrentCultureInfo(this);
            InitializeComponent();
            ItemsControlInstance = FolderList;
        }

        /// <summary>
        /// An expanded folder scrolls its own documents, so the list's scroll bar is hidden while
        /// one is open.
        /// </summary>
        public static void ShowVerticalScrollbar(bool show)
        {
            ScrollViewer.SetVerticalScrollBarVisibility(ItemsControlInstance, show ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden);
        }

        private void UIElement_OnDragEnter(object sender, DragEventArgs e)
        {
            // Any dragged data is accepted here; which files can be read is decided on drop.
            e.Effects = DragDropEffects.All;
            ((MainContentViewModel)DataContext).ShowDragDropOverlay = true;
        }

        private void UIElement_OnDragLeave(object sender, DragEventArgs e)
        {
            ((MainContentViewModel)DataContext).ShowDragDropOverlay = false;
        }

        private void UIElement_OnDrop(object sender, DragEventArgs e)
        {
            ((MainContentViewModel)DataContext).ShowDragDropOverlay = false;

            // Null when the drag carries no file list; then nothing is imported. The import
            // report tells which files went in and which were not supported.
            if (e.Data.GetData(DataFormats.FileDrop, true) is string[] droppedFilePaths)
            {
                App.DiContainer.Resolve<ImportReportViewModel>().ImportDocuments(droppedFilePaths);
            }
        }
    }
}
