using AbCommons.Factories;
using AbCommons.Helper;
using AbCommons.Models;
using AbDefault;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using Autofac;
using Easy.MessageHub;
using EverDoc.Model.Exceptions;
using EverDoc.Model.FilterPipe.Implementations;
using EverDoc.Services;
using EverDoc.ViewModel.ViewModels;
using EverDoc.ViewModel.ViewModels.Scan;
using EverDocCommons.Model;

namespace EverDoc
{
    /// <summary>
    /// Builds the dependency-injection container of the application: the services (started as the
    /// container is built), the view models and the factories that create them.
    /// </summary>
    public static class Bootstrapper
    {
        /// <summary>
        /// With <paramref name="isUnitTest"/> the container stands without the running application:
        /// app information, settings and language are made here instead of taken from the
        /// application, App.MessageHub is left alone, no service is started (their start-up
        /// reports to the splash screen; a test starts the services it needs), and the view models
        /// of the main window are left out.
        /// </summary>
        /// <exception cref="Autofac.Core.DependencyResolutionException">A service could not start; its
        /// inner exception is the <see cref="EverDocInitializationFailedException"/> that App looks for.</exception>
        public static IContainer BuildDiContainer(IAbLog log, bool isUnitTest)
        {
            var builder = new ContainerBuilder();
            var messageHub = new MessageHub();

            builder.RegisterInstance(log).As<IAbLog>();
            builder.RegisterInstance(messageHub).As<IMessageHub>();

            if (isUnitTest)
            {
                var appInformation = AppInformationFactory.Create(EverDoc.Properties.Settings.Default.Properties, null);
                builder.RegisterInstance(appInformation);
                builder.RegisterInstance(new AppSettings(ApplicationPathHelper.GetApplicationJsonSettingsPath(appInformation)));
                builder.RegisterInstance(new AbLanguage.Language()).As<ILanguage>();
            }
            else
            {
                RegisterApplicationParts(builder, messageHub);
            }

            RegisterService<EverDocEnvironmentService>(builder, isUnitTest);
            RegisterService<TextExtractionService>(builder, isUnitTest);
            RegisterService<DataSourceService>(builder, isUnitTest);
            RegisterService<SortInformationService>(builder, isUnitTest);
            RegisterService<MobileService>(builder, isUnitTest);
            builder.RegisterType<TwainClientService>().SingleInstance();
            builder.RegisterType<ScannerService>().SingleInstance();
            builder.RegisterType<TextFilter>();
            builder.RegisterType<MigrationDialogViewModel>().SingleInstance();
            builder.RegisterType<SettingsScannersViewModel>().SingleInstance();
            builder.RegisterType<DataSourceViewModel>();
            builder.RegisterType<MoveDataSourceViewModel>();

            if (!isUnitTest)
            {
                RegisterMainWindowViewModels(builder);
            }

            return builder.Build();
        }

        /// <summary>
        /// The window's column widths and EverDocViewModel, which reports to the splash screen and
        /// reads the started services while it is built, with the view models built on it.
        /// </summary>
        private static void RegisterMainWindowViewModels(ContainerBuilder builder)
        {
            // View models shown once in the window (their views take them from the container).
            builder.RegisterType<GridSplitterViewModel>().SingleInstance();
            builder.RegisterType<EverDocViewModel>().SingleInstance();
            builder.RegisterType<MainWindowViewModel>().SingleInstance();
            builder.RegisterType<MainContentViewModel>().SingleInstance();
            builder.RegisterType<SearchCalendarViewModel>().SingleInstance();
            builder.RegisterType<SettingsViewModel>().SingleInstance();
            builder.RegisterType<ScanContentViewModel>().SingleInstance();
            builder.RegisterType<MobileViewModel>().SingleInstance();
            builder.RegisterType<ImportReportViewModel>().SingleInstance();
            builder.RegisterType<DetailContentDocumentViewModel>().SingleInstance();
            builder.RegisterType<DetailContentImageViewModel>().SingleInstance();
            builder.RegisterType<DetailContentTableViewModel>().SingleInstance();
            builder.RegisterType<DetailContentTextViewModel>().SingleInstance();

            // Made per item through AbFolderListItemViewModel.Factory.
            builder.RegisterType<AbFolderListItemViewModel>();
        }

        /// <summary>
        /// The services are single instances; in the application they start while the container
        /// is built.
        /// </summary>
        private static void RegisterService<T>(ContainerBuilder builder, bool isUnitTest) where T : IStartable
        {
            if (isUnitTest)
            {
                builder.RegisterType<T>().AsSelf().SingleInstance();
            }
            else
            {
                builder.RegisterType<T>().AsSelf().As<IStartable>().SingleInstance();
            }
        }

        /// <summary>
        /// What the running application already holds: its information, settings and language.
        /// </summary>
        private static void RegisterApplicationParts(ContainerBuilder builder, IMessageHub messageHub)
        {
            App.MessageHub = messageHub;
            builder.Register(_ => AbstractApplication.AppInformation).As<AppInformation>().SingleInstance();
            builder.Register(_ => App.Settings).As<AppSettings>().SingleInstance();
            builder.Register(_ => AbstractApplication.Language).As<ILanguage>().SingleInstance();
        }
    }
}
