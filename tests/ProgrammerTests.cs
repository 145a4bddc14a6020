/*
 * Tests ALNORIAProgrammer against the bus in TestFiles.Bus. Each test starts with programmer
 * AL000001 connected and disposes of it afterwards. The tests cover listing with in-use flags, the
 * Disconnected event, requests and their responses on the bus, purging of buffers, modem status
 * and event notification, and the NoResponse result when nothing answers.
 */
using System;
using System.Linq;
using System.Threading;
using ALNORIA.Communication;
using Xunit;

namespace ALNORIA.Tests
{
    /// <summary>
    /// ALNORIAProgrammer through FTDIWrapper and the preloaded stand-in of the driver and the bus.
    /// </summary>
    public class ProgrammerTests : IDisposable
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so the bus file exists before the
        /// programmer is listed and connected.
        /// </summary>
        private readonly string _BusFile = TestFiles.UseBus(TestFiles.Bus);
        private readonly ALNORIAProgrammer _Programmer;

        public ProgrammerTests()
        {
            // Picked by serial number rather than position, so every test works on AL000001.
            _Programmer = ALNORIAProgrammer.ListDevices().First(programmer => programmer.SerialNumber == "AL000001");
            _Programmer.Connect();
        }

        public void Dispose()
        {
            _Programmer.Dispose();
        }

        [Fact]
        public void ListDevicesGivesOnlyTheProgrammersAndWhetherInUse()
        {
            var programmers = ALNORIAProgrammer.ListDevices();

            Assert.Equal(new[] { "AL000001", "AL000002" }, programmers.Select(programmer => programmer.SerialNumber));
            // The listing is taken after the constructor connected AL000001, so only that one
            // reads in use, and the FT9XK2L1 converter is left out.
            Assert.Equal(new[] { true, false }, programmers.Select(programmer => programmer.InUse));
        }

        [Fact]
        public void DisconnectedIsRaisedByCloseAndWhenTheProgrammerIsGone()
        {
            var disconnected = new ManualResetEventSlim();
            _Programmer.Disconnected += (sender, e) => disconnected.Set();
            // Close raises Disconnected before returning, since IsSet is checked without waiting.
            // A programmer removed from the bus raises it later, so the test waits up to five
            // seconds.
            _Programmer.Close();
            Assert.True(disconnected.IsSet);

            disconnected.Reset();
            _Programmer.Connect();
            System.IO.File.WriteAllText(_BusFile, "programmer AL000002 0x1012 ALNORIA-Analyzer\n");
            Assert.True(disconnected.Wait(5000));
        }

        [Fact]
        public void EnterFirmwareModeNeedsAnOpenPort()
        {
            // Succeeds while connected; once the port is closed it returns false instead of
            // throwing.
            Assert.True(_Programmer.EnterFirmwareMode(100));
            _Programmer.Close();
            Assert.False(_Programmer.EnterFirmwareMode(100));
        }

        [Fact]
        public void EnumerationAndInfoRequestsAreAnswered()
        {
            // Each request asks the device at Address (0 at first) to take NewAddress, and the
            // next request goes to the address just given. The fifth request gets EndOfBus because
            // the bus holds four devices.
            var enumeration = new EnumerationRequest { Address = 0, NewAddress = 1 };
            for (byte address = 1; address <= 4; address++)
            {
                enumeration.NewAddress = address;
                _Programmer.SendRequest(enumeration);
                var response = (EnumerationResponse)_Programmer.ReceiveResponse(100);
                Assert.Equal(ALNORIAEnumerationResult.Success, response.Result);
                Assert.Equal(address, response.Sender);
                enumeration.Address = address;
            }
            enumeration.NewAddress = 5;
            _Programmer.SendRequest(enumeration);
            Assert.Equal(ALNORIAEnumerationResult.EndOfBus, ((EnumerationResponse)_Programmer.ReceiveResponse(100)).Result);

            // A broadcast over addresses 3 to 4 yields one response per device in address order,
            // and a third read finds nothing.
            _Programmer.SendRequest(new BC_GetInfoExtRequest { FirstAddressedDevice = 3, LastAddressedDevice = 4 });
            var current = (BC_GetInfoExtResponse)_Programmer.ReceiveResponse(100);
            var legacy = (BC_GetInfoExtResponse)_Programmer.ReceiveResponse(100);
            // Device 3 answers in the current layout with its own compatible id; device 4 uses the
            // legacy layout, whose compatible id reads 0.
            Assert.Equal(new byte[] { 3, 3, 1, 2 }, new[] { current.Sender, current.Revision, current.CompatibleID, current.Mode });
            Assert.Equal(new byte[] { 4, 1, 0, 6, 5 }, new[] { legacy.Sender, legacy.Revision, legacy.CompatibleID, legacy.Mode, legacy.AccDir });
            Assert.IsType<NoResponse>(_Programmer.ReceiveResponse(100));
        }

        [Fact]
        public void PurgeOfTheReceiveBufferDropsWaitingAnswers()
        {
            _Programmer.SendRequest(new EnumerationRequest { Address = 0, NewAddress = 1 });
            // With only the second flag, the answer still arrives. With only the first flag, the
            // waiting answer is dropped and the read gives NoResponse.
            _Programmer.PurgeBuffers(false, true);
            Assert.IsType<EnumerationResponse>(_Programmer.ReceiveResponse(100));

            _Programmer.SendRequest(new EnumerationRequest { Address = 0, NewAddress = 1 });
            _Programmer.PurgeBuffers(true, false);
            Assert.IsType<NoResponse>(_Programmer.ReceiveResponse(100));
        }

        [Fact]
        public void ModemStatusAndEventNotificationReachTheDriver()
        {
            _Programmer.SetEventNotification(1, new AutoResetEvent(false));
            // The default modem status reads 0x30, and SetXout(true) adds 0x1000 to it.
            Assert.Equal(0x30u, _Programmer.GetModemStatus());
            _Programmer.SetXout(true);
            Assert.Equal(0x1030u, _Programmer.GetModemStatus());

            _Programmer.Close();
            // Once the port is closed, both calls throw, unlike EnterFirmwareMode, which returns
            // false.
            Assert.ThrowsAny<Exception>(() => _Programmer.GetModemStatus());
            Assert.ThrowsAny<Exception>(() => _Programmer.SetEventNotification(1, new AutoResetEvent(false)));
        }

        [Fact]
        public void NothingAnsweringGivesNoResponse()
        {
            // Address 9 is past the four devices on the bus, so nothing answers within the timeout
            // of 100 and the read returns NoResponse rather than throwing.
            _Programmer.SendRequest(new EnumerationRequest { Address = 9, NewAddress = 10 });
            Assert.IsType<NoResponse>(_Programmer.ReceiveResponse(100));
        }
    }
}
