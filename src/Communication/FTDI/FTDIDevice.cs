namespace ALNORIA.Communication.FTDI
{
    /// <summary>
    /// Chip type of a device, as the driver reports it in 32 bits
    /// </summary>
    public enum FTDIDevice : uint
    {
    }
}
