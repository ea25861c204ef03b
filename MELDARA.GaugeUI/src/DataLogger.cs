/*
 * Edits Modbus register maps for the devices under a data logger, shown as a tree of port nodes
 * with device nodes beneath them. Each device map is stored in the `maps` dictionary under a key
 * of the form "unitId-name", and that key is also the text of the device's tree node; renames
 * remove the entry and add it again under the new key. Selecting a node first copies the map grid
 * back into the outgoing `currentMap`, then binds the new map's header table and a freshly built
 * variable table to the two grids. Cell editors are created per cell, and change handlers commit
 * the edit and rerun the checks. The checks colour tree nodes, set their Tag to a message used as
 * a tooltip, and record failing node texts in `fouls`, which both save actions consult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using DevExpress.XtraEditors.Repository;

using MELDARA.Common;
using MELDARA.CommonUI;

namespace MELDARA.GaugeUI
{
	public partial class DataLogger : Form
	{
		/// <summary>
		/// Builds the form and its editor name list, then loads the default map and registers it.
		/// Because the root is selected and `maps` is still empty, addNodeToTree renames the root
		/// node itself to the default map's "unitId-name" key instead of adding a child. That is
		/// why the full-map save later identifies the root map by comparing keys with
		/// Nodes[0].Text.
		/// </summary>
		public DataLogger()
		{
			InitializeComponent();

			init();
			
			treeView1.ExpandAll();
			// addMapToCollection and addNodeToTree act on SelectedNode, so the root has to be
			// selected before the default map is added.
			treeView1.SelectedNode = treeView1.Nodes[0];
			FillMBMap();
			addMapToCollection(this.currentMap);
                     
			// Set last, after the nodes have been created and renamed.
			this.treeView1.Font = new System.Drawing.Font("Arial Regular", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		}


		#region Local Methodss

		public void init()
		{
            initializeDataloggerPramas();
        }
        /// <summary>
        /// Fills the ordered list of names offered in the map grid's Name combo when the root node
        /// is selected. The trailing numbers give each name's position in the list; the first 53
        /// entries (0 to 52) are fixed names.
        /// </summary>
        public void initializeDataloggerPramas()
        {
            dataLoggerParameters.Add("DLVersion_Major");               //0
            dataLoggerParameters.Add("DLVersion_Minor");               //1
            dataLoggerParameters.Add("Start_Year");                    //2
            dataLoggerParameters.Add("Start_Month");                   //3
            dataLoggerParameters.Add("Start_Day");                     //4
            dataLoggerParameters.Add("Start_Hour");                    //5
            dataLoggerParameters.Add("Start_Minute");                  //6
            dataLoggerParameters.Add("Start_Second");                  //7
            dataLoggerParameters.Add("COM1_Address");               //8
            dataLoggerParameters.Add("COM1_Config");                //9
            dataLoggerParameters.Add("COM2_Address");         //10
            dataLoggerParameters.Add("COM2_Config");               //11
            dataLoggerParameters.Add("COM3_Address");         //12
            dataLoggerParameters.Add("COM3_Config");                 //13
            dataLoggerParameters.Add("COM4_Address");                 //14
            dataLoggerParameters.Add("COM4_Config");               //15
            dataLoggerParameters.Add("WordOrder");                        //16
            dataLoggerParameters.Add("IncludeBoardInfo");                 //17
            dataLoggerParameters.Add("TotalRun");                         //18
            dataLoggerParameters.Add("CPUTemp");                       //19
            dataLoggerParameters.Add("DataLoggerTemp");                      //20
            dataLoggerParameters.Add("AnalogIn1_V");               //21
            dataLoggerParameters.Add("AnalogIn1_I");              //22
            dataLoggerParameters.Add("AnalogIn1_Calc");              //23
            dataLoggerParameters.Add("AnalogIn2_V");                  //24
            dataLoggerParameters.Add("AnalogIn2_I");               //25
            dataLoggerParameters.Add("AnalogIn2_Calc");                //26
            dataLoggerParameters.Add("AnalogIn3_V");                //27
            dataLoggerParameters.Add("AnalogIn3_I");               //28
            dataLoggerParameters.Add("AnalogIn3_Calc");                //29
            dataLoggerParameters.Add("AnalogIn4_V");                   //30
            dataLoggerParameters.Add("AnalogIn4_I");                  //31
            dataLoggerParameters.Add("AnalogIn4_Calc");             //32
            dataLoggerParameters.Add("AnalogOut1"); //33
            dataLoggerParameters.Add("AnalogOut2");  //34
            dataLoggerParameters.Add("Relay1Status");                 //35
            dataLoggerParameters.Add("Relay1TripTime");             //36
            dataLoggerParameters.Add("Relay2Status");    //37
            dataLoggerParameters.Add("Relay2TripTime");                 //38
            dataLoggerParameters.Add("SurfaceLastReadTime");               //39
            dataLoggerParameters.Add("GaugeCount");                  //40
            dataLoggerParameters.Add("BoardCount"); //41
            dataLoggerParameters.Add("BoardDataEnabled");      //42
            dataLoggerParameters.Add("TempUnits");   //43
            dataLoggerParameters.Add("PressureUnits");   //44
            dataLoggerParameters.Add("VibrationUnits");   //45
            dataLoggerParameters.Add("VoltageUnits");   //46
            dataLoggerParameters.Add("AmpUnits");     //47
            dataLoggerParameters.Add("FlowUnits");  //48
            dataLoggerParameters.Add("SampleRate");  //49
            dataLoggerParameters.Add("TempDecPl");  //50
            dataLoggerParameters.Add("PressDecPl"); //51
            dataLoggerParameters.Add("Reserved");            //52


            // Adds 16 names for each of 18 gauges, which is 288 entries from position 53 onward,
            // 341 in all. For example, Gauge[2].SerialNumber lands at 53 + (2-1)*16 = 69 and
            // Gauge[18].Flow at 68 + 17*16 = 340.
            for (int index = 1; index <= 18; index++)
            {
                dataLoggerParameters.Add(string.Format("Gauge[{0}].SerialNumber", index));  //53 + (index-1)*16
                dataLoggerParameters.Add(string.Format("Gauge[{0}].LastPacketTime", index));//54 + (index-1)*16
                dataLoggerParameters.Add(string.Format("Gauge[{0}].PacketCount", index));//55 + (index-1)*16
                dataLoggerParameters.Add(string.Format("Gauge[{0}].IntakePressure", index));//56 + (index-1)*16
                dataLoggerParameters.Add(string.Format("Gauge[{0}].IntakeTemperature", index));//57 + (index-1)*16
                dataLoggerParameters.Add(string.Format("Gauge[{0}].DischargePressure", index));//58 + (index-1)*16
                dataLoggerParameters.Add(string.Format("Gauge[{0}].DischargeTemperature", index));//59 + (index-1)*16
                dataLoggerParameters.Add(string.Format("Gauge[{0}].MotorTemp", index));//60 + (index-1)*16
                dataLoggerParameters.Add(string.Format("Gauge[{0}].VibrationX", index));//61 + (index-1)*16
                dataLoggerParameters.Add(string.Format("Gauge[{0}].VibrationY", index));//62 + (index-1)*16
                dataLoggerParameters.Add(string.Format("Gauge[{0}].VibrationZ", index));//63 + (index-1)*16
                dataLoggerParameters.Add(string.Format("Gauge[{0}].Wye", index));            //64 + (index-1)*16
                dataLoggerParameters.Add(string.Format("Gauge[{0}].Conductivity", index));          //65 + (index-1)*16
                dataLoggerParameters.Add(string.Format("Gauge[{0}].ToolVoltage", index));        //66 + (index-1)*16
                dataLoggerParameters.Add(string.Format("Gauge[{0}].LeakageCurrent", index));       //67 + (index-1)*16
                dataLoggerParameters.Add(string.Format("Gauge[{0}].Flow", index));      //68 + (index-1)*16
            }
        }
        /// <summary>
        /// The path is built from Environment.CurrentDirectory when the form is created, so the map
        /// that loads depends on the working directory the process was started in.
        /// </summary>
        private void FillMBMap()
		{
			this.currentMap.loadMap(this.defualtDLMap);
		}

		/// <summary>
		/// Binds the header grid to the current map's header table, or clears it when no map is
		/// selected, such as when a port node is selected.
		/// </summary>
		private void updateHeaderGrid()
		{
			if (currentMap != null)
			{
				gcHeader.DataSource = currentMap.dtHeader;

				// Removing the handler before adding it keeps exactly one subscription, however
				// many times the grid is rebound.
				gvHeader.CustomRowCellEdit -= customRowCellEdit;
				gvHeader.CustomRowCellEdit += customRowCellEdit;
			}
			else
			{
				gcHeader.DataSource = null;
				gvHeader.CustomRowCellEdit -= customRowCellEdit;
			}

			// Runs in both branches so the view settings are reapplied even when the grid is
			// empty.
			this.gridviewHelper.configureGridView(gvHeader, false, 10);
		}

		/// <summary>
		/// Builds a new DataTable from currentMap.variables on every call, so the grid edits a
		/// copy. Edits reach the MBVar objects only when readMapGrid copies them back. The
		/// Duplicate and BadAddress columns are not map data; they are flags that the check methods
		/// set and the grid tooltip reads.
		/// </summary>
		private void updateMapGrid()
		{
			if (currentMap != null)
			{
				DataTable mapTable = new DataTable();

				mapTable.Columns.Add("Register", typeof(System.Int32));
				mapTable.Columns.Add("Name", typeof(System.String));
				mapTable.Columns.Add("Type", typeof(System.String));
				mapTable.Columns.Add("Decimals", typeof(System.Double));
				mapTable.Columns.Add("Units", typeof(System.String));
				mapTable.Columns.Add("Description", typeof(System.String));
                mapTable.Columns.Add("Duplicate", typeof(System.String));
                mapTable.Columns.Add("BadAddress", typeof(System.String));


                foreach (MBVar var in this.currentMap.variables)
				{
					DataRow newRow = mapTable.NewRow();

					newRow["Register"] = var.reg;
					newRow["Name"] = var.name;
					// Strips the enum prefix for display, so MB_Float becomes "Float". readMapGrid
					// puts the prefix back before parsing, so both methods have to agree on it.
					newRow["Type"] = var.type.ToString().Replace("MB_", string.Empty).Trim();
					newRow["Decimals"] = var.decPt;
					newRow["Units"] = var.units;
					newRow["Description"] = var.description;
                    // Both flags start as false, which the string column stores as "False".
                    // CheckMapNames and CheckMapRegisterNumbers then set them per row.
                    newRow["Duplicate"] = false;
                    newRow["BadAddress"] = false;


                    mapTable.Rows.Add(newRow);
				}

				gcMap.DataSource = null;
				gcMap.DataSource = mapTable;
				gcMap.Refresh();


				this.gvMap.CustomRowCellEdit -= customRowCellEdit;
				this.gvMap.CustomRowCellEdit += customRowCellEdit;

                // The checks run after binding because they read rows through gvMap and query the
                // table through gcMap.DataSource. CheckMapRegisterNumbers casts that DataSource to
                // DataTable, which holds because a DataTable is assigned just above.
                CheckMapNames();
                CheckMapRegisterNumbers();
			}
			else
			{
				gcMap.DataSource = null;
				gvMap.CustomRowCellEdit -= customRowCellEdit;
			}

			this.gridviewHelper.configureGridView(gvMap, false, 10);
			this.gvMap.OptionsSelection.MultiSelect = true;
			// The Register column exists only after a table has been bound, so this line depends
			// on the binding done above.
			this.gvMap.Columns["Register"].OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
			this.gvMap.OptionsBehavior.ImmediateUpdateRowPosition = false;
		}

		/// <summary>
		/// Replaces currentMap.variables with MBVar objects rebuilt from the rows of the map grid's
		/// table. It runs only while a header table is bound, which in practice means a device map
		/// is shown. If the map grid has no DataView, the method returns after the list has already
		/// been replaced, leaving the map with an empty variable list.
		/// </summary>
		private void readMapGrid()
		{
			if (gvHeader.DataSource != null)
			{
				currentMap.variables = new BindingList<MBVar>();

				DataView mapGridView = (DataView)gvMap.DataSource;

                if (mapGridView == null)
                {
                    return;
                }
				

				// Walks the underlying table rather than the view, so variables come out in table
				// order, not in the order the grid is currently sorted.
				foreach (DataRow row in mapGridView.Table.Rows)
				{
                    MBVar newVar = new MBVar();
                   
                    int tryreg;         
                        
                    // A register cell that does not parse as an integer, including an empty one,
                    // is stored as register 0.
                    if (!int.TryParse(row["Register"].ToString(), out tryreg))
                    {
                        tryreg = 0;
                    }
                    newVar.reg = tryreg;

					newVar.name = row["Name"].ToString();
                    // Adds the prefix back, so "Int" parses as MB_Int. Enum.Parse throws if the
                    // cell holds text that is not an enum member name.
                    newVar.type = (MBVar.MBVarType)Enum.Parse(typeof(MBVar.MBVarType), string.Format("MB_{0}", row["Type"].ToString()));
                    
					// The Decimals column is a double, and Convert.ToInt32 rounds to the nearest
					// even integer, so 2.5 becomes 2 and 3.5 becomes 4.
					newVar.decPt = Convert.ToInt32(row["Decimals"]);
                    
					newVar.units = row["Units"].ToString();

                    newVar.description = row["Description"].ToString();
					currentMap.variables.Add(newVar);
				}
			}
		}

		/// <summary>
		/// Hides header rows that are not meant to be edited for this kind of map. Every map hides
		/// the register-range, Type and IsFull rows. A map whose Owner contains "COM" also hides IP
		/// and Port. A map with no Owner row also hides Address, IP, Port and RefreshRate. Any
		/// other owner, such as a TCP/IP port, hides only the base list.
		/// </summary>
		private void gvHeader_CustomRowFilter(object sender, DevExpress.XtraGrid.Views.Base.RowFilterEventArgs e)
		{
			try
			{
				// Rows.Find looks up by primary key, so this depends on dtHeader having a primary
				// key that holds the row names. The other Rows.Find calls in this file depend on
				// the same key.
				DataRow ownerVal = this.currentMap.dtHeader.Rows.Find("Owner");

				DevExpress.XtraGrid.Views.Grid.GridView view = sender as DevExpress.XtraGrid.Views.Grid.GridView;
                DataView dv = view.DataSource as DataView;

                string hideKeys = "COILREGFROM,COILREGTO,INPUTREGFROM,INPUTREGTO,HOLDINGREGFROM,HOLDINGREGTO,TYPE,ISFULL";

				if (ownerVal != null)
				{
					if (ownerVal["Data"].ToString().ToUpper().Contains("COM"))
					{
						hideKeys = string.Format("{0},IP,PORT", hideKeys);
					}
				}
				else
				{
					hideKeys = string.Format("{0},ADDRESS,IP,PORT,REFRESHRATE", hideKeys);
				}
				
				// Finds the term key whose display text equals the row's Description. If nothing
				// matches, FirstOrDefault returns a default pair with a null Key, ToUpper throws,
				// the empty catch swallows it, and the row keeps the grid's default visibility.
				string hidekey = this.currentMap.termLookUp.FirstOrDefault(x => x.Value == dv[e.ListSourceRow]["Description"].ToString()).Key;

                // This is a substring test against the comma-joined string, so any key that
                // appears inside one of the listed names is hidden too.
                if (hideKeys.Contains(hidekey.ToUpper()))
				{
                    e.Visible = false;
                }
                else
                {
                    e.Visible = true;
                }

                if (!e.Visible)
                {
                    // Handled is set only for hidden rows; visible rows are left to the grid's
                    // normal filtering.
                    e.Handled = true;
                }
			}
			catch
			{

			}
		}

        /// <summary>
        /// The grid calls this for every cell to choose its editor. InitializeRepositoryItems runs
        /// first on each call, so every handler attached below goes onto a new item rather than
        /// piling up on a shared one. Setting RepositoryItem to null keeps the grid's default
        /// editor for any cell not matched below.
        /// </summary>
        private void customRowCellEdit(object sender, DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventArgs e)
		{
			InitializeRepositoryItems();
			e.RepositoryItem = null;

			if (sender == this.gvHeader)
			{
				if (e.Column == this.gvHeader.Columns["Data"])
				{
					DataRowView row = (DataRowView)this.gvHeader.GetRow(e.RowHandle);

					DataRow rowObject = row.Row; ;

					// The header row's first column holds the row label, such as "Baud" or "Name",
					// and that label picks the editor for the Data cell.
					string navigationKey = rowObject.ItemArray[0].ToString();

					switch (navigationKey)
					{
						case "Unit Id":
							{
								// Narrows the spin range that InitializeRepositoryItems set (0 to
								// 255) to 1 to 254 for unit ids.
								this.spinControl.MinValue = 1;
								this.spinControl.MaxValue = 254;

								this.spinControl.EditValueChanged += new EventHandler(unitIDChanged);

                                e.RepositoryItem = this.spinControl;

								break;
							}
						case "Baud":
							{
								this.combBoxControl = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
                                this.combBoxControl.Items.AddRange(new object[] {
                                    "1200",
                                    "2400",
                                    "4800",
                                    "9600",
                                    "19200",
                                    "38400"});
                                this.combBoxControl.DropDownRows = 6;
                                this.combBoxControl.AppearanceDropDown.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
                                this.combBoxControl.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
                                this.combBoxControl.AppearanceDropDown.Font = this.gridviewHelper._font;
                                this.combBoxControl.SelectedIndexChanged += new EventHandler(baudChanged);

                                e.RepositoryItem = this.combBoxControl;
                                break;
							}
						case "Word Order":
							{
								this.combBoxControl = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
								this.combBoxControl.Items.AddRange(new object[] {
									"Low/High",
									"High/Low"});
								this.combBoxControl.DropDownRows = 2;
								this.combBoxControl.AppearanceDropDown.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
								this.combBoxControl.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
                                this.combBoxControl.AppearanceDropDown.Font = this.gridviewHelper._font;

								e.RepositoryItem = this.combBoxControl;
								break;
							}
						case "Name":
							{
                                this.textEdit.Appearance.Font = this.gridviewHelper._font;
                                // Renaming is handled on Leave rather than on each keystroke, so
                                // the tree node and dictionary key change once per edit.
                                this.textEdit.Leave += new EventHandler(DeviceNameChanged);

								e.RepositoryItem = this.textEdit;
								break;
							}
						default:
							{
								break;
							}

					}
				}
			}
			else if (sender == gvMap)
			{
                
				if (e.Column == this.gvMap.Columns["Type"])
				{
					this.combBoxControl = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();

					foreach (string type in Enum.GetNames(typeof(MBVar.MBVarType)))
					{
						this.combBoxControl.Items.Add(type.Replace("MB_", string.Empty).Trim());
					}

					this.combBoxControl.AppearanceDropDown.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
					this.combBoxControl.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
					this.combBoxControl.AppearanceDropDown.Font = this.gridviewHelper._font;

					e.RepositoryItem = this.combBoxControl;
				}
				else
				{
					// When the root node is selected, names can only be picked from
					// dataLoggerParameters. On device nodes they are free text.
					if (treeView1.SelectedNode == treeView1.Nodes[0] && e.Column == this.gvMap.Columns["Name"])
					{
						this.combBoxControl = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();

						foreach (string parameter in this.dataLoggerParameters)
						{
							this.combBoxControl.Items.Add(parameter);
						}

						this.combBoxControl.AppearanceDropDown.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
						this.combBoxControl.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
						this.combBoxControl.AppearanceDropDown.Font = this.gridviewHelper._font;

                        this.combBoxControl.EditValueChanged += new EventHandler(NameChanged);

                        e.RepositoryItem = this.combBoxControl;
                    }
					else if (e.Column == this.gvMap.Columns["Name"])
					{
                        this.textEdit.Appearance.Font = this.gridviewHelper._font;
                        this.textEdit.EditValueChanged += new EventHandler(NameChanged);

                        e.RepositoryItem = this.textEdit;
                    }
					else if (e.Column == this.gvMap.Columns["Register"])
					{
                        this.textEdit.Appearance.Font = this.gridviewHelper._font;
                        // Register edits are checked when the editor loses focus, through
                        // RegChanged.
                        this.textEdit.Leave += new EventHandler(RegChanged);

                        e.RepositoryItem = this.textEdit;
                    }
				}
			}
		}

        /// <summary>
        /// Called when a new baud rate is picked. If the user accepts, the rate is written into
        /// every map whose Owner text contains the selected node's parent text, which covers all
        /// devices on the same port. This needs a device node to be selected, because a port or
        /// root node has no parent to read.
        /// </summary>
        private void baudChanged(object sender, EventArgs e)
        {
            DevExpress.XtraEditors.ComboBoxEdit cbe = (DevExpress.XtraEditors.ComboBoxEdit)sender;

            DialogResult dr = MessageBox.Show("This will update the baud rate for all devices on this com port. Do you wish to continue?", 
                                              "Update Baud", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            
            if (dr == DialogResult.Yes)
            {
                foreach (KeyValuePair < string, MBMap> kvp in this.maps)
                {
                    MBMap map = kvp.Value;

                    DataRow owner = map.dtHeader.Rows.Find("Owner");

                    if (owner != null && owner["Data"].ToString().Contains(treeView1.SelectedNode.Parent.Text))
                    {
                        DataRow baud = map.dtHeader.Rows.Find("Baud");

                        if (baud != null)
                        {
                            baud["Data"] = cbe.Text;
                        }
                    }
                }
            }
            else
            {
                // The handler is detached while the old value is put back, so restoring the text
                // does not raise SelectedIndexChanged and ask the question again.
                cbe.SelectedIndexChanged -= baudChanged;

                // Assumes the current map has a Baud row; indexing [0] throws if none exists.
                DataRow[] baudrow = this.currentMap.dtHeader.Select("Description='Baud'");
                cbe.Text = baudrow[0]["Data"].ToString();

                cbe.SelectedIndexChanged += baudChanged;
            }
        }

        /// <summary>
        /// Commits the header edit and re-keys the device when the checks pass. The old key has to
        /// be removed before the node text changes, because the key is read from tn.Text. The node
        /// becomes "unitId-newName"; for example, Unit Id 3 with name "Pump" gives "3-Pump".
        /// Dictionary.Add throws if another device already has that key.
        /// </summary>
        private void DeviceNameChanged(object sender, EventArgs e)
        {
            this.gvHeader.PostEditor();
            this.gvHeader.UpdateCurrentRow();

            if (this.SanityChecks() == true)
            {
                DevExpress.XtraEditors.TextEdit te = (DevExpress.XtraEditors.TextEdit)sender;
                TreeNode tn = this.treeView1.SelectedNode;

                DataRow[] unitIdRow = this.currentMap.dtHeader.Select("Description='Unit Id'");

                this.maps.Remove(tn.Text);

                tn.Text = string.Format("{0}-{1}", unitIdRow[0]["Data"], te.Text);

                this.maps.Add(tn.Text, this.currentMap);
            }
        }

        /// <summary>
        /// PostEditor and UpdateCurrentRow push the editor value into the row first, because the
        /// check reads the row values rather than the editor.
        /// </summary>
        private void RegChanged(object sender, EventArgs e)
        {
            this.gvMap.PostEditor();
            this.gvMap.UpdateCurrentRow();
            this.CheckMapRegisterNumbers();
        }

        private void NameChanged(object sender, EventArgs e)
        {
            this.gvMap.PostEditor();
            this.gvMap.UpdateCurrentRow();

            this.CheckMapNames();
        }

		/// <summary>
		/// Replaces only the text before the first '-' with the new id, keeping the rest. For
		/// example, "3-Pump-A" with a new id of 7 splits into ["3","Pump","A"], rebuilds "-Pump-A",
		/// and gives "7-Pump-A". A node text with no '-' becomes just the id. The entry is removed
		/// under the old text and added back under the new one.
		/// </summary>
		private void unitIDChanged(object sender, EventArgs e)
		{
            this.gvHeader.PostEditor();
            this.gvHeader.UpdateCurrentRow();

            if (this.SanityChecks() == true)
            {
                DevExpress.XtraEditors.SpinEdit spin = (DevExpress.XtraEditors.SpinEdit)sender;
                TreeNode tn = this.treeView1.SelectedNode;

                this.maps.Remove(tn.Text);

                string[] nodeText = tn.Text.Split('-');
                StringBuilder sb = new StringBuilder();

                if (nodeText.Length >= 2)
                {
                    for (int index = 1; index < nodeText.Length; index++)
                    {
                        sb.AppendFormat("-{0}", nodeText[index]);
                    }
                }

                tn.Text = string.Format("{0}{1}", spin.EditValue.ToString(), sb.ToString());

                this.maps.Add(tn.Text, this.currentMap);
            }
		}
		
        #endregion

        #region Component Events

		/// <summary>
		/// Creates a fresh set of editors, dropping the ones from the previous call together with
		/// any handlers attached to them. The spin editor defaults to whole numbers from 0 to 255
		/// and cannot be typed into; callers may narrow that range.
		/// </summary>
		private void InitializeRepositoryItems()
		{
			this.spinControl = new DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit()
			{
				MaxValue = 255,
				MinValue = 0,
				Increment = 1,
				IsFloatValue = false,
				TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor
			};

			this.comboBoxControlEnabler = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.comboBoxControlEnabler.Items.AddRange(new object[] {
                "On",
                "Off"});
            this.comboBoxControlEnabler.DropDownRows = 2;
            this.comboBoxControlEnabler.AppearanceDropDown.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.comboBoxControlEnabler.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboBoxControlEnabler.AppearanceDropDown.Font = this.gridviewHelper._font;
			
			this.combBoxControl = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
           
			this.combBoxControl.AppearanceDropDown.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.combBoxControl.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.combBoxControl.AppearanceDropDown.Font = this.gridviewHelper._font;

            this.lookUpEdit = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
            this.lookUpEdit.AppearanceDropDown.Font = this.gridviewHelper._font;
            this.lookUpEdit.ShowHeader = false;
            this.lookUpEdit.ShowFooter = false;

			this.roTextBox = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit()
			{
				ReadOnly = true
			};

			this.textEdit = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
		}

		/// <summary>
		/// Order matters here: readMapGrid runs while the grid still shows the outgoing map, so
		/// edits are saved into the old currentMap before it is replaced.
		/// </summary>
		private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
		{
			readMapGrid();

			currentMap = new MBMap("", "", 0);
			// TryGetValue always assigns its out argument, replacing the map created on the
			// previous line. For a node with no map, such as a port node, currentMap becomes null
			// and both update methods take their clearing branches. readMapGrid skips its work on
			// the next switch because the header grid is then unbound.
			maps.TryGetValue(treeView1.SelectedNode.Text, out currentMap);

			updateHeaderGrid();	
			updateMapGrid();
		}

		/// <summary>
		/// Right-clicking a node selects it, which raises AfterSelect and so saves and switches
		/// maps, then shows a menu for that kind of node. The root node gets the map-replacement
		/// items. Nodes whose text contains "Com" or "TCP" are treated as ports and get the add and
		/// import items. Every other node is treated as a device. The choice is made by substring,
		/// so a device whose text contains "Com" gets the port menu.
		/// </summary>
		private void treeView1_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				System.Drawing.Point point = new System.Drawing.Point(e.X, e.Y);

				TreeNode node = treeView1.GetNodeAt(point);
				
				if (node != null)
				{
					treeView1.SelectedNode = node;

					if (node != treeView1.Nodes[0])
					{
						treeView1.SelectedNode = node;
						
						if (!node.Text.Equals("DataPro"))
						{
							contextMenuStrip1.Items.Clear();

							if (node.Text.Contains("Com") || node.Text.Contains("TCP"))
							{
								contextMenuStrip1.Items.Add("Add New Device", null, this.addDeviceToolStripMenuItem_Click);

								foreach (string fileName in Directory.GetFiles(this.defaultDirectory))
								{
									// The label is "Import" plus the file name up to its first
									// '.', so "Pump.mbm" gives "Import Pump".
									// addDeviceToolStripMenuItem_Click turns the label back into a
									// file name the same way. A file name with no '.' makes
									// Substring throw.
									contextMenuStrip1.Items.Add(string.Format("Import {0}", Path.GetFileName(fileName).Substring(0, Path.GetFileName(fileName).IndexOf('.'))), null, this.addDeviceToolStripMenuItem_Click);
								}

								contextMenuStrip1.Items.Add("Import From File", null, this.addDeviceToolStripMenuItem_Click);
							}

							if (!node.Text.Contains("Com") && !node.Text.Contains("TCP"))
							{
								contextMenuStrip1.Items.Add("Remove Device", null, this.removeDeviceToolStripMenuItem_Click);
                                contextMenuStrip1.Items.Add("Save Device Map", null, this.saveDeviceMap_Click);
							}

							contextMenuStrip1.Show(treeView1, point);
						}
					}
					else
					{
						contextMenuStrip1.Items.Clear();

						contextMenuStrip1.Items.Add("Restore DL-4200 Map", null, this.impersonateDevice_Click);
						contextMenuStrip1.Items.Add("Impersonate SPS-1500", null, this.impersonateDevice_Click);
						contextMenuStrip1.Items.Add("Impersonate Scout-3000", null, this.impersonateDevice_Click);
						contextMenuStrip1.Items.Add("Impersonate V7", null, this.impersonateDevice_Click);

                        contextMenuStrip1.Show(treeView1, point);
					}
				}
			}
		}

        /// <summary>
        /// Saves only the current device's map. It commits both grids and copies the grid into the
        /// map, then both per-map checks must pass and `fouls` must be empty before the dialog
        /// opens. Because `fouls` also holds failures recorded for other devices, a problem in any
        /// previously checked device blocks this save and is listed in the report.
        /// </summary>
        private void saveDeviceMap_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "DataPro MB Map (*.mbm)|*.mbm";
            saveFileDialog.DefaultExt = "mbm";

            this.gvHeader.PostEditor();
            this.gvHeader.UpdateCurrentRow();
            this.gvMap.PostEditor();
            this.gvMap.UpdateCurrentRow();

            readMapGrid();

            if (this.CheckMapNames())
            {
                if (this.CheckMapRegisterNumbers())
                {
                    if (fouls.Count > 0)
                    {
                        StringBuilder report = new StringBuilder();

                        report.Append("The following errors where detected in this map please fix and try again: " + "\n");
                        foreach (string foul in fouls)
                        {
                            report.AppendLine(foul);
                        }

                        MessageBox.Show(report.ToString());
                    }
                    else
                    {
                        if (saveFileDialog.ShowDialog() == DialogResult.OK && saveFileDialog.FileName.Length > 0)
                        {
                            this.currentMap.saveFile(saveFileDialog.FileName);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Chooses a map file in the default directory by keyword in the menu text and loads it. It
		/// then sets up that loaded map for local TCP use: the Baud row is removed, IP becomes
		/// "localhost" and Port becomes "502". Only the loaded map's variables are assigned to
		/// currentMap; the header changes stay on the loaded map object.
		/// </summary>
		private void impersonateDevice_Click(object sender, EventArgs e)
		{
			ToolStripItem toolItem = (ToolStripItem)sender;

			string newFileName = "";

			MBMap map =  new MBMap("", "", 0);

			if (toolItem.Text.Contains("SPS"))
			{
				newFileName = "SPS.mbm";
			}
			else if (toolItem.Text.Contains("Scout"))
			{
				newFileName = "Scout3000.mbm";
			}
			else if (toolItem.Text.Contains("V7"))
			{
				newFileName = "V7.mbm";
			}
			else if (toolItem.Text.Contains("Restore"))
			{
				newFileName = "DataPro.mbm";
            }
          


			map.loadMap(Path.Combine(this.defaultDirectory, newFileName ));

			DataRow[] baudRow = map.dtHeader.Select("Description='Baud'");

			if (baudRow.Length != 0)
			{
				map.dtHeader.Rows.Remove(baudRow[0]);
			}

			DataRow[] ipRow = map.dtHeader.Select("Description='IP'");

			// A row is added whenever the count is not exactly one, so both zero matches and more
			// than one match lead to a new row.
			if (ipRow.Length != 1)
			{
				DataRow row = map.dtHeader.NewRow();

				row["Description"] = "IP";
				row["Data"] = "localhost";

				map.dtHeader.Rows.Add(row);
			}
			else
			{
				ipRow[0]["Data"] = "localhost";
			}

			DataRow[] portRow = map.dtHeader.Select("Description='Port'");

			if (portRow.Length != 1)
			{
				DataRow row = map.dtHeader.NewRow();

				row["Description"] = "Port";
				row["Data"] = "502";

				map.dtHeader.Rows.Add(row);
			}
			else
			{
				portRow[0]["Data"] = "502";
			}

			this.currentMap.variables = new BindingList<MBVar>();

			this.currentMap.variables = map.variables;

			// Rebuilds the grid from the new variables and reruns the name and register checks.
			this.updateMapGrid();
		}

		/// <summary>
		/// Handles every port-menu item, telling them apart by label, because
		/// ToolStripItem.ToString returns its Text. "Add New Device" creates an empty map. "Import
		/// ..." loads a file from the default directory, and "Import From File" asks for one. An
		/// imported map's header is then reshaped for the selected port before it is added.
		/// </summary>
		private void addDeviceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (sender.ToString().Equals("Add New Device"))
			{
				InputDialog dialog = new InputDialog();

				string defaultString = "Device";
				int defaultValue = 1;
				int maxUnitId = 0;

				// The new device gets the highest unit id among all maps plus one. For example,
				// existing ids 1 and 4 give 5. Maps without a Unit Id row are ignored.
				foreach (KeyValuePair<string, MBMap> kvp in maps)
				{
					MBMap map = kvp.Value;
					int unitid = 0;

					DataRow unitIdRow = map.dtHeader.Rows.Find("Unit Id");

					if (unitIdRow != null)
					{
						unitid = Convert.ToInt32(unitIdRow["Data"]);

						if (unitid > maxUnitId)
						{
							maxUnitId = unitid;
						}
					}
				}

				// Counts up from "Device1" until the name is not a dictionary key. Keys have the
				// "unitId-name" form, so the test compares the bare name against those keys.
				for (; this.maps.ContainsKey(string.Format("{0}{1}", defaultString, defaultValue)); defaultValue++);

				dialog.setPrompt("Enter new device name");
				dialog.setDefault(string.Format("{0}{1}", defaultString, defaultValue));

				if (dialog.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(dialog.getvalue()))
				{
					if (this.maps.ContainsKey(dialog.getvalue()))
					{
						MessageBox.Show("A device with that name already exists", "Duplicate Names", MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
					else
					{
						// Passes the entered name, the selected port node's text and the next unit
						// id. addMapToCollection then derives the node text and dictionary key
						// from the new map's header.
						this.addMapToCollection(new MBMap(dialog.getvalue(), treeView1.SelectedNode.Text, ++maxUnitId));
					}
				}
			}
			else
			{
				string mapFile = "";

				if (!(sender.ToString().Contains("From")))
				{
					foreach (string fileName in Directory.GetFiles(this.defaultDirectory))
					{
						string t1 = Path.GetFileName(fileName);
						t1 = t1.Substring(0, t1.IndexOf('.'));

						// Reverses the menu label: "Import Pump" with the prefix removed and
						// trimmed is "Pump", which is compared with each file name up to its first
						// '.'. If several files share that stem, the last one found wins.
						if (t1.Equals(sender.ToString().Replace("Import", string.Empty).Trim()))
						{
							mapFile = fileName;
						}
					}
				}
				else
				{
					OpenFileDialog of = new OpenFileDialog();
					of.Filter = "DataPro MB Map (*.mbm)|*.mbm";
					of.DefaultExt = "mbm";

					if (of.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(of.FileName))
					{
						mapFile = of.FileName;
					}
					else
					{
						MessageBox.Show("No file selected");

						return;
					}
				}

				if (!string.IsNullOrEmpty(mapFile))
				{
					MBMap newMap = new MBMap("", "", 0);
					newMap.loadMap(mapFile);

					DataRow[] row = newMap.dtHeader.Select("Description='IsFull'");
					if (row.Length == 1)
					{
						// Only maps picked through the file dialog are refused when IsFull is
						// true. Maps from the directory list have the flag forced to false
						// instead. Convert.ToBoolean throws if the value is not "true" or "false"
						// text.
						if (sender.ToString().Contains("From") && Convert.ToBoolean(row[0]["Data"].ToString()) == true)
						{
							MessageBox.Show("Select map is configured as the full DataPro map not just a device map.");

							return;
						}

						row[0]["Data"] = false;
					}
					else
					{
						DataRow isFull = newMap.dtHeader.NewRow();
						
						isFull["Description"] = "IsFull";
						isFull["Data"] = false;
						
						newMap.dtHeader.Rows.Add(isFull);
					}	
					
					row = newMap.dtHeader.Select("Description='Owner'");
					if (row.Length == 1)
					{
						// Owner is set to the port node's text. The header row filter and
						// baudChanged both find a device's port from this value.
						row[0]["Data"] = treeView1.SelectedNode.Text;
					}
					else
					{
						DataRow owner = newMap.dtHeader.NewRow();

						owner["Description"] = "Owner";
						owner["Data"] = treeView1.SelectedNode.Text;
                        owner["ReadOnly"] = true;


                        newMap.dtHeader.Rows.Add(owner);
					}

					// Repeats the max-plus-one scan, so an imported device always takes a new unit
					// id and never keeps the one saved in the file.
					int maxunitid = 0;

					foreach (KeyValuePair < string, MBMap> kvp in this.maps)
					{
						MBMap map = kvp.Value;
						int unitid = 0;

						DataRow unitIdRow = map.dtHeader.Rows.Find("Unit Id");

						if (unitIdRow != null)
						{
							unitid = Convert.ToInt32(unitIdRow["Data"]);

							if (unitid > maxunitid)
							{
								maxunitid = unitid;
							}
						}
					}

					row = newMap.dtHeader.Select("Description='Unit Id'");
					if (row.Length == 1)
					{
						row[0]["Data"] = ++maxunitid;
					}
					else
					{
						DataRow unitId = newMap.dtHeader.NewRow();
						
						unitId["Description"] = "Unit Id";
						unitId["Data"] = ++maxunitid;
						
						newMap.dtHeader.Rows.Add(unitId);
					}

					row = newMap.dtHeader.Select("Description='Type'");
					{
						int dataType = 1;

						if (treeView1.SelectedNode.Text.ToUpper().Contains("TCP"))
						{
							dataType = 1;
						}

						if (row.Length == 1)
						{
							row[0]["Data"] = dataType;
						}
						else
						{
							DataRow type = newMap.dtHeader.NewRow();

							type["Description"] = "Type";
							type["Data"] = dataType;

							newMap.dtHeader.Rows.Add(type);
						}
					}

					// For a TCP port, IP and Port rows are added with default values if they are
					// missing, and Baud is removed. Existing IP and Port values are kept.
					if (treeView1.SelectedNode.Text.ToUpper().Contains("TCP"))
					{
						row = newMap.dtHeader.Select("Description='IP'");
						if (row.Length != 1)
						{
							DataRow ip = newMap.dtHeader.NewRow();

							ip["Description"] = "IP";
							ip["Data"] = "192.168.1.1";

							newMap.dtHeader.Rows.Add(ip);
						}

						row = newMap.dtHeader.Select("Description='Port'");
						if (row.Length != 1)
						{
							DataRow port = newMap.dtHeader.NewRow();

							port["Description"] = "Port";
							port["Data"] = "502";

							newMap.dtHeader.Rows.Add(port);
						}

                        row = newMap.dtHeader.Select("Description='Baud'");
                        if (row.Length == 1)
                        {
                            newMap.dtHeader.Rows.Remove(row[0]);
                        }
					}
					// For a COM port, the opposite is done: a Baud row of 9600 is added if
					// missing, and IP and Port are removed.
					if (treeView1.SelectedNode.Text.ToUpper().Contains("COM"))
					{
						row = newMap.dtHeader.Select("Description='Baud'");
						if (row.Length != 1)
						{
							DataRow baud = newMap.dtHeader.NewRow();

							baud["Description"] = "Baud";
							baud["Data"] = "9600";

							newMap.dtHeader.Rows.Add(baud);
						}

						row = newMap.dtHeader.Select("Description='IP'");
						if (row.Length == 1)
						{
							newMap.dtHeader.Rows.Remove(row[0]);
						}

						row = newMap.dtHeader.Select("Description='Port'");
						if (row.Length == 1)
						{
							newMap.dtHeader.Rows.Remove(row[0]);
						}
                    }
                    // headerSort runs before the map is registered. addMapToCollection then needs
                    // Unit Id and Name rows, and a file without a Name row makes it throw.
                    newMap.headerSort();
                    addMapToCollection(newMap);
				}
			}
		}

		/// <summary>
		/// The loop is needed because ArrayList.Remove removes only the first match. After that,
		/// the map and the node are dropped and the root is selected, which raises AfterSelect on
		/// the root node.
		/// </summary>
		private void removeDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to remove this device?", "Confirm Device Remove", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                while (fouls.Contains(treeView1.SelectedNode.Text))
                {
                    fouls.Remove(treeView1.SelectedNode.Text);
                }

                maps.Remove(treeView1.SelectedNode.Text);
                treeView1.Nodes.Remove(treeView1.SelectedNode);

                treeView1.SelectedNode = this.treeView1.Nodes[0];
            }
		}
		
		/// <summary>
		/// Offers register editing for the map grid. "Insert Before" and "Insert After" appear only
		/// when exactly one row is selected, and "Remove Registers" appears when at least one row
		/// is selected; both also require a non-empty map. The lambdas bind the isBefore flag so
		/// one method serves both insert items.
		/// </summary>
		private void gcMap_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right && !treeView1.SelectedNode.Text.Equals("DataPro") && currentMap != null)
			{
                if (!treeView1.SelectedNode.Text.Contains("Com") || !treeView1.SelectedNode.Text.Contains("TCP"))
				{
					System.Drawing.Point p = new System.Drawing.Point(e.X, e.Y);

					contextMenuStrip1.Items.Clear();
					contextMenuStrip1.Items.Add("Add Registers", null, this.addRegisters_Click);

					if (currentMap.variables.Count > 0 && gvMap.SelectedRowsCount == 1)
					{
						contextMenuStrip1.Items.Add("Insert Before", null, (s, e2) => insertRegister(s, e2, true));
						contextMenuStrip1.Items.Add("Insert After", null, (s, e2) => insertRegister(s, e2, false));
					}
					if (currentMap.variables.Count > 0 && gvMap.SelectedRowsCount > 0)
					{
						contextMenuStrip1.Items.Add("Remove Registers", null, this.removeRegisters_Click);
					}

					contextMenuStrip1.Show(gvMap.GridControl, p);
				}
			}
		}

        /// <summary>
        /// Inserts directly into the grid's table and then copies the table back into the map.
        /// "Before" reuses the focused register number at the focused position. "After" uses
        /// register + 1 at the next position. For example, a focused register 40010 at index 3
        /// gives 40011 at index 4. The new row's Duplicate and BadAddress flags stay empty until
        /// the checks run again.
        /// </summary>
        private void insertRegister(object sender, EventArgs e, bool isBefore)
        {
            DataTable dt = ((DataView)gvMap.DataSource).Table;
            int newReg = Convert.ToInt32(gvMap.GetFocusedDataRow()["Register"].ToString());
            int rowIndex = gvMap.GetFocusedDataSourceRowIndex();

            if(isBefore == false)
            {
                newReg++;
                rowIndex++;
            }

            DataRow row = dt.NewRow();
            row["Register"] = newReg;
            row["Name"] = "Parameter0";
            row["Type"] = "Int";
            row["Decimals"] = "0";
            dt.Rows.InsertAt(row, rowIndex);

            readMapGrid();
        }

		/// <summary>
		/// Asks for a count and then a start address using the same dialog, and appends that many
		/// variables with consecutive registers. For example, 10 from 40000 gives registers 40000
		/// to 40009 named Parameter40000 to Parameter40009. A count of zero or less adds nothing.
		/// </summary>
		private void addRegisters_Click(object sender, EventArgs e)
		{
			InputDialog dialog = new InputDialog();
			dialog.setPrompt("How many registers?");
			dialog.setDefault("10");

			if (dialog.ShowDialog() == DialogResult.OK)
			{
				int numRegs;

				if (int.TryParse(dialog.getvalue(), out numRegs))
				{
					dialog.setPrompt("Starting address:");
					dialog.setDefault("40000");

					if (dialog.ShowDialog() == DialogResult.OK)
					{
						int startReg;

						if (int.TryParse(dialog.getvalue(), out startReg))
						{
							for (int i = 0; i < numRegs; i++)
							{
								MBVar mapVar = new MBVar();
								mapVar.reg = startReg + i;
								mapVar.name = string.Format("Parameter{0}", startReg + i);
								this.currentMap.variables.Add(mapVar);
							}

							// The grid is rebuilt from currentMap.variables, so it shows the list
							// as of the last readMapGrid plus the new entries.
							updateMapGrid();
						}
						else
						{
							MessageBox.Show("Not a valid start address was enter.");
						}
					}
				}
				else
				{
					MessageBox.Show("Not a valid number was entered.");
				}
			}
		}

		private void removeRegisters_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to remove the selected registers?", "Remove Registers", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				// readMapGrid runs first so currentMap.variables matches the rows shown before
				// selected rows are matched to variables.
				readMapGrid();

				int[] selectedRows = gvMap.GetSelectedRows();
				List<MBVar> removeList = new List<MBVar>();

				foreach (int row in selectedRows)
				{
					DataRowView viewRow = (DataRowView)gvMap.GetRow(row);
 
					foreach(MBVar var in currentMap.variables)
					{
						// Matching is by register number and stops at the first variable with that
						// number. Collecting into removeList first avoids changing the BindingList
						// while it is being enumerated.
						if(var.reg == Convert.ToInt32(viewRow["Register"].ToString()))
						{
							removeList.Add(var);
							break;
						}
					}
				}

				foreach (MBVar rem in removeList)
				{
					currentMap.variables.Remove(rem);
				}

				updateMapGrid();
			}
		}

		/// <summary>
		/// Saves every device map into one file. It commits both grids and clears `fouls`, then the
		/// unit id and device name checks have to pass. Before writing, each map's IsFull row is
		/// set to "true" for the root map and "false" for all the others.
		/// </summary>
		private void bbtnSaveToDisk_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			this.gvHeader.PostEditor();
			this.gvHeader.UpdateCurrentRow();
            this.gvMap.PostEditor();
            this.gvMap.UpdateCurrentRow();

			readMapGrid();

            this.fouls.Clear();

			if (this.SanityChecks() == true)
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = "DataPro MB Map (*.mbm)|*.mbm";
				saveFileDialog.DefaultExt = "mbm";

                if (this.fouls.Count > 0)
                {
                    StringBuilder report = new StringBuilder();

                    report.AppendLine("The following modbus maps are improperly defind:");
                    foreach (string foul in this.fouls)
                    {
                        report.AppendLine(foul);
                    }

                    MessageBox.Show(report.ToString());
                }
                else
                {
                    if (saveFileDialog.ShowDialog() == DialogResult.OK && saveFileDialog.FileName.Length > 0)
                    {
                        // Selecting the root raises AfterSelect, which loads the root's map into
                        // currentMap; saveFile is called on currentMap below.
                        if (currentMap == null)
                        {
                            treeView1.SelectedNode = treeView1.Nodes[0];
                        }

                        foreach (KeyValuePair<string, MBMap> kvp in maps)
                        {
                            bool isFull = false;
                            MBMap map = kvp.Value;

                            // The root map's key equals the root node's text because the
                            // constructor renamed the root to that key, so this comparison picks
                            // out the full map. The comparison ignores case.
                            if (kvp.Key.ToUpper().Equals(treeView1.Nodes[0].Text.ToUpper()))
                            {
                                isFull = true;
                            }

                            DataRow[] row = map.dtHeader.Select("Description='IsFull'");
                            if (row != null && row.Count() > 0)
                            {
                                row[0]["Data"] = isFull.ToString().ToLower();
                            }
                            else
                            {
                                DataRow isFullRow = map.dtHeader.NewRow();
                                isFullRow["Description"] = "IsFull";
                                isFullRow["Data"] = isFull.ToString().ToLower();
                                map.dtHeader.Rows.Add(isFullRow);
                            }
                        }

                        currentMap.saveFile(saveFileDialog.FileName, maps);
                    }
                }          
			}
		}

		/// <summary>
		/// Shared by both grids, as wired in the designer. When a view has no rows, it draws a
		/// centred placeholder message over the empty area.
		/// </summary>
		private void gvHeader_CustomDrawEmptyForeground(object sender, DevExpress.XtraGrid.Views.Base.CustomDrawEventArgs e)
		{
			DevExpress.XtraGrid.Views.Grid.GridView view = sender as DevExpress.XtraGrid.Views.Grid.GridView;

			if (view.RowCount != 0)
				return;

			System.Drawing.StringFormat stringFormat = new System.Drawing.StringFormat();
			stringFormat.Alignment = System.Drawing.StringAlignment.Center;
			stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;

			e.Graphics.DrawString("No items exist in this view",
							 e.Appearance.Font, System.Drawing.SystemBrushes.ControlDark,
							 new System.Drawing.RectangleF(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height), stringFormat);
		}

        /// <summary>
        /// The dictionary key and the node text are built the same way from the header, so Unit Id
        /// 3 with Name "Pump" gives "3-Pump". Both rows must exist. Dictionary.Add throws if the
        /// key is already taken.
        /// </summary>
        private void addMapToCollection(MBMap newMap)
        {
            DataRow[] unitId = newMap.dtHeader.Select("Description='Unit Id'");
            DataRow[] name = newMap.dtHeader.Select("Description='Name'");

            string nodeText = string.Format("{0}-{1}", unitId[0]["Data"].ToString(), name[0]["Data"].ToString());

            maps.Add(nodeText, newMap);

            this.addNodeToTree(nodeText);

        }

        private void addNodeToTree(string text)
        {
            // The first map registered renames the selected node, which is the root during
            // construction. Later maps are added as children of the selected port node, and the
            // new child is selected, which raises AfterSelect and shows its map.
            if (maps.Count > 1)
            {
                treeView1.SelectedNode.Nodes.Add(text);
                treeView1.ExpandAll();
                treeView1.SelectedNode = treeView1.SelectedNode.Nodes[treeView1.SelectedNode.Nodes.Count - 1];
            }
            else
            {
                treeView1.SelectedNode.Text = text;
            }
        }

        /// <summary>
        /// Commits pending edits and copies the grid into the map before checking across all maps.
        /// Device names are checked only if unit ids pass, so at most one message box appears per
        /// call.
        /// </summary>
        private bool SanityChecks()
        {
            bool returnVal = true;

            this.gvHeader.PostEditor();
            this.gvHeader.UpdateCurrentRow();
            this.gvMap.PostEditor();
            this.gvMap.UpdateCurrentRow();

            readMapGrid();

            if (this.CheckUnitIDs() == false)
            {
                MessageBox.Show("Duplicate unit id's detected. Unit id's must be unique please fix and try again.");
                returnVal = false;
            }
            else if (this.CheckDeviceNames() == false)
            {
                MessageBox.Show("Multiple devices have the same name. As device names are used as the file name they must be different. Please fix and try again.");
                returnVal = false;
            }

            return returnVal;
        }

		/// <summary>
		/// Walks all maps and records the key of every map whose Unit Id was already seen. For
		/// example, three maps with id 2 mark the second and third, not the first.
		/// ArrayList.Contains compares the boxed values with Equals.
		/// </summary>
		private bool CheckUnitIDs()
		{
            bool retVal = true;
            ArrayList ids = new ArrayList();
            ArrayList foullist = new ArrayList();

			foreach (KeyValuePair<string, MBMap> kvp in maps)
			{
                DataRow unitid = kvp.Value.dtHeader.Rows.Find("Unit Id");

                if (unitid != null)
                {
                    if (ids.Contains(unitid["Data"]))
                    {
                        foullist.Add(kvp.Key);
                    }
                    else
                    {
                        ids.Add(unitid["Data"]);
                    }
                }
			}

            // Every node's colour and Tag are reset before marking. This also removes highlights
            // and messages left by the per-map checks on any node.
            foreach (TreeNode tn in this.treeView1.FlattenTree())
            {
                tn.BackColor = System.Drawing.Color.Empty;
                tn.Tag = "";
            }

			if (foullist.Count > 0)
			{
                foreach (string key in foullist)
                {
                    List<TreeNode> nodelist = this.treeView1.FlattenTree().Where(n => n.Text == key).ToList();
                    if (nodelist != null && nodelist.Count() > 0)
                    {
                        foreach (TreeNode tn in nodelist)
                        {
                            tn.BackColor = System.Drawing.Color.LightSalmon;
                            tn.Tag = "Duplicated Unit Id";
                        }
                    }
                    this.treeView1.Refresh();
                }

                retVal = false;
			}

			return retVal;
		}

        /// <summary>
        /// Checks parameter names in the current grid only, ignoring case, so "Flow" and "FLOW"
        /// count as duplicates. The first occurrence stays unmarked and each later one gets
        /// Duplicate = true. Rows whose upper-cased name equals the literal below are skipped. Loop
        /// indexes are used as row handles, so rows are visited in the grid's display order.
        /// </summary>
        private bool CheckMapNames()
        {
            bool retVal = true;
            treeView1.SelectedNode.BackColor = System.Drawing.Color.Empty;
            treeView1.SelectedNode.Tag = "";

            ArrayList existingNames = new ArrayList();

            for (int i = 0; i < this.gvMap.RowCount; i++)
            {
                DataRowView mapRow = (DataRowView)this.gvMap.GetRow(i);

                if (!mapRow["Name"].ToString().ToUpper().Equals("RESERVERD"))
                {
                    if (!existingNames.Contains(mapRow["Name"].ToString().ToUpper()))
                    {
                        existingNames.Add(mapRow["Name"].ToString().ToUpper());
                        mapRow["Duplicate"] = false;
                    }
                    else
                    {
                        retVal = false;

                        treeView1.SelectedNode.BackColor = System.Drawing.Color.LightSalmon;
                        treeView1.SelectedNode.Tag = "Duplicated Parameter Name";
                        mapRow["Duplicate"] = true;
                    }
                }

                gvMap.RefreshRow(i);                
            }

            // Keeps `fouls` in step with the selected node: its text is added once on failure and
            // removed on success. Both save actions read this list.
            if (!retVal)
            {
                if (!this.fouls.Contains(treeView1.SelectedNode.Text))
                    this.fouls.Add(treeView1.SelectedNode.Text);
            }
            else
            {
                this.fouls.Remove(this.treeView1.SelectedNode.Text);
            }

            return retVal;
        }

        /// <summary>
        /// Checks register use in the current map by querying the whole table for each row. A Byte
        /// fails when more than two rows share its register. An Int fails when any other row shares
        /// its register. A Float or Long needs two registers, so it fails when any row uses
        /// register + 1 or another row shares its own register. For example, a Float at 40010 fails
        /// if a row at 40011 exists. Other types are not checked.
        /// </summary>
        private bool CheckMapRegisterNumbers()
        {
            bool retVal = true;
            DataTable dt = (DataTable)gcMap.DataSource;

            treeView1.SelectedNode.BackColor = System.Drawing.Color.Empty;
            treeView1.SelectedNode.Tag = "";

            for (int i = 0; i < this.gvMap.RowCount; i++)
            {
                DataRowView mapRow = (DataRowView)this.gvMap.GetRow(i);

                switch (mapRow["Type"].ToString())
                {
                    case "Byte":
                        {
                            if (dt.Select(string.Format("Register={0}", mapRow["Register"])).Count() > 2)
                            {
                                retVal = false;

                                treeView1.SelectedNode.BackColor = System.Drawing.Color.LightSalmon;
                                // The node Tag holds the latest failure message. The map grid's
                                // tooltip shows this same text for every row flagged BadAddress.
                                treeView1.SelectedNode.Tag = "One register can only contain two bytes";

                                mapRow["BadAddress"] = true;
                            }
                            else
                            {
                                mapRow["BadAddress"] = false;
                            }

                            break;
                        }
                    case "Int":
                        {
                            if (dt.Select(string.Format("Register={0}", mapRow["Register"])).Count() > 1)
                            {
                                retVal = false;

                                treeView1.SelectedNode.BackColor = System.Drawing.Color.LightSalmon;
                                treeView1.SelectedNode.Tag = "One register can only contain one int";

                                mapRow["BadAddress"] = true;

                            }
                            else
                            {
                                mapRow["BadAddress"] = false;
                            }

                            break;
                        }
                    case "Float":
                    case "Long":
                        {
                            DataRow[] nextRegister = dt.Select(string.Format("Register={0}", Convert.ToInt32(mapRow["Register"].ToString()) + 1));
                            DataRow[] regData = dt.Select(string.Format("Register={0}", mapRow["Register"]));

                            if (nextRegister.Count() > 0)
                            {
                                retVal = false;

                                treeView1.SelectedNode.BackColor = System.Drawing.Color.LightSalmon;
                                treeView1.SelectedNode.Tag = string.Format("{0} requires two registers.", mapRow["Type"]);

                                mapRow["BadAddress"] = true;
                            }
                            else
                            {
                                if (regData.Count() > 1)
                                {
                                    retVal = false;

                                    treeView1.SelectedNode.BackColor = System.Drawing.Color.LightSalmon;
                                    treeView1.SelectedNode.Tag = string.Format("{0} requires two registers.", mapRow["Type"]);

                                    mapRow["BadAddress"] = true;
                                }
                                else
                                {
                                    mapRow["BadAddress"] = false;
                                }
                            }            

                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

                gvMap.RefreshRow(i);
            }
            
            if (!retVal)
            {
                if (!this.fouls.Contains(treeView1.SelectedNode.Text))
                    this.fouls.Add(treeView1.SelectedNode.Text);
            }
            else
            {
                this.fouls.Remove(this.treeView1.SelectedNode.Text);
            }

            return retVal;
        }

        /// <summary>
        /// Same pattern as CheckUnitIDs, applied to each map's Name header row. Later duplicates
        /// are marked, and the comparison is exact, so names that differ only in case count as
        /// different.
        /// </summary>
        private bool CheckDeviceNames()
        {
            bool retVal = true;
            ArrayList names = new ArrayList();
            ArrayList foullist = new ArrayList();

            foreach (KeyValuePair<string, MBMap> kvp in maps)
            {
                DataRow name = kvp.Value.dtHeader.Rows.Find("Name");

                if (name != null)
                {
                    if (names.Contains(name["Data"]))
                    {
                        foullist.Add(kvp.Key);
                    }
                    else
                    {
                        names.Add(name["Data"]);
                    }
                }
            }

            foreach (TreeNode tn in this.treeView1.FlattenTree())
            {
                tn.BackColor = System.Drawing.Color.Empty;
                tn.Tag = "";
            }

            if (foullist.Count > 0)
            {
                foreach (string key in foullist)
                {
                    List<TreeNode> nodelist = this.treeView1.FlattenTree().Where(n => n.Text == key).ToList();
                    if (nodelist != null && nodelist.Count() > 0)
                    {
                        foreach (TreeNode tn in nodelist)
                        {
                            tn.BackColor = System.Drawing.Color.LightSalmon;
                            tn.Tag = "Duplicated Name";
                        }
                    }
                    this.treeView1.Refresh();
                }

                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Returns the first node anywhere in the tree whose text matches exactly, or null if there
        /// is none.
        /// </summary>
        private TreeNode getNodeByText(string text)
        {
            List<TreeNode> nodelist = this.treeView1.FlattenTree().Where(n => n.Text == text).ToList();
            if (nodelist != null && nodelist.Count() > 0)
            {
                return nodelist[0];
            }

            return null;
        }

        /// <summary>
        /// Shows the hovered node's Tag, which holds the check message or is empty after a reset,
        /// as the tree's tooltip. The text is reassigned only when it changes, so the tooltip is
        /// not reset on every mouse move.
        /// </summary>
        private void treeView1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            TreeNode tn = this.treeView1.GetNodeAt(e.X, e.Y);

            if (tn != null)
            {
                if (tn.Tag != null)
                {
                    if (tn.Tag.ToString() != this.toolTip1.GetToolTip(treeView1))
                    {
                        this.toolTip1.SetToolTip(treeView1, tn.Tag.ToString());
                    }
                }
                else
                {
                    this.toolTip1.SetToolTip(treeView1, "");
                }
            }
            else
            {
                this.toolTip1.SetToolTip(treeView1, "");
            }
        }

        /// <summary>
        /// Supplies tooltips for map grid cells from the row's flag columns. The flags are stored
        /// as strings, so they are compared with "True". When neither flag is set, no tooltip info
        /// is assigned.
        /// </summary>
        private void toolTipController1_GetActiveObjectInfo(object sender, DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            if (e.SelectedControl != gcMap)
            {
                return;
            }

            DevExpress.Utils.ToolTipControlInfo tcInfo = null;

            DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo hi = this.gvMap.CalcHitInfo(e.ControlMousePosition);
            if (hi.HitTest == DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitTest.RowCell)
            {
                StringBuilder sb = new StringBuilder();
                // Combines hit type, row handle and field name into an identifier for the cell, so
                // the controller treats each cell as a separate tooltip target.
                object o = hi.HitTest.ToString() + hi.RowHandle.ToString() + hi.Column.FieldName;

                DataRowView mapRow = (DataRowView)this.gvMap.GetRow(hi.RowHandle);

                if (mapRow != null && mapRow["Duplicate"].ToString().Equals("True"))
                {
                    sb.AppendLine("Duplicate parameter name");
                }
                if (mapRow != null && mapRow["BadAddress"].ToString().Equals("True"))
                {
                    // The message comes from the selected node's Tag, the last one written by
                    // CheckMapRegisterNumbers, so every flagged row shows the same text.
                    sb.AppendLine(treeView1.SelectedNode.Tag.ToString());
                }

                if (sb.Length > 0)
                {
                    tcInfo = new DevExpress.Utils.ToolTipControlInfo(o, sb.ToString());
                }
            }

            if (tcInfo != null)
            {
                e.Info = tcInfo;
            }
        }

        #endregion


    }
}
