using System;
using System.Windows.Forms;

using MELDARA.Common;
using MELDARA.CommonUI;
using MELDARA.Gauge;
using MELDARA.GaugeUI;

namespace DataWorks
{
    /// <summary>
    /// Main window: the current tool and its port, and one button per screen. Device screens are
    /// opened with the current tool's port, settings and Modbus address.
    /// </summary>
    public class MainForm : Form
    {
        private DataWorksAppClass app;
        private ComboBox cbTool = new ComboBox();
        private ComboBox cbPort = new ComboBox();
        private TextBox txtTcp = new TextBox();

        public MainForm()
        {
            app = DataWorksAppClass.getInstance();
            Text = "DataWorks";
            ClientSize = new System.Drawing.Size(440, 330);
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            Controls.Add(panel);

            cbTool.DropDownStyle = ComboBoxStyle.DropDownList;
            cbTool.Width = cbPort.Width = txtTcp.Width = 200;
            foreach (SupportedType type in app.AvailableTools)
                cbTool.Items.Add(type.Name);
            // The index is set before the handler below is attached, so startup does not call
            // UpdateCurrentTool. If no tool name matches, FindIndex gives -1 and nothing is
            // selected.
            cbTool.SelectedIndex = app.AvailableTools.FindIndex(t => t.Name.Equals(app.CurrentIntefaceType.Name));
            cbTool.SelectedIndexChanged += delegate
            {
                app.UpdateCurrentTool(app.AvailableTools[cbTool.SelectedIndex]);
                // The port box follows the port name stored on the newly chosen tool.
                cbPort.Text = app.CurrentIntefaceType.ComPortName;
            };
            cbPort.Items.AddRange(SerialCommPort.getAvailablePorts());
            cbPort.Text = app.CurrentIntefaceType.ComPortName;
            // Validated fires when focus leaves the box, so a typed port name is saved only then.
            cbPort.Validated += delegate
            {
                // The name goes onto the current tool before UpdateCurrentTool() is called with no
                // argument.
                app.CurrentIntefaceType.ComPortName = cbPort.Text;
                app.UpdateCurrentTool();
            };
            txtTcp.Text = "127.0.0.1:502";
            panel.Controls.AddRange(new Control[] { new Label { Text = "Tool", AutoSize = true }, cbTool,
                new Label { Text = "Port", AutoSize = true }, cbPort,
                new Label { Text = "Modbus TCP address:port", AutoSize = true }, txtTcp });

            AddButton(panel, "Plot Saved Data", PlotFile);
            AddButton(panel, "GIC-2000 Memory", delegate { ShowPlot(frmPlotData.Modes.Download); });
            AddButton(panel, "GIC-2000 Configuration", delegate { new frmGICConfig().ShowDialog(this); });
            AddButton(panel, "Scout-3000 Firmware Upload", delegate { if (app.PleaseConnect()) new frmScout3000FirmwareUpload().ShowDialog(this); });
            AddButton(panel, "Gauge Firmware Upload", FirmwareUpload);
            AddButton(panel, "Real-Time Gauges", RealTime);
            AddButton(panel, "SPS Configuration (Serial)", delegate { if (app.PleaseConnect()) ShowSPS(false); });
            // Over Modbus TCP no serial connection is needed, so PleaseConnect is not called.
            AddButton(panel, "SPS Configuration (Modbus TCP)", delegate { ShowSPS(true); });
            AddButton(panel, "FIC Configuration", delegate { if (app.PleaseConnect()) new FICConfigForm { io = new FSKGaugeIO(GaugeStorageMode.Ram, ToolPort()) }.ShowDialog(this); });
            AddButton(panel, "Scout RCM Settings", delegate { if (app.PleaseConnect()) new ScoutConfigForm { io = new ScoutGaugeIO(GaugeStorageMode.v3dot00, ToolPort()) }.ShowDialog(this); });
            AddButton(panel, "DataPro / DL-4200 Map Editor", delegate { new DataLogger().ShowDialog(this); });
        }

        private SupportedType Tool { get { return app.CurrentIntefaceType; } }

        private void AddButton(Control panel, string text, EventHandler click)
        {
            Button btn = new Button { Text = text, Width = 200 };
            btn.Click += click;
            panel.Controls.Add(btn);
        }

        /// <summary>
        /// The current tool's serial port, e.g. "com3,9600;N;8;1;1" with the tool's Modbus address.
        /// </summary>
        private SerialCommPort ToolPort()
        {
            SerialCommPort port = new SerialCommPort();
            port.setCommString(string.Format("{0},{1}", Tool.ComPortName, Tool.ComSettings));
            port.address = Tool.ModBusAdd.ToString();
            return port;
        }

        private void ShowPlot(frmPlotData.Modes mode, GaugeRunMgr run = null)
        {
            frmPlotData frm = new frmPlotData();
            frm.setMode(mode);
            // Only a file plot is handed a run; the other modes open the form without one.
            if (run != null)
                frm.AddGauges(run);
            frm.ShowDialog(this);
        }

        private void PlotFile(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog { Filter = "Text Files|*.txt|All Files|*.*" };
            if (dlg.ShowDialog(this) != DialogResult.OK)
                return;
            GaugeRunMgr run = new GaugeRunMgr();
            // A false result from loadTextFile shows a message and opens no plot.
            if (new GaugeDataManager().loadTextFile(run, dlg.FileName))
                ShowPlot(frmPlotData.Modes.File, run);
            else
                MessageBox.Show("Error loading " + dlg.FileName);
        }

        private void FirmwareUpload(object sender, EventArgs e)
        {
            if (!app.PleaseConnect())
                return;
            GaugeUpdateForm frm = new GaugeUpdateForm();
            frm.ports.EditValue = Tool.ComPortName;
            // Settings such as "9600;None;8;1" become "9600,8,1": ";None" is removed first, then
            // the remaining semicolons turn into commas.
            frm.commStr.Text = Tool.ComSettings.Replace(";None", "").Replace(";", ",");
            frm.ShowDialog(this);
        }

        private void RealTime(object sender, EventArgs e)
        {
            if (!app.PleaseConnect())
                return;
            RealTimeGaugeForm frm = new RealTimeGaugeForm();
            frm.setPortSetting(app.portManager, Tool.ComPortName, Tool.ComSettings, Tool.Name, Tool.ModBusAdd);
            // The scan reports to a progress box started on the form; the form shows once it closes.
            frm.beginScan(false);
            FormUtils.ShowWithMeterOnTop(this, frm);
        }

        /// <summary>
        /// Over Modbus TCP the address and port come from the text box, e.g. "127.0.0.1:502".
        /// </summary>
        private void ShowSPS(bool tcp)
        {
            // Contains is case-sensitive, so only a tool name holding upper-case "SCOUT" sets
            // Scout.
            SPSConfigForm frm = new SPSConfigForm { slaveId = Tool.ModBusAdd, Scout = Tool.Name.Contains("SCOUT"), isDataWorks = true };
            if (tcp)
            {
                string[] address = txtTcp.Text.Split(':');
                frm.ipAddress = address[0];
                frm.ipport = Convert.ToInt32(address[1]);
            }
            else
                frm.port = ToolPort();
            frm.ShowDialog(this);
        }
    }
}
