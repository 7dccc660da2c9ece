/*
 * Keeps per-data-source sort settings (member path and direction) in a JSON file under the local
 * app data folder. Start loads the file if it exists, drops entries whose GUID matches no current
 * data source and writes the result back. Updates change the in-memory list and then save it on a
 * background task.
 */
using AbCommons.Helper;
using AbCommons.Models;
using AbLog.Commons.Interfaces;
using EverDoc.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZetaLongPaths;

namespace EverDoc.Services
{
  public sealed class SortInformationService : Autofac.IStartable
  {
    private static readonly object _fileLock = new object();
    private static readonly string _fileName = "sorting.json";

    private readonly IAbLog _log;
    private readonly AppInformation _appInformation;
    private readonly EverDocEnvironmentService _everDocEnvironmentService;

    private string _filePath;
    private List<SortInformation> _sortInformation = new List<SortInformation>();

    public SortInformationService(IAbLog log, AppInformation appInformation, EverDocEnvironmentService everDocEnvironmentService)
    {
      _log = log;
      _appInformation = appInformation;
      _everDocEnvironmentService = everDocEnvironmentService;
    }

    public void Start()
    {
      Initialize();
    }

    private void Initialize()
    {
      _filePath = ZlpPathHelper.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(_appInformation), _fileName);

      if (ZlpIOHelper.FileExists(_filePath))
      {
        // If deserialization returns null the list stays empty, and the cleanup below saves that
        // empty list over the file.
        var sortInfo = SerializationHelper.JsonDeserializeFromFile<List<SortInformation>>(_filePath);

        if (sortInfo != null)
          _sortInformation = sortInfo;
        else
          _log?.Info("Could not read sort information from file. Reseting.");

        CleanupSortInformation();
      }
    }

    /// <summary>
    /// Returns null for a blank GUID or when no entry matches; otherwise the first entry with that
    /// GUID.
    /// </summary>
    public SortInformation GetSortingForDataSource(string guid)
    {
      if (string.IsNullOrWhiteSpace(guid))
        return null;

      return _sortInformation
        .FirstOrDefault(x => x.DataSourceGuid == guid);
    }

    /// <summary>
    /// Keeps at most one entry for each data source GUID by copying into the existing entry. The
    /// change takes the save's lock, so it never runs while a background save serializes the list.
    /// </summary>
    public void UpdateSorting(SortInformation sortInformation)
    {
      lock (_fileLock)
      {
        var existingSort = _sortInformation
          .FirstOrDefault(x => x.DataSourceGuid == sortInformation.DataSourceGuid);

        if (existingSort == null)
        {
          _sortInformation.Add(sortInformation);
        }
        else
        {
          existingSort.SortMemberPath = sortInformation.SortMemberPath;
          existingSort.Direction = sortInformation.Direction;
        }
      }

      // Each update queues its own save; saves run one at a time under the lock, each writing the
      // full current list.
      Task.Factory.StartNew(() => Save());
    }

    private void Save()
    {
      lock (_fileLock)
      {
        SerializationHelper.JsonSerializeToFile(_sortInformation, _filePath);
      }
    }

    /// <summary>
    /// Runs only from Initialize, compares against the data sources known at that moment and saves
    /// synchronously. Removal happens in a second loop because removing from a List while
    /// enumerating it throws InvalidOperationException.
    /// </summary>
    private void CleanupSortInformation()
    {
      List<SortInformation> sortsToDelete = new List<SortInformation>();

      foreach (SortInformation sortInfo in _sortInformation)
      {
        var guid = sortInfo.DataSourceGuid;
        var doesExist = _everDocEnvironmentService.DataSources.Any(x => x.Guid == guid);

        if (!doesExist)
          sortsToDelete.Add(sortInfo);
      }

      foreach (var sortToDelete in sortsToDelete)
      {
        _sortInformation.Remove(sortToDelete);
      }

      Save();
    }
  }
}
