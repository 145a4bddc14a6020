namespace ALNORIA
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboProgrammers = new System.Windows.Forms.ComboBox();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.buttonDisconnect = new System.Windows.Forms.Button();
            this.buttonScan = new System.Windows.Forms.Button();
            this.progressIndicator = new ProgressControls.ProgressIndicator();
            this.gridDevices = new System.Windows.Forms.DataGridView();
            this.columnAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnProduct = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnRevision = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnFirmware = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnMode = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnAccDir = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnSpeed = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnTransport = new System.Windows.Forms.DataGridViewImageColumn();
            this.columnDirection = new System.Windows.Forms.DataGridViewImageColumn();
            this.columnComDirection = new System.Windows.Forms.DataGridViewImageColumn();
            this.columnIn = new System.Windows.Forms.DataGridViewImageColumn();
            this.columnErr = new System.Windows.Forms.DataGridViewImageColumn();
            this.columnFuse = new System.Windows.Forms.DataGridViewImageColumn();
            this.buttonOpenFirmware = new System.Windows.Forms.Button();
            this.labelFirmware = new System.Windows.Forms.Label();
            this.buttonIdentify = new System.Windows.Forms.Button();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.openFirmwareDialog = new System.Windows.Forms.OpenFileDialog();
            this.busWorker = new System.ComponentModel.BackgroundWorker();
            ((System.ComponentModel.ISupportInitialize)(this.gridDevices)).BeginInit();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboProgrammers
            // 
            this.comboProgrammers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboProgrammers.Location = new System.Drawing.Point(12, 13);
            this.comboProgrammers.Name = "comboProgrammers";
            this.comboProgrammers.Size = new System.Drawing.Size(180, 21);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Location = new System.Drawing.Point(198, 12);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(75, 23);
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // buttonConnect
            // 
            this.buttonConnect.Location = new System.Drawing.Point(279, 12);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(75, 23);
            this.buttonConnect.Text = "Connect";
            this.buttonConnect.UseVisualStyleBackColor = true;
            this.buttonConnect.Click += new System.EventHandler(this.buttonConnect_Click);
            // 
            // buttonDisconnect
            // 
            this.buttonDisconnect.Location = new System.Drawing.Point(360, 12);
            this.buttonDisconnect.Name = "buttonDisconnect";
            this.buttonDisconnect.Size = new System.Drawing.Size(75, 23);
            this.buttonDisconnect.Text = "Disconnect";
            this.buttonDisconnect.UseVisualStyleBackColor = true;
            this.buttonDisconnect.Click += new System.EventHandler(this.buttonDisconnect_Click);
            // 
            // buttonScan
            // 
            this.buttonScan.Location = new System.Drawing.Point(441, 12);
            this.buttonScan.Name = "buttonScan";
            this.buttonScan.Size = new System.Drawing.Size(75, 23);
            this.buttonScan.Text = "Scan";
            this.buttonScan.UseVisualStyleBackColor = true;
            this.buttonScan.Click += new System.EventHandler(this.buttonScan_Click);
            // 
            // progressIndicator
            // 
            this.progressIndicator.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.progressIndicator.Location = new System.Drawing.Point(948, 8);
            this.progressIndicator.Name = "progressIndicator";
            this.progressIndicator.Size = new System.Drawing.Size(32, 32);
            // 
            // gridDevices
            // 
            this.gridDevices.AllowUserToAddRows = false;
            this.gridDevices.AllowUserToDeleteRows = false;
            this.gridDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridDevices.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnAddress,
            this.columnProduct,
            this.columnRevision,
            this.columnFirmware,
            this.columnMode,
            this.columnAccDir,
            this.columnSpeed,
            this.columnTransport,
            this.columnDirection,
            this.columnComDirection,
            this.columnIn,
            this.columnErr,
            this.columnFuse});
            this.gridDevices.Location = new System.Drawing.Point(12, 44);
            this.gridDevices.MultiSelect = false;
            this.gridDevices.Name = "gridDevices";
            this.gridDevices.ReadOnly = true;
            this.gridDevices.RowHeadersVisible = false;
            this.gridDevices.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridDevices.Size = new System.Drawing.Size(968, 360);
            // 
            // columnAddress
            // 
            this.columnAddress.DataPropertyName = "AddressString";
            this.columnAddress.HeaderText = "Address";
            this.columnAddress.Name = "columnAddress";
            this.columnAddress.ReadOnly = true;
            this.columnAddress.Width = 60;
            // 
            // columnProduct
            // 
            this.columnProduct.DataPropertyName = "ProductIDString";
            this.columnProduct.HeaderText = "Product";
            this.columnProduct.Name = "columnProduct";
            this.columnProduct.ReadOnly = true;
            this.columnProduct.Width = 190;
            // 
            // columnRevision
            // 
            this.columnRevision.DataPropertyName = "RevisionString";
            this.columnRevision.HeaderText = "Revision";
            this.columnRevision.Name = "columnRevision";
            this.columnRevision.ReadOnly = true;
            this.columnRevision.Width = 60;
            // 
            // columnFirmware
            // 
            this.columnFirmware.DataPropertyName = "FirmwareString";
            this.columnFirmware.HeaderText = "Firmware";
            this.columnFirmware.Name = "columnFirmware";
            this.columnFirmware.ReadOnly = true;
            this.columnFirmware.Width = 60;
            // 
            // columnMode
            // 
            this.columnMode.DataPropertyName = "ModeString";
            this.columnMode.HeaderText = "Mode";
            this.columnMode.Name = "columnMode";
            this.columnMode.ReadOnly = true;
            this.columnMode.Width = 190;
            // 
            // columnAccDir
            // 
            this.columnAccDir.DataPropertyName = "AccDirString";
            this.columnAccDir.HeaderText = "AccDir";
            this.columnAccDir.Name = "columnAccDir";
            this.columnAccDir.ReadOnly = true;
            this.columnAccDir.Width = 60;
            // 
            // columnSpeed
            // 
            this.columnSpeed.DataPropertyName = "SpeedString";
            this.columnSpeed.HeaderText = "Speed";
            this.columnSpeed.Name = "columnSpeed";
            this.columnSpeed.ReadOnly = true;
            this.columnSpeed.Width = 60;
            // 
            // columnTransport
            // 
            this.columnTransport.DataPropertyName = "TransportImage";
            this.columnTransport.HeaderText = "Transport";
            this.columnTransport.Name = "columnTransport";
            this.columnTransport.ReadOnly = true;
            this.columnTransport.Width = 60;
            // 
            // columnDirection
            // 
            this.columnDirection.DataPropertyName = "DirectionImage";
            this.columnDirection.HeaderText = "Direction";
            this.columnDirection.Name = "columnDirection";
            this.columnDirection.ReadOnly = true;
            this.columnDirection.Width = 60;
            // 
            // columnComDirection
            // 
            this.columnComDirection.DataPropertyName = "ComDirectionImage";
            this.columnComDirection.HeaderText = "ComDir";
            this.columnComDirection.Name = "columnComDirection";
            this.columnComDirection.ReadOnly = true;
            this.columnComDirection.Width = 60;
            // 
            // columnIn
            // 
            this.columnIn.DataPropertyName = "InImage";
            this.columnIn.HeaderText = "In";
            this.columnIn.Name = "columnIn";
            this.columnIn.ReadOnly = true;
            this.columnIn.Width = 60;
            // 
            // columnErr
            // 
            this.columnErr.DataPropertyName = "ErrImage";
            this.columnErr.HeaderText = "Err";
            this.columnErr.Name = "columnErr";
            this.columnErr.ReadOnly = true;
            this.columnErr.Width = 60;
            // 
            // columnFuse
            // 
            this.columnFuse.DataPropertyName = "FuseImage";
            this.columnFuse.HeaderText = "Fuse";
            this.columnFuse.Name = "columnFuse";
            this.columnFuse.ReadOnly = true;
            this.columnFuse.Width = 60;
            // 
            // buttonOpenFirmware
            // 
            this.buttonOpenFirmware.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonOpenFirmware.Location = new System.Drawing.Point(12, 412);
            this.buttonOpenFirmware.Name = "buttonOpenFirmware";
            this.buttonOpenFirmware.Size = new System.Drawing.Size(110, 23);
            this.buttonOpenFirmware.Text = "Open firmware...";
            this.buttonOpenFirmware.UseVisualStyleBackColor = true;
            this.buttonOpenFirmware.Click += new System.EventHandler(this.buttonOpenFirmware_Click);
            // 
            // labelFirmware
            // 
            this.labelFirmware.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelFirmware.AutoSize = true;
            this.labelFirmware.Location = new System.Drawing.Point(128, 417);
            this.labelFirmware.Name = "labelFirmware";
            this.labelFirmware.Text = "No firmware file opened.";
            // 
            // buttonIdentify
            // 
            this.buttonIdentify.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonIdentify.Location = new System.Drawing.Point(824, 412);
            this.buttonIdentify.Name = "buttonIdentify";
            this.buttonIdentify.Size = new System.Drawing.Size(75, 23);
            this.buttonIdentify.Text = "Identify";
            this.buttonIdentify.UseVisualStyleBackColor = true;
            this.buttonIdentify.Click += new System.EventHandler(this.buttonIdentify_Click);
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonUpdate.Location = new System.Drawing.Point(905, 412);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new System.Drawing.Size(75, 23);
            this.buttonUpdate.Text = "Update";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 444);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(992, 22);
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            // 
            // busWorker
            // 
            this.busWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.busWorker_DoWork);
            this.busWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.busWorker_RunWorkerCompleted);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(992, 466);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.buttonUpdate);
            this.Controls.Add(this.buttonIdentify);
            this.Controls.Add(this.labelFirmware);
            this.Controls.Add(this.buttonOpenFirmware);
            this.Controls.Add(this.gridDevices);
            this.Controls.Add(this.progressIndicator);
            this.Controls.Add(this.buttonScan);
            this.Controls.Add(this.buttonDisconnect);
            this.Controls.Add(this.buttonConnect);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.comboProgrammers);
            this.Name = "MainForm";
            this.Text = "ALNORIA Firmware Update";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.gridDevices)).EndInit();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox comboProgrammers;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.Button buttonConnect;
        private System.Windows.Forms.Button buttonDisconnect;
        private System.Windows.Forms.Button buttonScan;
        private ProgressControls.ProgressIndicator progressIndicator;
        private System.Windows.Forms.DataGridView gridDevices;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnProduct;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnRevision;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnFirmware;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnMode;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnAccDir;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnSpeed;
        private System.Windows.Forms.DataGridViewImageColumn columnTransport;
        private System.Windows.Forms.DataGridViewImageColumn columnDirection;
        private System.Windows.Forms.DataGridViewImageColumn columnComDirection;
        private System.Windows.Forms.DataGridViewImageColumn columnIn;
        private System.Windows.Forms.DataGridViewImageColumn columnErr;
        private System.Windows.Forms.DataGridViewImageColumn columnFuse;
        private System.Windows.Forms.Button buttonOpenFirmware;
        private System.Windows.Forms.Label labelFirmware;
        private System.Windows.Forms.Button buttonIdentify;
        private System.Windows.Forms.Button buttonUpdate;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel statusLabel;
        private System.Windows.Forms.OpenFileDialog openFirmwareDialog;
        private System.ComponentModel.BackgroundWorker busWorker;
    }
}
