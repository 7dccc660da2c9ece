// Stand-in for NTwain.DataSource (NTwain, a TWAIN library that is not served): a scanner that shows no
// dialog and, once enabled, hands over one blank page as a native transfer.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using NTwain.Data;

namespace NTwain
{
    public class DataSource
    {
        /// <summary>Letter paper at 100 dots per inch.</summary>
        private const int PageWidth = 850;
        private const int PageHeight = 1100;
        private const int DotsPerMeter = 3937;

        private readonly TwainSession _session;

        internal DataSource(TwainSession session, int id, string name)
        {
            _session = session;
            Id = id;
            Name = name;
        }

        public int Id { get; }

        public string Name { get; }

        public Version Version { get; } = new Version(1, 0);

        public Version ProtocolVersion { get; } = new Version(2, 4);

        /// <summary>Opens the source (state 4) while the driver manager is open and no source is.</summary>
        public ReturnCode Open()
        {
            if (_session.State != 3)
            {
                return ReturnCode.Failure;
            }

            _session.ChangeSource(this);
            _session.ChangeState(4);
            return ReturnCode.Success;
        }

        /// <summary>
        /// Enables the open source (state 5) and returns; the page then follows on another thread as
        /// a driver's would, after which the source disables itself (back to state 4).
        /// </summary>
        public ReturnCode Enable(SourceEnableMode mode, bool modal, IntPtr windowHandle)
        {
            if (_session.State != 4 || _session.CurrentSource != this)
            {
                return ReturnCode.Failure;
            }

            _session.ChangeState(5);
            Task.Run(TransferBlankPage);
            return ReturnCode.Success;
        }

        /// <summary>Closes the source (state 3).</summary>
        public ReturnCode Close()
        {
            if (_session.State < 4 || _session.CurrentSource != this)
            {
                return ReturnCode.Failure;
            }

            _session.ChangeSource(null);
            _session.ChangeState(3);
            return ReturnCode.Success;
        }

        private void TransferBlankPage()
        {
            var nativeData = IntPtr.Zero;
            try
            {
                _session.ChangeState(6);
                _session.OnTransferReady(new TransferReadyEventArgs(false, 1));
                _session.ChangeState(7);

                var dib = CreateBlankDib();
                nativeData = Marshal.AllocHGlobal(dib.Length);
                Marshal.Copy(dib, 0, nativeData, dib.Length);
                _session.OnDataTransferred(new DataTransferredEventArgs(this, nativeData, ToBitmapFile(dib)));
            }
            catch (Exception ex)
            {
                _session.OnTransferError(new TransferErrorEventArgs(ex));
            }
            finally
            {
                if (nativeData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(nativeData);
                }

                _session.ChangeState(6);
                _session.ChangeState(5);
                _session.ChangeState(4);
                _session.OnSourceDisabled();
            }
        }

        /// <summary>A white 24-bit device-independent bitmap: header, then bottom-up rows padded to 4 bytes.</summary>
        private static byte[] CreateBlankDib()
        {
            var stride = (PageWidth * 3 + 3) & ~3;
            var dib = new byte[40 + stride * PageHeight];
            using (var writer = new BinaryWriter(new MemoryStream(dib)))
            {
                writer.Write(40);
                writer.Write(PageWidth);
                writer.Write(PageHeight);
                writer.Write((short)1);
                writer.Write((short)24);
                writer.Write(0);
                writer.Write(stride * PageHeight);
                writer.Write(DotsPerMeter);
                writer.Write(DotsPerMeter);
            }
            for (var i = 40; i < dib.Length; i++)
            {
                dib[i] = 0xFF;
            }
            return dib;
        }

        /// <summary>The bitmap as a .bmp file: the 14-byte file header before the device-independent bitmap.</summary>
        private static byte[] ToBitmapFile(byte[] dib)
        {
            var file = new byte[14 + dib.Length];
            using (var writer = new BinaryWriter(new MemoryStream(file)))
            {
                writer.Write((byte)'B');
                writer.Write((byte)'M');
                writer.Write(file.Length);
                writer.Write(0);
                writer.Write(14 + 40);
                writer.Write(dib);
            }
            return file;
        }
    }
}
