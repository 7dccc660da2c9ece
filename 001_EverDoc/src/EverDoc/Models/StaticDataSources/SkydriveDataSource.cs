using System;
using Everdoc.Models.Enums;
using Everdoc.Utils;
using Microsoft.Win32;

namespace Everdoc.Models.StaticDataSources {
    class SkydriveDataSource : DataSource {
        /// <summary>
        /// A source already stored in the database keeps its Guid, folder and enabled state;
        /// otherwise a new one is created from the registry folder.
        /// </summary>
        public SkydriveDataSource() {
            DataSource ds = database.DbDataSourceOperations.FindOneBySourceType(DataSourceType.Skydrive);
            if(ds != null) {
                Guid = ds.Guid;
                Folder = ds.Folder;
                Enabled = ds.State == DataSourceState.Disabled ? 0 : 1;
                IsInstalled = true;
                GetFilesFromDatabase();
            } else {
                FindFolder();
                if(!String.IsNullOrEmpty(Folder)) {
                    IsInstalled = true;
                    // A newly found folder is saved as disabled until the user enables it.
                    Enabled = 0;
                    Guid = System.Guid.NewGuid().ToString();
                    Files = new ThreadSafeObservableCollection<Document>();
                    SourceType = DataSourceType.Skydrive;
                    database.DbDataSourceOperations.Save(this);
                } else {
                    AbSettings.G.log("SkyDrive ist nicht installiert.");
                    IsInstalled = false;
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
                // If the registry key or value is missing, GetValue returns null and ToString
                // throws, which is handled below as "not installed".
                String path = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\SkyDrive", "UserFolder", null).ToString();
                Folder = path;
                IsInstalled = true;
            } catch(Exception) {
                AbSettings.G.log("SkyDrive ist nicht installiert.");
                IsInstalled = false;
            }
        }

        public void Save() {
            Update();
        }
    }
}
