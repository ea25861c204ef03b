/*
 * Tracks one serial port while software works out which kind of gauge is attached to it. It keeps
 * log text, the model, serial number and address the tool reports, and the IO object used for the
 * current probe. getGaugeInfo makes one probe per call: a single probe with the known model's
 * default parameters, or else the next entry of autoTypeList, with portUpdate subscribed to the
 * new IO object. portUpdate copies model and serial number from found tools. While autoScan is
 * true, an event of type 2 or 4 calls getGaugeInfo again, and events that reach the end are passed
 * on to listener.
 */
using System;
using System.Text;

using MELDARA.Common;

namespace MELDARA.Gauge
{
    /// <summary>
    /// Holds status for auto-scan port
    /// </summary>
    public class PortStatus
    {
        /// <summary>
        /// private auto port related props
        /// </summary>
        private bool commEnabled = true;
        /// <summary>
        /// No initializer, so Port stays null until a caller sets it; getGaugeInfo hands this value
        /// straight to SerialCommPort.
        /// </summary>
        private string commPort;
        private string commParams = "";
        private string devName = "";

        /// <summary>
        /// Tool returned info
        /// </summary>
        public string model = "";
        public string serialNumber = "";
        public string description = "";
        public string address = "";

        /// <summary>
        /// IO object of the most recent auto-type probe; getGaugeInfo closes it before opening the
        /// port again for the next type.
        /// </summary>
        public BaseGaugeIO gaugeIO;
        public DateTime portDetected;
        /// <summary>
        /// Set to DateTime.Now at the start of every portUpdate(object, EventArgs) call, including
        /// the local "Checking" messages.
        /// </summary>
        public DateTime lastEvent;

        /// <summary>
        /// auto port related props
        /// </summary>
        public int autoTypeIndex = -1;
        public string autoTypeLast = "";
        /// <summary>
        /// Order must match the index tests in getGaugeInfo: 0 MEM, 1 ESP, 2 FSK, 3 SPS, 4 SCOUT, 5
        /// GIC. autoTypeIndex starts at -1, so the first increment tries index 0, and once it
        /// reaches 6 the probe stops.
        /// </summary>
        public static string[] autoTypeList = { "MEM", "ESP", "FSK", "SPS", "SCOUT", "GIC" };
        /// <summary>
        /// Created lazily by appendText; while it is still null, clearText does nothing and getText
        /// returns an empty string.
        /// </summary>
        public StringBuilder data;

        /// <summary>
        /// notify listener for stuff
        /// </summary>
        public event EventHandler listener;

        public PortStatus()
        { }


        /// <summary>
        /// Clears the text
        /// </summary>
        public void clearText()
        {
            if (data != null)
            {
                data.Clear();
            }
        }

        /// <summary>
        /// Gets the data for this port
        /// </summary>
        public string getText()
        {
            if (data == null)
            {
                return "";
            }

            return data.ToString();
        }

        /// <summary>
        /// Add some text to the current log stream
        /// </summary>
        /// <param name="t"></param>
        public void appendText(string t)
        {
            if (data == null)
            {
                data = new StringBuilder();
            }

            this.data.Append(t);
        }

        public string Port
        {
            get
            {
                return commPort; 
            }
            set 
            {
                commPort = value; 
            }
        }
        public bool Enabled
        {
            get
            { 
                return commEnabled; 
            }
            set 
            { 
                commEnabled = value; 
            }
        }
        public string Parameters
        {
            get 
            { 
                return commParams; 
            }
            set 
            { 
                commParams = value; 
            }
        }
        public string Name
        {
            get 
            { 
                return devName; 
            }
            set 
            { 
                devName = value; 
            }
        }
        public string Model
        {
            get 
            { 
                return model; 
            }
            set 
            { 
                model = value; 
            }
        }
        public string Description
        {
            get
            { 
                return description;
            }
            set 
            { 
                description = value; 
            }
        }
        public string Address
        {
            get 
            { 
                return address; 
            }
            set 
            { 
                address = value; 
            }
        }

        /// <summary>
        /// Determines if a type is FSK
        /// </summary>
        public bool isFSK()
        {
            // Plain substring tests on Model, so a model such as "P-200" or "XC-1" also counts as
            // FSK.
            if (Model.Contains("FSK") || Model.Contains("P-") || Model.Contains("C-"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Try various types of communication and preset parameters
        /// </summary>
        public void getGaugeInfo()
        {
            /// handle older FSK 19200 guages
            if (isFSK() && Address.Length == 0)
            {
                // No probe is run here: the address becomes the literal "scan" and no event is
                // raised, so this call never advances an auto scan.
                Address = "scan";
                return;
            }

            /// set communication parameters
            string parameters = "";
            // Known-model path: one probe using the model's default comm string, with results
            // arriving through portUpdate; testIO is not stored in gaugeIO, so the next auto probe
            // does not close it.
            if (model != null && model.Length > 0)
            {
                portUpdate(1, string.Format("Checking {0}...\n", Port));
                parameters = GaugeTypes.getDefaultCommParams(Model);
                SerialCommPort port = new SerialCommPort();
                port.port = this.Port;
                port.setCommString(parameters);
                port.address = Address;
                BaseGaugeIO testIO = GaugeTypes.getGaugeIO(model, port);
                testIO.listener += new EventHandler(portUpdate);
                testIO.readToolInfo();
            }
            else /// autoprobe [0]=MEM, [1]=ESP then FSK then SPS then SCOUT then GIC
            {
                if (gaugeIO != null)
                {
                    gaugeIO.close();
                }

                // After the increment, an index of 6 means every type has been tried, and the
                // method returns without raising any event.
                getNextAutoType();

                if (autoTypeIndex >= autoTypeList.Length)
                {
                    return;
                }

                portUpdate(1,
                    string.Format("Checking {0} For {1}...\n", Port, autoTypeList[autoTypeIndex]));
                // A non-empty Parameters value replaces the per-type default comm string for every
                // auto type.
                if (Parameters != null && Parameters.Length > 0)
                {
                    parameters = this.Parameters;
                }
                else
                {
                    parameters = GaugeTypes.getDefaultCommParams(autoTypeList[autoTypeIndex]);
                }

                SerialCommPort port = new SerialCommPort(commPort);
                port.setCommString(parameters);
                // Address is copied to the port only if it parses as an integer: "12" is passed
                // on, while "scan" or "" leave the port's own address unchanged.
                if (Address != null)
                {
                    int addr = 1;
                    if (Int32.TryParse(Address, out addr))
                    {
                        port.address = Address;
                    }
                }

                /// try MEM
                if (autoTypeIndex == 0)
                {
                    // MEM is probed with determineType rather than readTool, and gaugeIO is
                    // assigned only after that call returns.
                    MemGaugeIO memIO = new MemGaugeIO(GaugeStorageMode.SQLTable, "", port);
                    memIO.listener += new EventHandler(portUpdate);
                    memIO.determineType();
                    gaugeIO = memIO;
                }

                /// try ESP
                else if (autoTypeIndex == 1)
                {
                    ESPGaugeIO espIO = new ESPGaugeIO(GaugeStorageMode.SQLTable, port, false);
                    espIO.listener += new EventHandler(portUpdate);
                    // For ESP and the later types, gaugeIO is assigned before the read starts.
                    gaugeIO = espIO;
                    espIO.readTool();
                }

                /// try FSK
                else if (autoTypeIndex == 2 || isFSK())
                {
                    FSKGaugeIO fskIO = new FSKGaugeIO(GaugeStorageMode.SQLTable, port);
                    fskIO.listener += new EventHandler(portUpdate);
                    gaugeIO = fskIO;
                    fskIO.readTool();
                }

                /// try SPS
                else if (autoTypeIndex == 3)
                {
                    SPSGaugeIO spsIO = new SPSGaugeIO(GaugeStorageMode.SQLTable, port);
                    spsIO.listener += new EventHandler(portUpdate);
                    gaugeIO = spsIO;
                    spsIO.readTool();
                }

                /// try SCOUT
                else if (autoTypeIndex == 4)
                {
                    // SCOUT and GIC probes use Text storage, while the earlier types use SQLTable.
                    ScoutGaugeIO scoutIO = new ScoutGaugeIO(GaugeStorageMode.Text, port);
                    scoutIO.listener += new EventHandler(portUpdate);
                    gaugeIO = scoutIO;
                    scoutIO.readTool();
                }

                /// try GIC
                else if (autoTypeIndex == 5)
                {
                    GICGaugeIO gicIO = new GICGaugeIO(GaugeStorageMode.Text, port);
                    gicIO.listener += new EventHandler(portUpdate);
                    gaugeIO = gicIO;
                    gicIO.readTool();
                }
            }
        }

        /// <summary>
        /// increments the autodetect tool index
        /// </summary>
        private void getNextAutoType()
        {
            autoTypeIndex++;  /// try next type MEM, or ESP
        }

        /// <summary>
        /// Wraps a status message as a GaugeIOEvent with this object as sender. Type 1 matches none
        /// of the found or failed codes below, so it is only forwarded to listener.
        /// </summary>
        public void portUpdate(int type, string msg)
        {
            GaugeIOEvent des = new GaugeIOEvent(type, msg);
            portUpdate(this, des);
        }

        /// <summary>
        /// Used as an event handler to receive tool-found messages from auto-scan GaugeIO 
        /// </summary>
        public void portUpdate(object sender, EventArgs e)
        {
            this.lastEvent = DateTime.Now;
            if (e is GaugeIOEvent)
            {
                GaugeIOEvent des = (GaugeIOEvent)e;

                /// attach port reference to the gauge IO event
                if (des.type == 3 || des.type == 7 || des.type == 8)
                {
                    // Types 3, 7 and 8 carry a found tool. The sender is cast to BaseGaugeIO, so
                    // these types must come from an IO object, never from portUpdate(int, string).
                    BaseGauge gauge = ((BaseGaugeIO)sender).getTool();
                    if (gauge != null)
                    {
                        model = gauge.Model;
                        // For an XTQ model the serial number is copied from the port to the gauge;
                        // for any other model it is copied from the gauge to the port.
                        if (gauge.Model.Equals("XTQ"))  /// QTA returns non HEX number, so re-set after find
                        {
                            gauge.SerialNumber = serialNumber;
                        }
                        else
                        {
                            serialNumber = gauge.SerialNumber;
                        }
                      
                        /// attach reference to port to event, for calling code
                        des.obj = this;

                        // Only type 3 ends the scan; types 7 and 8 still fill in model and serial
                        // number but leave autoScan as it is.
                        if (des.type == 3)  /// only looking for this type
                        {
                            autoScan = false;  /// found it already
                        }
                    }
                }


                /// nothing found on this type, try the next one
                if (autoScan)
                {
                    // Types 2 and 4 start the next probe. For example, a failed MEM probe closes
                    // its IO and tries ESP. The nested getGaugeInfo sends type 1 messages, so this
                    // does not recurse again.
                    if (des.type == 4 || des.type == 2)
                    {
                        if (autoScan)
                        {
                            getGaugeInfo();  /// next check
                        }
                    }
                }
            }

            /// pass this along        
            if (listener != null)
            {
                // The original sender and event are forwarded, after des.obj has been set for
                // found tools.
                listener(sender, e);
            }
        }

        /// <summary>
        /// Defaults to false, so a failed probe triggers the next type only after a caller sets
        /// this to true; a type 3 event clears it.
        /// </summary>
        public bool autoScan;
    }
}
