/*
 * Checks how ALNORIADevice turns the raw bytes set after construction (Mode, AccDir, ComDirection)
 * into display strings, decoded values and shared images, and what a device built with 0xff shows
 * for values it never received.
 */
using Xunit;

namespace ALNORIA.Tests
{
    public class ALNORIADeviceTests
    {
        [Theory]
        [InlineData(0, "StandardAlnoria")]
        [InlineData(3, "EnhancedAlnoria, Single")]
        [InlineData(6, "Direct Control")]
        [InlineData(7, "invalid")]
        public void ModeStringNamesTheMode(byte mode, string expected)
        {
            // ModeString has to follow a Mode set after construction; 7 lies past the named modes
            // and expects "invalid".
            Assert.Equal(expected, new ALNORIADevice(1, 284410, 1, 1, 1) { Mode = mode }.ModeString);
        }

        [Fact]
        public void AccDirGivesAccelerationDirectionAndTransport()
        {
            // AccDir 7 is expected to give acceleration 2 with the direction and transport flags
            // set, and AccDir 4 gives acceleration 4 with direction cleared.
            var device = new ALNORIADevice(1, 284410, 1, 1, 1) { AccDir = 7 };
            Assert.Equal(2, device.Acceleration);
            Assert.True(device.Direction);
            Assert.True(device.Transport);
            Assert.Same(ALNORIADevice.m_img_up, device.TransportImage);

            // Transport flips while AccDir stays the same, so it depends on both values, and
            // TransportImage follows it.
            device.ComDirection = true;
            Assert.False(device.Transport);
            Assert.Same(ALNORIADevice.m_img_down, device.TransportImage);

            device.AccDir = 4;
            Assert.Equal(4, device.Acceleration);
            Assert.False(device.Direction);
            Assert.Same(ALNORIADevice.m_img_cw, device.DirectionImage);
        }

        [Fact]
        public void UnsetValuesShowInvalidOrEmpty()
        {
            // With 0xff as the fourth constructor argument, mode and firmware read "invalid" and
            // AccDir and speed are empty, while the product id alone still names the product.
            var device = new ALNORIADevice(1, 284410, 1, 0xff, 1);
            Assert.Equal("invalid", device.ModeString);
            Assert.Equal("invalid", device.FirmwareString);
            Assert.Equal("", device.AccDirString);
            Assert.Equal("", device.SpeedString);
            Assert.Equal("ALNORIA Motor Control Module", device.ProductIDString);
        }
    }
}
