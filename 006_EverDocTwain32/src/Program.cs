using System;
using System.Threading;
using System.Threading.Tasks;
using EverDocCommons.Contracts;
using EverDocCommons.Model;
using AbCommons;
using AbCommons.Factories;
using AbLog;
using AbLog.Commons.Enumerations;
using AbLog.Commons.Interfaces;
using Autofac;
using EverDoc;
using System.ServiceModel;
using EverDocTwain32.Services;
using EverDocTwain32.Helpers;
using ZetaLongPaths;
using AbCommons.Helper;

namespace EverDocTwain32
{
    internal static class Program
    {
        private static Mutex _mutex;

        private static async Task Main(string[] args)
        {
            _mutex = new Mutex(true, CommonsAppConstants.TwainServiceMutexName, out var createdNew);

            if (!createdNew)
            {
                return; // another instance already runs.
            }

            try
            {
                await EvaluateCommandLineArguments(args);

                var builder = new ContainerBuilder();
                builder.Register(ctx => InitializeLogger()).SingleInstance();
                builder.RegisterType<TwainService>()
                    .InstancePerDependency()
                    .ExternallyOwned();

                var container = builder.Build();

                // Set up the service host using Named Pipes
                using (var host = new ServiceHost(typeof(TwainService)))
                {
                    host.Description.Behaviors.Add(new AutofacServiceBehavior(container));

                    host.AddServiceEndpoint(
                        typeof(ITwainService),
                        new NetNamedPipeBinding(),
                        CommonsAppConstants.TwainServiceEndpointAddress);

                    host.Open();
                    Console.WriteLine("TwainService started. Waiting for requests.");

                    // Keep the process alive
                    await Task.Delay(Timeout.Infinite);
                }
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        private static IAbLog InitializeLogger()
        {
            var appInformation = AppInformationFactory.Create(EverDoc.Properties.Settings.Default.Properties);
            var logFilePath = ZlpPathHelper.Combine(
                ApplicationPathHelper.GetApplicationLocalAppDataPath(appInformation),
                "EverDocTwain32.log");

            Console.WriteLine($"Logging to {logFilePath} ...");

#if DEBUG
            var logLevel = AbLogLevel.DEBUG;
#else
            var logLevel = AbLogLevel.INFO;
#endif
            return new Log(appInformation, AbCoreInfo.VersionFormatted, logLevel, logFilePath);
        }

        private static async Task EvaluateCommandLineArguments(string[] args)
        {
        }
    }
}
