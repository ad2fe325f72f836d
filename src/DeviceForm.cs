/*
 * A fixed-size dialog that lists device names in a sorted list box and lets the user pick one. The
 * constructor preselects the entry whose text equals the given name. The start button stays
 * disabled until an item is selected, and clicking it closes the dialog with an OK result. The
 * public listBoxDevice lets the caller read the choice afterwards.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SimpleDosimeter
{
    public class DeviceForm : Form
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button buttonStart;

        public ListBox listBoxDevice;

        public DeviceForm(string[] device, string name)
        {
            //
            // Windows フォーム デザイナ サポートに必要です。
            //
            InitializeComponent();

            listBoxDevice.Items.AddRange(device);

            // Because the list is sorted, the match is found by text rather than by position in
            // the given array; with no match the selection stays empty and Start stays disabled.
            listBoxDevice.SelectedIndex = -1;
            for(int i=0; i<listBoxDevice.Items.Count;i++)
            {
                if(listBoxDevice.Items[i].ToString() == name)
                {
                    // The handler is already wired by InitializeComponent, so this selection
                    // raises SelectedIndexChanged and enables Start.
                    listBoxDevice.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// 使用されているすべてのリソースをクリーンアップします。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        void ButtonStartClick(object sender, EventArgs e)
        {
            // A ShowDialog caller can tell Start apart from closing the window, which leaves the
            // result other than OK.
            DialogResult = DialogResult.OK;
            Close();
        }

        void ListBoxDeviceSelectedIndexChanged(object sender, EventArgs e)
        {
            // A selection of -1 leaves the button as it was.
            if (listBoxDevice.SelectedIndex >= 0)
            {
                buttonStart.Enabled = true;
            }
        }

        void InitializeComponent()
        {
            this.listBoxDevice = new System.Windows.Forms.ListBox();
            this.buttonStart = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listBoxDevice
            // 
            this.listBoxDevice.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.listBoxDevice.FormattingEnabled = true;
            this.listBoxDevice.ItemHeight = 17;
            this.listBoxDevice.Location = new System.Drawing.Point(12, 12);
            this.listBoxDevice.Name = "listBoxDevice";
            this.listBoxDevice.Size = new System.Drawing.Size(164, 191);
            this.listBoxDevice.Sorted = true;
            this.listBoxDevice.TabIndex = 0;
            this.listBoxDevice.SelectedIndexChanged += new System.EventHandler(ListBoxDeviceSelectedIndexChanged);
            // 
            // buttonStart
            // 
            this.buttonStart.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.buttonStart.Enabled = false;
            this.buttonStart.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.buttonStart.Location = new System.Drawing.Point(57, 216);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(75, 33);
            this.buttonStart.TabIndex = 14;
            this.buttonStart.Text = "開始";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new System.EventHandler(ButtonStartClick);
            // 
            // DeviceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(188, 261);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.listBoxDevice);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeviceForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Bluetooth デバイス設定";
            this.ResumeLayout(false);
        }
    }
}
