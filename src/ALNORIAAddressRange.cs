using System;

namespace ALNORIA
{
    /// <summary>
    /// Describes a range of addresses
    /// </summary>
    public class ALNORIAAddressRange
    {
        /// <summary>
        /// These are set only in the constructor, so FirstAddress &lt;= LastAddress always holds.
        /// </summary>
        private byte _FirstAddress;
        private byte _LastAddress;
        /// <summary>
        /// First address in the range
        /// </summary>
        public byte FirstAddress { get { return _FirstAddress; } }
        /// <summary>
        /// Last address in the range
        /// </summary>
        public byte LastAddress { get { return _LastAddress; } }
        /// <summary>
        /// Initializes a new instance of a ALNORIAAddressRange
        /// </summary>
        /// <param name="firstAddress">First address in the range</param>
        /// <param name="lastAddress">Last address in the range</param>
        public ALNORIAAddressRange(byte firstAddress, byte lastAddress)
        {
            // Equal bounds are allowed and describe a single address, giving a Count of 1.
            if (lastAddress < firstAddress)
            {
                throw new ArgumentException("EndAddress must not be smaller than startAddress");
            }

            _FirstAddress = firstAddress;
            _LastAddress = lastAddress;
        }

        /// <summary>
        /// Gets the amount of addresses that the range spans
        /// </summary>
        public byte Count
        {
            // Both ends are inclusive, so [10:12] counts 3.
            get { return (byte)(_LastAddress + 1 - FirstAddress); }
        }

        /// <summary>
        /// Provides a string representation for the address range
        /// </summary>
        public override string ToString()
        {
            // Addresses print in decimal, for example [10:12].
            return "[" + _FirstAddress.ToString() + ":" + _LastAddress.ToString() + "]";
        }
    }
}
