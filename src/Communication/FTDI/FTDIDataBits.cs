namespace ALNORIA.Communication.FTDI
{
    /// <summary>
    /// Word length of the serial line
    /// </summary>
    public enum FTDIDataBits : byte
    {
        /// <summary>
        /// Eight data bits
        /// </summary>
        DataBits8 = 8
    }
}
