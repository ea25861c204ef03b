/*
 * Shows three buttons that each open a modal GaugeUpdateForm preset for one Scout upload type
 * (SPS, RCM or LCD), plus one to close. Load must run first, because ShowGaugeUpdateForm reads the
 * port and comm settings from the shared app instance to fill the dialog's hidden fields.
 */
using System;
using System.Windows.Forms;
using MELDARA.GaugeUI;
using System.IO.Ports;
using MELDARA.Common;


using DevExpress.XtraGrid.Views.Grid;

namespace DataWorks
{
    public partial class frmScout3000FirmwareUpload : Form
    {
        /// <summary>
        /// Stays null until Load runs, and ShowGaugeUpdateForm dereferences it.
        /// </summary>
        private DataWorksAppClass app = null;

        public frmScout3000FirmwareUpload()
        {
            InitializeComponent();
        }

        private void frmScout3000FirmwareUpload_Load(object sender, EventArgs e)
        {
            app = DataWorksAppClass.getInstance();
        }

        private void btnUpdateSPS_Click(object sender, EventArgs e)
        {
            ShowGaugeUpdateForm(MELDARA.Gauge.ScoutGaugeIO.uploadType.SPS);
        }

        private void btnUpdateRCM_Click(object sender, EventArgs e)
        {
            ShowGaugeUpdateForm(MELDARA.Gauge.ScoutGaugeIO.uploadType.RCM);
        }

        private void btnUpdateLCD_Click(object sender, EventArgs e)
        {
            ShowGaugeUpdateForm(MELDARA.Gauge.ScoutGaugeIO.uploadType.LCD);
        }

        private void ShowGaugeUpdateForm(MELDARA.Gauge.ScoutGaugeIO.uploadType ut)
        {
            GaugeUpdateForm frm = new GaugeUpdateForm();
            // Hides the prompts and selectors so the user cannot change the gauge or port; the
            // values set below still feed the dialog.
            frm.labelControl5.Visible = frm.initPrompt.Visible = frm.labelControl4.Visible = frm.labelControl3.Visible = frm.labelControl2.Visible = false;
            frm.gaugeType.Visible = false;
            frm.ports.Visible = false;
            frm.gaugeType.EditValue = "SCOUT";
            // Example: "9600;8;None;1" becomes "9600;8;1" and then "9600,8,1".
            string commStr = app.CurrentIntefaceType.ComSettings.Replace(";None", "").Replace(";", ",");
            frm.commStr.Text = commStr;
            frm.commStr.Visible = false;
            frm.ports.EditValue = app.CurrentIntefaceType.ComPortName;
            frm.StartPosition = FormStartPosition.CenterParent;

            frm.UploadType = ut;
            // Receives the raw ComSettings, not the converted commStr, along with ModBusAdd.
            frm.SetPortSetting(app.CurrentIntefaceType.ComPortName, app.CurrentIntefaceType.ComSettings, app.CurrentIntefaceType.ModBusAdd);
            // Blocks until the upload dialog is closed.
            frm.ShowDialog();
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
