/*
 * Packs EverDoc's roaming data (the Index and database folders) and its document library into one
 * ZIP archive with a serialized Configuration entry, and unpacks such archives back onto disk.
 * Backup always writes V2 archives. Restore reads the configuration entry: archives without a
 * readable one go down the V1 path, V2 archives go to RestoreV2, and any other version throws. The
 * library is stored under PrintLibrary when it sits at the roaming folder's default location and
 * under customLibraryFolder otherwise, and the restore routines strip that prefix again. When a
 * default-location library is restored into a different roaming folder, RestoreV2 rewrites the
 * library path in the SQLite database and in the JSON maps under Index, keeping the old database
 * file and Index folder aside until the rewrite succeeds. Errors inside the backup and the two
 * restore routines are logged and turned into a false result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using AbFlexTrans;
using AbSettings;
using AbSettingsKeeper;
using AbSettingsKeeper.Managers;
using AbWizard;
using AbWizard.Generic;
using AbWizard.Screens;
using DapperExtensions;
using DapperExtensions.Sql;
using Ionic.Zip;
using Microsoft.Win32;
using EverDocImporterExporter.Model;
using EverDocSettings = Everdoc.Properties.Settings;
using Everdoc.database;
using Everdoc.Models;
using Everdoc.Models.Enums;
using Everdoc.Utils;
using ZetaLongPaths;

namespace EverDocImporterExporter
{
	public static class EverDocBackup
	{
		/// <summary>
		/// Shared names for archive entries and files: the folder names serve both as folder names
		/// under the roaming folder and as top-level directory names inside the ZIP, so changing
		/// one stops restore from finding entries in existing archives.
		/// </summary>
		private static readonly string _printLibraryString = "PrintLibrary";
		private static readonly string _databaseFileString = "everdoc.s3db";
		private static readonly string _databaseBackupFileString = "everdoc.backup";
		private static readonly string _customLibraryFolderString = "customLibraryFolder";
		private static readonly string _configFileString = "config.cfg";

		private static readonly string _indexDirectoryString = "Index";
		private static readonly string _indexBackupDirectoryString = "Index_backup";

		/// <summary>
		/// JSON maps inside the Index folder whose values hold document paths;
		/// UpdateDocumentFilePaths rewrites them when the library location changes.
		/// </summary>
		private static readonly string _libraryMapFileString = "hm.json";
		private static readonly string _libraryBackupMapFileString = "hmb.json";

		private static readonly string _databaseDirectoryString = "database";

		/// <summary>
		/// Writes a V2 archive at target and returns true only after zip.Save completes; when pb is
		/// given it advances once per saved entry. Any existing file at target is deleted first,
		/// and a missing library, Index or database folder yields false.
		/// </summary>
		public static bool Backup(string everDocRoamingFolder, string everDocLibraryFolder, string target,
								  ProgressBar pb)
		{
			G.log(string.Format("Starting backup V2 ({0}, {1}, {2})", everDocRoamingFolder, everDocLibraryFolder, target));

			try
			{
				if (ZlpIOHelper.FileExists(target))
				{
					G.log(string.Format("ZIP file already exists. Deleting. ({0})", target));
					ZlpIOHelper.DeleteFile(target);
				}

				if (!ZlpIOHelper.DirectoryExists(everDocLibraryFolder))
				{
					G.log(string.Format("EverDoc library folder does not exists. ({0})", everDocLibraryFolder));
					return false;
				}

				using (ZipFile zip = new ZipFile(target))
				{
					// With AsNecessary an entry name is stored in UTF-8 only when the default
					// encoding cannot represent it, so non-ASCII document names survive the round
					// trip.
					zip.AlternateEncodingUsage = ZipOption.AsNecessary;
					zip.AlternateEncoding = new System.Text.UTF8Encoding();

					if (pb != null)
					{
						zip.SaveProgress += (sender, args) =>
						{
							if (args.EventType == ZipProgressEventType.Saving_AfterWriteEntry &&
								args.EntriesSaved > 0 && args.EntriesTotal > 0)
							{
								// Percentage of entries saved, e.g. 3 of 12 gives 25. The empty
								// Invoke at Background priority waits until the dispatcher has
								// processed queued higher-priority work such as rendering, so the
								// bar can repaint while the save runs on the calling thread.
								pb.Value = ((args.EntriesSaved * 100) / (double)args.EntriesTotal);
								Application.Current.Dispatcher.Invoke(
									DispatcherPriority.Background, new Action(() => { }));
							}
						};
					}

					var indexFolder = ZlpPathHelper.Combine(everDocRoamingFolder, _indexDirectoryString);
					if (!ZlpIOHelper.DirectoryExists(indexFolder))
					{
						G.log(string.Format("Index folder does not exists. ({0})", indexFolder));
						return false;
					}

					var databaseFolder = ZlpPathHelper.Combine(everDocRoamingFolder, _databaseDirectoryString);
					if (!ZlpIOHelper.DirectoryExists(databaseFolder))
					{
						G.log(string.Format("Database folder does not exists. ({0})", databaseFolder));
						return false;
					}

					G.log(string.Format("Adding index folder. ({0})", indexFolder));
					// AddDirectory only queues entries; nothing is read or written until zip.Save,
					// which is also when SaveProgress fires.
					zip.AddDirectory(indexFolder, _indexDirectoryString);

					G.log(string.Format("Adding database folder. ({0})", databaseFolder));
					zip.AddDirectory(databaseFolder, _databaseDirectoryString);

					G.log(string.Format("Adding backup version ({0})", BackupVersion.V2));

					// EverDocLibraryPath records the source library location, so RestoreV2 can
					// either extract to it again (custom path) or compare it with the new default
					// location and rewrite stored paths.
					var configuration = new Configuration()
					{
						BackupVersion = BackupVersion.V2,
						EverDocLibraryPath = everDocLibraryFolder,

					};

					// The top-level archive folder tells restore which layout to expect:
					// PrintLibrary for a library at the roaming folder's default location,
					// customLibraryFolder for anywhere else.
					if (IsEverDocLibraryinDefaultFolder(everDocRoamingFolder, everDocLibraryFolder))
					{
						configuration.IsCustomPath = false;

						G.log(string.Format("Adding printLibrary folder. ({0})", everDocLibraryFolder));
						zip.AddDirectory(everDocLibraryFolder, _printLibraryString);
					}
					else
					{
						configuration.IsCustomPath = true;
						zip.AddDirectory(everDocLibraryFolder, _customLibraryFolderString);
					}
					
					// GetConfiguration treats a config.cfg that deserializes as Configuration as
					// the marker of a V2 archive.
					var configXml = SerializationHelper.Serialize(configuration);
					zip.AddEntry(_configFileString, configXml, System.Text.Encoding.UTF8);

					zip.Save(target);
					return true;
				}
			}
			catch (Exception e)
			{
				G.log(string.Format("Exception while accessing directory \"{0}\" with target \"{1}\".", everDocLibraryFolder, target));
				G.log(e);
				return false;
			}
		}

		/// <summary>
		/// config.cfg decides the routine: a missing entry, or one that does not deserialize as
		/// Configuration, means V1. Exceptions from opening the archive and the unsupported-version
		/// exception are not caught here and reach the caller.
		/// </summary>
		public static bool Restore(string sourceBackupFilePath, string targetRoamingFolder, ProgressBar pb)
		{
			using (ZipFile zip = ZipFile.Read(sourceBackupFilePath))
			{
				var configuration = GetConfiguration(zip);

				if (configuration == null)
				{
					return RestoreV1(zip, sourceBackupFilePath, targetRoamingFolder, pb);
				}
				
				var backupVersion = configuration.BackupVersion;

				switch (backupVersion)
				{
					case BackupVersion.V2:
						return RestoreV2(configuration, zip, sourceBackupFilePath, targetRoamingFolder, pb);

					default:
						throw new InvalidOperationException("Unsupported backup version detected.");
				}
			}
		}

		/// <summary>
		/// If config.cfg is present, its whole text is used as the library folder path. Library
		/// files go to that path, and Index and database go to the roaming folder. Without
		/// config.cfg, every entry is extracted relative to the roaming folder, overwriting
		/// existing files.
		/// </summary>
		private static bool RestoreV1(ZipFile zip, string sourceBackupFilePath, string targetRoamingFolder, ProgressBar pb)
		{
			G.log(string.Format("Restoring backup V1 ({0}, {1}", sourceBackupFilePath, targetRoamingFolder));
			
			try
			{
				if (!ZlpIOHelper.DirectoryExists(targetRoamingFolder))
				{
					ZlpIOHelper.CreateDirectory(targetRoamingFolder);
				}

				// Must be attached before any Extract call so that every extracted entry advances
				// pb.
				CreateZipProgressListener(zip, pb);

				if (zip.ContainsEntry(_configFileString))
				{
					ZipEntry config = zip[_configFileString];
					string configString;
					using (MemoryStream ms = new MemoryStream())
					{
						config.Extract(ms);

						ms.Position = 0;
						StreamReader reader = new StreamReader(ms);
						configString = reader.ReadToEnd();	
					}

					var libraryDirectory = new ZlpDirectoryInfo(configString);

					if (!libraryDirectory.Exists)
					{
						libraryDirectory.Create();
					}

					// Prefix plus one separator: customLibraryFolder is 19 characters, so 20 are
					// cut. customLibraryFolder/docs/a.pdf becomes docs/a.pdf, which Extract then
					// places under the library folder.
					var prefixLength = _customLibraryFolderString.Length + 1;
					zip.ToList().ForEach(delegate(ZipEntry zipEntry)
					{
						if (zipEntry.FileName.StartsWith(_customLibraryFolderString) &&
							!zipEntry.IsDirectory)
						{
							var relativeFileName = zipEntry.FileName.Substring(prefixLength, zipEntry.FileName.Length - prefixLength);
							zipEntry.FileName = relativeFileName;
							zipEntry.Extract(libraryDirectory.OriginalPath,ExtractExistingFileAction.OverwriteSilently);
						}
					});

					// With name = * and a directory, ExtractSelectedEntries picks every entry in
					// that archive folder and keeps the folder in the output path, recreating
					// roaming/Index and roaming/database.
					zip.ExtractSelectedEntries("name = *", _indexDirectoryString, targetRoamingFolder, ExtractExistingFileAction.OverwriteSilently);
					zip.ExtractSelectedEntries("name = *", _databaseDirectoryString, targetRoamingFolder, ExtractExistingFileAction.OverwriteSilently);
				}
				else
				{
					zip.ExtractAll(targetRoamingFolder, ExtractExistingFileAction.OverwriteSilently);
				}

				return true;
			}
			catch (Exception e)
			{
				G.log(string.Format("Exception while restoring backup file \"{0}\" to target \"{1}\".", sourceBackupFilePath, targetRoamingFolder));
				G.log(e);
				return false;
			}
		}

		/// <summary>
		/// Has three cases. A custom library path is extracted back to the saved path. A default
		/// library whose new default path equals the saved one is extracted as is. A default
		/// library whose path differs is extracted and has its stored paths rewritten, with
		/// rollback on failure. The LibraryFolder setting is written before any extraction.
		/// </summary>
		private static bool RestoreV2(Configuration configuration, ZipFile zip, string sourceBackupFilePath, string targetRoamingFolder, ProgressBar pb)
		{
			G.log(string.Format("Restoring backup V2 (Backup file: {0}, Target roaming folder: {1}, CustomPath: {2}", sourceBackupFilePath, targetRoamingFolder, configuration.IsCustomPath));

			try
			{
				if (!ZlpIOHelper.DirectoryExists(targetRoamingFolder))
				{
					ZlpIOHelper.CreateDirectory(targetRoamingFolder);
				}

				// For a default-location library the setting points at the new roaming folder's
				// PrintLibrary, not at the saved path.
				UpdateSettingsFile(configuration.IsCustomPath ? configuration.EverDocLibraryPath : ZlpPathHelper.Combine(targetRoamingFolder, _printLibraryString));
				CreateZipProgressListener(zip, pb);

				if (configuration.IsCustomPath)
				{
					//Just extract zip to everdoc library path
					var libraryDirectory = new ZlpDirectoryInfo(configuration.EverDocLibraryPath);
					if (!libraryDirectory.Exists)
					{
						libraryDirectory.Create();
					}

					var prefixLength = _customLibraryFolderString.Length + 1;
					zip.ToList().ForEach(delegate(ZipEntry zipEntry)
					{
						try
						{
							if (zipEntry.FileName.StartsWith(_customLibraryFolderString) && !zipEntry.IsDirectory)
							{
								var relativeFileName = zipEntry.FileName.Substring(prefixLength, zipEntry.FileName.Length - prefixLength);
								zipEntry.FileName = relativeFileName;
								zipEntry.Extract(libraryDirectory.OriginalPath, ExtractExistingFileAction.OverwriteSilently);
							}
						}
						catch (Exception)
						{
							// Logs which entry failed, then rethrows so the outer catch returns
							// false; entries extracted before it stay on disk.
							G.log(string.Format("Exception occurred while extracting file '{0}' to folder '{1}'", zipEntry.FileName, libraryDirectory.OriginalPath));
							throw;
						}
					});

					zip.ExtractSelectedEntries("name = *", _indexDirectoryString, targetRoamingFolder, ExtractExistingFileAction.OverwriteSilently);
					zip.ExtractSelectedEntries("name = *", _databaseDirectoryString, targetRoamingFolder, ExtractExistingFileAction.OverwriteSilently);
				}
				else
				{
					//We have to update the database path and create a new hashmap
					var targetLibaryPath = ZlpPathHelper.Combine(targetRoamingFolder, _printLibraryString);

					// Plain case-sensitive Equals: for roaming C:\R the target is
					// C:\R\PrintLibrary, and a saved path C:\Old\PrintLibrary, or the same path in
					// different casing, takes the rewrite branch.
					if (!targetLibaryPath.Equals(configuration.EverDocLibraryPath)) //defaults differ
					{
						var databaseFilePath = ZlpPathHelper.Combine(targetRoamingFolder, _databaseDirectoryString, _databaseFileString);
						var databaseBackupFilePath = ZlpPathHelper.Combine(targetRoamingFolder, _databaseDirectoryString, _databaseBackupFileString);
						var indexDirectoryPath = ZlpPathHelper.Combine(targetRoamingFolder, _indexDirectoryString);
						var indexBackupDirectoryPath = ZlpPathHelper.Combine(targetRoamingFolder, _indexBackupDirectoryString);
						// Lets rollback restore the old Index only when it was actually moved
						// aside.
						var indexBackedUp = false;

						try
						{
							//Backup files                 
							if (File.Exists(databaseFilePath))
							{
								// The current database is moved to everdoc.backup, replacing any
								// older one, so the catch block can put it back.
								ZlpIOHelper.MoveFile(databaseFilePath, databaseBackupFilePath, true);
							}

							//Extract database to temp dir
							var dbEntry = ZlpPathHelper.Combine(_databaseDirectoryString, _databaseFileString);
							// Extracting database/everdoc.s3db under the roaming folder writes
							// directly to databaseFilePath.
							zip[dbEntry].Extract(targetRoamingFolder, ExtractExistingFileAction.OverwriteSilently);

							//Updatedatabase                    
							G.log("Updating database...");
							// UpdateDatabase throws if the extracted file is missing, which sends
							// control into the rollback below.
							UpdateDatabase(databaseFilePath, targetLibaryPath);

							//Update hasmap                  
							if (Directory.Exists(indexDirectoryPath))
							{
								// Moving the old Index away before extraction means the new Index
								// holds only archived files, not leftovers from the current
								// installation.
								ZlpIOHelper.MoveDirectory(indexDirectoryPath, indexBackupDirectoryPath);
								indexBackedUp = true;
							}

							//Extract hashmap and print library                    
							zip.ExtractSelectedEntries("name = *", _indexDirectoryString, targetRoamingFolder, ExtractExistingFileAction.OverwriteSilently);

							// PrintLibrary is 12 characters, so 13 are cut: PrintLibrary/a.pdf
							// becomes a.pdf under targetLibaryPath.
							var prefixLength = _printLibraryString.Length + 1;
							zip.ToList().ForEach(delegate(ZipEntry zipEntry)
							{
								try
								{
									if (zipEntry.FileName.StartsWith(_printLibraryString) && !zipEntry.IsDirectory)
									{
										var relativeFileName = zipEntry.FileName.Substring(prefixLength, zipEntry.FileName.Length - prefixLength);
										zipEntry.FileName = relativeFileName;
										zipEntry.Extract(targetLibaryPath, ExtractExistingFileAction.OverwriteSilently);
									}
								}
								catch (Exception e)
								{
									G.log(string.Format("Exception occurred while extracting file '{0}' to folder '{1}'",
														zipEntry.FileName, targetLibaryPath));
									throw;
								}
							});

							Console.WriteLine("Updating LibraryMap...");
							// Both paths are lower-cased because UpdateDocumentFilePaths compares
							// them against lower-cased map values.
							UpdateLibraryMap(indexDirectoryPath, configuration.EverDocLibraryPath.ToLower(), targetLibaryPath.ToLower());

							//Delete db backup
							ZlpIOHelper.DeleteFile(databaseBackupFilePath);
							ZlpIOHelper.DeleteDirectory(indexBackupDirectoryPath, true);
						}
						catch (Exception e)
						{
							G.log("Error while updating database with new EverDoc Library path");

							// Rollback restores the old database and Index, then rethrows so the
							// outer catch logs and returns false; library files already extracted
							// are not removed.
							if (File.Exists(databaseBackupFilePath))
								ZlpIOHelper.MoveFile(databaseBackupFilePath, databaseFilePath, true);

							if (indexBackedUp)
							{
								if (Directory.Exists(indexDirectoryPath))
									ZlpIOHelper.DeleteDirectory(indexDirectoryPath, true);

								ZlpIOHelper.MoveDirectory(indexBackupDirectoryPath, indexDirectoryPath);
							}

							throw;
						}
					}
					else
					{
						// Paths already match, so the archive is extracted unchanged; config.cfg
						// also lands in the roaming folder and is deleted afterwards.
						zip.ExtractAll(targetRoamingFolder, ExtractExistingFileAction.OverwriteSilently);
						var configPath = ZlpPathHelper.Combine(targetRoamingFolder, _configFileString);
						if (ZlpIOHelper.FileExists(configPath))
						{
							ZlpIOHelper.DeleteFile(configPath);
						}
                	}
				}

				return true;
			}
			catch (Exception e)
			{
				G.log(string.Format("Exception while restoring backup file \"{0}\" to target \"{1}\".", sourceBackupFilePath, targetRoamingFolder));
				G.log(e);
				return false;
			}
		}

		/// <summary>
		/// Persists the library folder under the LibraryFolder key through an XML-backed
		/// SettingsKeeper for EverDoc.
		/// </summary>
		private static void UpdateSettingsFile(string everDocLibraryFolder)
		{
			var settingsKeeper = new SettingsKeeper(ManagerType.XML, "EverDoc", true);
			settingsKeeper.SetEntry("LibraryFolder", everDocLibraryFolder);
		}

		/// <summary>
		/// Applies the path rewrite to hm.json and hmb.json in the Index folder, skipping whichever
		/// one is missing.
		/// </summary>
		private static void UpdateLibraryMap(string indexDirectoryPath, string oldEverDocLibraryPath, string newEverDocLibraryPath)
		{
			string libraryMapFilePath = ZlpPathHelper.Combine(indexDirectoryPath, _libraryMapFileString);
			string libraryBackupMapFilePath = ZlpPathHelper.Combine(indexDirectoryPath, _libraryBackupMapFileString);

			if (ZlpIOHelper.FileExists(libraryMapFilePath))
			{
				UpdateDocumentFilePaths(libraryMapFilePath, oldEverDocLibraryPath, newEverDocLibraryPath);
			}        

			if (ZlpIOHelper.FileExists(libraryBackupMapFilePath))
			{
				UpdateDocumentFilePaths(libraryBackupMapFilePath, oldEverDocLibraryPath, newEverDocLibraryPath);
            }
		}

		/// <summary>
		/// Values are lower-cased before matching, so a value is rewritten whenever its lower-cased
		/// form contains the old path, and rewritten values are stored in lower case; values that
		/// do not match keep their casing. E.g. old c:\lib and new d:\r\printlibrary turn
		/// C:\Lib\a.pdf into d:\r\printlibrary\a.pdf.
		/// </summary>
		private static void UpdateDocumentFilePaths(string filePath, string oldEverDocLibraryPath, string newEverDocLibraryPath)
		{
			var hashmap= SerializationHelper.JsonDeserializeFromFile<Dictionary<int,string>>(filePath);

			// The loop enumerates keys from hashmap while writing only to this copy, so it never
			// modifies the dictionary it iterates.
			var newDocumentPaths = hashmap.ToDictionary(entry => entry.Key,
										   entry => entry.Value);

			var keys = hashmap.Keys;
			foreach (var key in keys)
			{
				var filePathLower = newDocumentPaths[key].ToLower();

				if(filePathLower.Contains(oldEverDocLibraryPath))
				{
					newDocumentPaths[key] = filePathLower.Replace(oldEverDocLibraryPath, newEverDocLibraryPath);	
				}
			}

			SerializationHelper.JsonSerializeToFile(newDocumentPaths, filePath);
		}
		
		/// <summary>
		/// Uses the same percentage scheme as the save progress in Backup, but for extraction
		/// events; with a null pb no handler is added.
		/// </summary>
		private static void CreateZipProgressListener(ZipFile zip, ProgressBar pb)
		{
			if (pb != null)
			{
				zip.ExtractProgress += (sender, args) =>
				{
					if (args.EventType == ZipProgressEventType.Extracting_AfterExtractEntry
						&& args.EntriesExtracted > 0 && args.EntriesTotal > 0)
					{
						pb.Value = ((args.EntriesExtracted*100)/(double) args.EntriesTotal);
						Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
					}
				};
			}
		}

		/// <summary>
		/// Case-insensitive comparison with roaming\PrintLibrary: roaming C:\R and library
		/// c:\r\printlibrary count as the default location.
		/// </summary>
		private static bool IsEverDocLibraryinDefaultFolder(string roamingPath, string libraryPath)
		{
			var roamingLibraryPath = ZlpPathHelper.Combine(roamingPath, _printLibraryString);
			var lowerCaseLibraryPath = libraryPath.ToLower();
			return roamingLibraryPath.ToLower().Equals(lowerCaseLibraryPath);
		}

		/// <summary>
		/// Returns null when config.cfg is missing or its text does not deserialize as a
		/// Configuration; Restore treats that as a V1 archive.
		/// </summary>
		private static Configuration GetConfiguration(ZipFile zip)
		{
			if(zip.ContainsEntry(_configFileString))
			{
				ZipEntry zipEntry = zip[_configFileString];
				string xml;

				using (MemoryStream ms = new MemoryStream())
				{
					zipEntry.Extract(ms);

					ms.Position = 0;
					StreamReader reader = new StreamReader(ms);
					xml = reader.ReadToEnd();
				}

				try
				{
					var configuration = SerializationHelper.Deserialize(
						typeof(Configuration), xml);

					return configuration as Configuration;
				}
				catch (Exception)
				{
					return null;
				}
				
			}
			return null;
		}

		/// <summary>
		/// Points the PrintLibrary data source, and each document whose DataSourceID equals that
		/// source's Guid, at newLibraryPath. Setting the DapperExtensions SqlDialect changes a
		/// process-wide static that later DapperExtensions calls also use.
		/// </summary>
		private static void UpdateDatabase(string databaseFilePath, string newLibraryPath)
		{
			if (!ZlpIOHelper.FileExists(databaseFilePath))
			{
				Console.WriteLine("Could not find database (" + databaseFilePath + ")");
				throw new FileNotFoundException("Could not find database (" + databaseFilePath + ")");
			}

			DapperExtensions.DapperExtensions.SqlDialect = new SqliteDialect();

			Console.WriteLine("Connecting to database...(" + databaseFilePath + ")");
			using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + databaseFilePath + ";Version=3;Pooling=True;Max Pool Size=100;"))
			{
				Console.WriteLine("Connected. Updating dataSource...");
				var ds = DbDataSourceOperations.FindOneBySourceType(DataSourceType.PrintLibrary, connection);
				ds.Folder = newLibraryPath;
				DbDataSourceOperations.Update(ds, connection);

				Console.WriteLine("Updating documents...");
				var docs = connection.GetList<Document>().Where(x => x.DataSourceID == ds.Guid).ToList();
				foreach (var doc in docs)
				{
					doc.Path = newLibraryPath;
					DbDocumentOperations.Update(doc, connection);
				}
			}         
		}
	}
}
