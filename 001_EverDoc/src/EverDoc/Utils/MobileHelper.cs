/*
 * Talks to a REST API that holds documents for a mobile ID stored in app settings. The API lists,
 * downloads, uploads and deletes those documents. DownloadAvailableMobileDocuments is the main
 * cycle: it fetches the list, saves each document into the target data source's folder under a
 * free name, deletes it on the server only after a successful save, and then rescans the folder.
 * Each list call also sets the shared polling Interval, from the server's hint on success or by
 * doubling it on failure. Subscribers of IntervalChanged are told of each change. The RestClient
 * is created once, on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Everdoc.Models.Mobile;
using RestSharp;
using System.Net;
using Everdoc.ViewModels;
using RestSharp.Extensions;

namespace Everdoc.Utils
{
    public class MobileHelper
    {

        /// <summary>
        /// Lazy creation means SetupRestClient runs on the first request. Its log call also loads
        /// or creates the UUID.
        /// </summary>
        private static readonly System.Lazy<RestClient> _instance = new System.Lazy<RestClient>(SetupRestClient);
        private static readonly object _lock = new object();

        /// <summary>
        /// Server hints below this many are ignored in GetMobileDocuments.
        /// </summary>
        public const int MinimumInterval = 30; // never, ever, go under this
        private const string SettingsKey = "Mobile_UUID";

        private static string _uuid;
        private static int _interval;

        public static event IntervalChangedDelegate IntervalChanged;
        public delegate void IntervalChangedDelegate(int newInterval);

        private static RestClient SetupRestClient()
        {
            AbSettings.G.log("EverDoc Mobile ID: " + UUID);
            // Timeout is 10000 ms for each request.
            var client = new RestClient("https://everdoc.obrotia.de/api/v1/")
            {
                Timeout = 10000
            };
            return client;
        }

        private static RestClient RestClient => _instance.Value;

        /// <summary>
        /// Cached after the first read. ResetUUID replaces both the cache and the stored value.
        /// </summary>
        public static string UUID
        {
            get
            {
                if (_uuid == null)
                {
                    _uuid = GetUUID();
                }

                return _uuid;
            }
            private set { _uuid = value; }
        }

        private static string GetUUID()
        {
            // The stored entry is reused when present. Otherwise a new ID is generated and saved,
            // so the same ID survives restarts.
            var mId = AbSettings.G.Sk.GetEntry(SettingsKey);
            if (mId != null)
            {
                return AbSettings.G.Sk.GetEntry(SettingsKey).Value;
            }
            var uuid = GenerateNewUUID();
            AbSettings.G.Sk.SetEntry(SettingsKey, uuid);
            return uuid;
        }

        public static string GenerateNewUUID()
        {
            // The "N" format gives 32 hex digits with no hyphens.
            return System.Guid.NewGuid().ToString("N");
        }

        public static string ResetUUID()
        {
            var uuid = GenerateNewUUID();
            AbSettings.G.Sk.SetEntry(SettingsKey, uuid);
            UUID = uuid;
            return uuid;
        }

        public static int Interval
        {
            get { return _interval; }
            set
            {
                // The event fires only on an actual change, so setting the same value twice raises
                // nothing.
                if (_interval != value)
                {
                    _interval = value;
                    AbSettings.G.log("Change query interval to " + _interval);
                    IntervalChanged?.Invoke(_interval);
                }
            }
        }

        public static List<MobileDocumentDTO> GetMobileDocuments(string uuid)
        {
            var request = new RestRequest("documents/{uuid}", Method.GET);
            request.AddUrlSegment("uuid", uuid);
            var response = RestClient.Execute<MobileDocumentApiCall>(request);
            var statusCode = response.StatusCode;
            if (statusCode == HttpStatusCode.OK)
            {
                // A hint of 45 becomes the interval. A hint of 10 is below MinimumInterval, so the
                // current interval stays.
                var interval = response.Data.Meta.NextCheckInterval;
                if (interval >= MinimumInterval)
                {
                    Interval = interval;
                }
                return response.Data.Data.Documents;
            }
            AbSettings.G.log("Status " + response.StatusCode + " for userId: " + uuid + ", Error message: " + response.Content);
            // On a non-OK status the interval doubles, for example 60 becomes 120, and an empty
            // list is returned so callers can loop without a check.
            Interval = Interval * 2;
            return new List<MobileDocumentDTO>();
        }

        /// <summary>
        /// Returns true only when the request returns OK; only then are the bytes written to disk.
        /// </summary>
        public static bool DownloadMobileDocument(string uuid, MobileDocumentDTO mobileDocument, string targetFolder)
        {
            var request = new RestRequest("documents/{uuid}/{documentid}", Method.GET);
            request.AddUrlSegment("uuid", uuid);
            request.AddUrlSegment("documentid", mobileDocument.DocumentId);

            // Path.GetFileName removes any directory part of the server-supplied name, so the file
            // lands directly in targetFolder. An empty name, ".", and ".." are rejected before any
            // request is made.
            var fileName = Path.GetFileName(mobileDocument.Name);
            if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
            {
                AbSettings.G.log("Invalid file name for document " + mobileDocument.DocumentId + " for userId: " + uuid);
                return false;
            }

            // The free name is chosen before the download starts. Exceptions from saving the bytes
            // are not caught here and reach the caller.
            var newFilename = MakeUnique(Path.Combine(targetFolder, fileName));

            var response = RestClient.Execute(request);

            var statusCode = response.StatusCode;

            if (statusCode == HttpStatusCode.OK)
            {
                response.RawBytes.SaveAs(newFilename);
                AbSettings.G.log("Document " + mobileDocument.DocumentId + " successfully saved at: " + newFilename + " for userId: " + uuid);
                return true;
            }
            AbSettings.G.log("Status '" + response.StatusCode + "' for userId: " + uuid + ", error message: " + response.Content);
            return false;
        }

        public static MobileDocumentDTO UploadMobileDocument(string uuid, string fullPath)
        {
            var request = new RestRequest("documents/{uuid}", Method.POST);
            request.AddUrlSegment("uuid", uuid);
            request.AddFile("file", fullPath);

            var response = RestClient.Execute<MobileDocumentApiCall>(request);

            var statusCode = response.StatusCode;

            // The upload counts as successful only on Created. Every other status returns null.
            if (statusCode == HttpStatusCode.Created)
            {
                AbSettings.G.log("Uploaded file with id: " + response.Data.Data.File.DocumentId);
                return response.Data.Data.File;
            }
            AbSettings.G.log("Status '" + response.StatusCode + "' for userId: " + uuid + ", error message: " + response.Content);
            return null;
        }

        public static bool DeleteMobileDocuments(string uuid, MobileDocumentDTO mobileDocument)
        {
            try
            {
                var request = new RestRequest("documents/{uuid}/{documentid}", Method.DELETE);
                request.AddUrlSegment("uuid", uuid);
                request.AddUrlSegment("documentid", mobileDocument.DocumentId);

                // Exceptions from the request or from reading the response are caught below and
                // reported as false.
                var response = RestClient.Execute<MobileDocumentApiCall>(request);

                var statusCode = response.StatusCode;

                if (statusCode == HttpStatusCode.OK)
                {
                    AbSettings.G.log("Deleted document with id: " + response.Data.Data.File.DocumentId);
                    return true;
                }
                AbSettings.G.log("Status '" + response.StatusCode + "' for userId: " + uuid + ", error message: " + response.Content);

                return false;
            }
            catch (Exception ex)
            {
                AbSettings.G.log("Error while deleting mobile document (" + uuid + ")");
                AbSettings.G.log(ex);
                return false;
            }
        }

        public enum MobileDownloadResult
        {
            Unknown,
            Success,
            GeneralError,
            UnauthorizedAccess,
            DirectoryNotFound
        }

        public static MobileDownloadResult DownloadAvailableMobileDocuments(DataSourceViewModel downloadTargetDataSource)
        {
            // The lock lets only one download cycle run at a time across threads.
            lock (_lock)
            {
                var documents = GetMobileDocuments(UUID);
                if (documents.Count > 0)
                {
                    AbSettings.G.log("Found " + documents.Count + " mobile document/s ready for download for UUID: " + UUID);
                }

                var result = MobileDownloadResult.Success;

                foreach (var mobileDocument in documents)
                {
                    try
                    {
                        // A document is deleted on the server only after it is saved. A failed
                        // download leaves it on the server for the next cycle.
                        if (DownloadMobileDocument(UUID, mobileDocument, downloadTargetDataSource.Folder))
                        {
                            DeleteMobileDocuments(UUID, mobileDocument);
                        }
                    }
                    catch (ArgumentNullException ex)
                    {
                        AbSettings.G.log("DownloadAvailableMobileDocuments Error #1: " + downloadTargetDataSource.Folder + " " + mobileDocument.Name);
                        AbSettings.G.log("DataSource -> Name: " + downloadTargetDataSource.Name + " Type: " + downloadTargetDataSource.SourceType);
                        AbSettings.G.log(ex);
                        // Each handler logs the failure and records it in result, and the loop
                        // moves on, so result holds the last error seen.
                        result = MobileDownloadResult.GeneralError;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        AbSettings.G.log("DownloadAvailableMobileDocuments Error #2: " + downloadTargetDataSource.Folder + " " + mobileDocument.Name);
                        AbSettings.G.log("DataSource -> Name: " + downloadTargetDataSource.Name + " Type: " + downloadTargetDataSource.SourceType);
                        AbSettings.G.log(ex);
                        result = MobileDownloadResult.UnauthorizedAccess;
                    }
                    catch (DirectoryNotFoundException ex)
                    {
                        AbSettings.G.log("DownloadAvailableMobileDocuments Error #3: " + downloadTargetDataSource.Folder + " " + mobileDocument.Name);
                        AbSettings.G.log("DataSource -> Name: " + downloadTargetDataSource.Name + " Type: " + downloadTargetDataSource.SourceType);
                        AbSettings.G.log(ex);
                        result = MobileDownloadResult.DirectoryNotFound;
                    }
                }

                // The scan starts whenever documents were listed, even if some downloads failed,
                // and never for an EverDoc library target.
                if (documents.Count > 0 && downloadTargetDataSource != null && !downloadTargetDataSource.IsEverDocLibrary)
                {
                    downloadTargetDataSource.Scan();
                }

                if (documents.Count > 0)
                {
                    AbSettings.G.log("Finished downloading mobile documents");
                }

                return result;
            }
        }

        /// <summary>
        /// If "a.pdf" exists, the loop tries "a 1.pdf", then "a 2.pdf", and returns the first path
        /// that does not exist.
        /// </summary>
        public static string MakeUnique(string path)
        {
            var dir = Path.GetDirectoryName(path);
            var fileName = Path.GetFileNameWithoutExtension(path);
            var fileExt = Path.GetExtension(path);

            for (var i = 1; ; ++i)
            {
                if (!File.Exists(path))
                    return path;

                path = Path.Combine(dir, fileName + " " + i + fileExt);
            }
        }
    }
}
