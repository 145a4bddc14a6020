/*
 * Checks the wire format of ALNORIA requests and the parsing of responses without any bus. A frame
 * is the sender, command, payload length and payload, followed by a CRC-8 over those bytes. Each
 * request class must produce exactly these bytes. ALNORIAResponse.Parse must map each command and
 * payload length to its response type and reject damaged or short frames. It must also read info
 * fields the same way from the current and the legacy layout.
 */
using System;
using System.Linq;
using ALNORIA.Communication;
using ALNORIA.Helpers;
using Xunit;

namespace ALNORIA.Tests
{
    public class ProtocolTests
    {
        private static byte[] Frame(byte sender, byte command, params byte[] payload)
        {
            // For a three-byte payload the header is {sender, command, 3}, and the CRC byte
            // appended last covers header and payload.
            var frame = new byte[] { sender, command, (byte)payload.Length }.Concat(payload).ToArray();
            return frame.Concat(new[] { Crc8.Calculate(frame) }).ToArray();
        }

        private static ALNORIAResponse Parse(byte[] frame)
        {
            return ALNORIAResponse.Parse(frame, frame.Length);
        }

        [Fact]
        public void RequestFramesCarryHeaderPayloadAndCrc()
        {
            var enumeration = new EnumerationRequest { Address = 2, NewAddress = 3 };
            Assert.Equal(Frame(2, 0x61, 3, 0), enumeration.GetRequestData());
            // A frame with its CRC appended computes to 0 under Crc8. A StartFirmwarModeRequest
            // has no payload and comes to the 3 header bytes plus the CRC.
            Assert.Equal(0, Crc8.Calculate(enumeration.GetRequestData()));
            Assert.Equal(4, new StartFirmwarModeRequest().GetRequestData().Length);

            var erase = new BC_ErasePagesRequest { FirstAddressedDevice = 1, LastAddressedDevice = 3, OperationId = 9, StartPage = 0, PageCount = 2 };
            // The frame's first byte is the last addressed device (3). The payload starts with the
            // first device (1), followed by the operation id, start page and page count.
            Assert.Equal(Frame(3, 0x89, 1, 9, 0, 2), erase.GetRequestData());

            var indication = new BC_SetIndicationRequest { FirstAddressedDevice = 2, LastAddressedDevice = 2, OperationId = 4, Type = BC_SetIndicationRequest.IndicationType.LedFlashing, Leds = 0x3ff };
            // The 10-bit LED mask 0x3ff puts 0xff in the first byte; the second byte, 0x83, holds
            // the remaining 0x03 combined with the LED-flashing type.
            Assert.Equal(Frame(2, 0x86, 2, 4, 0xff, 0x83), indication.GetRequestData());

            var chunk = new BC_WriteFirmwareChunkRequest { FirstAddressedDevice = 1, LastAddressedDevice = 1, PageNumber = 1, ChunkNumber = 7, ChunkData = new byte[] { 5 } };
            byte[] data = chunk.GetRequestData();
            // The frame is 136 bytes although the chunk holds a single byte, so the chunk data is
            // padded with zeros. After the header come the first device, then 0, 1 and 7 for page
            // 1 and chunk 7, then the data byte 5.
            Assert.Equal(136, data.Length);
            Assert.Equal(new byte[] { 1, 0, 1, 7, 5, 0 }, data.Skip(3).Take(6));
        }

        [Theory]
        [InlineData(0x66, 0, typeof(StartFirmwareModeResponse))]
        [InlineData(0x61, 1, typeof(EnumerationResponse))]
        [InlineData(0x38, 9, typeof(GetInfoResponse))]
        [InlineData(0x40, 1, typeof(BC_GetOperationResultResponse))]
        [InlineData(0x43, 5, typeof(BC_GetInfoResponse))]
        [InlineData(0x44, 7, typeof(BC_GetInfoExtResponse))]
        [InlineData(0x45, 6, typeof(BC_GetInfoResponse))]
        [InlineData(0x46, 8, typeof(BC_GetInfoExtResponse))]
        [InlineData(0x3d, 1, typeof(ValidateApplicationResponse))]
        [InlineData(0xee, 0, typeof(CommandNotSupportedResponse))]
        [InlineData(0xef, 0, typeof(CommandInvalidResponse))]
        [InlineData(0x99, 0, typeof(UnknownResponse))]
        [InlineData(0x46, 6, typeof(InvalidResponse))]
        public void EachCommandParsesToItsResponse(byte command, int payloadLength, Type expected)
        {
            // Command code and payload length must both match: 0x46 with 8 bytes is an extended
            // info response, but with 6 bytes it is invalid. An unknown code such as 0x99 gives
            // UnknownResponse rather than failing.
            Assert.IsType(expected, Parse(Frame(5, command, new byte[payloadLength])));
        }

        [Fact]
        public void DamagedFramesAreInvalid()
        {
            byte[] frame = Frame(5, 0x61, 0);
            // Index 3 is the payload byte, so flipping it breaks the CRC. The next frame is cut to
            // 4 of its 6 bytes, and the last has 3 bytes, fewer than a header plus CRC; all three
            // must give InvalidResponse.
            frame[3] ^= 1;
            Assert.IsType<InvalidResponse>(Parse(frame));
            Assert.IsType<InvalidResponse>(ALNORIAResponse.Parse(Frame(5, 0x61, 0, 0), 4));
            Assert.IsType<InvalidResponse>(ALNORIAResponse.Parse(new byte[] { 0, 0, 0 }, 3));
        }

        [Fact]
        public void InfoResponsesInBothLayoutsGiveTheSameFields()
        {
            // Both payloads are the same bytes, except that the current layout (0x46) inserts the
            // compatible id 9 after the revision byte 2, which the legacy layout (0x44) lacks.
            var current = (BC_GetInfoExtResponse)Parse(Frame(3, 0x46, 0xfa, 0x56, 0x74, 2, 9, 5, 0x74, 0xa3));
            var legacy = (BC_GetInfoExtResponse)Parse(Frame(3, 0x44, 0xfa, 0x56, 0x74, 2, 5, 0x74, 0xa3));

            foreach (var info in new[] { current, legacy })
            {
                Assert.Equal(3, info.Sender);
                Assert.Equal(284410u, info.ProductID);
                Assert.True(info.Fuse1 && info.Fuse2 && info.ComDir);
                Assert.Equal(2, info.Revision);
                Assert.Equal(5, info.FirmwareVersion);
                Assert.Equal(4, info.Mode);
                Assert.Equal(7, info.AccDir);
                Assert.Equal(3, info.Speed);
                Assert.True(!info.In1 && info.In2 && !info.Err1 && info.Err2);
            }
            Assert.Equal(9, current.CompatibleID);
            Assert.Equal(0, legacy.CompatibleID);
            // The short info response (0x43) carries no compatible id, which therefore reads 0.
            Assert.Equal(0, ((BC_GetInfoResponse)Parse(Frame(1, 0x43, 1, 0, 0, 1, 5))).CompatibleID);
        }

        [Fact]
        public void ResultsPastTheKnownRangeAreUnknown()
        {
            // Result codes map onto the enum values, and any code past the known ones, here 4, 10
            // and 200, gives Unknown rather than an out-of-range value.
            Assert.Equal(ALNORIAEnumerationResult.EndOfBus, ((EnumerationResponse)Parse(Frame(1, 0x61, 1))).Result);
            Assert.Equal(ALNORIAEnumerationResult.Unknown, ((EnumerationResponse)Parse(Frame(1, 0x61, 4))).Result);
            Assert.Equal(ALNORIAOperationResult.Busy, ((BC_GetOperationResultResponse)Parse(Frame(1, 0x40, 1))).Result);
            Assert.Equal(ALNORIAOperationResult.Unknown, ((BC_GetOperationResultResponse)Parse(Frame(1, 0x40, 10))).Result);
            Assert.Equal(ALNORIAOperationResult.Failed, ((ValidateApplicationResponse)Parse(Frame(1, 0x3d, 2))).Result);
            Assert.Equal(ALNORIAOperationResult.Unknown, ((ValidateApplicationResponse)Parse(Frame(1, 0x3d, 200))).Result);
        }
    }
}
