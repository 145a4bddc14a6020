namespace ALNORIA.Communication.FTDI
{
    /// <summary>
    /// Defines the modes that the FTDI device can be purged in
    /// </summary>
    /// <remarks>
    /// ftdi_purge in libFTDI.h - see http://www.intra2net.com/en/developer/libftdi/
    /// </remarks>
    [System.Flags]
    public enum FTDIPurgeMode : uint
    {
        /// <summary>
        /// Purge receive buffer
        /// </summary>
        PurgeRx = 1,

        /// <summary>
        /// Purge transmit buffer
        /// </summary>
        PurgeTx = 2,

        /// <summary>
        /// Purge both transmit and receive buffers
        /// </summary>
        PurgeBoth = 3
    }
}
