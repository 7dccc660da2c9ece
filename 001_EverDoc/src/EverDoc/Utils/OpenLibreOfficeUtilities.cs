/*
 * Finds an installed OpenOffice or LibreOffice through the Windows registry and converts documents
 * to PDF with it. The first read of IsInstalled runs detection, which stores the install folder in
 * _officePath and sets IsOpenOffice or IsLibreOffice. ConvertToPdf reads IsInstalled itself, so
 * detection always comes before conversion. LibreOffice conversions run soffice.exe headless,
 * while OpenOffice conversions run a separate converter executable from the application folder.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ZetaLongPaths;

namespace Everdoc.Utils
{
    class OpenLibreOfficeUtilities
    {

        #region Fields

        /// <summary>
        /// Set to the default value of the UNO InstallPath key by whichever detection succeeds; it
        /// is null if that value is absent, and ConvertToPdf then does nothing.
        /// </summary>
        static string _officePath = string.Empty;


        #endregion

        #region Properties

        public static bool IsInstalled
        {
            get
            {
                // Detection runs once per process, and later reads return the cached result even
                // if the installation changes.
                if (_initDone) return _isInstalled;
                _isInstalled = IsOpenLibreOfficeInstalled();
                _initDone = true;
                return _isInstalled;
            }
        }

        #endregion


        #region Funktions

        public static void ConvertToPdf(string inputFile, string outputFullPath)
        {
            // Without a detected installation or a nonblank install path, the call returns without
            // converting or reporting anything.
            if (IsInstalled && !string.IsNullOrWhiteSpace(_officePath))
            {
                // soffice names its output after the input, so for input C:\docs\report.docx and
                // output D:\out\final.pdf it writes D:\out\report.pdf, which the move below
                // renames to final.pdf.
                var outputPath = ZlpPathHelper.GetDirectoryPathNameFromFilePath(outputFullPath);
                var outputFile = ZlpPathHelper.GetFileNameWithoutExtension(inputFile) + ".pdf";

                if (IsLibreOffice)
                {
                    try
                    {
                        // UserInstallation gives soffice its own profile folder next to the
                        // output, with backslashes turned into slashes for the file URL; ${USER}
                        // is passed as written.
                        var arguments = "--headless --invisible \"-env:UserInstallation=\"file:///" + outputPath.Replace("\\", "/") + "/LibreOffice_Conversion_${USER}\"\" --convert-to pdf:writer_pdf_Export \"" + inputFile + "\" --outdir \"" + outputPath + "\"";
                        var process = Process.Start(string.Format("{0}\\soffice.exe", _officePath), arguments);
                        // Waiting ensures the PDF exists before the move, and it blocks the
                        // calling thread for the whole conversion.
                        if (process != null)
                            process.WaitForExit();

                        ZlpIOHelper.MoveFile(ZlpPathHelper.Combine(outputPath, outputFile), outputFullPath);
                    }
                    catch (Exception exception)
                    {
                        AbSettings.G.log(exception);
                        // Failures in the LibreOffice branch are logged and rethrown to the
                        // caller, while the OpenOffice branch below only logs them.
                        throw;
                    }
                }
                else if (IsOpenOffice)
                {
                    try
                    {
                        // The converter is given the final output path directly, so no move
                        // follows.
                        var arguments = "\"" + inputFile + "\" \"" + outputFullPath + "\"";
                        var process = Process.Start(ZlpPathHelper.Combine(AbSettings.G.GetAppDirectory(), "NGS.Templater.Converter.Exe.exe"), arguments);
                        if (process != null)
                            process.WaitForExit();
                    }
                    catch (Exception exception)
                    {
                        AbSettings.G.log(exception);
                    }
                }
            }
        }

        #endregion

        #region Methoden

        static bool IsOpenLibreOfficeInstalled()
        {
            // Checks run in this order and stop at the first success: OpenOffice 3, then
            // OpenOffice 4, then LibreOffice, so an OpenOffice install takes precedence.
            return InitOpenOfficeEnvironment("3") || InitOpenOfficeEnvironment("4") || InitLibreOfficeEnvironment();
        }

        static bool InitOpenOfficeEnvironment(string version)
        {
            try
            {
                const string keybase32 = @"SOFTWARE\OpenOffice\";
                const string keybase64 = @"SOFTWARE\Wow6432Node\OpenOffice\";
                // An IntPtr of 8 bytes means a 64-bit process, which uses the Wow6432Node base; a
                // 32-bit process starts with the plain base and falls back to Wow6432Node below.
                var keybase = Marshal.SizeOf(typeof(IntPtr)) == 8 ? keybase64 : keybase32;
                var key = keybase + @"Layers\OpenOffice\" + version;
                var reg = Registry.CurrentUser.OpenSubKey(key);
                if (reg == null)
                    reg = Registry.LocalMachine.OpenSubKey(key);
                if (reg == null)
                {
                    if (keybase == keybase32)
                    {
                        key = keybase64 + @"Layers\OpenOffice\" + version;
                        reg = Registry.CurrentUser.OpenSubKey(key) ?? Registry.LocalMachine.OpenSubKey(key);
                        if (reg == null)
                        {
                            AbSettings.G.log("OpenOffice Installation (" + version + ") #1");
                            return false;
                        }
                    }
                    else //keybase == keybase64
                    {
                        AbSettings.G.log("OpenOffice Installation (" + version + ") #2");
                        return false;
                    }
                }
                // The layer key only shows that the version exists; the install folder comes from
                // the UNO key under keybase, read from the user hive first and then the machine
                // hive.
                reg.Close();
                key = keybase + @"UNO\InstallPath";
                reg = Registry.CurrentUser.OpenSubKey(key) ?? Registry.LocalMachine.OpenSubKey(key);
                if (reg == null)
                {
                    return false;
                }
                // GetValue(null) reads the key's default value; a non-string value throws on the
                // cast and ends in the catch, returning false.
                var baseDir = (string)reg.GetValue(null);
                _officePath = baseDir;
                reg.Close();
                AbSettings.G.log("OpenOffice Installation (" + version + ") found");
                IsOpenOffice = true;
                IsLibreOffice = false;
                return true;
            }
            catch (Exception exception)
            {
                AbSettings.G.log("OpenOffice Installation (" + version + ") #3");
                AbSettings.G.log(exception);
                return false;
            }
        }

        static bool InitLibreOfficeEnvironment()
        {
            try
            {
                var keybase32 = @"SOFTWARE\LibreOffice\";
                var keybase64 = @"SOFTWARE\Wow6432Node\LibreOffice\";
                RegistryKey reg;
                // This check goes by the operating system's bitness, not the process's as the
                // OpenOffice check does.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    reg = GetUREKey(keybase32);
                    if (reg == null)
                    {
                        // Reassigning keybase32 makes the InstallPath lookup below use the base
                        // where the URE key was found.
                        keybase32 = keybase64;
                        reg = GetUREKey(keybase64);
                        if (reg == null)
                        {
                            AbSettings.G.log("LibreOffice Installation #1.1");
                            return false;
                        }
                        reg.Close();
                    }
                    else
                    {
                        reg.Close();
                    }
                }
                else
                {
                    reg = GetUREKey(keybase32);
                    if (reg == null)
                    {
                        AbSettings.G.log("LibreOffice Installation #1.2");
                        return false;
                    }
                    reg.Close();
                }
                var key = keybase32 + @"UNO\InstallPath";
                reg = Registry.CurrentUser.OpenSubKey(key) ?? Registry.LocalMachine.OpenSubKey(key);
                if (reg == null)
                {
                    AbSettings.G.log("LibreOffice Installation #2");
                    return false;
                }
                var baseDir = (string)reg.GetValue(null);
                _officePath = baseDir;
                reg.Close();
                AbSettings.G.log("LibreOffice Installation found");
                IsOpenOffice = false;
                IsLibreOffice = true;
                return true;
            }
            catch (Exception exception)
            {
                AbSettings.G.log("LibreOffice Installation #3");
                AbSettings.G.log(exception);
                return false;
            }
        }

        static RegistryKey GetUREKey(string baseKey)
        {
            var key = baseKey + @"Layers\URE\1";
            return Registry.CurrentUser.OpenSubKey(key) ?? Registry.LocalMachine.OpenSubKey(key);
        }

        #endregion



        #region Properties

        static bool _initDone;
        static bool _isInstalled;

        /// <summary>
        /// A successful detection sets exactly one of these to true; both stay false until
        /// IsInstalled has run, or when nothing is found.
        /// </summary>
        public static bool IsOpenOffice;
        public static bool IsLibreOffice;

        #endregion
    }
}
