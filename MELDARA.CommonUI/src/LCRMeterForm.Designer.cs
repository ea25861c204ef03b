namespace MELDARA.CommonUI
{
    partial class LCRMeterForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblFreq = new System.Windows.Forms.Label();
            this.txtFreq = new System.Windows.Forms.TextBox();
            this.lblVolt = new System.Windows.Forms.Label();
            this.txtVolt = new System.Windows.Forms.TextBox();
            this.cbResetVoltage = new System.Windows.Forms.CheckBox();
            this.lblWriteDelay = new System.Windows.Forms.Label();
            this.numWriteDelay = new System.Windows.Forms.NumericUpDown();
            this.btnTest = new System.Windows.Forms.Button();
            this.lblReading = new System.Windows.Forms.Label();
            this.progReadStatus = new System.Windows.Forms.ProgressBar();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numWriteDelay)).BeginInit();
            this.SuspendLayout();
            // 
            // lblFreq
            // 
            this.lblFreq.AutoSize = true;
            this.lblFreq.Location = new System.Drawing.Point(12, 15);
            this.lblFreq.Name = "lblFreq";
            this.lblFreq.TabIndex = 0;
            this.lblFreq.Text = "Frequency (kHz)";
            // 
            // txtFreq
            // 
            this.txtFreq.Location = new System.Drawing.Point(150, 12);
            this.txtFreq.Name = "txtFreq";
            this.txtFreq.Size = new System.Drawing.Size(100, 20);
            this.txtFreq.TabIndex = 1;
            // 
            // lblVolt
            // 
            this.lblVolt.AutoSize = true;
            this.lblVolt.Location = new System.Drawing.Point(12, 45);
            this.lblVolt.Name = "lblVolt";
            this.lblVolt.TabIndex = 2;
            this.lblVolt.Text = "Voltage (V)";
            // 
            // txtVolt
            // 
            this.txtVolt.Location = new System.Drawing.Point(150, 42);
            this.txtVolt.Name = "txtVolt";
            this.txtVolt.Size = new System.Drawing.Size(100, 20);
            this.txtVolt.TabIndex = 3;
            // 
            // cbResetVoltage
            // 
            this.cbResetVoltage.AutoSize = true;
            this.cbResetVoltage.Location = new System.Drawing.Point(260, 44);
            this.cbResetVoltage.Name = "cbResetVoltage";
            this.cbResetVoltage.TabIndex = 4;
            this.cbResetVoltage.Text = "Set voltage";
            // 
            // lblWriteDelay
            // 
            this.lblWriteDelay.AutoSize = true;
            this.lblWriteDelay.Location = new System.Drawing.Point(12, 75);
            this.lblWriteDelay.Name = "lblWriteDelay";
            this.lblWriteDelay.TabIndex = 5;
            this.lblWriteDelay.Text = "Write delay (ms)";
            // 
            // numWriteDelay
            // 
            this.numWriteDelay.Location = new System.Drawing.Point(150, 72);
            this.numWriteDelay.Maximum = new decimal(new int[] { 5000, 0, 0, 0 });
            this.numWriteDelay.Name = "numWriteDelay";
            this.numWriteDelay.Size = new System.Drawing.Size(100, 20);
            this.numWriteDelay.TabIndex = 6;
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(12, 105);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(100, 23);
            this.btnTest.TabIndex = 7;
            this.btnTest.Text = "Test Reading";
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // lblReading
            // 
            this.lblReading.Location = new System.Drawing.Point(12, 135);
            this.lblReading.Name = "lblReading";
            this.lblReading.Size = new System.Drawing.Size(376, 20);
            this.lblReading.TabIndex = 8;
            // 
            // progReadStatus
            // 
            this.progReadStatus.Location = new System.Drawing.Point(12, 160);
            this.progReadStatus.Name = "progReadStatus";
            this.progReadStatus.Size = new System.Drawing.Size(376, 20);
            this.progReadStatus.TabIndex = 9;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(232, 195);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 10;
            this.btnOK.Text = "&OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(313, 195);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "&Cancel";
            // 
            // LCRMeterForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 230);
            this.Controls.Add(this.lblFreq);
            this.Controls.Add(this.txtFreq);
            this.Controls.Add(this.lblVolt);
            this.Controls.Add(this.txtVolt);
            this.Controls.Add(this.cbResetVoltage);
            this.Controls.Add(this.lblWriteDelay);
            this.Controls.Add(this.numWriteDelay);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.lblReading);
            this.Controls.Add(this.progReadStatus);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LCRMeterForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "LCR Meter Parameters";
            ((System.ComponentModel.ISupportInitialize)(this.numWriteDelay)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblFreq;
        private System.Windows.Forms.TextBox txtFreq;
        private System.Windows.Forms.Label lblVolt;
        private System.Windows.Forms.TextBox txtVolt;
        private System.Windows.Forms.CheckBox cbResetVoltage;
        private System.Windows.Forms.Label lblWriteDelay;
        private System.Windows.Forms.NumericUpDown numWriteDelay;
        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.Label lblReading;
        private System.Windows.Forms.ProgressBar progReadStatus;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
