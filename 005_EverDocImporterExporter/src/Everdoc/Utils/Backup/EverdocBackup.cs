/*
 * Archives a folder into a zip file and restores a folder from one, using the Ionic.Zip library.
 * Both methods touch the mouse cursor and the given progress bar directly, so they expect the WPF
 * UI thread. They show a wait cursor, set the bar to a percentage after each entry and briefly
 * pump the dispatcher so it repaints. Failures are logged and returned as false instead of thrown.
 */
using Everdoc.EverDoc;
using Everdoc.Utils;
using Ionic.Zip;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;

namespace Everdoc.Utils.Backup
{
    class EverdocBackup
    {
        /// <summary>
        /// Returns true only when the whole archive was saved; any exception clears the wait
        /// cursor, is logged and yields false.
        /// </summary>
        public bool Backup(string sourceDirectory, string target, ProgressBar pb)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                using (ZipFile zip = new ZipFile())
                {
                    zip.SaveProgress += 
                        (sender, args) =>
                        {
                            // The EntriesTotal check keeps the percentage division from dividing
                            // by zero.
                            if (args.EventType == ZipProgressEventType.Saving_AfterWriteEntry && args.EntriesSaved > 0 && args.EntriesTotal > 0)
                            {
                                // Integer percentage: with 3 of 8 entries saved, 300 / 8 gives 37.
                                pb.Value = (args.EntriesSaved * 100) / args.EntriesTotal;
                                // Invoking an empty delegate at Background priority waits until
                                // pending higher-priority work, rendering included, has run, so
                                // the bar repaints while the save blocks this thread.
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
                            }
                        };
                    zip.AddDirectory(sourceDirectory);
                    zip.Save(target);
                }
                Mouse.OverrideCursor = null;
                return true;
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = null;
                AbSettings.G.log(e);
                return false;
            }
        }

        public bool Restore(string backup, string targetFolder, ProgressBar pb)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // The archive is opened first, so an unreadable backup throws before the target
                // folder is touched.
                using (ZipFile zip = new ZipFile(backup))
                {
                    if (Directory.Exists(targetFolder))
                    {
                        // The target folder is deleted recursively once the archive has been read and
                        // before extraction, so the restore leaves only what the archive holds.
                        Directory.Delete(targetFolder, true);
                    }
                    Directory.CreateDirectory(targetFolder);

                    zip.ExtractProgress +=
                        (sender, args) =>
                        {
                            if (args.EventType == ZipProgressEventType.Extracting_AfterExtractEntry && args.EntriesExtracted > 0 && args.EntriesTotal > 0)
                            {
                                pb.Value = (args.EntriesExtracted * 100) / args.EntriesTotal;
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate{}));
                            }
                        };
                    zip.ExtractAll(targetFolder, ExtractExistingFileAction.OverwriteSilently);
                }
                Mouse.OverrideCursor = null;
                return true;
            }
            catch (Exception e)
            {
                AbSettings.G.log(e);
                Mouse.OverrideCursor = null;
                return false;
            }
        }
    }
}
