using System;
using System.Collections.Generic;
using AbLog.Commons.Interfaces;
using EverDoc.Database;
using EverDoc.Model;
using EverDoc.Model.Enums;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using ZetaLongPaths;

namespace EverDoc.Models.StaticDataSources {
    /// <summary>
    /// The user's Dropbox, OneDrive or Google Drive folder, one source per type.
    /// </summary>
    public class StaticDataSource : DataSource {
        /// <summary>
        /// A source already stored in the database keeps its Guid, folder and enabled state;
        /// otherwise a new one is created from the folder the cloud client uses.
        /// </summary>
        public StaticDataSource(IAbLog log, DataSourceType type, IDictionary<string, IEnumerable<Tag>> documentTags) : base(log) {
            SourceType = (int) type;
            DataSource ds = DbDataSourceOperations.FindOneBySourceType(type);
            if(ds != null) {
                Guid = ds.Guid;
                Folder = ds.Folder;
                InitialScan = ds.InitialScan;
                State = ds.State == DataSourceState.Disabled ? DataSourceState.Disabled : DataSourceState.Ready;
                IsInstalled = true;
                GetFilesFromDatabase(documentTags);
            } else {
                Guid = System.Guid.NewGuid().ToString();
                FindFolder();
                if(!String.IsNullOrEmpty(Folder)) {
                    IsInstalled = true;
                    // A newly found folder is saved as disabled until the user enables it.
                    State = DataSourceState.Disabled;
                    DbDataSourceOperations.Save(_log, this);
                } else {
                    _log?.Info(type + " is not installed.");
                    IsInstalled = false;
                    State = DataSourceState.FolderNotFound;
                }
            }
        }

        /// <summary>
        /// IsInstalled is left out of the database mapping.
        /// </summary>
        [DapperExtensions.Attributes.DapperIgnore()]
        public bool IsInstalled { get; set; }

        public void FindFolder() {
            try {
                // A missing registry value, file or folder throws or gives null, which is handled
                // below as "not installed".
                string path = null;
                switch((DataSourceType) SourceType) {
                    case DataSourceType.OneDrive:
                        path = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\OneDrive", "UserFolder", null)
                                ?? Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\SkyDrive", "UserFolder", null)).ToString();
                        break;
                    case DataSourceType.Dropbox:
                        // The Dropbox client names its folder in info.json: {"personal": {"path": ...}}.
                        foreach(var appData in new[] { Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.LocalApplicationData }) {
                            var info = ZlpPathHelper.Combine(Environment.GetFolderPath(appData), "Dropbox", "info.json");
                            if(path == null && ZlpIOHelper.FileExists(info)) {
                                var json = JObject.Parse(ZlpIOHelper.ReadAllText(info));
                                path = (string) (json["personal"]?["path"] ?? json["business"]?["path"]);
                            }
                        }
                        break;
                    case DataSourceType.GoogleDrive:
                        path = ZlpPathHelper.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Google Drive");
                        break;
                }
                Folder = path != null && ZlpIOHelper.DirectoryExists(path) ? path : null;
                IsInstalled = Folder != null;
            } catch(Exception) {
                IsInstalled = false;
            }
        }
    }
}
