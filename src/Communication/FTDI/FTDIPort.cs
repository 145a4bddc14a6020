using System;
using System.Threading;

namespace ALNORIA.Communication.FTDI
{
    /// <summary>
    /// An opened FTDI device, as FTDIWrapper hands it out
    /// </summary>
    public interface FTDIPort
    {
        /// <summary>
        /// Raised once when the port closes, by Close or when the device stops answering
        /// </summary>
        event EventHandler Closed;
        bool IsOpen { get; }
        void SetMode(uint baudRate, FTDIDataBits dataBits, FTDIStopBits stopBits, FTDIParity parity, FTDIFlowControl flowControl);
        void SetTimeouts(uint ReadTimeout, uint WriteTimeout);
        uint Write(byte[] dataBuffer, int numBytesToWrite);
        uint Read(byte[] dataBuffer, uint numBytesToRead);
        void Purge(FTDIPurgeMode purgemask);
        void SetEventNotification(uint eventmask, EventWaitHandle eventhandle);
        uint GetModemStatus();
        void SetBreakOn();
        void SetBreakOff();
        void Close();
    }
}
