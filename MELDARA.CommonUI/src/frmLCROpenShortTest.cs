/*
 * Walks an operator through an LCR meter zeroing test in a modal form and records the outcome in
 * Status. The constructor stores the meter and two flags. The open/short flag picks the title,
 * text colour and instructions, and decides whether Start Test runs the meter's open test or its
 * short test. While a test runs, UpdateIOStatus is hooked to the meter's listener and moves the
 * progress bar. Once the test call returns, the ready and status properties give pass, fail or
 * timeout. A pass closes the form, a failure shows a message, and a timeout opens the parameters
 * form before the operator may retry.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using MELDARA.Common;

namespace MELDARA.CommonUI
{
    /// <summary>
    /// Runs one LCR open or short zeroing test and reports the outcome through Status.
    /// </summary>
    public class frmLCROpenShortTest : System.Windows.Forms.Form
    {

        /// <summary>
        /// Shared with the parameters form, so settings changed there apply to the next test run
        /// here.
        /// </summary>
        LCRMeter Meter;
        bool OpenShortFlag;
        /// <summary>
        /// Only passed on to the parameters form; it does not affect which test runs.
        /// </summary>
        bool Induct_CapFlag;
        /// <summary>
        /// Result for the caller. 0 means cancelled, 1 passed, 2 failed and 3 timed out. It is set
        /// before the dialog closes on a pass or on Cancel.
        /// </summary>
        public int Status;

        #region " Startup "
        /// <summary>
        /// OpShFlag true means the open test. Mtr must be non-null before Start Test is used, since
        /// both tests subscribe to its listener. Status keeps its default 0 until a test or Cancel
        /// sets it.
        /// </summary>
        public frmLCROpenShortTest(LCRMeter Mtr, bool OpShFlag, bool InCapFlag)
        {
            InitializeComponent();
            Meter = Mtr;
            OpenShortFlag = OpShFlag;
            Induct_CapFlag = InCapFlag;
            this.progReadStatus.Visible = false;
            this.lblReadStatus.Visible = false;
            this.lblTestInstructions.ForeColor = Color.Blue;

            // Set title and operator instructions, for proper OpenShortFlag condition
            this.Text = "LCR Open Test";
            String Instructions = string.Format("{0}\n\r\n\r{1}\n\r\n\r{2}", "Turn on LCR", "Open the test leads", "Then click the Start Test button");
            // OpenShortFlag true selects the open test, with blue text. False selects the short
            // test, with green text and the wording below.
            if (OpenShortFlag == false)
            {
                this.lblTestInstructions.ForeColor = Color.Green;
                this.Text = "LCR Short Test";
                Instructions = string.Format("{0}\n\r\n\r {1}\n\r\n\r {2}", "Turn on LCR", "Short the test leads together", "Then click the Start Test button");
            }
            this.lblTestInstructions.Text = Instructions;

        }
        #endregion

        /// <summary>
        /// Handles the meter's progress events by copying the MeterEvent min, max and value to the
        /// bar. For example, min 0, max 10 and value 5 show a half-full bar.
        /// </summary>
        private void UpdateIOStatus(Object sender, EventArgs e)
        {
            MeterEvent evt;
            evt = e as MeterEvent;
            // Minimum and maximum are taken from every event, so the meter may rescale the bar
            // between updates.
            this.progReadStatus.Properties.Minimum = evt.StatusMin;
            this.progReadStatus.Properties.Maximum = evt.StatusMax;
            this.progReadStatus.Position = evt.StatusValue;
        }



        #region " Methods"
        // Perform open
        private void PerformOpenTest()
        {
            this.lblReadStatus.Visible = true;
            this.progReadStatus.Visible = true;
            Meter.listener += new EventHandler(UpdateIOStatus);
            Meter.openTest();
            // The result is read as soon as openTest returns, with no waiting here.
            if (Meter.OpenTestReady == true)
            {
                // This defaults to failed when the meter reported a result, so any ready result
                // that did not pass counts as 2.
                Status = 2;
                if (Meter.OpenTestStatus == true)
                {
                    Status = 1;
                    System.Windows.Forms.MessageBox.Show("Test passed");
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Timed Out");
                Status = 3;
            }
            // Hidden again once a result is known, whichever branch ran.
            this.progReadStatus.Visible = false;
            this.lblReadStatus.Visible = false;
        }
        // Perform Short
        private void PerformShortTest()
        {
            this.lblReadStatus.Visible = true;
            this.progReadStatus.Visible = true;
            Meter.listener += new EventHandler(UpdateIOStatus);
            Meter.shortTest();
            // The result is read as soon as shortTest returns, with no waiting here.
            if (Meter.ShortTestReady == true)
            {
                Status = 2;
                if (Meter.ShortTestStatus == true)
                {
                    Status = 1;
                    System.Windows.Forms.MessageBox.Show("Test passed");
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Timed Out");
                Status = 3;
            }
            this.progReadStatus.Visible = false;
            this.lblReadStatus.Visible = false;
        }

        #endregion

        #region " Clicks "
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Status 0 tells the caller the test was abandoned, even if an earlier attempt in this
            // dialog failed or timed out.
            Status = 0;
            this.Close();
        }

        private void btnChangeParms_Click(object sender, EventArgs e)
        {
            LCRMeterForm ResetParms = new LCRMeterForm(Meter);
            // Tells the parameters form whether the inductance or capacitance settings apply.
            ResetParms.SetInduct_CapFlag(Induct_CapFlag);
            // Modal, so on the timeout path btnStartTest_Click waits here before re-enabling its
            // buttons.
            ResetParms.ShowDialog();
        }

        private void btnStartTest_Click(object sender, EventArgs e)
        {
            // All three buttons stay disabled until the result has been handled, including the
            // message boxes.
            this.btnStartTest.Enabled = false;
            this.btnChangeParms.Enabled = false;
            this.btnCancel.Enabled = false;
            if (this.OpenShortFlag == true)
            {
                this.PerformOpenTest();
            }
            else
            {
                this.PerformShortTest();
            }

            // Example: ready true but status false gives 2, so the failure message shows and the
            // form stays open for another try. A Status of 0 has no case and goes straight to
            // re-enabling.
            switch (this.Status)
            {
                case 1: // Passed
                    this.Close();
                    break;
                case 2: // Failed
                    System.Windows.Forms.MessageBox.Show("Test failed\n\r\n\rCheck leads");
                    break;
                case 3: // Timed out
                    this.btnChangeParms_Click(this.btnChangeParms, EventArgs.Empty);
                    break;
            }
            // Re-enabling here lets the operator retry after a failure or timeout. A pass has
            // already closed the form.
            this.btnStartTest.Enabled = true;
            this.btnChangeParms.Enabled = true;
            this.btnCancel.Enabled = true;
        }
        #endregion

        #region " Generated Code "
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        
        #region private void InitializeComponent()
        /// <summary>
        /// Designer layout. ControlBox is false and the border is fixed, so the buttons are the
        /// only way to close the dialog. The progress bar's properties are set between BeginInit
        /// and EndInit.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTestInstructions = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnChangeParms = new System.Windows.Forms.Button();
            this.btnStartTest = new System.Windows.Forms.Button();
            this.lblReadStatus = new DevExpress.XtraEditors.LabelControl();
            this.progReadStatus = new DevExpress.XtraEditors.ProgressBarControl();
            ((System.ComponentModel.ISupportInitialize)(this.progReadStatus.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // lblTestInstructions
            // 
            this.lblTestInstructions.AutoSize = true;
            this.lblTestInstructions.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTestInstructions.Location = new System.Drawing.Point(35, 21);
            this.lblTestInstructions.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblTestInstructions.Name = "lblTestInstructions";
            this.lblTestInstructions.Size = new System.Drawing.Size(54, 19);
            this.lblTestInstructions.TabIndex = 0;
            this.lblTestInstructions.Text = "label1";
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.White;
            this.btnCancel.Location = new System.Drawing.Point(424, 312);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(112, 33);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnChangeParms
            // 
            this.btnChangeParms.BackColor = System.Drawing.Color.White;
            this.btnChangeParms.Location = new System.Drawing.Point(198, 312);
            this.btnChangeParms.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnChangeParms.Name = "btnChangeParms";
            this.btnChangeParms.Size = new System.Drawing.Size(202, 33);
            this.btnChangeParms.TabIndex = 2;
            this.btnChangeParms.Text = "Change Parameters";
            this.btnChangeParms.UseVisualStyleBackColor = false;
            this.btnChangeParms.Click += new System.EventHandler(this.btnChangeParms_Click);
            // 
            // btnStartTest
            // 
            this.btnStartTest.BackColor = System.Drawing.Color.White;
            this.btnStartTest.Location = new System.Drawing.Point(39, 312);
            this.btnStartTest.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnStartTest.Name = "btnStartTest";
            this.btnStartTest.Size = new System.Drawing.Size(127, 33);
            this.btnStartTest.TabIndex = 3;
            this.btnStartTest.Text = "Start Test";
            this.btnStartTest.UseVisualStyleBackColor = false;
            this.btnStartTest.Click += new System.EventHandler(this.btnStartTest_Click);
            // 
            // lblReadStatus
            // 
            this.lblReadStatus.Appearance.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.lblReadStatus.Location = new System.Drawing.Point(39, 195);
            this.lblReadStatus.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.lblReadStatus.Name = "lblReadStatus";
            this.lblReadStatus.Size = new System.Drawing.Size(147, 19);
            this.lblReadStatus.TabIndex = 13;
            this.lblReadStatus.Text = "Reading Test Meter";
            // 
            // progReadStatus
            // 
            this.progReadStatus.Location = new System.Drawing.Point(39, 223);
            this.progReadStatus.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.progReadStatus.Name = "progReadStatus";
            this.progReadStatus.Properties.ReadOnly = true;
            this.progReadStatus.Size = new System.Drawing.Size(283, 20);
            this.progReadStatus.TabIndex = 12;
            // 
            // frmLCROpenShortTest
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(597, 368);
            this.ControlBox = false;
            this.Controls.Add(this.lblReadStatus);
            this.Controls.Add(this.progReadStatus);
            this.Controls.Add(this.btnStartTest);
            this.Controls.Add(this.btnChangeParms);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblTestInstructions);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLCROpenShortTest";
            this.Text = "Form1";
            ((System.ComponentModel.ISupportInitialize)(this.progReadStatus.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion

      

        /// <summary>
        /// Disposed in Dispose when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Label lblTestInstructions;
        private Button btnCancel;
        private Button btnChangeParms;
        private Button btnStartTest;
        private DevExpress.XtraEditors.LabelControl lblReadStatus;
        private DevExpress.XtraEditors.ProgressBarControl progReadStatus;
    }
}
