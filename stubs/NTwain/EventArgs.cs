// Stand-in for the event data of NTwain's session (NTwain, a TWAIN library that is not served).
using System;
using System.IO;
using NTwain.Data;

namespace NTwain
{
    public class TransferReadyEventArgs : EventArgs
    {
        public TransferReadyEventArgs(bool endOfJob, int pendingTransferCount)
        {
            EndOfJob = endOfJob;
            PendingTransferCount = pendingTransferCount;
        }

        public bool EndOfJob { get; }

        public int PendingTransferCount { get; }
    }

    /// <summary>
    /// One transferred page. A native transfer holds the page as a Windows bitmap in unmanaged memory
    /// (NativeData), valid only while the event runs.
    /// </summary>
    public class DataTransferredEventArgs : EventArgs
    {
        private readonly byte[] _bitmapFile;

        public DataTransferredEventArgs(DataSource dataSource, IntPtr nativeData, byte[] bitmapFile)
        {
            DataSource = dataSource;
            NativeData = nativeData;
            _bitmapFile = bitmapFile;
        }

        public DataSource DataSource { get; }

        public XferMech TransferType => XferMech.Native;

        public FileFormat ImageFileFormat => FileFormat.Bmp;

        /// <summary>Set by file transfers only; null for a native transfer.</summary>
        public string FileDataPath => null;

        public IntPtr NativeData { get; }

        /// <summary>The native page as a BMP file stream; null when there is no native data.</summary>
        public Stream GetNativeImageStream()
        {
            return NativeData == IntPtr.Zero ? null : new MemoryStream(_bitmapFile, false);
        }
    }

    public class TransferErrorEventArgs : EventArgs
    {
        public TransferErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
