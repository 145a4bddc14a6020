using System;

namespace ALNORIA.Communication.FTDI
{
    /// <summary>
    /// One entry of the driver's device list, filled by FTDIWrapper.GetDeviceList
    /// </summary>
    public class FTDIDeviceInfo
    {
        public FTDIFlags Flags;
        public FTDIDevice Type;
        public uint ID;
        public uint LocId;
        public string SerialNumber;
        public string Description;
        public IntPtr ftHandle;
    }
}
