/*
 * Connects the desktop app to a remote document service over REST, keyed by a per-installation
 * mobile ID. Autofac calls Start once the container is built. Start logs the ID and creates the
 * REST client, so every request method depends on Start having run first.
 * DownloadAvailableMobileDocuments is the main path: it lists pending documents and saves each
 * into the target folder under a sanitized, non-colliding name. It deletes a document on the
 * server only after saving it, then rescans the target. The list call also adjusts the polling
 * interval, which listeners hear about through the static IntervalChanged event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using AbCommons.Models;
using Autofac;
using EverDoc.Model.Mobile;
using EverDoc.ViewModel.ViewModels;
using EverDocCommons.Model;
using RestSharp;
using ZetaLongPaths;
using AbLog.Commons.Interfaces;


namespace EverDoc.Services
{
    public sealed class MobileService : IStartable
    {
        /// <summary>
        /// Static, so subscribers hear interval changes from every instance without holding a
        /// reference to one.
        /// </summary>
        public delegate void IntervalChangedDelegate(int newInterval);
        public static event IntervalChangedDelegate IntervalChanged;

        /// <summary>
        /// Outcome of one DownloadAvailableMobileDocuments run; the last per-document exception
        /// type caught there decides which error value is returned.
        /// </summary>
        public enum MobileDownloadResult
        {
            Unknown,
            Success,
            GeneralError,
            UnauthorizedAccess,
            DirectoryNotFound,
            FileNotFound
        }

        private RestClient _restClient;

        private string _uuid;
        private readonly AppSettings _appSettings;
        private readonly IAbLog _log;
        private int _interval;
        /// <summary>
        /// Static, so download runs are serialized across all instances, not only within one.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// One character class holding every character the platform rejects in file names; the
        /// trailing "+" makes a run of them match as one, so each run becomes a single underscore.
        /// </summary>
        private static readonly Regex _invalidFileNameCharsRegEx = new Regex("[" +
                               Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]+", RegexOptions.Compiled);


        /// <summary>
        /// A non-null uuid takes precedence over the one stored in settings; with null, the UUID
        /// getter loads or creates it on first use.
        /// </summary>
        public MobileService(IAbLog log, AppSettings appSettings, string uuid = null)
        {
            _log = log;
            _appSettings = appSettings;
            _uuid = uuid;
        }

        public void Start()
        {
            // Reading UUID here can create and save a new ID in the settings before any request is
            // sent.
            _log?.Info("EverDoc Mobile ID: " + UUID);
            _restClient = SetupRestClient();
        }

        private RestClient SetupRestClient()
        {
            // The base address comes from settings; MaxTimeout is in milliseconds, so each request
            // is given up after 10 seconds.
            RestClientOptions restClientOptions = new RestClientOptions(_appSettings.MobileServiceAddress) { MaxTimeout = 10000 };
            return new RestClient(restClientOptions);
        }

        /// <summary>
        /// Lazy: the first read resolves the ID and caches it in _uuid, so later edits to the
        /// stored setting are not seen unless ResetUUID runs.
        /// </summary>
        public string UUID
        {
            get
            {
                if (_uuid == null)
                {
                    _uuid = GetUUID();
                }
                return _uuid;
            }
            private set => _uuid = value;
        }

        private string GetUUID()
        {
            // An ID already in settings is reused, so the installation keeps the same mobile ID
            // across restarts; only a missing one is generated and saved.
            var existingUUID = _appSettings?.Mobile_UUID;
            if (existingUUID != null)
            {
                return existingUUID;
            }

            var newUUID = GenerateNewUUID();
            _appSettings.Mobile_UUID = newUUID;
            _appSettings.Save();
            return newUUID;
        }

        public static string GenerateNewUUID()
        {
            // Format "N" gives 32 hex digits with no hyphens or braces.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Saves the new ID before caching it, so settings and UUID hold the same value afterward;
        /// documents still pending under the old ID are no longer fetched by
        /// DownloadAvailableMobileDocuments.
        /// </summary>
        public string ResetUUID()
        {
            var newUUID = GenerateNewUUID();
            _appSettings.Mobile_UUID = newUUID;
            _appSettings.Save();
            UUID = newUUID;
            return newUUID;
        }

        /// <summary>
        /// Setting the same value does nothing; only a real change is logged and raised.
        /// </summary>
        public int Interval
        {
            get => _interval;
            set
            {
                if (_interval != value)
                {
                    _interval = value;
                    _log?.Info("Change query interval to " + _interval);
                    IntervalChanged?.Invoke(_interval);
                }
            }
        }


        /// <summary>
        /// Returns an empty list rather than null on any non-OK status, so callers can iterate
        /// without checks.
        /// </summary>
        public List<MobileDocumentDTO> GetMobileDocuments(string uuid)
        {
            var request = new RestRequest("documents/{uuid}", Method.Get);
            request.AddUrlSegment("uuid", uuid);
            RestResponse<MobileDocumentApiCall> response = _restClient.Execute<MobileDocumentApiCall>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // A server interval below 30 is ignored and the current one kept: 10 leaves it
                // unchanged, while 45 replaces it.
                int interval = response.Data.Meta.NextCheckInterval;
                if (interval >= 30) Interval = interval;
                return response.Data.Data.Documents;
            }

            _log?.Info("Status " + response.StatusCode + " for userId: " + uuid + ", Error message: " + response.Content);

            // Each failed poll doubles the interval, so 60 becomes 120 and then 240 over two
            // failures in a row, until a successful answer of 30 or more sets it again.
            Interval = Interval * 2;
            return new List<MobileDocumentDTO>();
        }

        public bool DownloadMobileDocument(string uuid, MobileDocumentDTO mobileDocument, string targetFolder)

        {
            try
            {
                var request = new RestRequest("documents/{uuid}/{documentid}", Method.Get);
                request.AddUrlSegment("uuid", uuid);
                request.AddUrlSegment("documentid", mobileDocument.DocumentId);

                // The target name is chosen before downloading; the file is written only when the
                // server answers OK, so an error body is never saved as the document.
                string newPath = MakeUnique(ZlpPathHelper.Combine(targetFolder, GetValidFileName(mobileDocument.Name)));
                // RawBytes holds the whole body in memory and is written in one call.
                var response = _restClient.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    ZlpIOHelper.WriteAllBytes(newPath, response.RawBytes);
                    _log?.Info("Document " + mobileDocument.DocumentId +
                               " successfully saved at: " + newPath + " for userId: " + uuid);
                    return true;
                }


                _log?.Info("Status '" + response.StatusCode + "' for userId: " + uuid +
                           ", error message: " + response.Content);

                return false;
            }
            catch (Exception e) when (!(e is ArgumentNullException || e is UnauthorizedAccessException || e is DirectoryNotFoundException || e is FileNotFoundException))
            {
                // The errors the caller reports by type (a missing or denied folder, a missing
                // name) reach it; any other error is logged here.
                _log?.Error("Error while download mobile doc " + mobileDocument.Name, e);
                return false;
            }
        }

        /// <summary>
        /// Sends the file as a multipart field named "file"; only 201 Created counts as success,
        /// and null is returned otherwise, so callers must check for null.
        /// </summary>
        public MobileDocumentDTO UploadMobileDocument(string uuid, string fullPath)
        {
            var request = new RestRequest("documents/{uuid}", Method.Post);

            request.AddUrlSegment("uuid", uuid);
            request.AddFile("file", fullPath);

            RestResponse<MobileDocumentApiCall> response = _restClient.Execute<MobileDocumentApiCall>(request);
            if (response.StatusCode == HttpStatusCode.Created)
            {
                _log?.Info("Uploaded file with id: " + response.Data.Data.File.DocumentId);
                return response.Data.Data.File;
            }

            _log?.Info("Status '" + response.StatusCode +
                       "' for userId: " + uuid + ", error message: " + response.Content);

            return null;
        }

        /// <summary>
        /// Any exception is logged and turned into false, so a failed delete never stops the
        /// download loop; the document then stays listed on the server and is offered again on the
        /// next poll.
        /// </summary>
        public bool DeleteMobileDocuments(string uuid, MobileDocumentDTO mobileDocument)
        {
            try
            {
                var request = new RestRequest("documents/{uuid}/{documentid}", Method.Delete);
                request.AddUrlSegment("uuid", uuid);
                request.AddUrlSegment("documentid", mobileDocument.DocumentId);

                var response = _restClient.Execute<MobileDocumentApiCall>(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    _log?.Info("Deleted document with id: " + response.Data.Data.File.DocumentId);
                    return true;
                }
                _log?.Info("Status '" + response.StatusCode +
                           "' for userId: " + uuid + ", error message: " + response.Content);

                return false;
            }
            catch (Exception e)
            {
                _log?.Info("Error while deleting mobile document (" + uuid + ")");
                _log?.Info(e);
                return false;
            }
        }

        public MobileDownloadResult DownloadAvailableMobileDocuments(DataSourceViewModel downloadTargetDataSource)
        {
            // Holds the static lock for the whole run, including the rescan, so a second caller
            // waits until the first finishes.
            lock (_lock)
            {
                List<MobileDocumentDTO> mobileDocuments = GetMobileDocuments(UUID);
                if (mobileDocuments.Count > 0)
                {
                    _log?.Info("Found " + mobileDocuments.Count + " mobile document/s ready for download for UUID: " + UUID);
                }

                // Starts as Success; each caught exception below overwrites it, so with several
                // failures the last one decides the result.
                MobileDownloadResult downloadResult = MobileDownloadResult.Success;

                foreach (MobileDocumentDTO mobileDocument in mobileDocuments)
                {
                    try
                    {
                        // The server copy is deleted only after the file is on disk; a false
                        // return leaves it for the next poll and does not change downloadResult.
                        if (DownloadMobileDocument(UUID, mobileDocument, downloadTargetDataSource.Folder))
                        {
                            DeleteMobileDocuments(UUID, mobileDocument);
                        }
                    }
                    catch (ArgumentNullException e)
                    {
                        // ArgumentNullException comes from a null document name or folder and is
                        // reported as GeneralError; the loop then moves on to the next document.
                        _log?.Error("DownloadAvailableMobileDocuments Error #1: " + downloadTargetDataSource.Folder + " " + mobileDocument.Name);
                        _log?.Error("DataSource -> Name: " + downloadTargetDataSource.Name + " Type: " + downloadTargetDataSource.SourceType, e);
                        downloadResult = MobileDownloadResult.GeneralError;
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        _log?.Error("DownloadAvailableMobileDocuments Error #2: " + downloadTargetDataSource.Folder + " " + mobileDocument.Name);
                        _log?.Error("DataSource -> Name: " + downloadTargetDataSource.Name + " Type: " + downloadTargetDataSource.SourceType, e);
                        downloadResult = MobileDownloadResult.UnauthorizedAccess;
                    }
                    catch (DirectoryNotFoundException e)
                    {
                        _log?.Error("DownloadAvailableMobileDocuments Error #3: " + downloadTargetDataSource.Folder + " " + mobileDocument.Name);
                        _log?.Error("DataSource -> Name: " + downloadTargetDataSource.Name + " Type: " + downloadTargetDataSource.SourceType, e);
                        downloadResult = MobileDownloadResult.DirectoryNotFound;
                    }
                    catch (FileNotFoundException e)
                    {
                        _log?.Error("DownloadAvailableMobileDocuments Error #4: " + downloadTargetDataSource.Folder + " " + mobileDocument.Name);
                        _log?.Error($"DataSource -> Name: {downloadTargetDataSource.Name} Type: {downloadTargetDataSource.SourceType}", e);
                        downloadResult = MobileDownloadResult.FileNotFound;
                    }
                }

                // Rescans only when something was listed and the target is not the EverDoc library
                // itself, so the newly written files appear in that source.
                if (mobileDocuments.Count > 0 && downloadTargetDataSource != null && !downloadTargetDataSource.IsEverDocLibrary)
                {
                    try
                    {
                        downloadTargetDataSource.Scan();
                    }
                    catch (Exception ex)
                    {
                        _log?.Error($"Unexpected error scanning download target source '{downloadTargetDataSource.Name}'", ex);
                        downloadResult = MobileDownloadResult.Unknown;
                    }
                }

                if (mobileDocuments.Count > 0)
                {
                    _log?.Info("Finished downloading mobile documents");
                }

                return downloadResult;
            }
        }

        /// <summary>
        /// Tries numbered names built from the original stem instead of chaining suffixes: if
        /// "report.pdf" and "report 1.pdf" exist, the result is "report 2.pdf".
        /// </summary>
        public static string MakeUnique(string path)
        {
            var dir = ZlpPathHelper.GetDirectoryPathNameFromFilePath(path);
            var filename = ZlpPathHelper.GetFileNameWithoutExtension(path);
            var extension = ZlpPathHelper.GetExtension(path);

            var i = 1;
            while (ZlpIOHelper.FileExists(path))
            {
                path = ZlpPathHelper.Combine(dir, $"{filename} {i}{extension}");
                i++;
            }

            return path;
        }

        /// <summary>
        /// A null name makes Regex.Replace throw ArgumentNullException, which
        /// DownloadMobileDocument lets through to its caller. For example, "a//b.pdf" becomes
        /// "a_b.pdf".
        /// </summary>
        public static string GetValidFileName(string filename)
        {
            return _invalidFileNameCharsRegEx.Replace(filename, "_");
        }
    }

}
