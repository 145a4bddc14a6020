/*
 * Builds the 0x87 firmware write request. Each read assembles a fresh 132-byte payload: a
 * four-byte header of first addressed device, operation id, page and chunk number, then the chunk
 * data.
 */
using System;

namespace ALNORIA.Communication
{
    public class BC_WriteFirmwareChunkRequest : AddressedBroadcastAlnoriaRequest
    {
        protected override byte Command { get { return 0x87; } }
        protected override byte[] Payload
        {
            get
            {
                // ChunkData under 128 bytes leaves the tail as zeros; over 128 bytes, or null,
                // makes BlockCopy throw.
                byte[] data = new byte[132];
                Buffer.BlockCopy(_payloadHeader, 0, data, 0, _payloadHeader.Length);
                Buffer.BlockCopy(_payloadChunkData, 0, data, _payloadHeader.Length, _payloadChunkData.Length);

                return data;
            }
        }

        public byte FirstAddressedDevice { get { return _payloadHeader[0]; } set { _payloadHeader[0] = value; } }
        public byte OperationId { get { return _payloadHeader[1]; } set { _payloadHeader[1] = value; } }
        public byte PageNumber { get { return _payloadHeader[2]; } set { _payloadHeader[2] = value; } }
        public byte ChunkNumber { get { return _payloadHeader[3]; } set { _payloadHeader[3] = value; } }
        public byte[] ChunkData { get { return _payloadChunkData; } set { _payloadChunkData = value; } }

        private byte[] _payloadHeader = new byte[4];
        private byte[] _payloadChunkData = new byte[128];
    }
}
