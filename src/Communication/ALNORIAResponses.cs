/*
 * Turns a received frame into a typed response object. Parse checks the frame's length and CRC,
 * cuts out the payload and picks a response class by the command byte. A frame that fails those
 * checks, or whose class constructor throws, comes back as an ErrorResponse subtype instead of an
 * exception. Each ValidResponse subclass declares its exact payload length, which the shared
 * constructor enforces. Fields are decoded from fixed byte positions and bit ranges on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ALNORIA.Helpers;

namespace ALNORIA.Communication
{
    public abstract class ALNORIAResponse
    {
        public static ALNORIAResponse Parse(byte[] data, int length)
        {
            // All responses have at least the following:
            // - Sender (one byte)
            // - Command (one byte)
            // - Data Length (one byte)
            // - CRC (one byte)
            if (length < 4 || Crc8.Calculate(data, 0, length, 0x00) != 0x00)
            {
                return new InvalidResponse();
            }

            byte dataLength = data[2];
            // The length byte counts only the payload, so a 9-byte payload must arrive as a
            // 13-byte frame; any other length is rejected.
            if (dataLength + 4 != length)
            {
                return new InvalidResponse();
            }

            byte sender = data[0];
            byte[] payload = new byte[dataLength];

            // The payload starts after the sender, command and length bytes and stops before the
            // CRC.
            Buffer.BlockCopy(data, 3, payload, 0, dataLength);

            byte command = data[1];

            // Constructors throw when the payload size does not fit the class, and the legacy
            // conversion throws on payloads under four bytes; the catch turns both into
            // InvalidResponse.
            try
            {
                switch (command)
                {
                    // 'f'
                    case 0x66:
                        return new StartFirmwareModeResponse(sender, payload);

                    // 'a'
                    case 0x61:
                        return new EnumerationResponse(sender, payload);

                    // '8'
                    case 0x38:
                        return new GetInfoResponse(sender, payload);

                    // '@'
                    case 0x40:
                        return new BC_GetOperationResultResponse(sender, payload);

                    // 'C'
                    case 0x43:
                        // 'C' and 'D' payloads lack the compatible-ID byte, so one zero is
                        // inserted and the 'E' and 'F' classes can decode them.
                        return new BC_GetInfoResponse(sender, BC_GetInfoResponse.ConvertLegacyPayload(payload));
                        
                    // 'D'
                    case 0x44:
                        return new BC_GetInfoExtResponse(sender, BC_GetInfoResponse.ConvertLegacyPayload(payload));

                    // 'E'
                    case 0x45:
                        return new BC_GetInfoResponse(sender, payload);

                    // 'F'
                    case 0x46:
                        return new BC_GetInfoExtResponse(sender, payload);

                    // '='
                    case 0x3d:
                        return new ValidateApplicationResponse(sender, payload);

                    case 0xee:
                        return new CommandNotSupportedResponse();

                    case 0xef:
                        return new CommandInvalidResponse();

                    default:
                        return new UnknownResponse();
                }
            }
            catch (Exception)
            {
                return new InvalidResponse();
            }
        }
    }

    public abstract class ErrorResponse : ALNORIAResponse
    {
    }

    public class InvalidResponse : ErrorResponse
    {
    }

    public class UnknownResponse : ErrorResponse
    {
    }

    public class NoResponse : ErrorResponse
    {
    }

    public class IncompleteResponse : ErrorResponse
    {
    }

    public class CommandNotSupportedResponse : ErrorResponse
    {
    }

    public class CommandInvalidResponse : ErrorResponse
    {
    }

    public abstract class ValidResponse : ALNORIAResponse
    {
        public readonly byte Sender;

        protected readonly byte[] Payload;
        
        /// <summary>
        /// PayloadLenght is virtual and read here, so a subclass override decides the required
        /// length, such as 8 for the extended info class.
        /// </summary>
        protected ValidResponse(byte sender, byte[] payload)
        {
            if (payload.Length != PayloadLenght)
            {
                throw new ArgumentOutOfRangeException("Payload length mismatch");
            }

            Sender = sender;
            Payload = payload;
        }

        protected abstract byte PayloadLenght { get; }
    }

    public class StartFirmwareModeResponse : ValidResponse
    {
        public StartFirmwareModeResponse(byte sender, byte[] payload) : base(sender, payload) { }

        protected override byte PayloadLenght { get { return 0x00; } }
    }

    public class EnumerationResponse : ValidResponse
    {
        public EnumerationResponse(byte sender, byte[] payload) : base(sender, payload) { }

        protected override byte PayloadLenght { get { return 0x01; } }


        /// <summary>
        /// Values 0 to 3 cast straight to the enum; higher values read as Unknown.
        /// </summary>
        public ALNORIAEnumerationResult Result { get { return (Payload[0] < 4 ? (ALNORIAEnumerationResult)Payload[0] : ALNORIAEnumerationResult.Unknown); } }
    }

    public class GetInfoResponse : ValidResponse
    {
        public GetInfoResponse(byte sender, byte[] payload) : base(sender, payload) { }

        protected override byte PayloadLenght { get { return 0x09; } }
        /// <summary>
        /// Little-endian: payload bytes 01 02 03 04 give 0x04030201.
        /// </summary>
        public uint ProductID { get { return (uint)(Payload[0] | (Payload[1] << 8) | (Payload[2] << 16) | (Payload[3] << 24)); } }
        public byte Revision { get { return Payload[4]; } }
        public byte FirmwareVersion { get { return Payload[5]; } }
        public byte Mode { get { return Payload[6]; } }
        public byte AccDir { get { return Payload[7]; } }
        public byte Speed { get { return Payload[8]; } }
    }

    public class BC_GetInfoResponse : ValidResponse
    {
        public BC_GetInfoResponse(byte sender, byte[] payload) : base(sender, payload) { }

        /// <summary>
        /// Inserts a zero at index 4, so a 5-byte legacy payload becomes 6 bytes with CompatibleID
        /// 0. List.Insert throws if there are fewer than four bytes.
        /// </summary>
        public static byte[] ConvertLegacyPayload(byte[] payload)
        {
            List<byte> list = payload.ToList();
            list.Insert(4, 0x00);

            return list.ToArray();
        }

        protected override byte PayloadLenght { get { return 0x06; } }
        /// <summary>
        /// ProductID is 20 bits: bytes 0 and 1 plus the low nibble of byte 2, whose bits 4 to 6
        /// hold the three flags. Bytes 34 12 5A give 0x0A1234, with Fuse1 and ComDir set and Fuse2
        /// clear.
        /// </summary>
        public uint ProductID { get { return (uint)(Payload[0] | (Payload[1] << 8) | ((Payload[2] & 0x0f) << 16)); } }
        public bool Fuse1 { get { return ((Payload[2] & (1 << 4)) != 0); } }
        public bool Fuse2 { get { return ((Payload[2] & (1 << 5)) != 0); } }
        public bool ComDir { get { return ((Payload[2] & (1 << 6)) != 0); } }
        public byte Revision { get { return Payload[3]; } }
        public byte CompatibleID { get { return Payload[4]; } }
        public byte FirmwareVersion { get { return Payload[5]; } }
    }

    public class BC_GetInfoExtResponse : BC_GetInfoResponse
    {
        public BC_GetInfoExtResponse(byte sender, byte[] payload) : base(sender, payload) { }

        /// <summary>
        /// Two bytes follow the base six, so the inherited properties still read offsets 0 to 5.
        /// </summary>
        protected override byte PayloadLenght { get { return 0x08; } }
        /// <summary>
        /// Byte 6 holds Mode in its low nibble and AccDir in its high nibble. Byte 7 holds Speed in
        /// its low nibble and four flags in bits 4 to 7.
        /// </summary>
        public byte Mode { get { return (byte)(Payload[6] & 0x0f); } }
        public byte AccDir { get { return (byte)((Payload[6] & 0xf0) >> 4); } }
        public byte Speed { get { return (byte)(Payload[7] & 0x0f); } }
        public bool In1 { get { return ((Payload[7] & (1 << 4)) != 0); } }
        public bool In2 { get { return ((Payload[7] & (1 << 5)) != 0); } }
        public bool Err1 { get { return ((Payload[7] & (1 << 6)) != 0); } }
        public bool Err2 { get { return ((Payload[7] & (1 << 7)) != 0); } }
    }

    public class BC_GetOperationResultResponse : ValidResponse
    {
        public BC_GetOperationResultResponse(byte sender, byte[] payload) : base(sender, payload) { }

        protected override byte PayloadLenght { get { return 0x01; } }

        /// <summary>
        /// Values 0 to 9 cast straight to the enum; higher values read as Unknown.
        /// </summary>
        public ALNORIAOperationResult Result { get { return (Payload[0] < 10 ? (ALNORIAOperationResult)Payload[0] : ALNORIAOperationResult.Unknown); } }
    }

    public class ValidateApplicationResponse : ValidResponse
    {
        public ValidateApplicationResponse(byte sender, byte[] payload) : base(sender, payload) { }

        protected override byte PayloadLenght { get { return 0x01; } }

        public ALNORIAOperationResult Result { get { return (Payload[0] < 10 ? (ALNORIAOperationResult)Payload[0] : ALNORIAOperationResult.Unknown); } }
    }
}
