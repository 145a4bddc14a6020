namespace ALNORIA.Communication.FTDI
{
    /// <summary>
    /// Flow control of the serial line
    /// </summary>
    public enum FTDIFlowControl : ushort
    {
        /// <summary>
        /// No flow control
        /// </summary>
        FlowNone = 0
    }
}
