namespace DataWorks
{
    partial class frmScout3000FirmwareUpload
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button btnUpdateSPS;
        private System.Windows.Forms.Button btnUpdateRCM;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.Button btnUpdateLCD;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmScout3000FirmwareUpload));
            this.btnUpdateSPS = new System.Windows.Forms.Button();
            this.btnUpdateRCM = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.btnUpdateLCD = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnUpdateSPS
            // 
            this.btnUpdateSPS.Location = new System.Drawing.Point(12, 12);
            this.btnUpdateSPS.Name = "btnUpdateSPS";
            this.btnUpdateSPS.Size = new System.Drawing.Size(197, 33);
            this.btnUpdateSPS.TabIndex = 0;
            this.btnUpdateSPS.Text = "Update Scout-3000 SPS Firmware";
            this.btnUpdateSPS.UseVisualStyleBackColor = true;
            this.btnUpdateSPS.Click += new System.EventHandler(this.btnUpdateSPS_Click);
            // 
            // btnUpdateRCM
            // 
            this.btnUpdateRCM.Location = new System.Drawing.Point(12, 51);
            this.btnUpdateRCM.Name = "btnUpdateRCM";
            this.btnUpdateRCM.Size = new System.Drawing.Size(197, 33);
            this.btnUpdateRCM.TabIndex = 1;
            this.btnUpdateRCM.Text = "Update Scout-3000 RCM Firmware";
            this.btnUpdateRCM.UseVisualStyleBackColor = true;
            this.btnUpdateRCM.Click += new System.EventHandler(this.btnUpdateRCM_Click);
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(12, 129);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(197, 33);
            this.btnExit.TabIndex = 3;
            this.btnExit.Text = "Exit";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnUpdateLCD
            // 
            this.btnUpdateLCD.Location = new System.Drawing.Point(12, 90);
            this.btnUpdateLCD.Name = "btnUpdateLCD";
            this.btnUpdateLCD.Size = new System.Drawing.Size(197, 33);
            this.btnUpdateLCD.TabIndex = 2;
            this.btnUpdateLCD.Text = "Update Scout-3000 LCD Firmware";
            this.btnUpdateLCD.UseVisualStyleBackColor = true;
            this.btnUpdateLCD.Click += new System.EventHandler(this.btnUpdateLCD_Click);
            // 
            // frmScout3000FirmwareUpload
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(221, 172);
            this.Controls.Add(this.btnUpdateLCD);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnUpdateRCM);
            this.Controls.Add(this.btnUpdateSPS);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmScout3000FirmwareUpload";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Scout-3000 Firmware Upload";
            this.Load += new System.EventHandler(this.frmScout3000FirmwareUpload_Load);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
