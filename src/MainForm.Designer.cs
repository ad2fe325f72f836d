namespace SimpleDosimeter
{
	partial class MainForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.DataGridViewCellStyle resultHeaderStyle = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle resultCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle resultRowHeaderStyle = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle resultRowsStyle = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle settingsHeaderStyle = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle settingsCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle settingsRowHeaderStyle = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle settingsRowsStyle = new System.Windows.Forms.DataGridViewCellStyle();
			this.menuStrip = new System.Windows.Forms.MenuStrip();
			this.toolStripMenuItemFile = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemSaveAs = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemExit = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemVersion = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemBattery = new System.Windows.Forms.ToolStripMenuItem();
			this.serialPort = new System.IO.Ports.SerialPort(this.components);
			this.pictureBoxMonitor = new System.Windows.Forms.PictureBox();
			this.dataGridViewResult = new System.Windows.Forms.DataGridView();
			this.dataGridViewSettings = new System.Windows.Forms.DataGridView();
			this.buttonClear = new System.Windows.Forms.Button();
			this.menuStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxMonitor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewResult)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewSettings)).BeginInit();
			this.SuspendLayout();
			// 
			// menuStrip
			// 
			this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripMenuItemFile,
			this.toolStripMenuItemHelp,
			this.toolStripMenuItemBattery});
			this.menuStrip.Location = new System.Drawing.Point(0, 0);
			this.menuStrip.Name = "menuStrip";
			this.menuStrip.Size = new System.Drawing.Size(727, 24);
			this.menuStrip.TabIndex = 0;
			this.menuStrip.Text = "menuStrip1";
			// 
			// toolStripMenuItemFile
			// 
			this.toolStripMenuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripMenuItemSaveAs,
			this.toolStripMenuItemExit});
			this.toolStripMenuItemFile.Name = "toolStripMenuItemFile";
			this.toolStripMenuItemFile.Size = new System.Drawing.Size(67, 20);
			this.toolStripMenuItemFile.Text = "ファイル(&F)";
			// 
			// toolStripMenuItemSaveAs
			// 
			this.toolStripMenuItemSaveAs.Name = "toolStripMenuItemSaveAs";
			this.toolStripMenuItemSaveAs.Size = new System.Drawing.Size(186, 22);
			this.toolStripMenuItemSaveAs.Text = "名前を付けて保存(&A)...";
			this.toolStripMenuItemSaveAs.Click += new System.EventHandler(this.ToolStripMenuItemSaveAsClick);
			// 
			// toolStripMenuItemExit
			// 
			this.toolStripMenuItemExit.Name = "toolStripMenuItemExit";
			this.toolStripMenuItemExit.Size = new System.Drawing.Size(186, 22);
			this.toolStripMenuItemExit.Text = "終了(&X)";
			this.toolStripMenuItemExit.Click += new System.EventHandler(this.ToolStripMenuItemExitClick);
			// 
			// toolStripMenuItemHelp
			// 
			this.toolStripMenuItemHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripMenuItemVersion});
			this.toolStripMenuItemHelp.Name = "toolStripMenuItemHelp";
			this.toolStripMenuItemHelp.Size = new System.Drawing.Size(65, 20);
			this.toolStripMenuItemHelp.Text = "ヘルプ(&H)";
			// 
			// toolStripMenuItemVersion
			// 
			this.toolStripMenuItemVersion.Name = "toolStripMenuItemVersion";
			this.toolStripMenuItemVersion.Size = new System.Drawing.Size(158, 22);
			this.toolStripMenuItemVersion.Text = "バージョン情報(&A)";
			this.toolStripMenuItemVersion.Click += new System.EventHandler(this.ToolStripMenuItemVersionClick);
			// 
			// toolStripMenuItemBattery
			// 
			this.toolStripMenuItemBattery.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.toolStripMenuItemBattery.AutoSize = false;
			this.toolStripMenuItemBattery.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripMenuItemBattery.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripMenuItemBattery.Margin = new System.Windows.Forms.Padding(0, 0, 10, 0);
			this.toolStripMenuItemBattery.Name = "toolStripMenuItemBattery";
			this.toolStripMenuItemBattery.Size = new System.Drawing.Size(36, 20);
			// 
			// serialPort
			// 
			this.serialPort.BaudRate = 115200;
			this.serialPort.DtrEnable = true;
			this.serialPort.ReadBufferSize = 12288;
			this.serialPort.ReadTimeout = 5000;
			this.serialPort.RtsEnable = true;
			this.serialPort.WriteBufferSize = 4096;
			this.serialPort.WriteTimeout = 5000;
			this.serialPort.PinChanged += new System.IO.Ports.SerialPinChangedEventHandler(this.SerialPortPinChanged);
			// 
			// pictureBoxMonitor
			// 
			this.pictureBoxMonitor.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.pictureBoxMonitor.Location = new System.Drawing.Point(12, 36);
			this.pictureBoxMonitor.Name = "pictureBoxMonitor";
			this.pictureBoxMonitor.Size = new System.Drawing.Size(703, 393);
			this.pictureBoxMonitor.TabIndex = 9;
			this.pictureBoxMonitor.TabStop = false;
			// 
			// dataGridViewResult
			// 
			this.dataGridViewResult.AllowUserToAddRows = false;
			this.dataGridViewResult.AllowUserToDeleteRows = false;
			this.dataGridViewResult.AllowUserToResizeColumns = false;
			this.dataGridViewResult.AllowUserToResizeRows = false;
			this.dataGridViewResult.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.dataGridViewResult.BackgroundColor = System.Drawing.SystemColors.Control;
			this.dataGridViewResult.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.dataGridViewResult.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
			resultHeaderStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			resultHeaderStyle.BackColor = System.Drawing.SystemColors.Control;
			resultHeaderStyle.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			resultHeaderStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			resultHeaderStyle.SelectionBackColor = System.Drawing.SystemColors.Control;
			resultHeaderStyle.SelectionForeColor = System.Drawing.SystemColors.ControlText;
			resultHeaderStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridViewResult.ColumnHeadersDefaultCellStyle = resultHeaderStyle;
			this.dataGridViewResult.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			resultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			resultCellStyle.BackColor = System.Drawing.SystemColors.Window;
			resultCellStyle.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			resultCellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
			resultCellStyle.SelectionBackColor = System.Drawing.SystemColors.HighlightText;
			resultCellStyle.SelectionForeColor = System.Drawing.SystemColors.ControlText;
			resultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridViewResult.DefaultCellStyle = resultCellStyle;
			this.dataGridViewResult.EnableHeadersVisualStyles = false;
			this.dataGridViewResult.Location = new System.Drawing.Point(12, 504);
			this.dataGridViewResult.MultiSelect = false;
			this.dataGridViewResult.Name = "dataGridViewResult";
			resultRowHeaderStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			resultRowHeaderStyle.BackColor = System.Drawing.SystemColors.Control;
			resultRowHeaderStyle.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			resultRowHeaderStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			resultRowHeaderStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			resultRowHeaderStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			resultRowHeaderStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridViewResult.RowHeadersDefaultCellStyle = resultRowHeaderStyle;
			this.dataGridViewResult.RowHeadersVisible = false;
			this.dataGridViewResult.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			resultRowsStyle.Font = new System.Drawing.Font("メイリオ", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.dataGridViewResult.RowsDefaultCellStyle = resultRowsStyle;
			this.dataGridViewResult.RowTemplate.Height = 21;
			this.dataGridViewResult.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.dataGridViewResult.Size = new System.Drawing.Size(603, 65);
			this.dataGridViewResult.TabIndex = 11;
			// 
			// dataGridViewSettings
			// 
			this.dataGridViewSettings.AllowUserToAddRows = false;
			this.dataGridViewSettings.AllowUserToDeleteRows = false;
			this.dataGridViewSettings.AllowUserToResizeColumns = false;
			this.dataGridViewSettings.AllowUserToResizeRows = false;
			this.dataGridViewSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.dataGridViewSettings.BackgroundColor = System.Drawing.SystemColors.Control;
			this.dataGridViewSettings.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.dataGridViewSettings.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
			settingsHeaderStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			settingsHeaderStyle.BackColor = System.Drawing.SystemColors.Control;
			settingsHeaderStyle.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			settingsHeaderStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			settingsHeaderStyle.SelectionBackColor = System.Drawing.SystemColors.Control;
			settingsHeaderStyle.SelectionForeColor = System.Drawing.SystemColors.ControlText;
			settingsHeaderStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridViewSettings.ColumnHeadersDefaultCellStyle = settingsHeaderStyle;
			this.dataGridViewSettings.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			settingsCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			settingsCellStyle.BackColor = System.Drawing.SystemColors.Window;
			settingsCellStyle.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			settingsCellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
			settingsCellStyle.SelectionBackColor = System.Drawing.SystemColors.HighlightText;
			settingsCellStyle.SelectionForeColor = System.Drawing.SystemColors.ControlText;
			settingsCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridViewSettings.DefaultCellStyle = settingsCellStyle;
			this.dataGridViewSettings.EnableHeadersVisualStyles = false;
			this.dataGridViewSettings.Location = new System.Drawing.Point(12, 444);
			this.dataGridViewSettings.MultiSelect = false;
			this.dataGridViewSettings.Name = "dataGridViewSettings";
			settingsRowHeaderStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			settingsRowHeaderStyle.BackColor = System.Drawing.SystemColors.Control;
			settingsRowHeaderStyle.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			settingsRowHeaderStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			settingsRowHeaderStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			settingsRowHeaderStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			settingsRowHeaderStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridViewSettings.RowHeadersDefaultCellStyle = settingsRowHeaderStyle;
			this.dataGridViewSettings.RowHeadersVisible = false;
			this.dataGridViewSettings.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			settingsRowsStyle.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.dataGridViewSettings.RowsDefaultCellStyle = settingsRowsStyle;
			this.dataGridViewSettings.RowTemplate.Height = 21;
			this.dataGridViewSettings.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.dataGridViewSettings.Size = new System.Drawing.Size(703, 45);
			this.dataGridViewSettings.TabIndex = 12;
			// 
			// buttonClear
			// 
			this.buttonClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonClear.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.buttonClear.Location = new System.Drawing.Point(631, 519);
			this.buttonClear.Name = "buttonClear";
			this.buttonClear.Size = new System.Drawing.Size(75, 33);
			this.buttonClear.TabIndex = 13;
			this.buttonClear.Text = "クリア";
			this.buttonClear.UseVisualStyleBackColor = true;
			this.buttonClear.Click += new System.EventHandler(this.ButtonClearClick);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(727, 581);
			this.Controls.Add(this.buttonClear);
			this.Controls.Add(this.dataGridViewSettings);
			this.Controls.Add(this.dataGridViewResult);
			this.Controls.Add(this.pictureBoxMonitor);
			this.Controls.Add(this.menuStrip);
			this.MainMenuStrip = this.menuStrip;
			this.Name = "MainForm";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFormFormClosing);
			this.Shown += new System.EventHandler(this.MainFormShown);
			this.SizeChanged += new System.EventHandler(this.MainFormSizeChanged);
			this.menuStrip.ResumeLayout(false);
			this.menuStrip.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxMonitor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewResult)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewSettings)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.MenuStrip menuStrip;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemFile;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemExit;
		private System.IO.Ports.SerialPort serialPort;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemHelp;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemVersion;
		private System.Windows.Forms.PictureBox pictureBoxMonitor;
		private System.Windows.Forms.DataGridView dataGridViewResult;
		private System.Windows.Forms.DataGridView dataGridViewSettings;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSaveAs;
		private System.Windows.Forms.Button buttonClear;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemBattery;
	}
}
