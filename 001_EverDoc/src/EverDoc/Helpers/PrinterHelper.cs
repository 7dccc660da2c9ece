/*
 * Configures the Everdoc printer through values under a per-user registry key: its output folder,
 * an optional redirect of jobs to another printer, and fixed output settings that are written at
 * install time, when it is also made the default printer. OnInstall calls SetOutputFolder and
 * SetPrintJobRedirection, which fall back to App.Settings when no argument is passed and log
 * failures instead of throwing. The class also deletes leftover .ini files that name the Everdoc
 * printer, and checks that the spooler is running with at least one printer installed.
 */
using AbLog.Commons.Interfaces;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using ZetaLongPaths;

namespace EverDoc.Helpers
{
    public static class PrinterHelper
    {
        /// <summary>
        /// This is a relative key path, and every write here uses it under HKEY_CURRENT_USER, so
        /// the settings apply only to the current user.
        /// </summary>
        static string _printerRegistryPath = "SOFTWARE\\Everdoc";

        /// <summary>
        /// Win32 call that makes the named printer the user's default; it returns false on failure.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Printer);

        public static void SetOutputFolder(IAbLog log, string folder = null)
        {
            try
            {
                if (folder == null)
                {
                    folder = App.Settings.LibraryFolder;
                }

                // A passed or configured folder that doesn't exist is replaced by the default
                // library path, which is created when absent.
                if (folder == null || !ZlpIOHelper.DirectoryExists(folder))
                {
                    folder = EverDoc.Models.StaticDataSources.EverDocLibraryDataSource.DefaultEverDocLibraryPath;
                    if (!ZlpIOHelper.DirectoryExists(folder))
                    {
                        ZlpIOHelper.CreateDirectory(folder);
                    }
                }

                if (folder != null)
                {
                    log?.Info("Setting OutputFolder for printer to " + folder);
                    RegistryHelper.SetRegistryValue(_printerRegistryPath, RegistryHive.CurrentUser, "OutputFolder", folder, RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                log?.Error("Error while setting OutputFolder for printer", ex);
            }
        }

        public static void SetPrintJobRedirection(IAbLog log, string printerName = null)
        {
            // Only null falls back to the setting; an empty or whitespace name passed in removes
            // the redirection instead.
            if (printerName == null)
            { 
                printerName = App.Settings.DefaultPrinter; 
            }

            if (string.IsNullOrWhiteSpace(printerName))
            {
                try
                {
                    RegistryHelper.DeleteRegistryValue(_printerRegistryPath, RegistryHive.CurrentUser, "RedirectPrintJob0");
                }
                catch (Exception ex)
                {
                    log?.Error("Error while removing print job redirection", ex);
                }
            }
            else
            {
                try
                {
                    // The value is a semicolon-separated list of key:value pairs, with the printer
                    // name inserted as given and the other fields fixed.
                    RegistryHelper.SetRegistryValue(
                        _printerRegistryPath,
                        RegistryHive.CurrentUser,
                        "RedirectPrintJob0",
                        "PrintMode:2;PrinterName:" + printerName + ";ColorMode:0;Copies:0;Order:1;RemoveBlankSpace:0",
                        RegistryValueKind.String);
                }
                catch (Exception ex)
                {
                    log?.Error("Error while setting print job redirection", ex);
                }
            }
        }

        public static void OnInstall(IAbLog log)
        {
            // These two calls catch their own errors, so the settings below are still written if
            // they fail. Inside the try, an exception skips the remaining writes and the
            // default-printer call.
            SetOutputFolder(log);
            SetPrintJobRedirection(log);

            try
            {
                RegistryHelper.SetRegistryValue(_printerRegistryPath, RegistryHive.CurrentUser, "DebugMode", "1", RegistryValueKind.DWord);
                RegistryHelper.SetRegistryValue(_printerRegistryPath, RegistryHive.CurrentUser, "OutputMode", "5", RegistryValueKind.DWord);
                RegistryHelper.SetRegistryValue(_printerRegistryPath, RegistryHive.CurrentUser, "OutputFormat", "PDF", RegistryValueKind.String);
                RegistryHelper.SetRegistryValue(_printerRegistryPath, RegistryHive.CurrentUser, "DisableGUI", "1", RegistryValueKind.String);
                RegistryHelper.SetRegistryValue(_printerRegistryPath, RegistryHive.CurrentUser, "PlaySound", "0", RegistryValueKind.String);

                SetDefaultPrinter("Everdoc");
            }
            catch (Exception ex)
            {
                log?.Error("Error while setting up printer configuration", ex);
            }
        }

        public static void CleanupIniFiles(IAbLog log, string folder)
        {
            if (ZlpIOHelper.DirectoryExists(folder))
            {
                // DeletePrinterIniFile checks each .ini file and removes only those that name
                // Everdoc. A missing folder makes this do nothing.
                foreach (var ini in ZlpIOHelper.GetFiles(folder, "*.ini").Select(fi => fi.FullName))
                {
                    DeletePrinterIniFile(log, ini);
                }
            }
        }

        /// <summary>
        /// Returns true only when the file existed, has a Distribution section whose PrinterName
        /// equals Everdoc ignoring case, and was deleted. Any error, including a parse failure, is
        /// logged as a warning and gives false.
        /// </summary>
        public static bool DeletePrinterIniFile(IAbLog log, string iniPath)
        {
            try
            {
                if (ZlpIOHelper.FileExists(iniPath))
                {
                    var iniFile = new Model.IniFile(iniPath);
                    if (iniFile.Sections.ContainsKey("Distribution"))
                    {
                        if (iniFile.Sections.TryGetValue("Distribution", out var section) &&
                            section.Parameters.TryGetValue("PrinterName", out var value) &&
                            value.ParameterValue.Equals("Everdoc", StringComparison.OrdinalIgnoreCase))
                        {
                            ZlpIOHelper.DeleteFile(iniPath);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log?.Warn("Error while cleaning ini file for " + iniPath, ex);
            }

            return false;
        }

        private static bool IsPrintSpoolerRunning()
        {
            // The ServiceController is disposed after its status is read. If the service is
            // missing, reading Status throws, and the caller catches that.
            using (ServiceController serviceController = new ServiceController("Spooler"))
            {
                return serviceController.Status == ServiceControllerStatus.Running;
            }
        }

        public static bool CheckInstalledPrinters(IAbLog log)
        {
            try
            {
                // The printer collection is read only when the spooler is running.
                return IsPrintSpoolerRunning() && System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count > 0;
            }
            catch
            {
                // The caught exception isn't passed to the log, so only this message records the
                // failure.
                log?.Error("Error while checking installed printer and print spooler service");
                return false;
            }
        }
    }
}
