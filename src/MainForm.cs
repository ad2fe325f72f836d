/*
 * Main window of a dosimeter reader that talks to a Bluetooth serial device, plots its samples and
 * keeps running dose totals. At startup it loads the saved configuration, then lists the Bluetooth
 * serial ports and asks the user to pick a device. A two-second timer then opens that port, sends
 * the stored settings and starts a background loop. The loop splits incoming characters into lines
 * and passes each line to the UI thread. There, numeric lines drive a measurement state machine
 * that accumulates dose, exposure time and pulses, and appends each finished result to a CSV file;
 * other lines report range, battery level or a clear.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace SimpleDosimeter
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Runs the serial reading loop; it supports cancellation so that closing the port can stop
		/// it.
		/// </summary>
		private readonly BackgroundWorker backgroundWorker;
		private Configuration configuration;
		private readonly DrawWave drawWave;
		/// <summary>
		/// Column titles of the result grid, in the order the results are written to its single
		/// row.
		/// </summary>
		private readonly string[] dataGridViewResultHeader = { "線量 [mGy]", "線量率 [mGy/s]", "照射時間 [ms]", "パルス数" };
		private readonly string[] dataGridViewSettingsHeader = { "線量率 [mGy/s]", "時間 [ms]", "前待ち時間 [ms]", "後待ち時間 [ms]", "補正係数", "測定モード" };
		/// <summary>
		/// The configuration stores indices into these lists, not the values, so reordering them
		/// changes what a saved configuration selects.
		/// </summary>
		private readonly double[] doseRateSettings = { 100.0, 70.0, 50.0, 30.0, 10.0, 7.0, 5.0, 3.0 };
		private readonly int[] timeSettings = { 10000, 5000, 2000, 1000, 500, 200, 100, 50, 20, 10 };
		private readonly string[] modeSettings = { "低線量", "高線量" };
		/// <summary>
		/// Samples per millisecond: 1 when the selected time is above 100 ms, 10 otherwise. Each
		/// sample adds 1/dataCount ms of exposure.
		/// </summary>
		private int dataCount = 1;
		/// <summary>
		/// Index into configuration.doseFactor and Constants.RangeFactor; the device sets it, and
		/// so does the mode column of the settings grid.
		/// </summary>
		private int range = 1;
		/// <summary>
		/// Stays -1 until the device reports a level; samples are ignored until it is above zero,
		/// because it indexes Constants.OverThreshold.
		/// </summary>
		private int batteryLevel = -1;
		/// <summary>
		/// Text produced by the last successful cell validation; CellParsing stores it as the
		/// cell's value.
		/// </summary>
		private string cellValue = "";
		private static System.Timers.Timer timer = null;
		/// <summary>
		/// Filled in step with portName by GetSerialPort, so the same index names the device and
		/// its COM port. It stays null when no port matches.
		/// </summary>
		private string[] deviceName = null;
		private string[] portName = null;
		private double totalDose;
		private int pulseCount;
		private double exposureTime;
		private int waitTime;
		private int measurementTime;
		/// <summary>
		/// 0 idle, 1 above the dose threshold, 2 below it and waiting, 3 finished, -1 over range.
		/// While it is -1, samples are ignored until ClearResult.
		/// </summary>
		private int measurementState;
		/// <summary>
		/// Previous sample value. A pulse is counted when a sample reaches the threshold after one
		/// below it.
		/// </summary>
		private double volt;
		/// <summary>
		/// Empty until the first SaveResult, which creates a file; later results of the session are
		/// appended to it.
		/// </summary>
		private string filePath = "";
		/// <summary>
		/// Combo box editor whose handlers are attached while a combo cell is being edited;
		/// CellEndEdit detaches them and clears this field.
		/// </summary>
		private DataGridViewComboBoxEditingControl dataGridViewComboBox = null;
		/// <summary>
		/// Timer ticks since the reading loop last completed a line; the worker thread resets it
		/// and the timer thread counts it up.
		/// </summary>
		private int errorTimer;

		public MainForm()
		{
			InitializeComponent();
			// Every BackgroundWorker event is subscribed before any code can start the worker.
			serialPort.ErrorReceived += SerialPortErrorReceived;
			backgroundWorker = new BackgroundWorker
			{
				WorkerReportsProgress = true,
				WorkerSupportsCancellation = true
			};
			backgroundWorker.DoWork += BackgroundWorkerDoWork;
			backgroundWorker.ProgressChanged += BackgroundWorkerProgressChanged;
			backgroundWorker.RunWorkerCompleted += BackgroundWorkerRunWorkerCompleted;
			// The timer stays disabled until the user picks a device in MainFormShown.
			timer = new System.Timers.Timer(2000);
			timer.Elapsed += TimerElapsed;
			timer.AutoReset = true;
			// The configuration must be loaded before the plot and the settings grid read its
			// selected indices.
			DeserializeConfiguration();
			drawWave = new DrawWave(pictureBoxMonitor);
			drawWave.SetDoseRate(doseRateSettings[configuration.selectedDoseRate]);
			drawWave.SetTime(timeSettings[configuration.selectedTime]);
			drawWave.DrawPictureBox();
			InitializeDataGridViewResult();
			InitializeDataGridViewSettings();
			UpdateResult();
		}

		private void MainFormShown(object sender, EventArgs e)
		{
			// The device list is built here rather than in the constructor, so that the form is
			// already visible when the device dialog appears.
			GetSerialPort();
			if (deviceName == null)
			{
				// No matching port was found, so there is nothing to connect to.
				Close();
			}
			else
			{
				var deviceForm = new DeviceForm(deviceName, configuration.deviceName);
				deviceForm.ShowDialog();
				if (deviceForm.DialogResult == DialogResult.OK)
				{
					if (deviceForm.listBoxDevice.SelectedIndex >= 0)
					{
						configuration.deviceName = deviceForm.listBoxDevice.SelectedItem.ToString();
						// Enabling the timer starts the connection: its first tick, after two
						// seconds, finds the port closed and opens it.
						timer.Enabled = true;
					}
					else
					{
						Close();
					}
				}
				else
				{
					Close();
				}
			}
		}

		private void MainFormFormClosing(object sender, FormClosingEventArgs e)
		{
			// The port is closed before the configuration is written, so the reading loop is asked
			// to stop first.
			CloseSerialPort();
			SerializeConfiguration();
		}

		private void MainFormSizeChanged(object sender, EventArgs e)
		{
			// SizeChanged can fire inside InitializeComponent, before the constructor assigns
			// drawWave.
			drawWave?.DrawPictureBox();
		}

		private void ToolStripMenuItemSaveAsClick(object sender, EventArgs e)
		{
			var saveFileDialog = new SaveFileDialog
			{
				FileName = "data_" + DateTime.Now.ToString("yyyyMMddHHmmss"),
				Filter = "CSV (コンマ区切り) (*.csv)|*.csv",
				Title = "名前を付けて保存",
				RestoreDirectory = true
			};
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				// Saves the data held by the plot; the per-measurement CSV written by SaveResult
				// is a separate file.
				drawWave.SaveData(saveFileDialog.FileName);
			}
		}

		private void ToolStripMenuItemExitClick(object sender, EventArgs e)
		{
			Close();
		}

		private void ToolStripMenuItemVersionClick(object sender, EventArgs e)
		{
			var version = Assembly.GetExecutingAssembly().GetName().Version;
			var copyright = ((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute))).Copyright;
			MessageBox.Show($"{Application.ProductName}{Environment.NewLine}Version {version}{Environment.NewLine}{copyright}", "バージョン情報", MessageBoxButtons.OK);
		}

		private void ButtonClearClick(object sender, EventArgs e)
		{
			// Local results are reset first, then the device is sent the clear command.
			ClearResult();
			WriteSerialPort(Constants.ClearCommand);
		}

		private void DeserializeConfiguration()
		{
			// The file name from Constants is joined to the executable's directory by plain
			// concatenation, so it must carry its own leading separator.
			var appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Constants.ConfigurationFile;
			if (File.Exists(appPath))
			{
				using (var streamReader = new StreamReader(appPath))
				{
					try
					{
						var serializer = new XmlSerializer(typeof(Configuration));
						configuration = (Configuration)serializer.Deserialize(streamReader);
					}
					catch
					{
						// An unreadable file is replaced by defaults, and the defaults are written
						// back on closing.
						configuration = new Configuration();
					}
				}
			}
			else
			{
				configuration = new Configuration();
			}
		}

		private void SerializeConfiguration()
		{
			var appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Constants.ConfigurationFile;
			// Overwrites the file on every close.
			using (var streamWriter = new StreamWriter(appPath, false))
			{
				var serializer = new XmlSerializer(typeof(Configuration));
				serializer.Serialize(streamWriter, configuration);
			}
		}

		private void InitializeDataGridViewResult()
		{
			dataGridViewResult.Columns.Clear();
			for (var i = 0; i < dataGridViewResultHeader.Length; i++)
			{
				dataGridViewResult.Columns.Add("Field" + (i + 1), dataGridViewResultHeader[i]);
				dataGridViewResult.Columns[i].ReadOnly = true;
				dataGridViewResult.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
				dataGridViewResult.Columns[i].Width = 150;
			}
			// The result grid has a single row that every later update overwrites in place.
			dataGridViewResult.Rows.Add(0, 0, 0, 0);
			dataGridViewResult.Rows[0].Height = 36;
		}

		private void InitializeDataGridViewSettings()
		{
			dataGridViewSettings.Columns.Clear();
			for (var i = 0; i < dataGridViewSettingsHeader.Length; i++)
			{
				// Fixed widths that add up to 700 pixels, in the order of the settings headers.
				var width = new[] { 116, 116, 117, 117, 117, 117 };
				// Columns 0, 1 and 5 are drop-downs whose value is the index into the matching
				// settings array, while the shown text is its formatted value.
				if (i == 0 || i == 1 || i == 5)
				{
					var table = new DataTable();
					table.Columns.Add("Display", typeof(string));
					table.Columns.Add("Value", typeof(int));
					if (i == 0)
					{
						for (var j = 0; j < doseRateSettings.Length; j++)
						{
							table.Rows.Add(doseRateSettings[j].ToString("F1"), j);
						}
					}
					else if (i == 1)
					{
						for (var j = 0; j < timeSettings.Length; j++)
						{
							table.Rows.Add(timeSettings[j].ToString("N0"), j);
						}
					}
					else
					{
						for (var j = 0; j < modeSettings.Length; j++)
						{
							table.Rows.Add(modeSettings[j], j);
						}
					}
					var column = new DataGridViewComboBoxColumn
					{
						DataSource = table,
						DisplayMember = "Display",
						ValueMember = "Value",
						HeaderText = dataGridViewSettingsHeader[i],
						FlatStyle = FlatStyle.Flat
					};
					dataGridViewSettings.Columns.Add(column);
				}
				else
				{
					// Text columns are named Field3, Field4 and Field5; the editing handler uses
					// these names to filter keys.
					dataGridViewSettings.Columns.Add("Field" + (i + 1), dataGridViewSettingsHeader[i]);
				}
				dataGridViewSettings.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
				dataGridViewSettings.Columns[i].Width = width[i];
			}
			// Combo cells take the stored indices; the wait times are shown with group separators
			// and the factor with three decimals, using the factor for the current range.
			dataGridViewSettings.Rows.Add(configuration.selectedDoseRate, configuration.selectedTime, configuration.beforeWaitTime.ToString("N0"), configuration.afterWaitTime.ToString("N0"), configuration.doseFactor[range].ToString("F3"), range);
			// Clearing the current cell keeps the first cell from looking selected when the form
			// opens.
			dataGridViewSettings.CurrentCell = null;
			dataGridViewSettings.CellClick += DataGridViewSettingsCellClick;
			dataGridViewSettings.CellParsing += DataGridViewSettingsCellParsing;
			dataGridViewSettings.CellValidating += DataGridViewSettingsCellValidating;
			dataGridViewSettings.CellEndEdit += DataGridViewSettingsCellEndEdit;
		}

		private void DataGridViewSettingsCellClick(object sender, DataGridViewCellEventArgs e)
		{
			var dataGrid = (DataGridView)sender;
			// Removing before adding keeps the handler attached once, however many times a cell is
			// clicked.
			dataGrid.EditingControlShowing -= DataGridViewSettingsEditingControlShowing;
			if (e.RowIndex >= 0)
			{
				dataGrid.EditingControlShowing += DataGridViewSettingsEditingControlShowing;
				if (dataGrid[e.ColumnIndex, e.RowIndex].GetType().Equals(typeof(DataGridViewComboBoxCell)))
				{
					// A combo cell opens its list on the first click instead of needing a second
					// one.
					dataGrid.BeginEdit(false);
					((DataGridViewComboBoxEditingControl)(dataGrid.EditingControl)).DroppedDown = true;
				}
				else
				{
					// Text cells enter edit mode with their content selected.
					dataGrid.BeginEdit(true);
				}
			}
		}

		private void DataGridViewSettingsCellParsing(object sender, DataGridViewCellParsingEventArgs e)
		{
			// Validation runs before parsing, so cellValue holds the clamped and reformatted text
			// of the value just accepted.
			e.Value = cellValue;
			e.ParsingApplied = true;
		}

		private void DataGridViewSettingsCellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			var dataGrid = (DataGridView)sender;
			// Only edited text cells of the real row are checked; combo cells are handled by the
			// selection handler.
			if (!dataGrid[e.ColumnIndex, e.RowIndex].GetType().Equals(typeof(DataGridViewComboBoxCell)) && e.RowIndex != dataGrid.NewRowIndex && dataGrid.IsCurrentCellDirty)
			{
				var success = true;
				if (e.ColumnIndex == 2 || e.ColumnIndex == 3)
				{
					// Wait times are in ms and are capped at 10000/dataCount. For example, with
					// dataCount 10 an entry of 5000 becomes 1000, which is both sent and shown.
					if (uint.TryParse(e.FormattedValue.ToString(), out var waitTime))
					{
						if (waitTime > (10000 / dataCount))
						{
							waitTime = 10000 / (uint)dataCount;
						}
						if (e.ColumnIndex == 2)
						{
							configuration.beforeWaitTime = (int)waitTime;
							WriteSerialPort(Constants.BeforeWaitTimeCommand + waitTime + "\r\n");
						}
						else
						{
							configuration.afterWaitTime = (int)waitTime;
							WriteSerialPort(Constants.AfterWaitTimeCommand + waitTime + "\r\n");
						}
						cellValue = waitTime.ToString("N0");
					}
					else
					{
						success = false;
					}
				}
				else
				{
					// Changes the factor of the current range only, but both factors are always
					// sent together.
					if (double.TryParse(e.FormattedValue.ToString(), out var doseFactor))
					{
						configuration.doseFactor[range] = doseFactor;
						WriteSerialPort(Constants.DoseFactorCommand + configuration.doseFactor[0] + "," + configuration.doseFactor[1] + "\r\n");
						cellValue = doseFactor.ToString("F3");
					}
					else
					{
						success = false;
					}
				}
				if (!success)
				{
					// A value that does not parse undoes the edit and keeps the cell in edit mode.
					dataGrid.CancelEdit();
					e.Cancel = true;
				}
			}
		}

		private void DataGridViewSettingsEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
		{
			var dataGrid = (DataGridView)sender;
			if (e.Control is DataGridViewTextBoxEditingControl dataGridViewTextBox)
			{
				// The text box editor is reused between cells, so the key filter is removed first
				// and added back only for the numeric columns.
				dataGridViewTextBox.KeyPress -= DataGridViewTextBoxKeyPress;
				if (dataGrid.CurrentCell.OwningColumn.Name == "Field3" ||
					dataGrid.CurrentCell.OwningColumn.Name == "Field4" ||
					dataGrid.CurrentCell.OwningColumn.Name == "Field5")
				{
					dataGridViewTextBox.KeyPress += DataGridViewTextBoxKeyPress;
				}
			}
			else if (dataGridViewComboBox == null)
			{
				dataGridViewComboBox = (DataGridViewComboBoxEditingControl)e.Control;
				dataGridViewComboBox.DrawMode = DrawMode.OwnerDrawFixed;
				dataGridViewComboBox.SelectedIndexChanged += DataGridViewComboBoxSelectedIndexChanged;
				dataGridViewComboBox.DrawItem += DataGridViewComboBoxDrawItem;
			}
		}

		private void DataGridViewSettingsCellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			if (dataGridViewComboBox != null)
			{
				dataGridViewComboBox.SelectedIndexChanged -= DataGridViewComboBoxSelectedIndexChanged;
				dataGridViewComboBox.DrawItem -= DataGridViewComboBoxDrawItem;
				dataGridViewComboBox = null;
			}
		}

		private void DataGridViewTextBoxKeyPress(object sender, KeyPressEventArgs e)
		{
			// Lets through backspace, the decimal point and digits 0 to 9; every other key is
			// dropped.
			if (e.KeyChar != 0x08 && e.KeyChar != 0x2e)
			{
				if (e.KeyChar < 0x30 || e.KeyChar > 0x39)
				{
					e.Handled = true;
				}
			}
		}

		private void DataGridViewComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			var comboBox = (DataGridViewComboBoxEditingControl)sender;
			// The chosen index is written straight into the cell while the list is still open.
			dataGridViewSettings[dataGridViewSettings.CurrentCellAddress.X, dataGridViewSettings.CurrentCellAddress.Y].Value = comboBox.SelectedValue;
			if (dataGridViewSettings.CurrentCellAddress.X == 0)
			{
				configuration.selectedDoseRate = (int)comboBox.SelectedValue;
				drawWave.SetDoseRate(doseRateSettings[configuration.selectedDoseRate]);
				drawWave.DrawPictureBox();
			}
			else if (dataGridViewSettings.CurrentCellAddress.X == 1)
			{
				// A new sample rate command is sent only when the choice crosses 100 ms. For
				// example, going from 1000 to 50 sets dataCount to 10 and sends S,100, while going
				// from 1000 to 500 sends nothing.
				if (timeSettings[configuration.selectedTime] > 100)
				{
					if (timeSettings[(int)comboBox.SelectedValue] <= 100)
					{
						dataCount = 10;
						WriteSerialPort("S,100\r\n");
					}
				}
				else
				{
					if (timeSettings[(int)comboBox.SelectedValue] > 100)
					{
						dataCount = 1;
						WriteSerialPort("S,1000\r\n");
					}
				}
				configuration.selectedTime = (int)comboBox.SelectedValue;
				drawWave.SetTime(timeSettings[configuration.selectedTime]);
				// The result is redrawn because the time column's format depends on the selected
				// time, but not while the grid is showing Over Range.
				if (measurementState >= 0)
				{
					UpdateResult();
				}
				drawWave.DrawPictureBox();
			}
			else
			{
				range = (int)comboBox.SelectedValue;
				dataGridViewSettings[4, 0].Value = configuration.doseFactor[range].ToString("F3");
				dataGridViewSettings[5, 0].Value = range;
				// The device is told the new range, and the factor cell now shows that range's
				// factor.
				WriteSerialPort("R," + range + "\r\n");
			}
			// Escape closes the drop-down and leaves editing; the value is already stored in the
			// cell and the configuration.
			SendKeys.Send("{ESC}");
		}

		private void DataGridViewComboBoxDrawItem(object sender, DrawItemEventArgs e)
		{
			var stringFormat = new StringFormat
			{
				LineAlignment = StringAlignment.Center,
				Alignment = StringAlignment.Center
			};
			// An index of -1 means there is no item to draw.
			if (e.Index != -1)
			{
				using (var solidBrush = new SolidBrush(e.ForeColor))
				{
					e.DrawBackground();
					// Each item is drawn centered, using the same formatting as the column's
					// display text for that entry.
					if (dataGridViewSettings.CurrentCellAddress.X == 0)
					{
						e.Graphics.DrawString(doseRateSettings[e.Index].ToString("F1"), e.Font, solidBrush, e.Bounds, stringFormat);
					}
					else if (dataGridViewSettings.CurrentCellAddress.X == 1)
					{
						e.Graphics.DrawString(timeSettings[e.Index].ToString("N0"), e.Font, solidBrush, e.Bounds, stringFormat);
					}
					else
					{
						e.Graphics.DrawString(modeSettings[e.Index], e.Font, solidBrush, e.Bounds, stringFormat);
					}
					e.DrawFocusRectangle();
				}
			}
		}

		private void OverRange()
		{
			dataGridViewResult[0, 0].Value = "---";
			dataGridViewResult[1, 0].Value = "Over Range";
			dataGridViewResult[2, 0].Value = "---";
			dataGridViewResult[3, 0].Value = "---";
		}

		private void UpdateResult()
		{
			var doseRate = 0.0;
			if (exposureTime > 0)
			{
				// The rate in mGy/s is the dose over exposure time in ms times 1000. For example,
				// 0.5 mGy over 10 ms gives 50.
				doseRate = totalDose * 1000 / exposureTime;
			}
			dataGridViewResult[0, 0].Value = totalDose.ToString("F3");
			dataGridViewResult[1, 0].Value = doseRate.ToString("F3");
			// With ten samples per ms, exposure time is shown to a tenth of a millisecond.
			if (timeSettings[configuration.selectedTime] > 100)
			{
				dataGridViewResult[2, 0].Value = exposureTime.ToString("F0");
			}
			else
			{
				dataGridViewResult[2, 0].Value = exposureTime.ToString("F1");
			}
			dataGridViewResult[3, 0].Value = pulseCount.ToString("N0");
		}

		private void ClearResult()
		{
			totalDose = 0;
			pulseCount = 0;
			exposureTime = 0;
			// Shows the zeroed totals before the state and plot are reset.
			UpdateResult();
			measurementTime = 0;
			measurementState = 0;
			volt = 0.0;
			drawWave.ClearData();
			drawWave.DrawPictureBox();
		}

		private void SaveResult()
		{
			var append = true;
			if (filePath == "")
			{
				filePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\result_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".csv";
				append = false;
			}
			try
			{
				// Shift_JIS, so that the Japanese header row is written in that encoding.
				using (var streamWriter = new StreamWriter(filePath, append, Encoding.GetEncoding("shift_jis")))
				{
					if (!append)
					{
						streamWriter.WriteLine("日時,線量 [mGy],線量率 [mGy/s],照射時間 [ms],パルス数");
					}
					// An over-range result records only its time and the text Over Range.
					if (measurementState == -1)
					{
						streamWriter.WriteLine($"{DateTime.Now.ToString("yyyy/M/d H:mm:ss")},,Over Range,,");
					}
					else
					{
						var doseRate = 0.0;
						if (exposureTime > 0)
						{
							doseRate = totalDose * 1000 / exposureTime;
						}
						if (timeSettings[configuration.selectedTime] > 100)
						{
							streamWriter.WriteLine($"{DateTime.Now.ToString("yyyy/M/d H:mm:ss")},{totalDose.ToString("F3")},{doseRate.ToString("F3")},{exposureTime.ToString("F0")},{pulseCount.ToString()}");
						}
						else
						{
							streamWriter.WriteLine($"{DateTime.Now.ToString("yyyy/M/d H:mm:ss")},{totalDose.ToString("F3")},{doseRate.ToString("F3")},{exposureTime.ToString("F1")},{pulseCount.ToString()}");
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A result that cannot be written, for example to a file held open by another
				// program, is reported instead of being dropped. The box is shown after this sample
				// is handled, because samples that arrive while it is open would save it again.
				BeginInvoke((Action)(() => { MessageBox.Show(ex.Message, "結果の保存", MessageBoxButtons.OK, MessageBoxIcon.Error); }));
			}
		}

		private void SerialPortPinChanged(object sender, SerialPinChangedEventArgs e)
		{
			// Any change on a control line drops and reopens the connection.
			CloseSerialPort();
			OpenSerialPort();
		}

		private void TimerElapsed(object sender, ElapsedEventArgs e)
		{
			// About twenty seconds (ten ticks) without a complete line closes the port; the next
			// tick finds it closed and reopens it.
			if (serialPort.IsOpen)
			{
				errorTimer++;
				if (errorTimer >= 10)
				{
					errorTimer = 0;
					CloseSerialPort();
				}
			}
			else
			{
				OpenSerialPort();
			}
		}

		private void OpenSerialPort()
		{
			// Only the first port whose device name matches the saved one is tried.
			for (var i = 0; i < deviceName.Length; i++)
			{
				if (configuration.deviceName == deviceName[i])
				{
					try
					{
						serialPort.PortName = portName[i];
						serialPort.Open();
						// Started from the UI thread, so that ReportProgress raises the handler
						// there rather than on pool threads.
						BeginInvoke((Action)(() => { backgroundWorker.RunWorkerAsync(); }));
						// The title is set on the UI thread because this method runs on the timer
						// or serial event thread.
						BeginInvoke((Action)(() => { Text = portName[i] + " - " + deviceName[i]; }));
						// After each reconnect the stored settings are sent again, so the device
						// matches the grid.
						WriteSerialPort(Constants.AfterWaitTimeCommand + configuration.afterWaitTime + "\r\n");
						WriteSerialPort(Constants.BeforeWaitTimeCommand + configuration.beforeWaitTime + "\r\n");
						WriteSerialPort(Constants.DoseFactorCommand + configuration.doseFactor[0] + "," + configuration.doseFactor[1] + "\r\n");
						// The sample rate follows the selected time here, the same way the time
						// drop-down sets it.
						if (timeSettings[configuration.selectedTime] > 100)
						{
							dataCount = 1;
							WriteSerialPort("S,1000\r\n");
						}
						else
						{
							dataCount = 10;
							WriteSerialPort("S,100\r\n");
						}
						WriteSerialPort("R\r\n");
					}
					catch
					{
					}
					// Open failures are ignored; the timer retries on its next tick while the port
					// stays closed.
					break;
				}
			}
		}

		private void CloseSerialPort()
		{
			try
			{
				// The title is cleared on the UI thread, since this can run from the timer or pin
				// change threads.
				BeginInvoke((Action)(() => { Text = ""; }));
				serialPort.Close();
			}
			catch
			{
			}
			if (backgroundWorker.IsBusy)
			{
				// The loop stops at its next check of CancellationPending.
				backgroundWorker.CancelAsync();
			}
		}

		private void GetSerialPort()
		{
			var query = new ManagementObjectSearcher();
			query.Query.QueryString = "SELECT * FROM Win32_PnPEntity where PNPClass='Ports'";
			var managementObjectCollection = query.Get();
			foreach (ManagementObject o in managementObjectCollection)
			{
				// Keeps the COM name from the friendly name (COM1 to COM999 without a leading
				// zero), but only for Bluetooth-enumerated ports whose device id ends with the
				// _C00000000 suffix.
				var match = Regex.Match(o["Name"].ToString(), "(COM[1-9][0-9]?[0-9]?)", RegexOptions.IgnoreCase);
				if (match.Success && Regex.IsMatch(o["DeviceID"].ToString(), @"^BTHENUM.*_C00000000$"))
				{
					// The fifth &-separated part of the device id, cut at the underscore, names
					// the registry key under BTHPORT that holds the device's name.
					var address = o["DeviceID"].ToString().Split('&')[4].Split('_');
					if (portName == null)
					{
						portName = new string[] { match.Value };
					}
					else
					{
						Array.Resize(ref portName, portName.Length + 1);
						portName[portName.Length - 1] = match.Value;
					}
					using (var registryKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\BTHPORT\Parameters\Devices\" + address[0]))
					{
						if (deviceName == null)
						{
							// The name is stored as bytes and read as ASCII, with trailing NUL
							// padding removed.
							deviceName = new string[] { Encoding.ASCII.GetString((byte[])registryKey.GetValue("Name")).TrimEnd('\0') };
						}
						else
						{
							Array.Resize(ref deviceName, deviceName.Length + 1);
							deviceName[deviceName.Length - 1] = Encoding.ASCII.GetString((byte[])registryKey.GetValue("Name")).TrimEnd('\0');
						}
					}
				}
			}
		}

		private void WriteSerialPort(string data)
		{
			// Characters are sent one at a time with 30 ms between them. For example, R plus CR LF
			// takes about 90 ms and blocks the calling thread that long.
			foreach (var x in data.ToCharArray())
			{
				try
				{
					serialPort.Write(x.ToString());
				}
				catch
				{
					// The first failed write drops the rest of the string.
					break;
				}
				System.Threading.Thread.Sleep(30);
			}
		}

		private void SerialPortErrorReceived(object sender, SerialErrorReceivedEventArgs e)
		{
			// A message box is shown for each serial error kind; kinds not listed fall under
			// Unknown error.
			switch (e.EventType)
			{
				case SerialError.Frame:
					MessageBox.Show("Frame error", "Serial port", MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;

				case SerialError.Overrun:
					MessageBox.Show("Overrun error", "Serial port", MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;

				case SerialError.RXOver:
					MessageBox.Show("RX over error", "Serial port", MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;

				case SerialError.RXParity:
					MessageBox.Show("RX parity error", "Serial port", MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;

				case SerialError.TXFull:
					MessageBox.Show("TX full error", "Serial port", MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;

				default:
					MessageBox.Show("Unknown error", "Serial port", MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
			}
		}

		private void BackgroundWorkerDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			var line = "";
			// Polls without waiting, so the loop keeps running whether or not data arrives; line
			// keeps any partial text across passes.
			while (true)
			{
				if (backgroundWorker.CancellationPending == true)
				{
					e.Cancel = true;
					break;
				}
				if (serialPort.IsOpen)
				{
					try
					{
						for (var i = serialPort.BytesToRead; i > 0; i--)
						{
							var data = (char)serialPort.ReadChar();
							// NUL characters are dropped.
							if (data != 0)
							{
								line += data;
								// A line is passed on when its line feed arrives, with its
								// terminator still attached; any complete line resets the timeout
								// count.
								if (data == 0x0A)
								{
									backgroundWorker.ReportProgress(0, line);
									line = "";
									errorTimer = 0;
								}
							}
						}
					}
					catch
					{
					}
				}
			}
		}

		private void BackgroundWorkerProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			try
			{
				var line = (string)e.UserState;
				// A line that parses as a number is a sample; any other line is treated as a
				// device message.
				if (double.TryParse(line.Trim(), out var data))
				{
					if (measurementState >= 0 && batteryLevel > 0)
					{
						// The sample is scaled by 1/1000 before being compared with the
						// thresholds.
						data /= 1000;
						double doseRate;
						// The over-range limit depends on the battery level (1-based). The rate is
						// still computed for the plot, but no dose is added.
						if (data >= Constants.OverThreshold[batteryLevel - 1])
						{
							doseRate = data * Constants.RangeFactor[range] * configuration.doseFactor[range];
							measurementState = -1;
						}
						else if (data >= Constants.DoseThreshold)
						{
							doseRate = data * Constants.RangeFactor[range] * configuration.doseFactor[range];
							// Each sample adds rate × sample length in seconds. For example, 50
							// mGy/s with dataCount 1 adds 0.05 mGy and 1 ms; with dataCount 10 it
							// adds 0.005 mGy and 0.1 ms.
							totalDose += doseRate / (1000 * dataCount);
							exposureTime += 1.0 / dataCount;
							// A pulse is counted only on a rise from below the threshold.
							if (volt < Constants.DoseThreshold)
							{
								pulseCount++;
							}
							measurementState = 1;
							waitTime = 0;
						}
						else
						{
							doseRate = 0;
							if (measurementState == 1)
							{
								measurementState = 2;
							}
							if (measurementState == 2)
							{
								waitTime++;
								// The measurement ends after afterWaitTime ms below the threshold.
								// For example, 100 ms with dataCount 10 takes 1000 samples.
								if (waitTime >= (configuration.afterWaitTime * dataCount))
								{
									measurementState = 3;
								}
							}
						}
						volt = data;
						drawWave.SetData(doseRate, totalDose, exposureTime, pulseCount);
						// Over range is saved and shown once; later samples are skipped until
						// ClearResult sets the state back to 0.
						if (measurementState == -1)
						{
							SaveResult();
							OverRange();
							drawWave.DrawPictureBox();
						}
						else if (measurementState == 3)
						{
							SaveResult();
							UpdateResult();
							drawWave.DrawPictureBox();
							measurementTime = 0;
							measurementState = 0;
						}
						else
						{
							measurementTime++;
							// After 10000 samples in any other state, idle included, the totals
							// are saved and the state is reset. Resetting volt lets the next high
							// sample count as a new pulse.
							if (measurementTime >= 10000)
							{
								SaveResult();
								UpdateResult();
								drawWave.DrawPictureBox();
								measurementTime = 0;
								measurementState = 0;
								volt = 0.0;
							}
							else if (measurementTime % 500 == 0)
							{
								UpdateResult();
								drawWave.DrawPictureBox();
							}
						}
					}
				}
				else
				{
					// Compared with the untrimmed line, so the constant must match the line
					// including its terminator.
					if (line == Constants.ClearCommand)
					{
						ClearResult();
					}
					if (line.IndexOf(Constants.RangeCommand) == 0)
					{
						var split = line.Split(',');
						if (split.Length == 2)
						{
							if (int.TryParse(split[1].Trim(), out var newRange))
							{
								// Only ranges that have a dose factor are accepted.
								if (newRange < configuration.doseFactor.Length)
								{
									range = newRange;
									dataGridViewSettings[4, 0].Value = configuration.doseFactor[range].ToString("F3");
									dataGridViewSettings[5, 0].Value = range;
								}
							}
						}
					}
					if (line.IndexOf(Constants.BatteryLevelCommand) == 0)
					{
						var split = line.Split(',');
						if (split.Length == 2)
						{
							if (int.TryParse(split[1].Trim(), out var level))
							{
								// Levels up to the number of over-range thresholds are accepted;
								// the bitmap is reloaded only when the level changes.
								if (level <= Constants.OverThreshold.Length)
								{
									if (batteryLevel != level)
									{
										var assembly = Assembly.GetExecutingAssembly();
										batteryLevel = level;
										var bitmap = new Bitmap(assembly.GetManifestResourceStream("SimpleDosimeter.battery" + batteryLevel + ".bmp"));
										toolStripMenuItemBattery.Image = bitmap;
									}
								}
							}
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Nothing is done when the loop stops; the timer reopens the port, and reopening starts a
		/// new loop.
		/// </summary>
		private void BackgroundWorkerRunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
		}
	}
}
