/*
 * Event handlers for the GIC configuration form. They relay gauge I/O progress to a progress bar,
 * enable or disable channel option groups as their checkboxes change, and rebuild the time format
 * choices. They also move the configuration held in gicIO.config between the device, the form's
 * controls and .gicc image files. ReadForm copies control values into that shared config before it
 * is written to a file, and FillForm repaints the controls after a file or calibration has been
 * loaded into it.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;

using MELDARA.GaugeUI.GageViews;
using MELDARA.Gauge;

namespace DataWorks
{
    public partial class frmGICConfig : System.Windows.Forms.Form, MELDARA.Common.IProgressMeter
    {
        /// <summary>
        /// Translates GaugeIOEvents into ProgressMeterEvents and calls itself again with the
        /// result, so only ProgressMeterEvents reach the progress bar pb. Any other EventArgs type
        /// is ignored.
        /// </summary>
        public void progressMeterUpdate(object sender, System.EventArgs e)
        {
            MELDARA.Gauge.GaugeIOEvent GIO;
            if (e is MELDARA.Gauge.GaugeIOEvent)
            {
                GIO = (MELDARA.Gauge.GaugeIOEvent)e;

                // A completion status first closes the meter. It then still falls into the else
                // branch below, so the same text is also sent as a message.
                if (GIO.type == MELDARA.Gauge.GaugeIOEventType.STATUS)
                {
                    if (GIO.message == "Download Config Complete" || GIO.message == "Upload Config Complete")
                    {
                        progressMeterUpdate(this, MELDARA.Common.ProgressMeterEvent.close());
                    }
                }
                if (GIO.type == MELDARA.Gauge.GaugeIOEventType.PROGRESS_UPDATE)
                {
                    progressMeterUpdate(this, MELDARA.Common.ProgressMeterEvent.meterEvent(Convert.ToDouble(GIO.message)));
                }
                else
                {
                    progressMeterUpdate(this, MELDARA.Common.ProgressMeterEvent.meterEvent(GIO.message));
                }
                return;
            }
            if (e is MELDARA.Common.ProgressMeterEvent)
            {
                MELDARA.Common.ProgressMeterEvent x = (MELDARA.Common.ProgressMeterEvent)e;
                if (x.type == MELDARA.Common.ProgressMeterEventType.MESSAGE)
                {
                    // A channel download message resets the bar maximum to 3. Because MESSAGE is
                    // neither SHOW nor CLOSE, the message is then also forwarded to pb by the else
                    // branch.
                    if (x.message.Contains("Downloading Channel"))
                    {
                        pb.progressMeterUpdate(this, MELDARA.Common.ProgressMeterEvent.setBarMax(3));
                    }
                    
                }
                if (x.type == MELDARA.Common.ProgressMeterEventType.SHOW || x.type == MELDARA.Common.ProgressMeterEventType.CLOSE)
                {
                    if (x.type == MELDARA.Common.ProgressMeterEventType.SHOW)
                    {
                        pb.progressMeterUpdate(this, e);
                    }
                    else
                    {
                        // CLOSE is forwarded as a freshly built close event rather than the
                        // incoming one.
                        pb.progressMeterUpdate(this, MELDARA.Common.ProgressMeterEvent.close());
                    }
                    // Blocks the calling thread for 500 ms after showing or closing the bar,
                    // before returning.
                    System.Threading.Thread.Sleep(500);
                    return;
                }
                else
                {
                    pb.progressMeterUpdate(this, e);
                }
            }
            return;
        }

        private void frmGICConfig_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes the gauge I/O connection whenever the form closes, whatever the close reason.
            gicIO.close();
        }

        private void cbMuxChan1Enabled_CheckedChanged(object sender, System.EventArgs e)
        {

            // Shared CheckedChanged handler for several checkboxes, so sender is cast unchecked.
            // Names that match no case do nothing.
            System.Windows.Forms.CheckBox cb = (System.Windows.Forms.CheckBox)sender;

            switch (cb.Name){

                case "cbMuxChan2Enabled":
                    foreach (Control c in gbChannel2.Controls)
                    {

                        // Enables or disables every child of the channel's group box to follow the
                        // checkbox.
                        c.Enabled = cb.Checked;
                    }
                    // Re-enabled after the loop so the checkbox stays clickable even if it is one
                    // of the box's own children.
                    cbMuxChan2Enabled.Enabled = true;
                    break;

                case "cbMuxChan3Enabled":
                    foreach (Control c in gbChannel3.Controls)
                    {
                        c.Enabled = cb.Checked;                        
                    }
                    cbMuxChan3Enabled.Enabled = true;
                    break;

                case "cbMuxChan4Enabled":
                    foreach (Control c in gbChannel4.Controls)
                    {
                        c.Enabled = cb.Checked;
                    }
                    cbMuxChan4Enabled.Enabled = true;
                    break;

                case "cbVibChan2":
                    foreach (Control c in gbVibChan2.Controls)
                    {
                        c.Enabled = cb.Checked;
                    }
                    cbVibChan2.Enabled = true;
                    break;

                case "cbVibChan3":
                    foreach (Control c in gbVibChan3.Controls)
                    {
                        c.Enabled = cb.Checked;
                    }
                    cbVibChan3.Enabled = true;
                    break;

                case "cbVibChan4":
                    foreach (Control c in gbVibChan4.Controls)
                    {
                        c.Enabled = cb.Checked;
                    }
                    cbVibChan4.Enabled = true;
                    break;

                case "cbRealTimeClock":
                    // Rebuilds the list so the four delta and day-time formats always take indexes
                    // 0 to 3. "Real Time" is appended only while the clock option is checked.
                    cbTimeFormat.Items.Clear();
                    cbTimeFormat.Items.Add("Delta Hours");
                    cbTimeFormat.Items.Add("Delta Minutes");
                    cbTimeFormat.Items.Add("Delta Seconds");
                    cbTimeFormat.Items.Add("DDD:HH:MM:SS");
                    if (cbRealTimeClock.Checked)
                    {
                        cbTimeFormat.Items.Add("Real Time");
                    }                    
                    // Restores the stored selection against the rebuilt list.
                    selectTimeFormat();
                    break;

                case "cbMutliplexer":
                    if (cb.Checked)
                    {
                        // With the multiplexer on, the sample rate minimum rises from 1 to 3. The
                        // sample tab is stashed in tpTemp and removed from the tab control.
                        seSampleRate.Properties.MinValue = 3;
                        tpTemp = tpSample;
                        tabControl1.TabPages.Remove(tpSample);
                        cbMuxChan2Enabled.Enabled = true;
                        cbMuxChan3Enabled.Enabled = true;
                        cbMuxChan4Enabled.Enabled = true;
                        gbChannel2.Enabled=true;
                        gbChannel3.Enabled=true;
                        gbChannel4.Enabled=true;
                    }
                    else
                    {
                        seSampleRate.Properties.MinValue = 1;
                        // Re-adds the stashed sample tab only if it still holds controls.
                        if (tpTemp.Controls.Count > 0)
                        {
                            tabControl1.TabPages.Add(tpTemp);
                        }
                        // Clears the extra multiplexer channels before disabling them, so no
                        // hidden channel stays enabled.
                        cbMuxChan2Enabled.CheckState = CheckState.Unchecked;
                        cbMuxChan3Enabled.CheckState = CheckState.Unchecked;
                        cbMuxChan4Enabled.CheckState = CheckState.Unchecked;
                        cbMuxChan2Enabled.Enabled = false;
                        cbMuxChan3Enabled.Enabled = false;
                        cbMuxChan4Enabled.Enabled = false;
                        gbChannel2.Enabled = false;
                        gbChannel3.Enabled = false;
                        gbChannel4.Enabled = false;
                    }
                    break;

                case "cbExpansionMem":
                    foreach (Control c in gbExpansionMemory.Controls)
                    {
                        c.Enabled = cb.Checked;
                    }
                    cbExpansionMem.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Uses the stored timeFormat directly as a list index. If the config asks for real time
        /// while the clock is unchecked, that entry is not in the list, so the first format is
        /// chosen instead.
        /// </summary>
        private void selectTimeFormat()
        {
            if (!cbRealTimeClock.Checked && gicIO.config.timeFormat == (int)MELDARA.Gauge.timeFormat.REALTIME){
                cbTimeFormat.SelectedIndex = 0;
            }
            else{
                cbTimeFormat.SelectedIndex = gicIO.config.timeFormat;
            }
        }

        private void cbTimeFormat_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The real-time format combo is usable only while "Real Time" is the selected format.
            if (cbTimeFormat.Text == "Real Time")
            {
                cbRealTimeFormat.Enabled = true;
            }
            else
            {
                cbRealTimeFormat.Enabled = false;
            }
        }

        private void bbtnDownloadConfig_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            GetConfig();
        }

        private void barLargeButtonItem1_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Writing the configuration to the device erases its logged data, so saveConfig runs
            // only after the user answers Yes.
            if (MessageBox.Show("Warning saving the configuration will erase any data saved in the memory. Do you wish to continue?", "Warning Erase Memory", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                saveConfig();
            }
        }

        private void bbtnSaveConfig_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        { 
            // Does nothing until a configuration has been downloaded or loaded.
            if (gicIO.config != null)
            {               
                string defaultfolder = System.IO.Directory.GetCurrentDirectory() + "\\Data";
                System.Windows.Forms.SaveFileDialog SFD = new System.Windows.Forms.SaveFileDialog();
                SFD.DefaultExt = ".gicc";
                SFD.InitialDirectory = defaultfolder;
                SFD.RestoreDirectory = true;
                SFD.Filter = "GIC-2000 Confi (*.gicc)|*.gicc";
                // Creates the Data folder under the working directory before the dialog opens, so
                // the initial directory exists.
                if (!System.IO.Directory.Exists(defaultfolder))
                { System.IO.Directory.CreateDirectory(defaultfolder); }
                if (SFD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (SFD.FileName != "")
                    {
                        // ReadForm must run before SaveImageFile so the file holds the form's
                        // current edits rather than the last loaded config.
                        ReadForm();
                        gicIO.SaveImageFile(SFD.FileName);
                        System.Windows.Forms.MessageBox.Show("Configuration Saved");
                    }
                    else
                    { System.Windows.Forms.MessageBox.Show("Configuration Not Saved"); }
                }
                else
                { System.Windows.Forms.MessageBox.Show("Configuration Not Saved"); }
            }
        }

        private void bbtnLoadConfig_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {        
            // Unlike saving, this path does not create the Data folder.
            string defaultfolder = System.IO.Directory.GetCurrentDirectory() + "\\Data";
            System.Windows.Forms.OpenFileDialog OFD = new System.Windows.Forms.OpenFileDialog();
            OFD.DefaultExt = ".gicc";
            OFD.InitialDirectory = defaultfolder;
            OFD.RestoreDirectory = true;
            OFD.Filter = "GIC-2000 Confi (*.gicc)|*.gicc";
            if (OFD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            { 
                // Loads the image into gicIO.config, then FillForm pushes it into the controls.
                gicIO.ReadImageFile(OFD.FileName);
                FillForm();}
        }

        private void cbTemUnits_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Shared by both unit combos. Whichever fires, the labels take their units from the
            // temperature combo when rb420Temp is checked, and from the pressure combo otherwise.
            string name = ((ComboBox)sender).Name;
            
            switch (name)
            {
                case "cbTemUnits":
                case "cbPressureUnits":
                    if (rb420Temp.Checked)
                    {
                        lbl4mASpan.Text = String.Format("4mA ({0})", cbTemUnits.SelectedItem);
                        lbl20mASpan.Text = String.Format("20mA ({0})", cbTemUnits.SelectedItem);
                        lbl420AlarmMin.Text = String.Format("Minimum ({0})", cbTemUnits.SelectedItem);
                        lbl420AlarmMax.Text = String.Format("Maximum ({0})", cbTemUnits.SelectedItem);
                    }
                    else
                    {
                        lbl4mASpan.Text = String.Format("4mA ({0})", cbPressureUnits.SelectedItem);
                        lbl20mASpan.Text = String.Format("20mA ({0})", cbPressureUnits.SelectedItem);
                        lbl420AlarmMin.Text = String.Format("Minimum ({0})", cbPressureUnits.SelectedItem);
                        lbl420AlarmMax.Text = String.Format("Maximum ({0})", cbPressureUnits.SelectedItem);
                    }
                    break;
            }
        }

        private void rb420Temp_CheckedChanged(object sender, EventArgs e)
        {
            // Passes cbTemUnits as sender so the name switch matches and the 4-20 mA labels are
            // redrawn when the input type changes.
            cbTemUnits_SelectedIndexChanged(cbTemUnits, e);
        }

        private void ChangeCalibration(object sender, System.EventArgs e)
        {
            Button btn = (Button)sender;
            OpenFileDialog dlg = new OpenFileDialog();
            int chanId = 0;
            dlg.Filter = "Calibration Files (.egc)|*.egc";
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                // Maps the button name to a zero-based channel index, for example btnChangeCal3
                // gives 2. An unmatched name keeps the default 0.
                switch (btn.Name)
                {
                    case "btnChangeCal1":
                        chanId = 0;
                        break;
                    case "btnChangeCal2":
                        chanId = 1;
                        break;
                    case "btnChangeCal3":
                        chanId = 2;
                        break;
                    case "btnChangeCal4":
                        chanId = 3;
                        break;
                }
                MELDARA.Cal.CalibrationData cIn = new MELDARA.Cal.CalibrationData();
                System.IO.StreamReader fil = new System.IO.StreamReader(dlg.FileName);

                // On a successful read, the calibration replaces the one on the channel's first
                // sensor. The channel's SerialNumber becomes the calibration's SensorName, and the
                // form is refilled to show both.
                if (cIn.read(fil))
                {
                    gicIO.config.channels[chanId].sensors[0].calibration = cIn;                   
                    gicIO.config.channels[chanId].SerialNumber = cIn.SensorName;
                    FillForm();
                }
                else
                {
                    MessageBox.Show("Error loading the calibration file.");
                }
            }
        }

        private void gvSample_CustomColumnDisplayText(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventArgs e)
        {
            // An empty FieldName marks the unbound column, which shows a one-based row number, so
            // row index 0 displays "1".
            if (e.Column.FieldName.Equals(""))
            {
                e.DisplayText = (e.ListSourceRowIndex + 1).ToString();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are disposed only on an explicit Dispose, not from a finalizer,
            // before the base form cleans up.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
