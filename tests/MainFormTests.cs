/*
 * Drives MainForm as a user would. Each test writes a bus description with TestFiles.UseBus, opens
 * the window on a Windows Forms synchronization context and clicks buttons found by name. It then
 * pumps messages until the progress indicator stops and reads the status label, combo box and
 * device grid. Connecting, scanning, opening firmware, updating, identifying and losing the
 * programmer are covered, as well as the static GetAddressRuns helper and the indicator's
 * fade-out. Dispose closes any window still open so the programmer it holds is released before the
 * next test.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ALNORIA.Communication;
using ProgressControls;
using Xunit;

namespace ALNORIA.Tests
{
    /// <summary>
    /// The main window as Program.Main starts it, against the preloaded stand-in.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Each test instance rewrites the shared bus file with the default bus before anything
        /// else runs; tests needing another bus call UseBus again.
        /// </summary>
        private readonly string _BusFile = TestFiles.UseBus(TestFiles.Bus);
        private MainForm _Form;

        public void Dispose()
        {
            // _Form is null when a test never opened the window or closed it itself and cleared
            // the field.
            if (_Form != null)
            {
                _Form.Close();
            }
        }

        private MainForm Open()
        {
            // The context is installed on the test thread before the form exists, so callbacks
            // posted through it run during the DoEvents loop in RunUntil.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            _Form = new MainForm();
            _Form.Show();
            return _Form;
        }

        private T Find<T>(string name) where T : Control
        {
            // Searches the whole control tree; Single throws if the name is missing or found
            // twice, so a renamed control fails at once.
            return (T)_Form.Controls.Find(name, true).Single();
        }

        private string Status
        {
            // The status text is a ToolStripItem, not a Control, so it is looked up in the strip's
            // Items rather than through Find.
            get { return Find<StatusStrip>("statusStrip").Items["statusLabel"].Text; }
        }

        private DataGridView Grid
        {
            get { return Find<DataGridView>("gridDevices"); }
        }

        /// <summary>
        /// Clicks the button, then runs the window until the bus work has completed.
        /// </summary>
        private void Click(string button)
        {
            // RunUntil checks Running before pumping any messages, so this wait only covers work
            // that has set the indicator running by the time PerformClick returns.
            var indicator = Find<ProgressIndicator>("progressIndicator");
            Find<Button>(button).PerformClick();
            RunUntil(() => !indicator.Running);
        }

        private static void RunUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Gives up after 10 seconds without failing, leaving the asserts to report the state
            // reached; the 10 ms sleep keeps the loop from spinning.
            while (!condition() && watch.ElapsedMilliseconds < 10000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private void ConnectAndScan()
        {
            Open();
            Click("buttonConnect");
            Click("buttonScan");
        }

        [Fact]
        public void StartListsTheProgrammersAndMarksOneInUse()
        {
            Open();
            // Opening the window alone lists the programmers: the default bus has three programmer
            // lines, but the FT9XK2L1 converter is not counted.
            Assert.Equal("2 programmer(s) found.", Status);
            Assert.True(Find<Button>("buttonConnect").Enabled);
            Assert.False(Find<Button>("buttonScan").Enabled);

            // The test occupies the second programmer before the refresh, so the listing marks it
            // in use; closing it afterwards does not change the combo box.
            var other = ALNORIAProgrammer.ListDevices()[1];
            other.Connect();
            Click("buttonRefresh");
            other.Close();
            Assert.Equal(new object[] { "AL000001", "AL000002 (in use)" }, Find<ComboBox>("comboProgrammers").Items.Cast<object>());
        }

        [Fact]
        public void RefreshSaysWhenNoProgrammerIsFound()
        {
            Open();
            // The bus is replaced after the window opened, so only the refresh sees a bus whose
            // sole entry is not an ALNORIA programmer.
            TestFiles.UseBus("programmer FT9XK2L1 0x2021 USB Serial Converter\n");
            Click("buttonRefresh");
            Assert.Equal("No programmer found.", Status);
            Assert.Empty(Find<ComboBox>("comboProgrammers").Items);
            Assert.False(Find<Button>("buttonConnect").Enabled);
        }

        [Fact]
        public void ConnectAndDisconnect()
        {
            Open();
            Click("buttonConnect");
            Assert.Equal("Connected to AL000001.", Status);
            // InUse comes from a fresh listing, so it reflects the connection itself rather than
            // the form's state.
            Assert.True(ALNORIAProgrammer.ListDevices()[0].InUse);

            Click("buttonDisconnect");
            Assert.Equal("Disconnected.", Status);
            Assert.False(ALNORIAProgrammer.ListDevices()[0].InUse);
            Assert.True(Find<Button>("buttonConnect").Enabled);

            Click("buttonConnect");
            // Rewriting the bus without AL000001 while connected makes the programmer vanish. The
            // form must notice this on its own, and since no click is involved, RunUntil waits for
            // the status instead.
            System.IO.File.WriteAllText(_BusFile, "programmer AL000002 0x1012 ALNORIA-Analyzer\n");
            RunUntil(() => Status == "Disconnected.");
            Assert.Equal("Disconnected.", Status);
            Assert.False(Find<Button>("buttonScan").Enabled);
        }

        [Fact]
        public void ConnectFailureIsShown()
        {
            Open();
            // Holding the first programmer open from the test makes the form's connect fail. The
            // failure text becomes the status, and Disconnect stays disabled.
            var other = ALNORIAProgrammer.ListDevices()[0];
            other.Connect();
            Click("buttonConnect");
            other.Close();
            Assert.Equal("Device not opened", Status);
            Assert.False(Find<Button>("buttonDisconnect").Enabled);
        }

        [Fact]
        public void ScanShowsEveryDeviceWithItsStatus()
        {
            ConnectAndScan();

            // The default bus has four devices. The fourth answers in the legacy layout, so its
            // compatible id reads 0 and its mode is Direct Control.
            Assert.Equal("4 device(s) found.", Status);
            Assert.Equal(4, Grid.Rows.Count);
            var first = Grid.Rows[0].Cells;
            Assert.Equal("1", first["columnAddress"].FormattedValue);
            Assert.Equal("ALNORIA Motor Control Module", first["columnProduct"].FormattedValue);
            Assert.Equal("StandardAlnoria", first["columnMode"].FormattedValue);
            Assert.Equal("7", first["columnAccDir"].FormattedValue);
            // The In cell holds the shared image object from ALNORIADevice, checked by reference.
            Assert.Same(ALNORIADevice.m_img_in10, first["columnIn"].Value);
            var legacy = (ALNORIADevice)Grid.Rows[3].DataBoundItem;
            Assert.Equal(new object[] { (byte)4, (byte)0, "Direct Control", true, true }, new object[] { legacy.Address, legacy.CompatibleID, legacy.ModeString, legacy.Fuse1, legacy.Fuse2 });
        }

        [Fact]
        public void TheIndicatorFadesOutWhenTheWorkStops()
        {
            Open();
            var indicator = Find<ProgressIndicator>("progressIndicator");
            var watch = Stopwatch.StartNew();
            indicator.Start();
            // Half a second of running gives the indicator something to fade from; the picture
            // after Stop must differ from the one after Complete.
            RunUntil(() => watch.ElapsedMilliseconds > 500);
            indicator.Stop();
            var fading = Pixels(indicator);
            indicator.Complete();
            Assert.NotEqual(Pixels(indicator), fading);
        }

        private static int[] Pixels(Control control)
        {
            // Draws the control off screen and flattens it row by row into ARGB values (x = i %
            // width, y = i / width), so two captures compare element by element.
            using (var bitmap = new Bitmap(control.Width, control.Height))
            {
                control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
                return Enumerable.Range(0, bitmap.Width * bitmap.Height)
                    .Select(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width).ToArgb()).ToArray();
            }
        }

        [Fact]
        public void ScanOfAnEmptyBusSaysSo()
        {
            // A bus with only a programmer line, so the scan finds the end of the bus at once.
            TestFiles.UseBus("programmer AL000001 0x1011 ALNORIA-Programmer\n");
            ConnectAndScan();
            Assert.Equal("No device found.", Status);
            Assert.Equal(0, Grid.Rows.Count);
        }

        [Fact]
        public void OpenFirmwareShowsItAndMarksTheCompatibleDevices()
        {
            ConnectAndScan();
            // With compatible id 1 and revisions 1 to 3, devices 1 and 3 turn PaleGreen. Device 2
            // differs in compatible id, and legacy device 4 reads compatible id 0.
            _Form.OpenFirmware(TestFiles.WriteFile(TestFiles.Firmware(100, 1, 1, 3)));

            Assert.Equal("ALNORIA Motor Control Module, firmware 7, revisions 1 to 3", Find<Label>("labelFirmware").Text);
            Assert.Equal(new[] { true, false, true, false }, Grid.Rows.Cast<DataGridViewRow>().Select(row => row.DefaultCellStyle.BackColor == Color.PaleGreen));

            // Forty zero bytes are rejected as an unknown format. The status reports it while the
            // label keeps the firmware loaded before.
            _Form.OpenFirmware(TestFiles.WriteFile(new byte[40]));
            Assert.Equal("Unknown format of firmware file", Status);
            Assert.Equal("ALNORIA Motor Control Module, firmware 7, revisions 1 to 3", Find<Label>("labelFirmware").Text);
        }

        [Fact]
        public void UpdateWritesEachRunOfCompatibleDevicesAndSaysWhichFailed()
        {
            ConnectAndScan();
            // Two pages: the second holds 80 bytes, so its chunks 1 to 7 go out empty. Device 3
            // has one flash page only and fails to erase.
            _Form.OpenFirmware(TestFiles.WriteFile(TestFiles.Firmware(1100, 1, 1, 3)));
            Click("buttonUpdate");

            // Only device 1 is reported updated, and the grid still holds all four rows
            // afterwards.
            Assert.Equal("Updated: 1. Failed: 3.", Status);
            Assert.Equal(4, Grid.Rows.Count);
        }

        [Fact]
        public void UpdateWithoutCompatibleDeviceSendsNothing()
        {
            ConnectAndScan();
            // Compatible id 9 with revisions 1 to 3 lets no scanned device qualify, so the update
            // stops with this status.
            _Form.OpenFirmware(TestFiles.WriteFile(TestFiles.Firmware(100, 9, 1, 3)));
            Click("buttonUpdate");
            Assert.Equal("No compatible device.", Status);
        }

        [Fact]
        public void AddressRunsAreConsecutive()
        {
            // Sorted addresses split wherever the next one is not one more than the last: 1,2 |
            // 4,5,6 | 9. A lone address becomes a run whose start equals its end.
            var runs = MainForm.GetAddressRuns(new byte[] { 1, 2, 4, 5, 6, 9 });
            Assert.Equal(new[] { "[1:2]", "[4:6]", "[9:9]" }, runs.Select(run => run.ToString()));
        }

        [Fact]
        public void IdentifyFlashesTheSelectedDeviceAndTurnsItOff()
        {
            ConnectAndScan();
            // Selecting the second row targets address 2, and a second Identify click switches its
            // LEDs off. With nothing selected, only the status changes.
            Grid.Rows[1].Selected = true;
            Click("buttonIdentify");
            Assert.Equal("LEDs of device 2 flashing.", Status);
            Click("buttonIdentify");
            Assert.Equal("LEDs of device 2 off.", Status);

            Grid.ClearSelection();
            Click("buttonIdentify");
            Assert.Equal("No device selected.", Status);
        }

        [Fact]
        public void ClosingTheWindowClosesTheProgrammer()
        {
            Open();
            Click("buttonConnect");
            // Closing the window directly must release the programmer; _Form is cleared so Dispose
            // does not close it again.
            _Form.Close();
            _Form = null;
            Assert.False(ALNORIAProgrammer.ListDevices()[0].InUse);
        }
    }
}
