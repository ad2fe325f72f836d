using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// The tests share the program's folder (config.xml, result files), the registry and COM9.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleDosimeter.Tests
{
    /// <summary>
    /// One test a job of the program, driven the way WinForms and the meter drive MainForm.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        static readonly string AppFolder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
        static readonly Encoding ShiftJis = Encoding.GetEncoding("shift_jis");
        const string ResultHeader = "日時,線量 [mGy],線量率 [mGy/s],照射時間 [ms],パルス数";
        readonly MainForm form;

        public MainFormTests()
        {
            // Each test starts as a first start: default settings and no result file.
            foreach (var file in Directory.GetFiles(AppFolder, "result_*.csv").Append(Path.Combine(AppFolder, "config.xml")))
            {
                File.Delete(file);
            }
            form = new MainForm();
        }

        public void Dispose() => form.Dispose();

        static T Get<T>(object owner, string field) => (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        static void Set(object owner, string field, object value) => owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(owner, value);

        static void Call(object owner, string method, params object[] args) => owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);

        /// <summary>
        /// Lines from the meter, handed on as the reader does, with their CR LF.
        /// </summary>
        void Receive(params string[] lines)
        {
            foreach (var line in lines)
            {
                Call(form, "BackgroundWorkerProgressChanged", null, new ProgressChangedEventArgs(0, line + "\r\n"));
            }
        }

        void ReceiveZeros(int count) => Receive(Enumerable.Repeat("0", count).ToArray());

        string[] Results() => Enumerable.Range(0, 4).Select(i => Get<DataGridView>(form, "dataGridViewResult")[i, 0].Value.ToString()).ToArray();

        static string[] ResultFile() => File.ReadAllLines(Directory.GetFiles(AppFolder, "result_*.csv").Single(), ShiftJis);

        /// <summary>
        /// Runs an action that may open a modal message box. The box is modal, so a timer on the
        /// same thread reads and closes it. Returns its caption and text, or nulls if none opened.
        /// </summary>
        (string caption, string message) MessageBoxOf(Action action)
        {
            string caption = null, message = null;
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != form);
                if (box != null)
                {
                    timer.Stop();
                    caption = box.Text;
                    // The text of Mono's message box form.
                    message = Get<string>(box, "msgbox_text");
                    box.Close();
                }
            };
            timer.Start();
            action();
            timer.Dispose();
            return (caption, message);
        }

        /// <summary>
        /// Types text into a text cell of the settings grid and leaves it, calling the handlers as
        /// .NET's DataGridView does. Mono's grid keeps no dirty flag for NotifyCurrentCellDirty, so
        /// its field is set as well. Returns whether the text was taken.
        /// </summary>
        bool Edit(int column, string text)
        {
            var settings = Get<DataGridView>(form, "dataGridViewSettings");
            settings.CurrentCell = settings[column, 0];
            settings.BeginEdit(true);
            settings.NotifyCurrentCellDirty(true);
            var dirty = typeof(DataGridView).GetField("isCurrentCellDirty", BindingFlags.Instance | BindingFlags.NonPublic);
            dirty?.SetValue(settings, true);
            var validating = (DataGridViewCellValidatingEventArgs)Activator.CreateInstance(typeof(DataGridViewCellValidatingEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { column, 0, text }, null);
            Call(form, "DataGridViewSettingsCellValidating", settings, validating);
            dirty?.SetValue(settings, false);
            if (validating.Cancel)
            {
                return false;
            }
            var parsing = new DataGridViewCellParsingEventArgs(0, column, text, typeof(string), settings.DefaultCellStyle);
            Call(form, "DataGridViewSettingsCellParsing", settings, parsing);
            settings.EndEdit();
            settings[column, 0].Value = parsing.Value;
            return true;
        }

        /// <summary>
        /// Picks an entry of a combo cell in the settings grid, with the editing control that
        /// .NET's DataGridView hands the program (Mono's holds another column's entries, or is
        /// missing).
        /// </summary>
        void Choose(int column, int index)
        {
            var settings = Get<DataGridView>(form, "dataGridViewSettings");
            var comboColumn = (DataGridViewComboBoxColumn)settings.Columns[column];
            settings.CurrentCell = settings[column, 0];
            var combo = new DataGridViewComboBoxEditingControl { BindingContext = new BindingContext(), DataSource = comboColumn.DataSource, DisplayMember = comboColumn.DisplayMember, ValueMember = comboColumn.ValueMember };
            combo.SelectedValue = settings[column, 0].Value;
            Call(form, "DataGridViewSettingsEditingControlShowing", settings, new DataGridViewEditingControlShowingEventArgs(combo, settings.DefaultCellStyle));
            combo.SelectedIndex = index;
            Call(form, "DataGridViewSettingsCellEndEdit", settings, new DataGridViewCellEventArgs(column, 0));
        }

        [Fact]
        public void StartFindsThePairedMetersAndThePickerPreselectsTheSavedName()
        {
            var registry = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            // With no meter paired, the program closes.
            var handle = form.Handle;
            Call(form, "MainFormShown", null, EventArgs.Empty);
            Assert.True(form.IsDisposed);

            Dosimeter.Program.Register("COM7", "Meter B", "00AA00000002");
            Dosimeter.Program.Register("COM5", "Meter A", "00AA00000001");
            // A serial port that is not a Bluetooth link is not offered.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\ACPI\PNP0501\0"))
            {
                key.SetValue("FriendlyName", "Communications Port (COM1)");
                key.SetValue("Class", "Ports");
            }
            using (var next = new MainForm())
            {
                Call(next, "GetSerialPort");
                var names = Get<string[]>(next, "deviceName");
                var ports = Get<string[]>(next, "portName");
                Assert.Equal(2, names.Length);
                Assert.Equal(new[] { "COM5", "COM7" }, new[] { ports[Array.IndexOf(names, "Meter A")], ports[Array.IndexOf(names, "Meter B")] });
                using (var picker = new DeviceForm(names, "Meter B"))
                {
                    Assert.Equal(new[] { "Meter A", "Meter B" }, picker.listBoxDevice.Items.Cast<string>());
                    Assert.Equal("Meter B", picker.listBoxDevice.SelectedItem);
                    Assert.True(Get<Button>(picker, "buttonStart").Enabled);
                }
                using (var picker = new DeviceForm(names, "Meter C"))
                {
                    Assert.Equal(-1, picker.listBoxDevice.SelectedIndex);
                    Assert.False(Get<Button>(picker, "buttonStart").Enabled);
                    picker.listBoxDevice.SelectedIndex = 0;
                    Assert.True(Get<Button>(picker, "buttonStart").Enabled);
                }
            }
            Directory.Delete(registry, true);
        }

        [Fact]
        public void TimerOpensTheChosenPortSendsTheSettingsAndClosesASilentOne()
        {
            using (var meter = new MeterLine())
            {
                Set(form, "deviceName", new[] { "Meter A", "Meter B" });
                Set(form, "portName", new[] { "COM8", MeterLine.PortName });
                Get<Configuration>(form, "configuration").deviceName = "Meter B";
                var handle = form.Handle;
                var worker = Get<BackgroundWorker>(form, "backgroundWorker");
                // The tick comes on the timer's thread; the reader starts on the UI thread, so that
                // the meter's lines are handled there.
                var tick = new System.Threading.Thread(() => Call(form, "TimerElapsed", null, null));
                tick.Start();
                tick.Join();
                Assert.False(worker.IsBusy);
                Application.DoEvents();
                Assert.True(worker.IsBusy);
                Assert.Equal("COM9 - Meter B", form.Text);
                var serialPort = Get<SerialPort>(form, "serialPort");
                Assert.True(serialPort.IsOpen);
                // Ten ticks (about 20 s) without a line from the meter close the port.
                Set(form, "errorTimer", 9);
                Call(form, "TimerElapsed", null, null);
                Assert.False(serialPort.IsOpen);
                // The reader started on the UI thread, and ends there.
                while (worker.IsBusy)
                {
                    Application.DoEvents();
                }
                Assert.Equal("A,100\r\nB,100\r\nF,1,1\r\nS,1000\r\nR\r\n", meter.Sent());
            }
        }

        [Fact]
        public void SamplesAddDoseTimeAndPulsesAndEachExposureIsSaved()
        {
            // Samples count only once the meter has sent its battery level.
            Receive("600", "L,3");
            // Range 1: 0.6 x 32.61 = 19.566 mGy/s, 0.019566 mGy a sample. The dip below 0.18
            // makes a second pulse.
            Receive("600", "600", "100", "600");
            ReceiveZeros(99);
            // The exposure ends after 100 ms of low samples.
            Assert.Equal(new[] { "0.000", "0.000", "0", "0" }, Results());
            ReceiveZeros(1);
            Assert.Equal(new[] { "0.059", "19.566", "3", "2" }, Results());
            Assert.Equal(19.566, Get<double[,]>(Get<DrawWave>(form, "drawWave"), "data")[0, 9], 3);
            var rows = ResultFile();
            Assert.Equal(ResultHeader, rows[0]);
            Assert.EndsWith(",0.059,19.566,3,2", rows[1]);
            Assert.Equal(2, rows.Length);
            // Without an end of exposure, a result is written after 10000 samples.
            ReceiveZeros(10000);
            Assert.Equal(3, ResultFile().Length);
            // A result file that another program holds open: the result is still shown, the user
            // is told, and the next result is written once the file is free. The notice is posted
            // to the window, so it needs its handle, as in the running program.
            var handle = form.Handle;
            using (new FileStream(Directory.GetFiles(AppFolder, "result_*.csv").Single(), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Receive("600");
                ReceiveZeros(100);
                Assert.Equal(new[] { "0.078", "19.566", "4", "3" }, Results());
                Assert.Equal("結果の保存", MessageBoxOf(Application.DoEvents).caption);
            }
            Receive("600");
            ReceiveZeros(100);
            Assert.Equal(4, ResultFile().Length);
        }

        [Fact]
        public void OverRangeIsShownAndSavedAndStopsAccumulationUntilCleared()
        {
            // 1.5 is within range at battery level 3 (up to 2.0) but over it at level 1 (1.3).
            Receive("L,3", "1500");
            var dose = Get<double>(form, "totalDose");
            Assert.True(dose > 0);
            Receive("L,1", "1500", "600");
            Assert.Equal("Over Range", Results()[1]);
            Assert.Equal(dose, Get<double>(form, "totalDose"));
            var rows = ResultFile();
            Assert.Equal(2, rows.Length);
            Assert.EndsWith(",,Over Range,,", rows[1]);
            Receive("C", "600");
            Assert.Equal(0.6 * 32.61 / 1000, Get<double>(form, "totalDose"), 9);
        }

        [Fact]
        public void RangeAndBatteryMessagesSetTheFactorModeAndIcon()
        {
            var settings = Get<DataGridView>(form, "dataGridViewSettings");
            var battery = Get<ToolStripMenuItem>(form, "toolStripMenuItemBattery");
            Get<Configuration>(form, "configuration").doseFactor[0] = 1.25;
            // The meter has no range 2.
            Receive("R,0", "R,2");
            Assert.Equal("1.250", settings[4, 0].Value);
            Assert.Equal(0, settings[5, 0].Value);
            Receive("L,2");
            var icon = battery.Image;
            Assert.NotNull(icon);
            // There is no level 5: the icon stays.
            Receive("L,5");
            Assert.Same(icon, battery.Image);
            // Range 0 with its factor: 0.6 x 7.281 x 1.25 mGy/s.
            Receive("600");
            Assert.Equal(0.6 * 7.281 * 1.25 / 1000, Get<double>(form, "totalDose"), 9);
            // At level 0 the icon changes and samples are not counted.
            Receive("L,0", "600");
            Assert.NotSame(icon, battery.Image);
            Assert.Equal(0.6 * 7.281 * 1.25 / 1000, Get<double>(form, "totalDose"), 9);
        }

        [Fact]
        public void SettingsGridAppliesEachSettingAndSendsItToTheMeter()
        {
            var settings = Get<DataGridView>(form, "dataGridViewSettings");
            var configuration = Get<Configuration>(form, "configuration");
            var drawWave = Get<DrawWave>(form, "drawWave");
            using (var meter = new MeterLine())
            {
                var serialPort = Get<SerialPort>(form, "serialPort");
                serialPort.PortName = MeterLine.PortName;
                serialPort.Open();
                Choose(0, 4);
                Assert.Equal(10.0, Get<double>(drawWave, "dataMax"));
                // From 500 ms to 100 ms: 10 samples a ms.
                Choose(1, 6);
                Assert.Equal(10, Get<int>(form, "dataCount"));
                Assert.True(Edit(2, "250"));
                // Capped at 10000 / 10.
                Assert.True(Edit(3, "20000"));
                Assert.Equal("1,000", settings[3, 0].Value);
                Assert.False(Edit(3, "1e3"));
                Assert.True(Edit(4, "1.5"));
                Assert.False(Edit(4, "x"));
                // The low dose range shows its own factor.
                Choose(5, 0);
                Assert.Equal("1.000", settings[4, 0].Value);
                Choose(1, 3);
                Assert.Equal(1000, Get<int>(drawWave, "dataSize"));
                serialPort.Close();
                Assert.Equal("S,100\r\nB,250\r\nA,1000\r\nF,1,1.5\r\nR,0\r\nS,1000\r\n", meter.Sent());
            }
            Assert.Equal(new[] { 4, 3, 250, 1000, 0 }, new[] { configuration.selectedDoseRate, configuration.selectedTime, configuration.beforeWaitTime, configuration.afterWaitTime, Get<int>(form, "range") });
            Assert.Equal(new[] { 1.0, 1.5 }, configuration.doseFactor);
        }

        [Fact]
        public void ClearResetsTotalsAndGraphAndTellsTheMeter()
        {
            Receive("L,3", "600");
            ReceiveZeros(100);
            Assert.Equal("0.020", Results()[0]);
            using (var meter = new MeterLine())
            {
                var serialPort = Get<SerialPort>(form, "serialPort");
                serialPort.PortName = MeterLine.PortName;
                serialPort.Open();
                Call(form, "ButtonClearClick", null, EventArgs.Empty);
                serialPort.Close();
                Assert.Equal("C\r\n", meter.Sent());
            }
            Assert.Equal(new[] { "0.000", "0.000", "0", "0" }, Results());
            Assert.Null(Get<double[,]>(Get<DrawWave>(form, "drawWave"), "data"));
            // The next pulse counts from zero.
            Receive("600");
            Assert.Equal(1, Get<int>(form, "pulseCount"));
        }

        [Fact]
        public void SaveAsWritesOneRowForEachReading()
        {
            var path = Path.GetTempFileName();
            var drawWave = new DrawWave(new PictureBox());
            // Over 100 ms each reading is kept as 10 steps from the previous one.
            drawWave.SetTime(1000);
            drawWave.SetData(0, 0, 0, 0);
            drawWave.SetData(20, 0.02, 1, 1);
            drawWave.SetData(20, 0.04, 2, 1);
            drawWave.SetData(0, 0.04, 2, 1);
            drawWave.SaveData(path);
            Assert.Equal(new[] { "時間 [ms],線量 [mGy],線量率 [mGy/s],照射時間 [ms],パルス数", "0,0.000,0.000,0,0", "1,0.020,20.000,1,1", "2,0.040,20.000,2,1", "3,0.040,0.000,2,1" }, File.ReadAllLines(path, ShiftJis));
            // Once the 100000 samples have wrapped, rows start at the oldest whole reading.
            for (var i = 4; i <= 10000; i++)
            {
                drawWave.SetData(i, 0, 0, 0);
            }
            drawWave.SaveData(path);
            var rows = File.ReadAllLines(path, ShiftJis);
            Assert.Equal(new[] { "0,0.020,20.000,1,1", "9999,0.000,10000.000,0,0" }, new[] { rows[1], rows[10000] });
            Assert.Equal(10001, rows.Length);
            // At 100 ms and under each sample is a row, 0.1 ms apart.
            drawWave = new DrawWave(new PictureBox());
            drawWave.SetTime(100);
            drawWave.SetData(5, 0.0005, 0.1, 1);
            drawWave.SetData(5, 0.001, 0.2, 1);
            drawWave.SaveData(path);
            Assert.Equal(new[] { "0.0,0.001,5.000,0.1,1", "0.1,0.001,5.000,0.2,1" }, File.ReadAllLines(path, ShiftJis).Skip(1));
            File.Delete(path);
        }

        [Fact]
        public void ExitSavesTheSettingsAndTheNextStartReadsThem()
        {
            var configuration = Get<Configuration>(form, "configuration");
            configuration.deviceName = "Meter B";
            configuration.selectedDoseRate = 4;
            configuration.beforeWaitTime = 250;
            configuration.doseFactor = new[] { 1.25, 0.5 };
            var handle = form.Handle;
            Call(form, "ToolStripMenuItemExitClick", null, EventArgs.Empty);
            Assert.True(form.IsDisposed);
            using (var next = new MainForm())
            {
                var read = Get<Configuration>(next, "configuration");
                Assert.Equal("Meter B", read.deviceName);
                Assert.Equal(new[] { 1.25, 0.5 }, read.doseFactor);
                Assert.Equal(10.0, Get<double>(Get<DrawWave>(next, "drawWave"), "dataMax"));
                Assert.Equal(new object[] { 4, 4, "250", "100", "0.500" }, Enumerable.Range(0, 5).Select(i => Get<DataGridView>(next, "dataGridViewSettings")[i, 0].Value));
            }
            // A config.xml that cannot be read gives the defaults.
            File.WriteAllText(Path.Combine(AppFolder, "config.xml"), "<Configuration>");
            using (var next = new MainForm())
            {
                Assert.Equal("", Get<Configuration>(next, "configuration").deviceName);
            }
        }

        [Fact]
        public void VersionShowsTheProductVersionAndCopyright()
        {
            var (caption, message) = MessageBoxOf(() => Call(form, "ToolStripMenuItemVersionClick", null, EventArgs.Empty));
            Assert.Equal("バージョン情報", caption);
            Assert.Equal(string.Join(Environment.NewLine, "SimpleDosimeter", "Version 1.0.0.0", "Copyright © 2026"), message);
        }

        [Fact]
        public void ResizingRedrawsTheGraphAtTheNewSize()
        {
            var pictureBox = Get<PictureBox>(form, "pictureBoxMonitor");
            var before = pictureBox.Size;
            form.Size = new Size(form.Width + 200, form.Height + 100);
            Assert.NotEqual(before, pictureBox.Size);
            Assert.Equal(pictureBox.Size, pictureBox.Image.Size);
        }
    }
}
