namespace ALNORIA.Communication.FTDI
{
    /// <summary>
    /// Enumeration for various stop bit configurations
    /// </summary>
    /// <remarks>
    /// FTDI requires this to be shifted because it's a subset of the word length in the set_line_property function
    /// </remarks>
    public enum FTDIStopBits : byte
    {
        /// <summary>
        /// One stop bit
        /// </summary>
        StopBits1 = 0,
        /// <summary>
        /// Two stop bits
        /// </summary>
        StopBits2 = 0x2
    }
}
