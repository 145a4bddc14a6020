namespace ALNORIA.Communication.FTDI
{
    /// <summary>
    /// Parity of the serial line
    /// </summary>
    public enum FTDIParity : byte
    {
        /// <summary>
        /// No parity bit
        /// </summary>
        ParityNone = 0
    }
}
