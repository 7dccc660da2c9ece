/*
 * Backs up and restores an application's roaming folder and library folder as one zip archive
 * through DotNetZip, showing progress on a WPF ProgressBar. Backup zips the roaming folder. When
 * the library lives elsewhere, Backup replaces the roaming copy's PrintLibrary entries with the
 * library folder stored under that name. Restore clears the target's subfolders and extracts the
 * archive into it. Both run synchronously on the calling thread with a wait cursor, and report
 * failure by logging and returning false instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ionic.Zip;
using ZetaLongPaths;
using System.Windows.Threading;

namespace EverDocImporterExporter
{
    class EverdocBackup
    {
        /// <summary>
        /// Entry-name prefix for the library content in the archive, so Restore recreates the
        /// library as a subfolder of the target.
        /// </summary>
        private static readonly string EverDocLibraryContent = "PrintLibrary";

        /// <summary>
        /// The progress handler sets pb.Value directly while the save runs on the calling thread,
        /// so pb must belong to that thread.
        /// </summary>
        public bool Backup(string everDocRoamingFolder, string everDocLibraryFolder, string target, ProgressBar pb)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                using (var zip = new ZipFile())
                {
                    zip.SaveProgress += (sender, args) =>
                                           {
                                               if (args.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
                                               {
                                                   if (args.EntriesSaved > 0 && args.EntriesTotal > 0)
                                                   {
                                                       // Integer percentage, e.g. 3 of 12 entries saved
                                                       // gives 300 / 12 = 25.
                                                       pb.Value = (args.EntriesSaved) * 100 / (args.EntriesTotal);
                                                       // Invoking an empty delegate at Background priority
                                                       // waits until the dispatcher has done
                                                       // higher-priority work such as rendering, so the bar
                                                       // repaints while the save blocks the thread.
                                                       Application.Current.Dispatcher.Invoke(
                                                           DispatcherPriority.Background,
                                                           new Action(delegate { }));
                                                   }
                                               }
                                           };
                    // When the library lies inside the roaming folder, the roaming folder already
                    // holds the library, so it is zipped once as it stands.
                    if ((everDocLibraryFolder + "\\").StartsWith(everDocRoamingFolder.TrimEnd('\\') + "\\"))
                    {
                        // The condition appends a backslash to both paths, so a sibling such as
                        // C:\Data\Roam2 does not count as inside C:\Data\Roam, while the library
                        // being the roaming folder itself does.
                        zip.AddDirectory(everDocRoamingFolder, ""); // add complete roaming folder
                    }
                    else
                    {
                        // Matching entries are collected and removed in one call after the loop,
                        // because removing them inside the indexed loop would shift later entries.
                        var exclude = new System.Collections.Generic.List<ZipEntry>();
                        zip.AddDirectory(everDocRoamingFolder, ""); // add complete roaming folder
                        for (var i = 0; i < zip.Count; i++)
                        {
                            var entry = zip[i];
                            // Entry names use forward slashes. This drops the roaming copy of
                            // everything under the library prefix and the two log files at the
                            // archive root before the real library folder is added.
                            if (entry.FileName.StartsWith(EverDocLibraryContent + "/") || entry.FileName.Equals("logfile.log") || entry.FileName.Equals("importer.log"))
                            {
                                exclude.Add(entry);
                            }
                        }
                        zip.RemoveEntries(exclude);
                        zip.AddDirectory(everDocLibraryFolder, EverDocLibraryContent); // add complete library folder
                    }
                    zip.Save(target);

                    Mouse.OverrideCursor = null;

                    return true;
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;

                // Any exception, including one from Save, ends here, so callers must check the
                // return value.
                AbSettings.G.log("Exception while accessing directory \"" + everDocLibraryFolder + "\" with target \"" + target + "\".");
                AbSettings.G.log(ex);
                return false;
            }
        }

        public bool Restore(string backup, string targetFolder, ProgressBar pb)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // The archive is opened before anything is deleted, so a missing or unreadable
                // backup fails with the target untouched.
                using (var zip = new ZipFile(backup))
                {
                    // remove existing subfolders of the target, once the archive has been read
                    if (ZlpIOHelper.DirectoryExists(targetFolder))
                    {
                        ZlpDirectoryInfo dirInfo = new ZlpDirectoryInfo(targetFolder);
                        ZlpDirectoryInfo[] subdirs = dirInfo.GetDirectories();
                        // Each subfolder is deleted recursively, but files directly in the target
                        // stay.
                        foreach (ZlpDirectoryInfo subdir in subdirs) subdir.Delete(true);
                    }
                    else
                    {
                        ZlpIOHelper.CreateDirectory(targetFolder);
                    }

                    zip.ExtractProgress += (sender, args) =>
                                           {
                                               if (args.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
                                               {
                                                   if (args.EntriesExtracted > 0 && args.EntriesTotal > 0)
                                                   {
                                                       // Same formula as in Backup, e.g. 5 of 20 entries
                                                       // gives 25.
                                                       pb.Value = (args.EntriesExtracted) * 100 / (args.EntriesTotal);
                                                       Application.Current.Dispatcher.Invoke(
                                                           DispatcherPriority.Background,
                                                           new Action(delegate { }));
                                                   }
                                               }
                                           };

                    // OverwriteSilently lets archived files replace the top-level files kept above
                    // without raising an error.
                    zip.ExtractAll(targetFolder, ExtractExistingFileAction.OverwriteSilently);

                    Mouse.OverrideCursor = null;

                    return true;
                }
            }
            catch (Exception ex)
            {
                AbSettings.G.log("Exception while storing backup file \"" + backup + "\" to target \"" + targetFolder + "\".");
                AbSettings.G.log(ex);

                Mouse.OverrideCursor = null;

                return false;
            }
        }

    }
}
