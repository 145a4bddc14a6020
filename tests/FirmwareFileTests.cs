/*
 * Exercises FirmwareFile against files built by TestFiles.Firmware. A valid file yields its header
 * fields and everything after the 32-byte header, and each kind of bad file raises its own nested
 * exception type. IsCompatible is checked against device revisions and compatible ids.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ALNORIA.Tests
{
    public class FirmwareFileTests
    {
        [Fact]
        public void ValidFileGivesItsHeaderAndData()
        {
            byte[] contents = TestFiles.Firmware(1100, 1, 2, 4);
            var firmware = new FirmwareFile(TestFiles.WriteFile(contents));

            Assert.Equal(284410u, firmware.ProductID);
            Assert.Equal(1u, firmware.CompatibleID);
            Assert.Equal(7, firmware.FirmwareVersion);
            Assert.Equal(2, firmware.LowestRevision);
            Assert.Equal(4, firmware.HighestRevision);
            // The trailing four CRC bytes sit after the header too, so FirmwareData includes them.
            Assert.Equal(contents.Skip(32), firmware.FirmwareData);
        }

        [Fact]
        public void RejectedFilesGiveTheirException()
        {
            byte[] badCrc = TestFiles.Firmware(100, 1, 2, 4);
            // Byte 40 lies inside the payload, so flipping one bit breaks the trailing CRC. This
            // must be reported as invalid firmware, not as an unknown format.
            badCrc[40] ^= 1;
            Assert.Throws<FirmwareFile.InvalidFirmwareException>(() => new FirmwareFile(TestFiles.WriteFile(badCrc)));
            Assert.Throws<FirmwareFile.UnknownFileFormatException>(() => new FirmwareFile(TestFiles.WriteFile(TestFiles.Firmware(100, 1, 2, 4, format: 2))));
            // A format other than 1 and a size field one larger than the bytes present both count
            // as an unknown format.
            Assert.Throws<FirmwareFile.UnknownFileFormatException>(() => new FirmwareFile(TestFiles.WriteFile(TestFiles.Firmware(100, 1, 2, 4, sizeError: 1))));
            Assert.Throws<FirmwareFile.FirmwareOpenException>(() => new FirmwareFile(Path.Combine(Path.GetTempPath(), "missing", "firmware.bin")));
        }

        [Fact]
        public void IsCompatibleWithinTheRevisionBoundsAndCompatibleId()
        {
            var firmware = new FirmwareFile(TestFiles.WriteFile(TestFiles.Firmware(100, 1, 2, 4)));

            // The file allows revisions 2 to 4 with compatible id 1. Revisions 1 and 5 fall just
            // outside, so both bounds are inclusive. A fifth argument of 2 fails on the compatible
            // id even at revision 3, and null gives false instead of throwing.
            Assert.False(firmware.IsCompatible(new ALNORIADevice(1, 284410, 1, 0, 1)));
            Assert.True(firmware.IsCompatible(new ALNORIADevice(1, 284410, 2, 0, 1)));
            Assert.True(firmware.IsCompatible(new ALNORIADevice(1, 284410, 4, 0, 1)));
            Assert.False(firmware.IsCompatible(new ALNORIADevice(1, 284410, 5, 0, 1)));
            Assert.False(firmware.IsCompatible(new ALNORIADevice(1, 284410, 3, 0, 2)));
            Assert.False(firmware.IsCompatible(null));
        }
    }
}
