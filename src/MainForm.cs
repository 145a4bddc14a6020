/*
 * Lists the programmers, connects to one and runs the bus work of that connection on busWorker.
 * StartBusWork hands a Func<string> to busWorker, whose result becomes the status line. A scan
 * leaves its devices in _ScannedDevices, and the completion handler puts them in the grid on the
 * UI thread. An update splits the compatible addresses into runs, puts the devices into firmware
 * mode, erases, writes and validates each run under a fresh _OperationId, then rescans.
 * UpdateControls enables the buttons from the connection, worker and grid state, so bus requests
 * never overlap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ALNORIA.Communication;

namespace ALNORIA
{
    /// <summary>
    /// Main window: lists the programmers, connects to one, scans its bus, updates the firmware of
    /// the compatible devices and identifies a device by its LEDs.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Read timeout of one response in milliseconds
        /// </summary>
        private const uint ResponseTimeout = 500;
        /// <summary>
        /// Erase and write granularity; with ChunkSize, each page is sent as 1024 / 128 = 8 chunks.
        /// </summary>
        private const int PageSize = 1024;
        private const int ChunkSize = 128;

        /// <summary>
        /// Its index matches the item index of comboProgrammers, and buttonConnect_Click relies on
        /// that.
        /// </summary>
        private IList<ALNORIAProgrammer> _Programmers = new List<ALNORIAProgrammer>();
        /// <summary>
        /// Null while not connected; UpdateControls reads the connection state from it.
        /// </summary>
        private ALNORIAProgrammer _Programmer;
        /// <summary>
        /// Grid data source. A scan replaces it with a new list rather than changing it.
        /// </summary>
        private BindingList<ALNORIADevice> _Devices = new BindingList<ALNORIADevice>();
        /// <summary>
        /// Devices found by the last scan on busWorker; shown in the grid when the work completes.
        /// </summary>
        private List<ALNORIADevice> _ScannedDevices;
        /// <summary>
        /// Null until a file opens, which keeps Update disabled.
        /// </summary>
        private FirmwareFile _Firmware;
        /// <summary>
        /// Device whose LEDs were last set flashing. It is cleared after a scan, whose rows are new
        /// objects.
        /// </summary>
        private ALNORIADevice _IdentifiedDevice;
        /// <summary>
        /// Incremented before each operation request and wraps from 255 to 0. Execute uses it on
        /// the worker thread and Identify uses it on the UI thread, but Identify is enabled only
        /// while busWorker is idle.
        /// </summary>
        private byte _OperationId;

        public MainForm()
        {
            InitializeComponent();
            // Only the designer columns, bound by DataPropertyName, are shown.
            gridDevices.AutoGenerateColumns = false;
            gridDevices.DataSource = _Devices;
            RefreshProgrammers();
        }

        #region Programmers
        private void RefreshProgrammers()
        {
            // Cleared first so that the combo items line up with _Programmers index by index.
            comboProgrammers.Items.Clear();
            try
            {
                _Programmers = ALNORIAProgrammer.ListDevices();
                statusLabel.Text = _Programmers.Count == 0 ? "No programmer found." : _Programmers.Count + " programmer(s) found.";
            }
            catch (Exception ex)
            {
                // An empty list keeps that alignment after a failed listing.
                _Programmers = new List<ALNORIAProgrammer>();
                statusLabel.Text = ex.Message;
            }
            foreach (var programmer in _Programmers)
            {
                comboProgrammers.Items.Add(programmer.SerialNumber + (programmer.InUse ? " (in use)" : ""));
            }
            if (comboProgrammers.Items.Count > 0)
            {
                // A selection lets UpdateControls enable Connect.
                comboProgrammers.SelectedIndex = 0;
            }
            UpdateControls();
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            RefreshProgrammers();
        }

        private void buttonConnect_Click(object sender, EventArgs e)
        {
            // SelectedIndex is at least 0 here because Connect is enabled only then.
            var programmer = _Programmers[comboProgrammers.SelectedIndex];
            try
            {
                programmer.Connect();
            }
            catch (Exception ex)
            {
                statusLabel.Text = ex.Message;
                return;
            }
            // Subscribed only after Connect succeeded; a failed Connect leaves _Programmer
            // unchanged.
            programmer.Disconnected += programmer_Disconnected;
            _Programmer = programmer;
            statusLabel.Text = "Connected to " + programmer.SerialNumber + ".";
            UpdateControls();
        }

        private void buttonDisconnect_Click(object sender, EventArgs e)
        {
            // The field and the controls are reset only in programmer_Disconnected, so this
            // handler leaves them as they are.
            _Programmer.Close();
        }

        /// <summary>
        /// Raised on the UI thread, by Disconnect or when the programmer goes away.
        /// </summary>
        private void programmer_Disconnected(object sender, EventArgs e)
        {
            ((ALNORIAProgrammer)sender).Disconnected -= programmer_Disconnected;
            _Programmer = null;
            statusLabel.Text = "Disconnected.";
            UpdateControls();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The form may close while no programmer is connected.
            if (_Programmer != null)
            {
                _Programmer.Close();
            }
        }
        #endregion

        #region Bus work
        /// <summary>
        /// Runs work on busWorker; its result is the text of the status line.
        /// </summary>
        private void StartBusWork(Func<string> work)
        {
            progressIndicator.Start();
            // The delegate travels as the worker argument. Because UpdateControls disables the
            // starting buttons while IsBusy, RunWorkerAsync is not called on a busy worker.
            busWorker.RunWorkerAsync(work);
            // IsBusy is already true here, so Scan, Disconnect, Identify and Update are disabled.
            UpdateControls();
        }

        private void busWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // An exception from the work reaches the completion handler as e.Error.
            e.Result = ((Func<string>)e.Argument)();
        }

        private void busWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressIndicator.Stop();
            statusLabel.Text = e.Error != null ? e.Error.Message : (string)e.Result;
            // Only ScanBus sets this, and UpdateFirmware calls it at its end, so a finished update
            // refreshes the grid too. An update that stops before then leaves the grid as it was.
            if (_ScannedDevices != null)
            {
                // A new list built on the UI thread replaces the bound one, so the worker thread
                // never touches the grid's source.
                gridDevices.DataSource = _Devices = new BindingList<ALNORIADevice>(_ScannedDevices);
                _ScannedDevices = null;
                _IdentifiedDevice = null;
            }
            // The rows are recoloured after each run, whether they are new or old.
            MarkCompatibleDevices();
            UpdateControls();
        }

        private void buttonScan_Click(object sender, EventArgs e)
        {
            StartBusWork(ScanBus);
        }

        /// <summary>
        /// Enumerates the bus from its start and gives the addresses found, or null for none.
        /// </summary>
        private ALNORIAAddressRange EnumerateBus()
        {
            // Each round asks the device at Address to take NewAddress. For example, with three
            // devices, rounds 1 to 3 succeed. The fourth, with Address 3 and NewAddress 4, fails,
            // so the range is [1:3].
            var request = new EnumerationRequest { Address = 0, NewAddress = 1 };
            while (true)
            {
                _Programmer.SendRequest(request);
                var response = _Programmer.ReceiveResponse(ResponseTimeout) as EnumerationResponse;
                // A missing answer, another response type, a result other than Success or a sender
                // other than the new address ends enumeration.
                if (response == null || response.Result != ALNORIAEnumerationResult.Success || response.Sender != request.NewAddress)
                {
                    break;
                }
                request.Address = request.NewAddress;
                request.NewAddress++;
            }
            // Address stays 0 only when the first round failed.
            return request.Address == 0 ? null : new ALNORIAAddressRange(1, request.Address);
        }

        private string ScanBus()
        {
            var devices = new List<ALNORIADevice>();
            var range = EnumerateBus();
            if (range != null)
            {
                // One request covers the whole range. Up to range.Count answers are then read.
                _Programmer.SendRequest(new BC_GetInfoExtRequest { FirstAddressedDevice = range.FirstAddress, LastAddressedDevice = range.LastAddress });
                for (int i = 0; i < range.Count; i++)
                {
                    var response = _Programmer.ReceiveResponse(ResponseTimeout);
                    // A silent bus ends reading early. Responses of other types are skipped but
                    // still count toward the loop.
                    if (response is NoResponse)
                    {
                        break;
                    }
                    var info = response as BC_GetInfoExtResponse;
                    if (info != null)
                    {
                        var device = new ALNORIADevice(info.Sender, info.ProductID, info.Revision, info.FirmwareVersion, info.CompatibleID);
                        device.Mode = info.Mode;
                        device.AccDir = info.AccDir;
                        device.Speed = info.Speed;
                        device.In1 = info.In1;
                        device.In2 = info.In2;
                        device.Err1 = info.Err1;
                        device.Err2 = info.Err2;
                        device.Fuse1 = info.Fuse1;
                        device.Fuse2 = info.Fuse2;
                        device.ComDirection = info.ComDir;
                        devices.Add(device);
                    }
                }
            }
            // Written on the worker thread and read in the completion handler only after the work
            // has ended.
            _ScannedDevices = devices;
            return devices.Count == 0 ? "No device found." : devices.Count + " device(s) found.";
        }
        #endregion

        #region Firmware
        private void buttonOpenFirmware_Click(object sender, EventArgs e)
        {
            if (openFirmwareDialog.ShowDialog(this) == DialogResult.OK)
            {
                OpenFirmware(openFirmwareDialog.FileName);
            }
        }

        /// <summary>
        /// A file that FirmwareFile rejects leaves the previous one open.
        /// </summary>
        internal void OpenFirmware(string fileName)
        {
            try
            {
                _Firmware = new FirmwareFile(fileName);
            }
            catch (Exception ex)
            {
                statusLabel.Text = ex.Message;
                return;
            }
            labelFirmware.Text = Products.GetProductName(_Firmware.ProductID) + ", firmware " + _Firmware.FirmwareVersion
                + ", revisions " + _Firmware.LowestRevision + " to " + _Firmware.HighestRevision;
            statusLabel.Text = "Opened " + Path.GetFileName(fileName) + ".";
            MarkCompatibleDevices();
            UpdateControls();
        }

        private void MarkCompatibleDevices()
        {
            foreach (DataGridViewRow row in gridDevices.Rows)
            {
                // Color.Empty restores the grid's default row colour for incompatible rows or when
                // no firmware is open.
                row.DefaultCellStyle.BackColor = _Firmware != null && _Firmware.IsCompatible((ALNORIADevice)row.DataBoundItem) ? Color.PaleGreen : Color.Empty;
            }
            gridDevices.Invalidate();
        }

        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            // Computed on the UI thread before the work starts, so the worker never reads
            // _Devices.
            var addresses = _Devices.Where(device => _Firmware.IsCompatible(device)).Select(device => device.Address).ToList();
            if (addresses.Count == 0)
            {
                statusLabel.Text = "No compatible device.";
                return;
            }
            // The lambda captures runs computed here and runs them on busWorker.
            StartBusWork(() => UpdateFirmware(GetAddressRuns(addresses)));
        }

        /// <summary>
        /// Splits ascending addresses into runs of consecutive ones, e.g. 1, 2, 4 into [1:2] and [4:4].
        /// </summary>
        internal static List<ALNORIAAddressRange> GetAddressRuns(IList<byte> addresses)
        {
            var runs = new List<ALNORIAAddressRange>();
            int first = 0;
            // i runs up to Count inclusive so that the last run is closed. For 3, 4, 5, 7, the run
            // [3:5] closes at i = 3 and the run [7:7] closes at i = 4. An empty list gives no
            // runs, and a repeated address starts a new run.
            for (int i = 1; i <= addresses.Count; i++)
            {
                if (i == addresses.Count || addresses[i] != addresses[i - 1] + 1)
                {
                    runs.Add(new ALNORIAAddressRange(addresses[first], addresses[i - 1]));
                    first = i;
                }
            }
            return runs;
        }

        private string UpdateFirmware(List<ALNORIAAddressRange> runs)
        {
            // Xout is driven true and then false before firmware mode is requested.
            _Programmer.SetXout(true);
            _Programmer.SetXout(false);
            if (!_Programmer.EnterFirmwareMode(ResponseTimeout))
            {
                return "The devices did not enter firmware mode.";
            }
            // Its range is discarded; the runs from the earlier scan address the devices
            // afterwards.
            EnumerateBus();
            var updated = new List<int>();
            var failed = new List<int>();
            foreach (var run in runs)
            {
                (WriteFirmware(run) ? updated : failed).AddRange(Enumerable.Range(run.FirstAddress, run.Count));
            }
            _Programmer.BC_ExitFirmwareMode();
            // Rescanning refreshes the grid through _ScannedDevices, so it shows the firmware
            // reported after the update.
            ScanBus();
            return "Updated: " + (updated.Count > 0 ? string.Join(", ", updated) : "none")
                + ". Failed: " + (failed.Count > 0 ? string.Join(", ", failed) : "none") + ".";
        }

        /// <summary>
        /// Erases the pages the image needs on a run of devices, writes every chunk of them and
        /// validates; true when every device of the run answered Success to each step.
        /// </summary>
        private bool WriteFirmware(ALNORIAAddressRange run)
        {
            byte[] image = _Firmware.FirmwareData;
            // Ceiling division: a 2500-byte image needs (2500 + 1023) / 1024 = 3 pages.
            byte pages = (byte)((image.Length + PageSize - 1) / PageSize);
            if (!Execute(run, id => new BC_ErasePagesRequest { FirstAddressedDevice = run.FirstAddress, OperationId = id, StartPage = 0, PageCount = pages }))
            {
                return false;
            }
            for (byte page = 0; page < pages; page++)
            {
                for (byte chunk = 0; chunk < PageSize / ChunkSize; chunk++)
                {
                    // A chunk past the image's end takes what remains, possibly nothing; the
                    // request zero-fills the rest.
                    int offset = page * PageSize + chunk * ChunkSize;
                    // For a 2500-byte image, page 2 chunk 3 starts at 2432 and takes 68 bytes, and
                    // chunk 4 starts at 2560 and takes none.
                    byte[] data = new byte[Math.Max(0, Math.Min(ChunkSize, image.Length - offset))];
                    // Math.Min keeps the source offset within the array, because BlockCopy rejects
                    // an offset past the end even for zero bytes.
                    Buffer.BlockCopy(image, Math.Min(offset, image.Length), data, 0, data.Length);
                    // Execute calls the lambda at once, so the captured page, chunk and data are
                    // the current ones.
                    if (!Execute(run, id => new BC_WriteFirmwareChunkRequest { FirstAddressedDevice = run.FirstAddress, OperationId = id, PageNumber = page, ChunkNumber = chunk, ChunkData = data }))
                    {
                        return false;
                    }
                }
            }
            // Validation is sent once without Busy polling, and its answers are read directly.
            _Programmer.SendRequest(new BC_ValidateApplicationRequest { FirstAddressedDevice = run.FirstAddress, LastAddressedDevice = run.LastAddress, OperationId = ++_OperationId });
            return ReceiveResults(run).Count(result => result == ALNORIAOperationResult.Success) == run.Count;
        }

        /// <summary>
        /// Sends the request with a new OperationId to the run, then asks for its result until no
        /// device answers Busy; true when every device of the run answered Success.
        /// </summary>
        private bool Execute(ALNORIAAddressRange run, Func<byte, AddressedBroadcastAlnoriaRequest> createRequest)
        {
            // The id is taken first so that the result question names the same operation as the
            // request.
            byte operationId = ++_OperationId;
            var request = createRequest(operationId);
            // Set here so that createRequest needs to fill in only the first address.
            request.LastAddressedDevice = run.LastAddress;
            _Programmer.SendRequest(request);
            var question = new BC_GetOperationResultRequest { FirstAddressedDevice = run.FirstAddress, LastAddressedDevice = run.LastAddress, OperationId = operationId };
            List<ALNORIAOperationResult> results;
            // Repeats while any answer is Busy. A round with fewer answers and no Busy ends the
            // loop and then fails the count below.
            do
            {
                _Programmer.SendRequest(question);
                results = ReceiveResults(run);
            } while (results.Contains(ALNORIAOperationResult.Busy));
            // Missing answers and Failed or Unknown results both make the Success count fall short
            // of run.Count.
            return results.Count(result => result == ALNORIAOperationResult.Success) == run.Count;
        }

        /// <summary>
        /// Reads one result from each device of the run, stopping early when none answers.
        /// </summary>
        private List<ALNORIAOperationResult> ReceiveResults(ALNORIAAddressRange run)
        {
            var results = new List<ALNORIAOperationResult>();
            // At most one answer is read per device of the run.
            for (int i = 0; i < run.Count; i++)
            {
                var response = _Programmer.ReceiveResponse(ResponseTimeout);
                if (response is NoResponse)
                {
                    break;
                }
                var operation = response as BC_GetOperationResultResponse;
                var validation = response as ValidateApplicationResponse;
                // Any other response type counts as Unknown.
                results.Add(operation != null ? operation.Result : validation != null ? validation.Result : ALNORIAOperationResult.Unknown);
            }
            return results;
        }
        #endregion

        #region Identify
        /// <summary>
        /// Flashes all LEDs of the selected device; a second click on the same device turns them off.
        /// </summary>
        private void buttonIdentify_Click(object sender, EventArgs e)
        {
            if (gridDevices.SelectedRows.Count == 0)
            {
                statusLabel.Text = "No device selected.";
                return;
            }
            var device = (ALNORIADevice)gridDevices.SelectedRows[0].DataBoundItem;
            // A click on the device already flashing sends LedOff; any other device gets
            // LedFlashing.
            var type = device == _IdentifiedDevice ? BC_SetIndicationRequest.IndicationType.LedOff : BC_SetIndicationRequest.IndicationType.LedFlashing;
            // Sent directly on the UI thread; Identify is enabled only while busWorker is idle.
            _Programmer.SendRequest(new BC_SetIndicationRequest { FirstAddressedDevice = device.Address, LastAddressedDevice = device.Address, OperationId = ++_OperationId, Type = type, Leds = 0x3ff });
            _IdentifiedDevice = type == BC_SetIndicationRequest.IndicationType.LedOff ? null : device;
            statusLabel.Text = "LEDs of device " + device.Address + (_IdentifiedDevice == null ? " off." : " flashing.");
        }
        #endregion

        private void UpdateControls()
        {
            // Programmer choice and Refresh stay locked while connected. Bus actions need a
            // connection and an idle worker. Identify also needs rows, and Update also needs an
            // open firmware file.
            bool connected = _Programmer != null, idle = !busWorker.IsBusy;
            comboProgrammers.Enabled = buttonRefresh.Enabled = !connected;
            buttonConnect.Enabled = !connected && comboProgrammers.SelectedIndex >= 0;
            buttonDisconnect.Enabled = buttonScan.Enabled = connected && idle;
            buttonIdentify.Enabled = connected && idle && _Devices.Count > 0;
            buttonUpdate.Enabled = buttonIdentify.Enabled && _Firmware != null;
        }
    }
}
