using System;
using System.Windows.Forms;

using MELDARA.Common;

namespace MELDARA.CommonUI
{
    /// <summary>
    /// Edits the LCR meter's test frequency, voltage and write delay, and takes a test reading with
    /// them. OK or Test Reading puts the entered values into the meter; Cancel alone changes nothing.
    /// </summary>
    public partial class LCRMeterForm : Form
    {
        LCRMeter Meter;
        // True reads inductance (fixed 0.3 kHz, frequency unused), false capacitance.
        bool Induct_CapFlag;

        public LCRMeterForm(LCRMeter Mtr)
        {
            InitializeComponent();
            Meter = Mtr;
            txtFreq.Text = Meter.LCRFreq;
            txtVolt.Text = Meter.LCRVolt;
            cbResetVoltage.Checked = Meter.resetVoltage;
            // The meter value is clamped into the control's range, because NumericUpDown.Value
            // throws outside Minimum..Maximum.
            numWriteDelay.Value = Math.Max(numWriteDelay.Minimum, Math.Min(numWriteDelay.Maximum, Meter.writeDelay));
        }

        public void SetInduct_CapFlag(bool flag)
        {
            Induct_CapFlag = flag;
            // Inductance is read at a fixed frequency, so the frequency box is locked then.
            txtFreq.Enabled = !flag;
        }

        private void applyParms()
        {
            Meter.LCRFreq = txtFreq.Text.Trim();
            Meter.LCRVolt = txtVolt.Text.Trim();
            Meter.resetVoltage = cbResetVoltage.Checked;
            Meter.writeDelay = (int)numWriteDelay.Value;
        }

        private void UpdateIOStatus(Object sender, EventArgs e)
        {
            MeterEvent evt = e as MeterEvent;
            progReadStatus.Minimum = evt.StatusMin;
            progReadStatus.Maximum = evt.StatusMax;
            // The value is clamped because ProgressBar.Value throws outside Minimum..Maximum.
            progReadStatus.Value = Math.Max(evt.StatusMin, Math.Min(evt.StatusMax, evt.StatusValue));
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            applyParms();
            // The read runs on the UI thread, so the buttons are disabled until it returns.
            btnTest.Enabled = btnOK.Enabled = btnCancel.Enabled = false;
            lblReading.Text = "Reading...";
            // Refresh paints "Reading..." before the read blocks the thread.
            lblReading.Refresh();
            Meter.listener += new EventHandler(UpdateIOStatus);
            if (Induct_CapFlag)
                Meter.getInductance(true);
            else
                Meter.getCapacitance();
            // Unsubscribing keeps repeated tests from stacking handlers.
            Meter.listener -= new EventHandler(UpdateIOStatus);
            if (Meter.readTimedOut)
                lblReading.Text = "Timed Out";
            else if (Induct_CapFlag)
                lblReading.Text = string.Format("L: {0}   Q: {1}   R: {2}", Meter.inductancePrimary, Meter.inductanceSecondary, Meter.resistancePrimary);
            else
                lblReading.Text = string.Format("C: {0}   D: {1}   R: {2}", Meter.capacitancePrimary, Meter.capacitanceSecondary, Meter.resistancePrimary);
            btnTest.Enabled = btnOK.Enabled = btnCancel.Enabled = true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            applyParms();
        }
    }
}
