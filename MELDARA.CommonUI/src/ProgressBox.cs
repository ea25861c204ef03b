using System;
using System.Windows.Forms;

using MELDARA.Common;

namespace MELDARA.CommonUI
{
    /// <summary>
    /// Progress window shown while a gauge is read or written. Once shown it starts iProgressMeter,
    /// which feeds it ProgressMeterEvents, from any thread, until a close or an error.
    /// </summary>
    public partial class ProgressBox : Form, IProgressMeter
    {
        public IProgressMeter iProgressMeter;
        /// <summary>
        /// True when the user closed the box rather than a close or error event.
        /// </summary>
        public bool redXClosed = false;
        private bool meterClosed = false;

        public ProgressBox()
        {
            InitializeComponent();
        }

        private void ProgressBox_Shown(object sender, EventArgs e)
        {
            if (iProgressMeter != null)
                iProgressMeter.progressMeterStart(this);
        }

        private void ProgressBox_FormClosing(object sender, FormClosingEventArgs e)
        {
            redXClosed = !meterClosed;
        }

        public void progressMeterStart(IProgressMeter meter)
        {
        }

        public void progressMeterUpdate(object sender, EventArgs e)
        {
            ProgressMeterEvent pme = e as ProgressMeterEvent;
            if (pme == null)
                return;
            // Events from worker threads are handed to the UI thread.
            if (this.IsHandleCreated && this.InvokeRequired)
            {
                if (!this.IsDisposed)
                    this.Invoke(new EventHandler(progressMeterUpdate), new object[] { sender, e });
                return;
            }
            switch (pme.type)
            {
                case ProgressMeterEventType.close:
                case ProgressMeterEventType.Complete:
                case ProgressMeterEventType.meterEnd:
                    closeMeter();
                    break;
                case ProgressMeterEventType.error:
                    lblMessage.Text = pme.message;
                    MessageBox.Show(pme.message);
                    closeMeter();
                    break;
                case ProgressMeterEventType.setBarMax:
                    progressBar1.Maximum = (int)pme.percent;
                    break;
                case ProgressMeterEventType.setStep:
                    progressBar1.Step = (int)pme.percent;
                    break;
                case ProgressMeterEventType.meterIncrement:
                    setBar(progressBar1.Value + pme.percent);
                    break;
                case ProgressMeterEventType.SHOW:
                    this.Visible = true;
                    break;
                default:
                    // message, percent and the progress kinds: text when given, bar when a percent is given.
                    if (!string.IsNullOrEmpty(pme.message))
                        lblMessage.Text = pme.message;
                    if (pme.percent >= 0)
                        setBar(pme.percent);
                    break;
            }
        }

        private void setBar(double value)
        {
            progressBar1.Value = (int)Math.Max(progressBar1.Minimum, Math.Min(progressBar1.Maximum, value));
        }

        private void closeMeter()
        {
            meterClosed = true;
            if (this.Visible)
                this.Close();
        }
    }
}
