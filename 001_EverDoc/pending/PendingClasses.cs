// Build scaffolding, not part of the program. The services (issue E) name members of classes that
// come with issues F and G: App (App.xaml.cs, which needs the Bootstrapper, the main window and the
// splash screen), DataSourceViewModel and EverDocIMessageBox. Until those are in the build, the
// members the services use stand here, so that the services compile and their tests run.
// Remove each class below (and, when empty, this file and its line in EverDoc.csproj) as the real
// one comes into the build.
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

namespace EverDoc.ViewModel.ViewModels
{
    public class DataSourceViewModel
    {
        public string Guid { get; set; }
    }
}

namespace EverDoc.View.Controls.InternalMessageBox
{
    public static class EverDocIMessageBox
    {
        public static void Show(string text, IMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func)
        {
        }

        public static void Show(string text)
        {
        }
    }
}
