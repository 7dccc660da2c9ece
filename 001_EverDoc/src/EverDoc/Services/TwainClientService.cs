/*
 * Runs TWAIN scanning through a separate bridge process, EverDocTwain32.exe, reached over a WCF
 * named-pipe channel. Connect starts the bridge if its named mutex is absent, opens the channel
 * and polls GetState until the bridge answers. ListScanners and ScanPages connect on demand and
 * run their calls through TryCall. TryCall sets a per-call timeout, reconnects on channel failures
 * and backs off on other errors. All calls share the single _service channel, which Connect
 * replaces. Disconnect ends the session and kills bridge processes by name.
 */
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using EverDocCommons.Contracts;
using EverDocCommons.Model;
using EverDocCommons.Model.Enums;
using Easy.MessageHub;
using AbLog.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ZetaLongPaths;

namespace EverDoc.Services
{
    public sealed class TwainClientService
    {
        /// <summary>
        /// Delays and timeouts are in milliseconds; _maxRetries bounds both the GetState probes in
        /// Connect and the attempts in TryCall.
        /// </summary>
        private const int _postLaunchDelayMs = 1000;
        private const int _maxRetries = 5;
        private const int _initialRetryDelayMs = 100;
        private const int _connectTimeoutMs = 5000;
        private const int _listScannersTimeoutMs = 5000;
        private const int _postSessionDelayMs = 500;

        private readonly IAbLog _log;
        private readonly IMessageHub _messageHub;
        private ITwainService _service;

        public TwainClientService(IAbLog log, IMessageHub messageHub)
        {
            _log = log;
            _messageHub = messageHub;
        }

        /// <summary>
        /// Ensures bridge running, sets up pipe, and verifies connection.
        /// </summary>
        private async Task<bool> Connect()
        {
            if (!await EnsureBridgeRunning())
            {
                _log?.Warn($"TWAIN32 bridge is not running. Bailing out...");
                return false;
            }

            _log?.Info("Establishing communication channel to TWAIN32 bridge...");
            // Each Connect builds a new factory and channel and stores it in _service, so every
            // later call uses the newest channel.
            var factory = new ChannelFactory<ITwainService>(new NetNamedPipeBinding(), new EndpointAddress(CommonsAppConstants.TwainServiceEndpointAddress));
            _service = factory.CreateChannel();

            _log?.Info("Testing connection to TWAIN32 bridge...");
            SetOperationTimeout(TimeSpan.FromMilliseconds(_connectTimeoutMs));

            bool connected = false;
            int retryCount = 0;
            // Up to five probes with no pause between them. A probe that throws counts as one
            // attempt, and a state of zero or less counts as not connected. A faulted channel ends
            // the loop at once, since a faulted WCF channel cannot be used again.
            do
            {
                try
                {
                    var state = await _service.GetState();
                    connected = state > 0;
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    _log?.Error("WCF Connection attempt failed.", ex);
                    return false;
                }
                catch (Exception ex)
                {
                    _log?.Warn("WCF Connection attempt failed. Retrying...", ex);
                }

                if (connected) break;
            } while (++retryCount < _maxRetries);

            _log?.Info($"Connected: {connected}");
            return connected;
        }

        public void Disconnect()
        {
            _log?.Info("Disconnecting TWAIN32 bridge...");

            // End session
            if (_service is IContextChannel ctx && ctx.State != CommunicationState.Faulted)
            {
                try
                {
                    _service.EndSession();
                    Thread.Sleep(_postSessionDelayMs);
                }
                catch (Exception ex)
                {
                    _log?.Warn("Unexpected error while ending WCF session to the TWAIN32 bridge (ignored).", ex);
                }
            }

            // Kill bridge
            if (IsBridgeRunning())
            {
                // Kills every process with that name, not only one this service started; each
                // WaitForExit waits at most 500 ms.
                foreach (var proc in Process.GetProcessesByName("EverDocTwain32"))
                {
                    try
                    {
                        _log?.Info($"Killing process #{proc.Id}");
                        proc.Kill();
                        proc.WaitForExit(_postSessionDelayMs);
                    }
                    catch (Exception ex)
                    {
                        _log?.Error($"Failed to end TWAIN32 bridge (proc id #{proc.Id}).", ex);
                    }
                }
            }
        }

        public async Task<IEnumerable<ScannerInfo>> ListScanners()
        {
            // Connects only when no channel exists yet; an existing channel is reused even if the
            // bridge has since exited, leaving TryCall's reconnect to recover.
            if (_service == null)
            {
                if (!await Connect())
                {
                    _log?.Error("Failed to connect. Bailing out...");
                    return Enumerable.Empty<ScannerInfo>();
                }
            }

            _log?.Info("Retrieving list of TWAIN scanners...");
            var result = await TryCall<ListScannersResult>(
                TimeSpan.FromMilliseconds(_listScannersTimeoutMs),
                () => _service.ListScanners());

            if (result?.IsSuccess == true)
            {
                // The projection is lazy, so ScannerInfo objects are built when the caller
                // enumerates. The numeric bridge ID becomes the string DeviceID that ScanPages
                // parses back with int.Parse. Every entry is tagged Twain, including names that
                // ScannerViewModel later treats as WIA-over-TWAIN.
                return result.Scanners.Select(tsi => new ScannerInfo
                (
                    tsi.Id.ToString(),
                    tsi.Name,
                    ScannerDriverType.Twain,
                    tsi.Version
                ));
            }

            _log?.Warn($"Failed to get list of TWAIN scanners. [{result?.ErrorMessage}]");
            return Enumerable.Empty<ScannerInfo>();
        }

        public async Task<IEnumerable<string>> ScanPages(ScannerInfo scanner, IntPtr windowHandle, string outputDirectory = null, ScanFileFormat fileFormat = ScanFileFormat.JPEG)
        {
            // A missing mutex means the bridge is gone, so the passed DeviceID is not reused.
            // After a restart the scanner is matched again by Name and Version, and the UI is
            // asked to force-refresh its list.
            if (!IsBridgeRunning())
            {
                _log?.Warn($"TWAIN32 bridge is not running. Attempting to restart it and recover scanner info...");
                if (await Connect())
                {
                    _log?.Info($"TWAIN32 bridge restarted successfully.");

                    IEnumerable<ScannerInfo> scanners = await ListScanners();
                    scanner = scanners.FirstOrDefault(s => s.Name == scanner.Name && s.Version == scanner.Version);
                    if (scanner == null)
                    {
                        _log?.Error($"Failed to recover scanner info. Bailing out...");
                        return Enumerable.Empty<string>();
                    }
                    _log?.Info($"Scanner info recovered: {scanner.Name} (ID: {scanner.DeviceID})\nSignalling to update available scanner IDs...");
                    _messageHub.Publish(new UpdateAvailableScanners(forceRefresh: true));
                }
                else
                {
                    _log?.Error($"Failed to restart TWAIN32 bridge. Bailing out...");
                    return Enumerable.Empty<string>();
                }
            }

            // int.Parse throws FormatException for a non-numeric DeviceID; only IDs produced by
            // ListScanners are numeric.
            int deviceId = int.Parse(scanner.DeviceID);
            _log?.Info($"Attempting to launch TWAIN UI for device #{deviceId}");
            var result = await TryCall<ScanPagesResult>(
                TimeSpan.MaxValue, // Infinite: blocking call denied to be closed until acquisition has been completed or canceled.
                () => _service.ScanPages(deviceId, windowHandle, outputDirectory, fileFormat));

            if (result?.IsSuccess == true)
            {
                return result.ImagePaths;
            }

            // A null result from TryCall has no message either, so giving up after retries is
            // logged the same way as an acquisition that returned no pages.
            if (!string.IsNullOrEmpty(result?.ErrorMessage))
                _log?.Error("Error invoking TWAIN UI [" + result.ErrorMessage + "]");
            else
                _log?.Info("Received no pages.");

            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// The timeout stays on the channel for every later call until changed, which is why
        /// Connect and TryCall each set their own before calling.
        /// </summary>
        private void SetOperationTimeout(TimeSpan timeout)
        {
            (_service as IContextChannel).OperationTimeout = timeout;
        }

        /// <summary>
        /// Allows up to five attempts. A TimeoutException returns null at once without retry, and a
        /// CommunicationException, including service faults, reconnects and retries immediately.
        /// Any other exception waits 100, 200, 400, 800, then 1600 ms. Null is returned after the
        /// fifth failure, so callers treat null as failure.
        /// </summary>
        private async Task<T> TryCall<T>(TimeSpan timeout, Func<Task<T>> call) where T : class
        {
            int retryCount = 1,
                delay = _initialRetryDelayMs;

            // Fault-tolerance: resilience to transient communication failures.
            SetOperationTimeout(timeout);

            while (retryCount <= _maxRetries)
            {
                try
                {
                    return await call();
                }
                catch (TimeoutException)
                {
                    _log?.Error("IPC Call timed out.");
                    return null;
                }
                catch (CommunicationException ex)
                {
                    _log?.Warn("IPC communication failed. Reconnecting...", ex);
                    // Connect replaces _service, so the next call() picks up the new channel; it
                    // gets this call's timeout back in place of the connect timeout.
                    await Connect();
                    SetOperationTimeout(timeout);
                }
                catch (Exception ex)
                {
                    _log?.Error($"IPC call failed on attempt #{retryCount}. Retrying...", ex);
                    // Back-off timing: exponential delay.
                    await Task.Delay(delay);
                    delay *= 2;
                }

                retryCount++;
            }

            return null;
        }

        private async Task<bool> EnsureBridgeRunning()
        {
            try
            {
                if (!IsBridgeRunning())
                {
                    var psi = new ProcessStartInfo
                    {
                        FileName = "EverDocTwain32.exe",
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };

                    _log?.Info("Launching TWAIN32 bridge " + ZlpPathHelper.GetFullPath(psi.FileName) + "...");
                    Process.Start(psi);

                    // Allow time for service to start up
                    await Task.Delay(_postLaunchDelayMs);
                }
                else _log?.Info("TWAIN32 bridge is already running.");
            }
            catch (Exception ex)
            {
                _log?.Error("Unexpected error in EnsureBridgeRunning.", ex);
            }

            // Success is judged by the bridge's mutex, not by Process.Start: if the bridge has not
            // created its mutex within the 1 s wait, this returns false. Launch errors are logged
            // and fall through to the same check.
            return IsBridgeRunning();
        }

        /// <summary>
        /// The bridge holds a named mutex while running; opening it only tests that it exists, and
        /// the handle is disposed at once without being acquired.
        /// </summary>
        private static bool IsBridgeRunning()
        {
            try
            {
                using (Mutex.OpenExisting(CommonsAppConstants.TwainServiceMutexName))
                {
                    return true;
                }
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // Mutex not found, so process not running
                return false;
            }
        }
    }
}
