/*
 * Drives Windows Image Acquisition through late-bound COM objects created from their ProgIDs, so
 * calls are resolved at run time. GetScanners walks the device manager's device list and keeps the
 * scanner entries. CapturePages finds one device by id, transfers an image from its first item and
 * saves it as a file. Each call creates its own device manager, and an unavailable COM class
 * yields an empty list instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AbLog.Commons.Interfaces;
using EverDoc.Model;
using EverDoc.Model.Enums;
using ZetaLongPaths;

namespace EverDoc.Helpers;

/// <summary>
/// Lists and drives scanners through Windows Image Acquisition (the WIA automation objects,
/// reached by their COM names). Where WIA is not installed no scanner is found.
/// </summary>
public static class WiaHelper
{
    /// <summary>
    /// Type value compared against each device entry; entries of any other type are skipped.
    /// </summary>
    private const int ScannerDeviceType = 1;
    private const string WiaFormatJpeg = "{B96B3CAE-0728-11D3-9D7B-0000F81EF32E}";

    public static IEnumerable<ScannerInfo> GetScanners(IAbLog log)
    {
        var scanners = new List<ScannerInfo>();
        dynamic deviceManager = CreateComObject("WIA.DeviceManager", log);
        if (deviceManager == null)
        {
            return scanners;
        }

        try
        {
            foreach (dynamic deviceInfo in deviceManager.DeviceInfos)
            {
                if ((int)deviceInfo.Type != ScannerDeviceType)
                {
                    continue;
                }

                string name = deviceInfo.Properties["Name"].get_Value();
                scanners.Add(new ScannerInfo(deviceInfo.DeviceID, name, ScannerDriverType.Wia, null));
            }
        }
        catch (Exception e)
        {
            log?.Error("Error while listing WIA scanners", e);
        }

        return scanners;
    }

    /// <summary>
    /// Scans one page with the device's own dialog and returns the image file it was saved to.
    /// </summary>
    public static IEnumerable<string> CapturePages(string deviceId, IntPtr windowHandle, string tempPath, IAbLog log)
    {
        var pages = new List<string>();
        dynamic deviceManager = CreateComObject("WIA.DeviceManager", log);
        dynamic commonDialog = CreateComObject("WIA.CommonDialog", log);
        if (deviceManager == null || commonDialog == null)
        {
            return pages;
        }

        try
        {
            foreach (dynamic deviceInfo in deviceManager.DeviceInfos)
            {
                // Matching uses the exact DeviceID string that GetScanners reported; the loop
                // breaks after the first match, so at most one page is returned.
                if (deviceInfo.DeviceID != deviceId)
                {
                    continue;
                }

                dynamic device = deviceInfo.Connect();
                // WIA item collections are 1-based, so Items[1] is the device's first item.
                dynamic imageFile = commonDialog.ShowTransfer(device.Items[1], WiaFormatJpeg, false);
                if (imageFile != null)
                {
                    // A null or blank tempPath falls back to the system temp directory; the Guid
                    // in the name keeps repeated scans from overwriting each other.
                    string folder = string.IsNullOrWhiteSpace(tempPath) ? ZlpPathHelper.GetTempDirectoryPath() : tempPath;
                    string path = ZlpPathHelper.Combine(folder, $"wia_{Guid.NewGuid():N}.jpg");
                    imageFile.SaveFile(path);
                    pages.Add(path);
                }
                break;
            }
        }
        catch (COMException e)
        {
            log?.Error("WIA scan failed or was cancelled", e);
        }

        return pages;
    }

    /// <summary>
    /// Returns null when the ProgID is not registered or the object can't be created, and callers
    /// treat that as WIA being absent.
    /// </summary>
    private static object CreateComObject(string progId, IAbLog log)
    {
        try
        {
            var type = Type.GetTypeFromProgID(progId);
            return type == null ? null : Activator.CreateInstance(type);
        }
        catch (Exception e)
        {
            log?.Info($"WIA is not available ({progId}): {e.Message}");
            return null;
        }
    }
}
