/*
 * Finds an OpenOffice or LibreOffice installation once, in the constructor, and converts documents
 * to PDF with it. Detection tries the registry probes and then a PATH scan, stopping at the first
 * hit; that hit sets _officePath and exactly one of IsOpenOffice and IsLibreOffice. IsInstalled
 * keeps the detection result for the object's lifetime, and SupportedFileTypes and ConvertToPdf
 * both depend on it. Conversion runs soffice headless for LibreOffice, or an external converter
 * program from the application directory for OpenOffice, and waits for it to finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using AbLog.Commons.Interfaces;
using EverDocCommons.Model.Enums;
using Microsoft.Win32;
using ZetaLongPaths;

namespace EverDocEnvironment.Helper
{
    /// <summary>
    /// The OpenOffice or LibreOffice installation that converts word-processor documents to PDF.
    /// It is looked for once, when the environment is made: in the Windows registry first, then as
    /// soffice or libreoffice on the PATH.
    /// </summary>
    public class OpenLibreOfficeEnvironment
    {
        #region Fields

        private readonly IAbLog _log;
        /// <summary>
        /// Directory that holds the converter program used on the OpenOffice route; the LibreOffice
        /// route never reads it.
        /// </summary>
        private readonly string _applicationPath;
        /// <summary>
        /// Stays null until SupportedFileTypes is first read, which distinguishes a list not yet
        /// built from an empty one.
        /// </summary>
        private List<DocumentType> _supportedFileTypes;

        // The LibreOffice program (soffice) or, for OpenOffice, its installation directory.
        private string _officePath = string.Empty;

        #endregion

        public OpenLibreOfficeEnvironment(IAbLog log, string applicationPath)
        {
            _log = log;
            _applicationPath = applicationPath;

            // Detection runs only here, and IsInstalled has no setter, so a later installation is
            // not noticed by this object.
            IsInstalled = IsOpenLibreOfficeInstalled();
        }

        #region Properties

        /// <summary>
        /// Built on first access and then reused, so callers share and can change the same list.
        /// It is empty when no installation was found, as then nothing can be converted.
        /// </summary>
        public List<DocumentType> SupportedFileTypes
        {
            get
            {
                if (_supportedFileTypes != null)
                    return _supportedFileTypes;
                _supportedFileTypes = new List<DocumentType>();
                if (IsInstalled)
                    _supportedFileTypes.AddRange(new List<DocumentType>
                    {
                        DocumentType.Doc,
                        DocumentType.Docx,
                        DocumentType.Rtf,
                        DocumentType.Odt
                    });

                return _supportedFileTypes;
            }
        }

        public bool IsInstalled { get; }

        public bool IsOpenOffice { get; private set; }

        public bool IsLibreOffice { get; private set; }

        public string Version
        {
            get
            {
                // Only IsLibreOffice is checked, so this also says OpenOffice when nothing was
                // found at all.
                return IsLibreOffice ? "LibreOffice" : "OpenOffice";
            }
        }

        #endregion

        #region Funktions

        /// <summary>
        /// Returns without doing anything when no installation or program path is known.
        /// LibreOffice errors are logged and rethrown, while OpenOffice errors are only logged.
        /// </summary>
        public void ConvertToPdf(string inputFile, string outputFullPath)
        {
            // The path can be empty or null when the OpenOffice InstallPath key has no default
            // value, because that value is cast and stored unchecked.
            if (IsInstalled && !string.IsNullOrWhiteSpace(_officePath))
            {
                // LibreOffice names its output after the input, so it is written into the target
                // directory and renamed afterwards. For example, C:\in\report.docx with target
                // D:\out\x.pdf is produced as D:\out\report.pdf and then moved to D:\out\x.pdf.
                var outputPath = ZlpPathHelper.GetDirectoryPathNameFromFilePath(outputFullPath);
                var outputFile = ZlpPathHelper.GetFileNameWithoutExtension(inputFile) + ".pdf";

                if (IsLibreOffice)
                {
                    try
                    {
                        // -env:UserInstallation expects a file URL, so the profile directory under
                        // the output folder is passed through Uri.AbsoluteUri. This keeps the run
                        // apart from the user's default LibreOffice profile.
                        var profile = new Uri(ZlpPathHelper.Combine(outputPath, "LibreOffice_Conversion")).AbsoluteUri;
                        // Each path is quoted so that paths containing spaces stay one argument;
                        // writer_pdf_Export is the Writer PDF export filter.
                        var arguments = "--headless --invisible \"-env:UserInstallation=" + profile + "\" --convert-to pdf:writer_pdf_Export \"" + inputFile + "\" --outdir \"" + outputPath + "\"";
                        // With UseShellExecute off, _officePath must name the program file itself,
                        // which both LibreOffice probes ensure.
                        var process = Process.Start(new ProcessStartInfo(_officePath, arguments) { UseShellExecute = false, CreateNoWindow = true });
                        // WaitForExit has no timeout here, so the call blocks until soffice exits.
                        if (process != null)
                            process.WaitForExit();

                        ZlpIOHelper.MoveFile(ZlpPathHelper.Combine(outputPath, outputFile), outputFullPath);
                    }
                    catch (Exception exception)
                    {
                        _log?.Error("LibreOffice conversion failed", exception);
                        throw;
                    }
                }
                else if (IsOpenOffice)
                {
                    try
                    {
                        // The converter gets the full target path directly, so this route needs no
                        // rename step.
                        var arguments = "\"" + inputFile + "\" \"" + outputFullPath + "\"";
                        var process = Process.Start(ZlpPathHelper.Combine(_applicationPath, "NGS.Templater.Converter.Exe.exe"), arguments);
                        if (process != null)
                            process.WaitForExit();
                    }
                    catch (Exception exception)
                    {
                        _log?.Error("OpenOffice conversion failed", exception);
                    }
                }
            }
        }

        #endregion

        #region Methoden

        private bool IsOpenLibreOfficeInstalled()
        {
            // Order sets priority: OpenOffice 3, then 4, then LibreOffice, then the PATH; the
            // first hit sets _officePath and the IsOpenOffice and IsLibreOffice flags.
            return InitOpenOfficeEnvironment("3") || InitOpenOfficeEnvironment("4") || InitLibreOfficeEnvironment() || InitLibreOfficeFromPath();
        }

        /// <summary>
        /// The version string picks the Layers\OpenOffice\&lt;version&gt; key; only the presence of
        /// that key is tested.
        /// </summary>
        private bool InitOpenOfficeEnvironment(string version)
        {
            try
            {
                const string keybase32 = @"SOFTWARE\OpenOffice\";
                const string keybase64 = @"SOFTWARE\Wow6432Node\OpenOffice\";
                // A pointer size of 8 bytes means a 64-bit process, which reads the Wow6432Node
                // view where 32-bit OpenOffice registers.
                var keybase = Marshal.SizeOf(typeof(IntPtr)) == 8 ? keybase64 : keybase32;
                var key = keybase + @"Layers\OpenOffice\" + version;
                // The current user's hive is checked first, then the local machine hive.
                var reg = Registry.CurrentUser.OpenSubKey(key);
                if (reg == null)
                    reg = Registry.LocalMachine.OpenSubKey(key);
                if (reg == null)
                {
                    // A 32-bit process gets a second try under Wow6432Node before it gives up.
                    if (keybase == keybase32)
                    {
                        key = keybase64 + @"Layers\OpenOffice\" + version;
                        reg = Registry.CurrentUser.OpenSubKey(key) ?? Registry.LocalMachine.OpenSubKey(key);
                        if (reg == null)
                        {
                            _log?.Info("OpenOffice Installation (" + version + ") #1");
                            return false;
                        }
                    }
                    else //keybase == keybase64
                    {
                        _log?.Info("OpenOffice Installation (" + version + ") #2");
                        return false;
                    }
                }
                reg.Close();
                // InstallPath is read under keybase, the base chosen by process size, not the key
                // that matched above.
                key = keybase + @"UNO\InstallPath";
                reg = Registry.CurrentUser.OpenSubKey(key) ?? Registry.LocalMachine.OpenSubKey(key);
                if (reg == null)
                {
                    return false;
                }
                // The directory is stored as it is, not joined with a program name, which matches
                // the OpenOffice meaning of _officePath.
                var baseDir = (string)reg.GetValue(null);
                _officePath = baseDir;
                reg.Close();
                _log?.Info("OpenOffice Installation (" + version + ") found");
                IsOpenOffice = true;
                IsLibreOffice = false;
                return true;
            }
            catch (Exception exception)
            {
                _log?.Error("OpenOffice Installation (" + version + ") #3", exception);
                return false;
            }
        }

        private bool InitLibreOfficeEnvironment()
        {
            try
            {
                var keybase32 = @"SOFTWARE\LibreOffice\";
                var keybase64 = @"SOFTWARE\Wow6432Node\LibreOffice\";
                RegistryKey reg;
                // On a 64-bit system the plain key is tried first, then Wow6432Node. keybase32 is
                // overwritten with whichever base matched, so the InstallPath lookup below uses
                // that same base.
                if (Environment.Is64BitOperatingSystem)
                {
                    reg = GetUREKey(keybase32);
                    if (reg == null)
                    {
                        keybase32 = keybase64;
                        reg = GetUREKey(keybase64);
                        if (reg == null)
                        {
                            _log?.Info("LibreOffice Installation #1.1");
                            return false;
                        }
                        // The URE key only shows that an installation exists, so it is closed at
                        // once.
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
                        _log?.Info("LibreOffice Installation #1.2");
                        return false;
                    }
                    reg.Close();
                }
                var key = keybase32 + @"UNO\InstallPath";
                reg = Registry.CurrentUser.OpenSubKey(key) ?? Registry.LocalMachine.OpenSubKey(key);
                if (reg == null)
                {
                    _log?.Info("LibreOffice Installation #2");
                    return false;
                }
                // The key's default value is the program directory that holds soffice.exe.
                var baseDir = (string)reg.GetValue(null);
                // soffice.exe is appended here so that ConvertToPdf can start the program
                // directly.
                _officePath = ZlpPathHelper.Combine(baseDir, "soffice.exe");
                reg.Close();
                _log?.Info("LibreOffice Installation found");
                IsOpenOffice = false;
                IsLibreOffice = true;
                return true;
            }
            catch (Exception exception)
            {
                _log?.Error("LibreOffice Installation #3", exception);
                return false;
            }
        }

        /// <summary>
        /// Returns the Layers\URE\1 key from the current user hive, or else from the local machine
        /// hive, and null when neither has it; the caller must close a non-null key.
        /// </summary>
        private static RegistryKey GetUREKey(string baseKey)
        {
            var key = baseKey + @"Layers\URE\1";
            return Registry.CurrentUser.OpenSubKey(key) ?? Registry.LocalMachine.OpenSubKey(key);
        }

        /// <summary>
        /// A LibreOffice that is not in the registry (as on Linux) is found as soffice or
        /// libreoffice in a directory of the PATH.
        /// </summary>
        private bool InitLibreOfficeFromPath()
        {
            string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;

            // PATH is split on the platform separator (';' on Windows, ':' elsewhere) with empty
            // entries dropped. Directories are searched in PATH order, and within each one
            // soffice.exe, then soffice, then libreoffice; the first existing file wins.
            foreach (string directory in path.Split(new[] { System.IO.Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                foreach (string program in new[] { "soffice.exe", "soffice", "libreoffice" })
                {
                    string candidate = ZlpPathHelper.Combine(directory, program);
                    if (ZlpIOHelper.FileExists(candidate))
                    {
                        _officePath = candidate;
                        _log?.Info("LibreOffice Installation found on the PATH (" + candidate + ")");
                        IsOpenOffice = false;
                        IsLibreOffice = true;
                        return true;
                    }
                }
            }

            // Reached when no registry probe and no PATH directory found a program, so IsInstalled
            // becomes false.
            _log?.Info("LibreOffice Installation #4");
            return false;
        }

        #endregion
    }
}
