/*
 * Serves the TWAIN scanning contract over WCF, and each instance opens its own TWAIN session in
 * the constructor. ListScanners reports the data sources of that session. ScanPages opens a
 * source, shows its UI and blocks until a session event sets _transferFinished. DataTransferred
 * collects native transfers into _scannedImages as WPF bitmaps, which ScanPages then encodes to
 * JPEG or PNG files. Dispose unhooks the handlers and closes the session, and EndSession closes it
 * and ends the whole process. A failure to open the session also ends the process.
 */
using EverDocCommons.Contracts;
using EverDocCommons.Model.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using AbLog.Commons.Interfaces;
using EverDocTwain32.Properties;
using Microsoft.Win32.SafeHandles;
using NTwain;
using NTwain.Data;
using ZetaLongPaths;
using ZetaLongPaths.Native;

namespace EverDocTwain32.Services
{
    [ServiceBehavior]
    internal sealed class TwainService : ITwainService, IDisposable
    {
        /// <summary>
        /// May be null, so every use goes through the null-conditional operator.
        /// </summary>
        private readonly IAbLog _log;
        private readonly ITwainSession _twainSession;

        /// <summary>
        /// Manual reset, so once set it stays set until the next ScanPages resets it. Set by a
        /// state drop below DsOpen, SourceDisabled or TransferError.
        /// </summary>
        private readonly ManualResetEvent _transferFinished = new ManualResetEvent(false);
        /// <summary>
        /// Filled by the DataTransferred handler and read by ScanPages after the wait. It is
        /// cleared at the start of each scan, so pages from an earlier scan never carry over.
        /// </summary>
        private readonly List<BitmapSource> _scannedImages = [];

        /// <summary>
        /// Starts at the enum's default value. Each state change compares the new state with it to
        /// detect a downward step, then overwrites it.
        /// </summary>
        private TwainState _previousState;

        public TwainService(IAbLog log)
        {
            _log = log;

            try
            {
                // Tells NTwain not to prefer the newer data source manager, and is set before the
                // session below is created.
                PlatformInfo.Current.PreferNewDSM = false;

                // Builds the application identity for the image data group from the entry
                // assembly's metadata.
                var appId = TWIdentity.CreateFromAssembly(DataGroups.Image, Assembly.GetEntryAssembly());
                _twainSession = new TwainSession(appId);
                var result = _twainSession.Open();

                // A non-success code ends the process with exit code 1 instead of throwing, so no
                // instance is handed back in that case.
                if (result != ReturnCode.Success)
                {
                    _log?.Error($"Failed to open TWAIN session: {result}");
                    Environment.Exit(1);
                }

                _log?.Info($"TWAIN session opened. State: {(TwainState)_twainSession.State}");
            }
            catch (Exception ex)
            {
                _log?.Error("Failed to open TWAIN session", ex);
                Environment.Exit(1);
            }

            // Handlers are attached only after the session has opened, and Dispose removes exactly
            // these six.
            _twainSession.StateChanged += TwainSession_StateChanged;
            _twainSession.TransferReady += TwainSession_TransferReady;
            _twainSession.DataTransferred += TwainSession_DataTransferred;
            _twainSession.TransferError += TwainSession_TransferError;
            _twainSession.SourceDisabled += TwainSession_SourceDisabled;
            _twainSession.SourceChanged += TwainSession_SourceChanged;
        }

        public Task<TwainState> GetState()
        {
            // This is the value returned if reading the session state throws.
            var state = TwainState.DsmNotLoaded;

            try
            {
                state = (TwainState)_twainSession.State;
            }
            catch (Exception ex)
            {
                // The cast to object lets the null-coalescing fall back to the text "null" when
                // the session reference is null.
                _log?.Error($"Error getting TWAIN state: {(object)_twainSession?.State ?? "null"}", ex);
            }

            return Task.FromResult(state);
        }

        public async Task<ListScannersResult> ListScanners()
        {
            _log?.Info("Listing scanners...");
            var result = new ListScannersResult { IsSuccess = false };

            try
            {
                result.Scanners = _twainSession.Select(ds => new TwainScannerInfo
                {
                    Id = ds.Id,
                    Name = ds.Name,
                    Version = ds.Version.ToString(),
                    ProtocolVersion = ds.ProtocolVersion.ToString()
                });

                // An empty source list counts as failure, but ErrorMessage stays unset because
                // nothing threw.
                result.IsSuccess = result.Scanners.Any();

                if (result.IsSuccess)
                {
                    _log?.Info(string.Join("\n", result.Scanners.Select(s =>
                        $"#{s.Id} : {s.Name} [v{s.Version} | p{s.ProtocolVersion}]")));
                }
                else
                {
                    _log?.Warn("No scanners found.");
                }
            }
            catch (Exception ex)
            {
                _log?.Error("Error listing scanners", ex);
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        public async Task<ScanPagesResult> ScanPages(int scannerId,
            nint windowHandle,
            string outputDirectory = default,
            ScanFileFormat fileFormat = ScanFileFormat.JPEG)
        {
            _log?.Info($"Attempting to capture from device #{scannerId}...");

            var result = new ScanPagesResult { IsSuccess = false };

            // A positive id is matched against source Ids. Zero or a negative value is used as a
            // position instead, so 0 picks the first source and -2 picks the third (index 2).
            var scanner = scannerId > 0
                ? _twainSession.SingleOrDefault(ds => ds.Id == scannerId)
                : _twainSession.ElementAtOrDefault(Math.Abs(scannerId));

            // A missing scanner returns failure without an ErrorMessage and without opening
            // anything.
            if (scanner == default)
            {
                _log?.Error($"Scanner not found: #{scannerId}");
                return result;
            }

            try
            {
                _log?.Info($"Opening device {scanner.Name}...");
                var returnCode = scanner.Open();

                if (returnCode != ReturnCode.Success)
                {
                    _log?.Error($"Failed to open scanner: {returnCode}");
                    return result;
                }

                // The list is cleared and the event reset before Enable, because the handlers that
                // fill the list and set the event can fire once the source is enabled.
                _scannedImages.Clear();
                _transferFinished.Reset();

                _log?.Info("Showing scan UI...");
                // Shows the source's own UI modally, parented to the window handle supplied by the
                // caller.
                returnCode = scanner.Enable(SourceEnableMode.ShowUI, true, windowHandle);

                if (returnCode != ReturnCode.Success)
                {
                    _log?.Error($"Failed to show UI: {returnCode}");
                    return result;
                }

                _log?.Info("Waiting for transfer...");

                // Blocks this thread with no timeout. Only the StateChanged, SourceDisabled or
                // TransferError handlers release it.
                _transferFinished.WaitOne(); // Wait for transfers for completion

                var imagePaths = new List<string>();
                // When no directory is given, the files go into a fixed subfolder of the temp
                // directory.
                outputDirectory = outputDirectory ?? ZlpPathHelper.Combine(ZlpPathHelper.GetTempDirectoryPath(), "everdoc-twain32-temp");
                ZlpIOHelper.CreateDirectory(outputDirectory);

                _log?.Info($"Processing {_scannedImages.Count} images...");

                foreach (var image in _scannedImages)
                {
                    // A random name such as "k3f9x2ab.q1z" has its extension replaced, which gives
                    // "k3f9x2ab.jpg" for JPEG or "k3f9x2ab.png" for anything else.
                    var fullFilePath = ZlpPathHelper.ChangeExtension(ZlpPathHelper.Combine(outputDirectory, Path.GetRandomFileName()),
                        fileFormat == ScanFileFormat.JPEG ? ".jpg" : ".png");

                    _log?.Info($"Saving scanned page to '{fullFilePath}'...");

                    // CreateAlways overwrites any existing file with the same path.
                    using (SafeFileHandle fileHandle = ZlpIOHelper.CreateFileHandle(fullFilePath,
                               CreationDisposition.CreateAlways,
                               ZetaLongPaths.Native.FileAccess.GenericWrite,
                               ZetaLongPaths.Native.FileShare.Write,
                               false))
                    {
                        using (FileStream fs = new FileStream(fileHandle, System.IO.FileAccess.Write))
                        {
                            // Any format other than JPEG is encoded as PNG, matching the extension
                            // chosen above.
                            BitmapEncoder encoder
                                = fileFormat == ScanFileFormat.JPEG
                                    ? new JpegBitmapEncoder()
                                    : new PngBitmapEncoder();

                            encoder.Frames.Add(BitmapFrame.Create(image));
                            encoder.Save(fs);

                            // A path is recorded only after its encoder has saved without
                            // throwing.
                            imagePaths.Add(fullFilePath);
                        }
                    }
                }

                result.ImagePaths = imagePaths;
                // Success needs at least one written file, so a scan that delivered no pages
                // reports failure.
                result.IsSuccess = result.ImagePaths.Any();
            }
            catch (Exception ex)
            {
                _log?.Error("Error scanning pages", ex);
                result.ErrorMessage = ex.Message;
            }
            finally
            {
                // Runs on every path after the scanner was found, including failed opens, failed
                // enables and exceptions.
                scanner?.Close();
            }

            return result;
        }

        /// <summary>
        /// Closes this session and then ends the whole process with code 0, which takes down every
        /// other client's instance too.
        /// </summary>
        public void EndSession()
        {
            _twainSession.Close();
            _log?.Info("Shutting down.");
            Environment.Exit(0);
        }

        /// <summary>
        /// Called when WCF releases this client's instance: ends its TWAIN session.
        /// </summary>
        public void Dispose()
        {
            _twainSession.StateChanged -= TwainSession_StateChanged;
            _twainSession.TransferReady -= TwainSession_TransferReady;
            _twainSession.DataTransferred -= TwainSession_DataTransferred;
            _twainSession.TransferError -= TwainSession_TransferError;
            _twainSession.SourceDisabled -= TwainSession_SourceDisabled;
            _twainSession.SourceChanged -= TwainSession_SourceChanged;
            _twainSession.Close();
        }

        private void TwainSession_StateChanged(object sender, EventArgs e)
        {
            var newState = (TwainState)_twainSession.State;

            _log?.Info($"State changed: {_previousState} -> {newState} (Current source: {_twainSession.CurrentSource?.Name})");

            // Fires only on a downward step that lands below DsOpen; WaitOne(0) only keeps an
            // already-set event from being set and logged twice.
            if (newState < _previousState && newState < TwainState.DsOpen)
            {
                if (!_transferFinished.WaitOne(0))
                {
                    _log?.Info("Signalling transfer finished...");
                    _transferFinished.Set();
                }
            }

            // Stored after the comparison, so the next event compares against this state.
            _previousState = newState;
        }

        private void TwainSession_TransferReady(object sender, TransferReadyEventArgs e)
        {
            _log?.Info($"Transfer ready:\nEnd of job: {e.EndOfJob}\nPending transfer count: {e.PendingTransferCount}");
        }

        private void TwainSession_DataTransferred(object sender, DataTransferredEventArgs e)
        {
            _log?.Info($"Data transferred from {e.DataSource.Name}.\n\tTransfer type: {e.TransferType}\n\tImageFileFormat: {e.ImageFileFormat}\n\tPath: '{e.FileDataPath}'");

            // Only native transfers are handled. A native transfer with a null data pointer is
            // skipped without logging.
            if (e.TransferType == XferMech.Native)
            {
                if (e.NativeData != IntPtr.Zero)
                {
                    using (var dataStream = e.GetNativeImageStream())
                    {
                        if (dataStream != default)
                        {
                            _log?.Info("Storing image stream...");
                            // The bitmap is built inside the using block, before the stream is
                            // disposed.
                            _scannedImages.Add(dataStream.ConvertToWpfBitmap());
                        }
                        else
                        {
                            _log?.Warn("Image stream was empty.");
                        }
                    }
                }
            }
            else
            {
                // The exception is thrown from inside the session's event callback, not from
                // ScanPages.
                throw new NotSupportedException($"Unsupported transfer type: {e.TransferType}");
            }
        }

        private void TwainSession_SourceDisabled(object sender, EventArgs e)
        {
            _log?.Info("Data source disabled.");
            // Setting an already-set manual-reset event has no effect, so this is harmless if the
            // state change has already signalled.
            _transferFinished.Set();
        }

        private void TwainSession_TransferError(object sender, TransferErrorEventArgs e)
        {
            _log?.Error("Transfer error. (" + _twainSession.CurrentSource?.Name + ")", e.Exception);
            // Waking the waiter on an error lets ScanPages save whatever pages arrived before the
            // failure.
            _transferFinished.Set();
        }

        private void TwainSession_SourceChanged(object sender, EventArgs e)
        {
            _log?.Info("Data source changed: " + _twainSession.CurrentSource?.Name);
        }
    }
}
