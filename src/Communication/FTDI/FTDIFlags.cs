namespace ALNORIA.Communication.FTDI
{
    /// <summary>
    /// Flags of a device list entry
    /// </summary>
    [System.Flags]
    public enum FTDIFlags : uint
    {
        /// <summary>
        /// The device is opened by a process
        /// </summary>
        FlagOpen = 1
    }
}
