/*
 * Lets a user pick a firmware .bin file, a gauge type, a serial port and comm settings, then
 * starts a firmware upload through the gauge IO class that matches the type. Browsing or typing a
 * path enables the start button. startButton_Click checks the file and the type, switches the
 * caption to "Cancel" and calls beginUpload. beginUpload builds or reuses the serial port,
 * subscribes gaugeUpdate to the gauge object's listener and starts the upload. gaugeUpdate
 * receives gauge events and hands message, percentage and error updates to the UI thread, which
 * appends text, moves the progress bar and restores the "&Begin" caption on finish or error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using MELDARA.Common;
using MELDARA.Gauge;

namespace MELDARA.GaugeUI
{
    /// <summary>
    /// Dialog that uploads a firmware file to a gauge over a serial port. The start button's
    /// caption also serves as the upload state: "&amp;Begin" means idle and "Cancel" means an
    /// upload is running.
    /// </summary>
    public class GaugeUpdateForm : Form
    {
        /// <summary>
        /// This delegate and DelagateMsg give Invoke a typed target for calls made from the gauge
        /// event thread.
        /// </summary>
        private delegate void DelagateDouble(double pcnt);

        private delegate void DelagateMsg(string msg);

        /// <summary>
        /// Folder the Browse dialog opens in. It is set from the last chosen file, and when it is
        /// non-null it overrides the install-based default folder.
        /// </summary>
        public string importDir;

        /// <summary>
        /// Path passed to beginUploadFirmware. Browse sets it, and clicking Begin overwrites it
        /// with the text box contents.
        /// </summary>
        public string filename;

        public IProgressMeter iProgressMeter;

        public PortManager portManager;

        /// <summary>
        /// Created either by SetPortSetting or by beginUpload. Once set it stays set, so later
        /// uploads from this form reuse the same port object and its settings.
        /// </summary>
        private SerialCommPort serialport;

        /// <summary>
        /// Set only by SetPortSetting. beginUpload reads it only to test, together with serialport,
        /// whether a preset port exists.
        /// </summary>
        private ModBus mb;

        /// <summary>
        /// Idle caption. updateError and updatePercent restore it, and startButton_Click compares
        /// the button text against it to tell idle from running.
        /// </summary>
        private string startButtonLabel;

        /// <summary>
        /// Last percentage parsed from an UPLOAD_PERCENTAGE event. It is reused when a later value
        /// fails to parse, and updateMessage reapplies it to the bar.
        /// </summary>
        private double lastPcnt;

        public ScoutGaugeIO.uploadType UploadType;

        private IContainer components;

        public Button startButton;

        private RichTextBox messages;

        private ProgressBarControl progressBar;

        private DevExpress.XtraWaitForm.ProgressPanel progressPanel;

        public TextEdit fileNameEdit;

        private Button findFile;

        private LabelControl labelControl1;

        public LabelControl labelControl2;

        public ComboBoxEdit gaugeType;

        public LabelControl labelControl3;

        public ComboBoxEdit ports;

        public LabelControl initPrompt;

        public LabelControl labelControl4;

        public LabelControl labelControl5;

        public TextEdit commStr;

        public GaugeUpdateForm()
        {
            this.InitializeComponent();
            // This must equal the designer caption "&Begin", otherwise startButton_Click never
            // sees the idle state and Begin does nothing.
            this.startButtonLabel = "&Begin";
            // The button stays disabled until a file path is entered or chosen;
            // fileNameEdit_TextChanged and findFile_Click enable it.
            this.startButton.Enabled = false;
        }

        private void GaugeUpdateForm_Load(object sender, EventArgs e)
        {
            // Progress controls stay hidden until beginUpload starts an upload.
            this.progressPanel.Visible = false;
            this.progressBar.Visible = false;
            // Ports are listed once, when the form loads. A device plugged in later needs the
            // dialog to be reopened.
            string[] availablePorts = SerialCommPort.getAvailablePorts();
            for (int i = 0; i < availablePorts.Length; i++)
            {
                string item = availablePorts[i];
                this.ports.Properties.Items.Add(item);
            }
        }

        /// <summary>
        /// Presets the port and must be called before Begin to take effect. The slave address is
        /// stored as decimal text, so 17 becomes "17".
        /// </summary>
        public void SetPortSetting(string PortName, string ComSettings, int modbusSlaveAddress)
        {
            this.serialport = new SerialCommPort();
            // Builds a string such as "com3,9600,n,8,1" from port name "COM3" and settings
            // "9600,n,8,1". The port name is lowercased first.
            this.serialport.setCommString(string.Format("{0},{1}", PortName.ToLower(), ComSettings));
            this.serialport.address = modbusSlaveAddress.ToString();
            this.mb = new ModBus(this.serialport);
        }

        private void findFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "bin file (*.bin)|*.bin";
            // When running from a "DataWorks" install, browsing starts in Firmware\SPS, or in
            // Firmware\FIC for FSK gauges with a "CalData" connection. A remembered importDir
            // overrides this.
            if (Assembly.GetExecutingAssembly().Location.Contains("DataWorks"))
            {
                string text = "SPS";
                if (DataConnections.getConnection("CalData") != null && GaugeTypes.isFSK(Convert.ToString(this.gaugeType.EditValue)))
                {
                    text = "FIC";
                }
                // The folder is built next to the running assembly: if the assembly sits in folder
                // D, this gives D\Firmware\SPS or D\Firmware\FIC.
                openFileDialog.InitialDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Firmware", text);
            }
            if (this.importDir != null)
            {
                openFileDialog.InitialDirectory = this.importDir;
            }
            // If the dialog is cancelled, FileName is empty and the current file, folder and
            // button state stay unchanged.
            openFileDialog.ShowDialog();
            this.filename = openFileDialog.FileName;
            if (!string.IsNullOrWhiteSpace(this.filename))
            {
                this.fileNameEdit.Text = this.filename;
                // Remembering the folder makes the next Browse open where this file was picked.
                this.importDir = Path.GetDirectoryName(this.filename);
                this.startButton.Enabled = true;
            }
        }

        /// <summary>
        /// Chooses comm settings, prepares the port and starts the upload on the gauge IO object
        /// that matches the gauge type text.
        /// </summary>
        public void beginUpload()
        {
            string text = this.gaugeType.Text;
            // This fallback is used only when there is no "CalData" connection. With one, the
            // gauge type supplies its own defaults.
            string defaultCommParams = "9600,n,8,1";
            if (DataConnections.getConnection("CalData") != null)
            {
                defaultCommParams = GaugeTypes.getDefaultCommParams(text);
            }
            string commString = this.commStr.Text;
            // A port already configured through SetPortSetting takes precedence. In that case the
            // port combo and the COMM text box are ignored.
            if (this.serialport == null || this.mb == null)
            {
                // The port name is the combo text as typed or selected. With no CalData connection
                // and an empty COMM box, the settings become "9600,n,8,1".
                this.serialport = new SerialCommPort(this.ports.Text);
                if (string.IsNullOrEmpty(commString))
                {
                    commString = defaultCommParams;
                }
                this.serialport.setCommString(commString);
            }
            // This runs for both a preset port and a freshly built one.
            this.serialport.getNewComPort();
            // SPS, ESP and SCOUT are matched by exact text, and Spy Pro and FSK through
            // GaugeTypes. A type that matches none leaves baseGaugeIO null, so no upload starts
            // and no progress controls appear.
            BaseGaugeIO baseGaugeIO = null;
            if (text == "SPS")
            {
                baseGaugeIO = new SPSGaugeIO(GaugeStorageMode.SERIAL, this.serialport);
            }
            else if (text == "ESP" || GaugeTypes.isSpyPro(text))
            {
                // One ESP class handles both ESP and Spy Pro gauges, and the flag tells it which
                // kind it is talking to.
                baseGaugeIO = new ESPGaugeIO(GaugeStorageMode.SERIAL, this.serialport, GaugeTypes.isSpyPro(text));
            }
            else if (GaugeTypes.isFSK(text))
            {
                baseGaugeIO = new FSKGaugeIO(GaugeStorageMode.SERIAL, this.serialport);
            }
            else if (text == "SCOUT")
            {
                baseGaugeIO = new ScoutGaugeIO(GaugeStorageMode.SERIAL, this.serialport);
            }
            if (baseGaugeIO != null)
            {
                // Removing the handler before adding it keeps gaugeUpdate attached exactly once,
                // so each event produces a single message.
                baseGaugeIO.listener -= this.gaugeUpdate;
                baseGaugeIO.listener += this.gaugeUpdate;
                // The progress controls are shown only after beginUploadFirmware returns, and only
                // for the gauge types matched above.
                baseGaugeIO.beginUploadFirmware(this.filename);
                this.progressPanel.Visible = true;
                this.progressBar.Visible = true;
            }
        }

        public void gaugeUpdate(object sender, EventArgs e)
        {
            try
            {
                // Arguments that are not GaugeIOEvent, and event types other than the five handled
                // below, are ignored.
                GaugeIOEvent gaugeIOEvent = e as GaugeIOEvent;
                if (gaugeIOEvent != null)
                {
                    if (gaugeIOEvent.type == GaugeIOEvent.eventType.RESPONSE || gaugeIOEvent.type == GaugeIOEvent.eventType.UPLOAD_REQUESTED || gaugeIOEvent.type == GaugeIOEvent.eventType.UPLOAD_STARTED)
                    {
                        if (this.InvokeRequired)
                        {
                            GaugeUpdateForm.DelagateMsg method = new GaugeUpdateForm.DelagateMsg(this.updateMessage);
                            // Invoke is synchronous, so the gauge thread waits until the message
                            // has been appended.
                            base.Invoke(method, new object[]
                            {
                                gaugeIOEvent.message
                            });
                        }
                        else
                        {
                            this.updateMessage(gaugeIOEvent.message);
                        }
                    }
                    else if (gaugeIOEvent.type == GaugeIOEvent.eventType.UPLOAD_PERCENTAGE)
                    {
                        double num;
                        // If the text does not parse, the previous percentage is shown again, so
                        // the bar never jumps back to zero.
                        if (double.TryParse(gaugeIOEvent.message, out num))
                        {
                            // For example, "42.5" sets lastPcnt to 42.5, while "abc" keeps the
                            // previous value.
                            this.lastPcnt = num;
                        }
                        GaugeUpdateForm.DelagateDouble method2 = new GaugeUpdateForm.DelagateDouble(this.updatePercent);
                        // Progress and error events are always marshalled through Invoke.
                        // Control.Invoke runs the call directly when it is already on the UI
                        // thread, so this works from any thread.
                        base.Invoke(method2, new object[]
                        {
                            this.lastPcnt
                        });
                    }
                    else if (gaugeIOEvent.type == GaugeIOEvent.eventType.ERROR)
                    {
                        // Errors go to updateError, which also returns the form to its idle state.
                        GaugeUpdateForm.DelagateMsg method3 = new GaugeUpdateForm.DelagateMsg(this.updateError);
                        base.Invoke(method3, new object[]
                        {
                            gaugeIOEvent.message
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so that a UI failure does not propagate back
                // into the gauge IO code that raised the event.
                Logger.writeItem("GaugeUpdateForm.gaugeUpdate", string.Format("Exception {0}", ex.Message));
            }
        }

        /// <summary>
        /// Reports a failed upload and returns the form to idle.
        /// </summary>
        private void updateError(string msg)
        {
            if (msg != null)
            {
                this.messages.AppendText(msg);
                this.messages.AppendText("\r\n");
                // A failed Scout RCM upload also shows a dialog with reconnect steps, in addition
                // to the logged message.
                if (msg.Contains("failed to upload Scout RCM firmware"))
                {
                    MessageBox.Show("1. Disconnect the Scout 3000 USB cable," + Environment.NewLine + "   ensure LCD shows SPS Data in 'Data 1' area" + Environment.NewLine + Environment.NewLine + "2. Reconnect the Scout 3000 USB cable," + Environment.NewLine + "   ensure LCD shows 'USB CONNECT MODE'", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            // Restoring the caption lets the next Begin click start a new upload.
            this.startButton.Text = this.startButtonLabel;
            // "Error" is appended even when msg is null, and without a line break, so any
            // following text continues on the same line.
            this.messages.AppendText("Error");
            this.progressPanel.Visible = false;
            this.progressBar.Visible = false;
        }

        private void updatePercent(double percent)
        {
            // The cast truncates, so 99.7 shows as 99. The upload counts as finished only once a
            // value of 100 or more arrives.
            this.progressBar.Position = (int)percent;
            if (this.progressBar.Position >= 100)
            {
                this.startButton.Text = this.startButtonLabel;
                this.messages.AppendText("Finished");
                this.messages.AppendText("\r\n");
                // Only the busy panel is hidden; the bar stays visible at its final position.
                this.progressPanel.Visible = false;
            }
        }

        private void updateMessage(string msg)
        {
            if (msg != null)
            {
                this.messages.AppendText(msg);
                this.messages.AppendText("\r\n");
                // Focusing the box and moving the caret to the end puts the cursor after the
                // newest line.
                this.messages.Focus();
                this.messages.SelectionStart = this.messages.Text.Length;
            }
            // lastPcnt starts at 0.0, so status messages received before any percentage event
            // leave the bar at zero.
            if (this.lastPcnt >= 0.0)
            {
                this.progressBar.Position = (int)this.lastPcnt;
            }
        }

        private void closeForm(string msg)
        {
            base.Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.startButton.Text.Equals("Cancel");
        }

        private bool gaugeTypeValid()
        {
            bool result = false;
            string text = this.gaugeType.Text;
            // Empty or null text returns false.
            if (text != null && text.Length != 0)
            {
                // The trailing comma makes "ESP" match the list entry "ESP,". Without it, "ES"
                // would also match as a substring of "ESP".
                text += ",";
                // For example, "FSK" becomes "FSK," and is found, while "FS" becomes "FS," and is
                // not.
                if ("MEM,FSK,SPS,ESP,PESP,SCOUT,".Contains(text))
                {
                    result = true;
                }
            }
            return result;
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            // Clicks while the caption reads "Cancel" fall through, so a running upload cannot be
            // started a second time.
            if (this.startButton.Text.Equals(this.startButtonLabel))
            {
                this.messages.Clear();
                this.progressBar.Position = 0;
                // The file is checked before the gauge type, so a missing file is reported first,
                // after the messages have already been cleared.
                if (!new FileInfo(this.fileNameEdit.Text).Exists)
                {
                    MessageBox.Show("File Not Found");
                    return;
                }
                // The path is taken from the text box, so a path typed by hand replaces the one
                // chosen with Browse.
                this.filename = this.fileNameEdit.Text;
                if (!this.gaugeTypeValid())
                {
                    MessageBox.Show("Gauge Type is not valid");
                    return;
                }
                if (this.startButton.Text.Contains("Cancel"))
                {
                    return;
                }
                // The caption switches before the upload starts, so updateError or updatePercent
                // can later reset it to "&Begin".
                this.startButton.Text = "Cancel";
                this.beginUpload();
            }
        }

        private void fileNameEdit_TextChanged(object sender, EventArgs e)
        {
            // The start button stays disabled while the file path is empty.
            if (!this.fileNameEdit.Text.Equals(""))
            {
                this.startButton.Enabled = true;
            }
            else
            {
                this.startButton.Enabled = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Releases designer components, if any, before the base form disposes its own
            // resources.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and sets their positions and captions. It wires the Click,
        /// TextChanged and Load handlers and fills the gauge type list with MEM, ESP, FSK, PESP,
        /// SPS and SCOUT, the same set gaugeTypeValid accepts.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(GaugeUpdateForm));
            this.startButton = new Button();
            this.messages = new RichTextBox();
            this.progressBar = new ProgressBarControl();
            this.progressPanel = new DevExpress.XtraWaitForm.ProgressPanel();
            this.fileNameEdit = new TextEdit();
            this.findFile = new Button();
            this.labelControl1 = new LabelControl();
            this.labelControl2 = new LabelControl();
            this.gaugeType = new ComboBoxEdit();
            this.labelControl3 = new LabelControl();
            this.ports = new ComboBoxEdit();
            this.initPrompt = new LabelControl();
            this.labelControl4 = new LabelControl();
            this.commStr = new TextEdit();
            this.labelControl5 = new LabelControl();
            ((ISupportInitialize)this.progressBar.Properties).BeginInit();
            ((ISupportInitialize)this.fileNameEdit.Properties).BeginInit();
            ((ISupportInitialize)this.gaugeType.Properties).BeginInit();
            ((ISupportInitialize)this.ports.Properties).BeginInit();
            ((ISupportInitialize)this.commStr.Properties).BeginInit();
            base.SuspendLayout();
            this.startButton.Location = new Point(421, 404);
            this.startButton.Name = "startButton";
            this.startButton.Size = new Size(75, 23);
            this.startButton.TabIndex = 7;
            this.startButton.Text = "&Begin";
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new EventHandler(this.startButton_Click);
            this.messages.Location = new Point(14, 213);
            this.messages.Name = "messages";
            this.messages.Size = new Size(482, 171);
            this.messages.TabIndex = 6;
            this.messages.Text = "";
            this.progressBar.Location = new Point(14, 189);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(482, 18);
            this.progressBar.TabIndex = 5;
            this.progressPanel.Appearance.BackColor = Color.Transparent;
            this.progressPanel.Appearance.Options.UseBackColor = true;
            this.progressPanel.AppearanceCaption.Font = new Font("Microsoft Sans Serif", 12f);
            this.progressPanel.AppearanceCaption.Options.UseFont = true;
            this.progressPanel.AppearanceDescription.Font = new Font("Microsoft Sans Serif", 8.25f);
            this.progressPanel.AppearanceDescription.Options.UseFont = true;
            this.progressPanel.Location = new Point(14, 135);
            this.progressPanel.Name = "progressPanel";
            this.progressPanel.Size = new Size(258, 46);
            this.progressPanel.TabIndex = 4;
            this.progressPanel.Text = "progressPanel1";
            this.fileNameEdit.EditValue = "";
            this.fileNameEdit.Location = new Point(14, 39);
            this.fileNameEdit.Name = "fileNameEdit";
            this.fileNameEdit.Size = new Size(427, 20);
            this.fileNameEdit.TabIndex = 8;
            this.fileNameEdit.TextChanged += new EventHandler(this.fileNameEdit_TextChanged);
            this.findFile.Location = new Point(447, 36);
            this.findFile.Name = "findFile";
            this.findFile.Size = new Size(53, 23);
            this.findFile.TabIndex = 9;
            this.findFile.Text = "&Browse";
            this.findFile.UseVisualStyleBackColor = true;
            this.findFile.Click += new EventHandler(this.findFile_Click);
            this.labelControl1.Location = new Point(14, 20);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new Size(66, 13);
            this.labelControl1.TabIndex = 10;
            this.labelControl1.Text = "File To upload";
            this.labelControl2.Location = new Point(14, 68);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new Size(58, 13);
            this.labelControl2.TabIndex = 11;
            this.labelControl2.Text = "Gauge Type";
            this.gaugeType.Location = new Point(108, 65);
            this.gaugeType.Name = "gaugeType";
            this.gaugeType.Properties.Buttons.AddRange(new EditorButton[]
            {
                new EditorButton(ButtonPredefines.Combo)
            });
            this.gaugeType.Properties.Items.AddRange(new object[]
            {
                "MEM",
                "ESP",
                "FSK",
                "PESP",
                "SPS",
                "SCOUT"
            });
            this.gaugeType.Size = new Size(100, 20);
            this.gaugeType.TabIndex = 12;
            this.labelControl3.Location = new Point(252, 68);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new Size(20, 13);
            this.labelControl3.TabIndex = 13;
            this.labelControl3.Text = "Port";
            this.ports.Location = new Point(319, 65);
            this.ports.Name = "ports";
            this.ports.Properties.Buttons.AddRange(new EditorButton[]
            {
                new EditorButton(ButtonPredefines.Combo)
            });
            this.ports.Size = new Size(122, 20);
            this.ports.TabIndex = 14;
            this.initPrompt.Appearance.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.initPrompt.Location = new Point(14, 407);
            this.initPrompt.Name = "initPrompt";
            this.initPrompt.Size = new Size(366, 16);
            this.initPrompt.TabIndex = 15;
            this.initPrompt.Text = "Turn Off SPS. Power SPS Back On and within 1 sec click \"Begin\"";
            this.labelControl4.Location = new Point(14, 98);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new Size(160, 13);
            this.labelControl4.TabIndex = 16;
            this.labelControl4.Text = "COMM (speed,parity ,data,stop) ";
            this.commStr.Location = new Point(218, 95);
            this.commStr.Name = "commStr";
            this.commStr.Size = new Size(223, 20);
            this.commStr.TabIndex = 17;
            this.labelControl5.Location = new Point(12, 116);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new Size(82, 13);
            this.labelControl5.TabIndex = 18;
            this.labelControl5.Text = "i.e.   9600,n,8,1 ";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(525, 460);
            base.Controls.Add(this.labelControl5);
            base.Controls.Add(this.commStr);
            base.Controls.Add(this.labelControl4);
            base.Controls.Add(this.initPrompt);
            base.Controls.Add(this.ports);
            base.Controls.Add(this.labelControl3);
            base.Controls.Add(this.gaugeType);
            base.Controls.Add(this.labelControl2);
            base.Controls.Add(this.labelControl1);
            base.Controls.Add(this.findFile);
            base.Controls.Add(this.fileNameEdit);
            base.Controls.Add(this.startButton);
            base.Controls.Add(this.messages);
            base.Controls.Add(this.progressBar);
            base.Controls.Add(this.progressPanel);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
            base.Name = "GaugeUpdateForm";
            this.Text = "Gauge Update";
            base.Load += new EventHandler(this.GaugeUpdateForm_Load);
            ((ISupportInitialize)this.progressBar.Properties).EndInit();
            ((ISupportInitialize)this.fileNameEdit.Properties).EndInit();
            ((ISupportInitialize)this.gaugeType.Properties).EndInit();
            ((ISupportInitialize)this.ports.Properties).EndInit();
            ((ISupportInitialize)this.commStr.Properties).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
