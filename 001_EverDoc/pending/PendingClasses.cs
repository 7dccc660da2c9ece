// Build scaffolding, not part of the program. The services (issue E) and the view models (issue F)
// name members of classes that come with issue G: App (App.xaml.cs, which needs the main window
// and the splash screen), EverDocIMessageBox and the message-box panels, and the views and wizard
// screens below. Until those are in the build, the members the services and view models use stand
// here, with no behaviour, so that they compile and their tests run. Issue G replaces each class
// below with the real one (and, when empty, deletes this file and its line in EverDoc.csproj).
using System.Windows;
using AbDefault;
using Autofac;
using Easy.MessageHub;
using EverDoc.View.Windows;
using EverDocCommons.Model;

namespace EverDoc
{
    public static class App
    {
        public static AppSettings Settings => AbstractApplication.Settings as AppSettings;

        public static IContainer DiContainer { get; set; }

        public static ISplashScreen SplashScreen { get; set; }

        public static IMessageHub MessageHub { get; set; }
    }
}

namespace EverDoc.View.Controls.InternalMessageBox
{
    public class EverDocIMessageBox : System.Windows.Controls.UserControl
    {
        internal System.Windows.Controls.Button button1;

        public static void Show(string text, IMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func)
        {
        }

        public static void Show(System.Windows.Controls.Control control, MessageBoxButton buttons, ReadyFunc func)
        {
        }

        public static void Show(string text, System.Windows.Media.ImageSource image, MessageBoxButton buttons, ReadyFunc func)
        {
        }

        public static void Show(string text)
        {
        }
    }

    public class AddKeyWordsPanel : System.Windows.Controls.UserControl
    {
        public AddKeyWordsPanel(EverDoc.ViewModel.ViewModels.AddKeyWordsPanelViewModel vm) { }
    }

    public class MoveDataSourcePanel : System.Windows.Controls.UserControl
    {
        public MoveDataSourcePanel(EverDoc.ViewModel.ViewModels.MoveDataSourceViewModel moveDataSourceViewModel) { }
    }

    public class FileInUsePanel : System.Windows.Controls.UserControl
    {
        public FileInUsePanel(System.Collections.ObjectModel.ObservableCollection<System.Diagnostics.Process> processes) { }
    }

    public class ScanMessageBoxPanel : System.Windows.Controls.UserControl
    {
        internal System.Windows.Controls.TextBox TextBox;
    }

    public class FileNameMessageBoxPanel : System.Windows.Controls.UserControl
    {
        internal System.Windows.Controls.TextBox TextBox;
    }

    public class GoToDataSourceMessageBoxPanel : System.Windows.Controls.UserControl
    {
    }
}

namespace EverDoc.View.Controls.AbControls
{
    public class AbFolderListItem
    {
        public static readonly double CollapsedFolderListItemWith3ItemsOrLessDefaultHeight = 210;
        public static readonly double CollapsedFolderListItemDefaultHeight = 210;
        public static readonly double CollapsedEmptyFolderListItemDefaultHeight = 80;
    }
}

namespace EverDoc.View.Views
{
    public class MainView
    {
        public static System.Windows.Controls.ItemsControl ItemsControlInstance { get; set; }
    }
}

namespace EverDoc.Wizard.Screens
{
    public class Introduction : System.Windows.Controls.UserControl, AbWizard.Screens.IScreen
    {
        public System.Windows.Controls.Button ButtonNext { get; set; }
        public System.Windows.Controls.Button ButtonPrevious { get; set; }
        public void ShowScreen() { }
        public void LeaveScreen() { }
    }

    public class Printer : Introduction
    {
    }

    public class DataSources : Introduction
    {
    }
}

namespace EverDoc.View.Windows
{
    public class MainWindow
    {
        public static MainWindow Instance { get; private set; }

        public bool ShutdownOngoing { get; set; }
    }
}
