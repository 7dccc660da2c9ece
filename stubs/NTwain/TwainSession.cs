// Stand-in for NTwain's session (NTwain, a TWAIN library that is not served): the driver manager with
// a single stand-in source. It moves through the TWAIN state numbers (1 pre-session, 2 manager
// loaded, 3 manager open, 4 source open, 5 source enabled, 6 transfer ready, 7 transferring) and
// raises StateChanged at each step.
using System;
using System.Collections;
using System.Collections.Generic;
using NTwain.Data;

namespace NTwain
{
    public interface ITwainSession : IEnumerable<DataSource>
    {
        int State { get; }

        DataSource CurrentSource { get; }

        event EventHandler StateChanged;
        event EventHandler SourceChanged;
        event EventHandler SourceDisabled;
        event EventHandler<TransferReadyEventArgs> TransferReady;
        event EventHandler<DataTransferredEventArgs> DataTransferred;
        event EventHandler<TransferErrorEventArgs> TransferError;

        ReturnCode Open();

        ReturnCode Close();
    }

    public class TwainSession : ITwainSession
    {
        private readonly DataSource[] _sources;

        /// <summary>The stand-in manager accepts any application identity.</summary>
        public TwainSession(TWIdentity appId)
        {
            State = 1;
            _sources = new[] { new DataSource(this, 1, "EverDoc Stand-in Scanner") };
        }

        public int State { get; private set; }

        public DataSource CurrentSource { get; private set; }

        public event EventHandler StateChanged;
        public event EventHandler SourceChanged;
        public event EventHandler SourceDisabled;
        public event EventHandler<TransferReadyEventArgs> TransferReady;
        public event EventHandler<DataTransferredEventArgs> DataTransferred;
        public event EventHandler<TransferErrorEventArgs> TransferError;

        /// <summary>Loads and opens the driver manager (state 3).</summary>
        public ReturnCode Open()
        {
            if (State != 1)
            {
                return ReturnCode.Failure;
            }

            ChangeState(2);
            ChangeState(3);
            return ReturnCode.Success;
        }

        /// <summary>Closes an open source, then the driver manager (state 2).</summary>
        public ReturnCode Close()
        {
            if (State < 3)
            {
                return ReturnCode.Failure;
            }

            CurrentSource?.Close();
            ChangeState(2);
            return ReturnCode.Success;
        }

        /// <summary>The sources the driver manager knows; none until it is open.</summary>
        public IEnumerator<DataSource> GetEnumerator()
        {
            return ((IEnumerable<DataSource>)(State >= 3 ? _sources : Array.Empty<DataSource>())).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void ChangeState(int state)
        {
            State = state;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void ChangeSource(DataSource source)
        {
            CurrentSource = source;
            SourceChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void OnSourceDisabled() => SourceDisabled?.Invoke(this, EventArgs.Empty);

        internal void OnTransferReady(TransferReadyEventArgs e) => TransferReady?.Invoke(this, e);

        internal void OnDataTransferred(DataTransferredEventArgs e) => DataTransferred?.Invoke(this, e);

        internal void OnTransferError(TransferErrorEventArgs e) => TransferError?.Invoke(this, e);
    }
}
