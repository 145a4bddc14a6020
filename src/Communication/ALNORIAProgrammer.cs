/*
 * Wraps an FTDI USB serial port for attached devices whose FTDI description names them as
 * programmer or analyzer. ListDevices enumerates FTDI devices and builds instances that hold each
 * device's serial number, location and open flag; Connect must run before any port method, because
 * the port field stays null until then. Requests go out as raw bytes, while replies are read as a
 * four-byte header plus a payload whose length the header gives. The port's Closed event is passed
 * on as Disconnected, and Dispose and the finalizer close the port only if it is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using ALNORIA.Communication.FTDI;

namespace ALNORIA.Communication {
    public class ALNORIAProgrammer : IDisposable {
        /// <summary>
        /// A device is listed only if its description equals one of these strings exactly.
        /// </summary>
        private static readonly string[] ProgrammerDescription = {"ALNORIA-Programmer", "ALNORIA-Analyzer"};

        private string _SerialNumber;
        private uint _LocationId;
        private bool _InUse;
        /// <summary>
        /// Liste aller verbundenen ALNORIA-Programmer
        /// </summary>
        public static IList<ALNORIAProgrammer> ListDevices() {
            var devices = new List<ALNORIAProgrammer>();
            var deviceInfos = FTDIWrapper.GetDeviceList();
            if (deviceInfos != null) {
                foreach (var deviceInfo in deviceInfos) {
                    if (ProgrammerDescription.Contains(deviceInfo.Description)) {
                        // InUse is taken from the open flag at enumeration time and is never
                        // refreshed afterwards.
                        devices.Add(new ALNORIAProgrammer(deviceInfo.SerialNumber, deviceInfo.LocId, (deviceInfo.Flags & FTDIFlags.FlagOpen) != 0));
                    }
                }
            }
            return devices;
        }

        public string SerialNumber {
            get { return _SerialNumber; }
        }

        public uint LocationId {
            get { return _LocationId; }
        }

        public bool InUse {
            get { return _InUse; }
        }

        /// <summary>
        /// Private, so instances come only from ListDevices.
        /// </summary>
        private ALNORIAProgrammer(string serial, uint location, bool inUse) {
            this._SerialNumber = serial;
            this._LocationId = location;
            this._InUse = inUse;
        }

        public event EventHandler Disconnected;

        private FTDIPort port;

        private void port_Closed(object sender, System.EventArgs e) {
            OnDisconnected();
        }

        protected void OnDisconnected() {
            if (Disconnected != null) {
                Disconnected(this, new EventArgs());
            }
        }

        /// <summary>
        /// Setzt den Reset-Pin (XOUT) am ALNORIA-Progranner
        /// </summary>
        public void SetXout(bool active) {
            if (active) {
                // The reset pin is driven through the serial break condition on the port.
                port.SetBreakOn();
            }
            else {
                port.SetBreakOff();
            }
        }

        /// <summary>
        /// Öffnet den einzelnen ALNORIA-Programmer
        /// </summary>
        public void Connect() {
            try {
                // Opening goes by USB location rather than by serial number, and the port is then
                // set to 8 data bits, one stop bit, no parity and no flow control.
                port = FTDIWrapper.OpenByLocation(LocationId);
                port.SetMode(5000, FTDIDataBits.DataBits8, FTDIStopBits.StopBits1, FTDIParity.ParityNone, FTDIFlowControl.FlowNone);
                // The handler is attached only after opening and configuring succeed, so a failed
                // Connect raises no Disconnected.
                port.Closed += port_Closed;
            }
            catch (DllNotFoundException ex) {
                // Only a missing native driver library is wrapped here; other exceptions propagate
                // unchanged.
                throw new Exception("Driver not installed.", ex);
            }
        }

        public uint GetModemStatus() {
            return port.GetModemStatus();
        }

        ~ALNORIAProgrammer() {
            Dispose();
        }

        public void SetEventNotification(uint eventMask, EventWaitHandle eventHandle) {
            port.SetEventNotification(eventMask, eventHandle);
        }

        public void PurgeBuffers(bool purgeRx, bool purgeTx) {
            // Passing false for both arguments purges nothing.
            if (purgeRx && purgeTx) {
                port.Purge(FTDIPurgeMode.PurgeBoth);
            }
            else if (purgeRx) {
                port.Purge(FTDIPurgeMode.PurgeRx);
            }
            else if (purgeTx) {
                port.Purge(FTDIPurgeMode.PurgeTx);
            }
        }

        public void Close() {
            port.Close();
        }

        public void SendRequest(ALNORIARequest request) {
            var data = request.GetRequestData();
            port.Write(data, data.Length);
        }

        ///<inheritdoc/>
        public void Dispose() {
            // The null check covers an instance that was never connected, for example when the
            // finalizer runs.
            if (port != null && port.IsOpen) {
                Close();
            }
        }

        /// <summary>
        /// Wechselt am ALNORIA-Programmer in den Boot-Modus
        /// </summary>
        public bool EnterFirmwareMode(uint timeout) {
            try {
                PurgeBuffers(true, true);
                SendRequest(new StartFirmwarModeRequest());
                // This timeout stays on the port until changed; ReceiveResponse sets its own.
                port.SetTimeouts(timeout, 0);
                var buffer = new byte[20];
                uint read = port.Read(buffer, 20);
                // Success needs at least one byte and an 'f' as the last byte received; with 3
                // bytes read, buffer[2] is checked. Any exception yields false.
                return read!=0 && buffer[read-1] == (byte)'f';
            }
            catch (Exception) {
                return false;
            }
        }

        public ALNORIAResponse ReceiveResponse(uint timeout) {
            port.SetTimeouts(timeout, 0);
            // Sized to hold the 4-byte header plus the largest payload a byte length allows (255),
            // 259 bytes in all.
            var buffer = new byte[260];
            if (port.Read(buffer, 4) < 4) {
                //zu wenige Bytes gelesen
                return new NoResponse();
            }
            // The header's third byte gives the payload length.
            byte bytes = buffer[2];
            if (bytes == 0) {
                return ALNORIAResponse.Parse(buffer, 4);
            }
            var data = new byte[bytes];
            if (port.Read(data, bytes) != bytes) {
                //nicht genug Daten übertragen
                return new IncompleteResponse();
            }
            // The payload is placed after the header, so Parse sees one contiguous message of 4 +
            // bytes.
            Buffer.BlockCopy(data, 0, buffer, 4, bytes);
            return ALNORIAResponse.Parse(buffer, 4 + bytes);
        }

        /// <summary>
        /// Beendet den Boot-Modus (im Baby-Conductor)
        /// </summary>
        public void BC_ExitFirmwareMode() {
            SendRequest(new BC_ExitFirmwareModeRequest());
        }
    }
}
