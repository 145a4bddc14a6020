using System;
using System.IO;

namespace ALNORIA
{
    // Firmware file information
    public class FirmwareFile
    {
        #region Firmware file information
        private byte[] _FirmwareData;
        private string _FileName;
        private UInt32 _FirmwareSize;
        private ushort _FirmwareFileFormat;

        private UInt32 _ProductID;
        private byte _CompatibleID;
        private byte _FirmwareVersion;
        private byte _LowestRevision;
        private byte _HighestRevision;

        public ushort FirmwareVersion { get { return _FirmwareVersion; } }
        public UInt32 ProductID { get { return _ProductID; } }
        public UInt32 CompatibleID { get { return _CompatibleID; } }
        public byte LowestRevision { get { return _LowestRevision; } }
        public byte HighestRevision { get { return _HighestRevision; } }

        public string FileName { get { return this._FileName; } }

        /// <summary>
        /// A fresh copy is returned on each access, so callers cannot change the stored image. Each
        /// call allocates.
        /// </summary>
        public byte[] FirmwareData
        {
            get
            {
                byte[] data = new byte[_FirmwareData.Length];
                System.Buffer.BlockCopy(_FirmwareData, 0, data, 0, _FirmwareData.Length);
                return data;
            }
        }


        #endregion

        // Definition of exceptions thrown on errors
        public class UnknownFileFormatException : Exception { public UnknownFileFormatException() : base("Unknown format of firmware file") { } };
        public class InvalidFirmwareException : Exception { public InvalidFirmwareException() : base("Firmware file is invalid") { } };
        public class FirmwareOpenException : Exception { public FirmwareOpenException() : base("Firmware could not be opened") { } };

        public FirmwareFile(string filename)
        {
            this._FileName = filename;

            byte[] FileContents;
            try
            {
                FileContents = System.IO.File.ReadAllBytes(filename);
            }
            catch (Exception)
            {
                // Any read failure becomes this exception, and the original exception is not
                // attached.
                throw new FirmwareOpenException();
            }

            // The file must contain atleast 32 bytes (header+checksum)
            if (FileContents.Length < 32)
            {
                throw new InvalidFirmwareException();
            }

            // Check if crc32 checksum is correct. Any number + its checksum should if crc32 equals to zero
            if (Helpers.Crc32.Calculate(FileContents, 0) != 0)
            {
                throw new InvalidFirmwareException();
            }

            this._FirmwareFileFormat = (UInt16)ReadBytesLE(FileContents, 4, 4);

            // If not version 1.0.0 of firmware file format -> error
            if (this._FirmwareFileFormat != 1)
            {
                throw new UnknownFileFormatException();
            }

            // The header is little endian. The size sits at 8..11 and the product ID in 3 bytes at
            // 12..14. One byte each follows for the compatible ID, the version, and the lowest and
            // highest revision at 15..18. The payload starts at 32.
            this._FirmwareSize = (UInt32)ReadBytesLE(FileContents, 8, 4);
            this._ProductID = (UInt32)ReadBytesLE(FileContents, 12, 3);
            this._CompatibleID = (byte)ReadBytesLE(FileContents, 15, 1);
            this._FirmwareVersion = (byte)ReadBytesLE(FileContents, 16, 1);
            this._LowestRevision = (byte)ReadBytesLE(FileContents, 17, 1);
            this._HighestRevision = (byte)ReadBytesLE(FileContents, 18, 1);

            // The length must equal header plus payload exactly, so a size of 1000 needs a
            // 1032-byte file. Extra or missing bytes are rejected.
            if (FileContents.Length != 32 + _FirmwareSize)
            {
                throw new UnknownFileFormatException();
            }

            // The size has already been checked against the file length, so the copy stays within
            // FileContents.
            _FirmwareData = new byte[_FirmwareSize];
            Buffer.BlockCopy(FileContents, 32, _FirmwareData, 0, (int)_FirmwareSize);
        }

        #region Helper functions

        /// <summary>
        /// Reads the specified amount of bytes as a little endian integer
        /// </summary>
        /// <param name="buffer">Buffer that should be read from</param>
        /// <param name="offset">Offset to begin reading from</param>
        /// <param name="size">Amount of bytes to read</param>
        private static int ReadBytesLE(byte[] buffer, int offset, int size)
        {
            int data = 0;

            for (int i = 0; i < size; i++)
            {
                // Byte i lands at bits 8i, so 0x34 followed by 0x12 reads as 0x1234.
                data |= buffer[offset + i] << (i * 8);
            }

            return data;
        }

        /// <summary>
        /// Writes the specified amount of bytes from a little endian integer
        /// </summary>
        /// <param name="buffer">Buffer to write to</param>
        /// <param name="offset">Offset to begin write at</param>
        /// <param name="data">Value to write</param>
        /// <param name="size">Amount of bytes to write</param>
        private static void WriteBytesLE(byte[] buffer, int offset, int data, int size)
        {
            for (int i = 0; i < size; i++)
            {
                buffer[offset + i] = (byte)((data >> (i * 8)) & 0xFF);
            }
        }

        #endregion

        /// <summary>
        /// A null device or a different compatible ID fails. The device revision must lie within
        /// LowestRevision..HighestRevision with both ends inclusive, so a range of 2..4 accepts 2,
        /// 3 and 4.
        /// </summary>
        public bool IsCompatible(ALNORIADevice device)
        {
            if (device == null)
            {
                return false;
            }

            if (device.CompatibleID != CompatibleID)
            {
                return false;
            }

            if (device.Revision < LowestRevision)
            {
                return false;
            }

            if (HighestRevision < device.Revision)
            {
                return false;
            }

            return true;
        }

    }


}
