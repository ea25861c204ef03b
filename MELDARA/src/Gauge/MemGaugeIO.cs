using System;
using System.Collections;
using System.Text;
using System.IO;
using MELDARA.Cal;
using MELDARA.Common;

namespace MELDARA.Gauge {
	public class MemGaugeIO : BaseGaugeIO {

		private const int ems2000Rev0NoBytesPerBlock = 8192;

		private const char MEMCalibrateModeCmd = 'C';
		private const char MEMAuditModeCmd = 'A';

		public MemGauge memTool;
		public MemConfig config;

		public bool escapeFlag;
		public int WTProcDelay = 8;
		public int ConfigDelay = 8;
		public int pollingInterval = 1000;

		public byte gain;

		public int avgCounts;
		public int avgIndex;
		public int maxAverageCounts;

		public byte tempGate;
		public byte pressGate;

		public string modelExpected;
		public bool readBackupWellTest;
		public bool readBackupVoltage;
		public bool hasDownloadData;

		//store the image for manual programmer
		private byte[] programImage;

		//==============================================
		//Constructors
		//============================================
		public MemGaugeIO()
			: base("MEM", GaugeStorageMode.Binary, null) {
			modelExpected = "";
		}

		public MemGaugeIO(GaugeStorageMode mode, string model, SerialCommPort port)
			: base("MEM", mode, port) {
			modelExpected = model;
			init();
		}

		private void init() {
			hasDownloadData = false;
			avgIndex = avgCounts = 0;
			maxAverageCounts = 5;
			//probably need to grab these default gates from somewhere
			tempGate = 25;
			pressGate = 25;

			readBackupWellTest = false;
			readBackupVoltage = false;
		}

		//============================================
		//Methods
		//============================================

		private void KeepAlive() {
			SleepUtil.KeepAlive();
		}
		private void ResumeNormalMode() {
			SleepUtil.ResumeNormal();
		}


		public override void downloadMemory() {
			readingMode = GaugeReadingMode.StartDownload;

			reader = new System.Threading.Thread(startDownload);
			reader.Start();
		}


		public void readWellTestProc() {
			config = new MemConfig();
			readingMode = GaugeReadingMode.Download;
			if (tool == null) {
				memTool = new MemGauge();
				tool = memTool;
				tool.toolIO = this;
			}

			try {
				// set the serial port communcations parameters
				port.open();

				if (port.hasError()) {
					setError(string.Format("Error opening port: {0}\n", port.getError()));
					return;
				}

				// config binary serial data input
				port.setToBinary(240000);

				// read the well test procedure
				handleData("Reading well test procedure...");
				config.wellTestProcData = readMemory(50, 0);
				// parse well test procedure
				config.parseWellTestProc();

			} catch (Exception ex) {
				// stop data communication with tool
				setError(string.Format("Error reading port {0} {1}", port.port, ex.Message));
			}

			close();
			readingMode = GaugeReadingMode.Done;

			// call the listener for updates
			if (_listener != null) {
				_listener(this, e);
			}
			
		}

		public void startDownload() {
			//===========================================
			// DOWNLOAD TOOL DATA HERE
			//===========================================
			config = new MemConfig();
			readingMode = GaugeReadingMode.Download;
			if (tool == null) {
				memTool = new MemGauge();
				tool = memTool;
				tool.toolIO = this;
			}

			try {
				KeepAlive();
				// set the serial port communcations parameters
				port.open();

				if (port.hasError()) {
					setError(string.Format("Error opening port: {0}\n", port.getError()));
					// This early return skips ResumeNormalMode, so the keep-alive set above stays
					// in effect.
					return;
				}

				// config binary serial data input
				port.setToBinary(240000);

				// read the configuration data
				if (readConfig()) {
					// Download procedure 

					// variables for control of download proc.
					int downloadLevel = memTool.toolInternalRevision;
					config.pmrFlag = isPMR();
					if (downloadLevel > 1 || isPMR()) {
						// read the well test procedure
						handleData("Reading well test procedure...");
						config.wellTestProcData = readMemory(50, 0);
						if (isPMR()) {
							config.restartData = readMemory(83, 0);
						}
						// parse well test procedure
						config.parseWellTestProc();

						if (readBackupWellTest) {
							// read the well test procedure
							handleData("Reading backup well test procedure...");
							config.backupWellTestProcData = readMemory(80, 0);
						}

						if (!isPMR() && config.wellTestProcData[3] == 0) {
							// only well test proc written, no data
							if (downloadLevel < 4)
								downloadLevel = 3;
							else
								downloadLevel = 5;
						}
					}

					// decide whether or not to download memory
					if (!isPMR()) {
						// Battery voltage and backup data exist only from revision 4. Revision 1
						// non-PMR tools download no memory at all.
						if (downloadLevel >= 4) {
							// 85A-R1,EM40 
							// 85A-R1S2 Dig Elec, Analog Elect
							// read battery voltage data
							handleData("Reading battery voltage data...");
							config.batteryVoltageData = readMemory(86, 0);
						}
						if (downloadLevel > 1) {
							// read well test memory
							handleData("Reading well test data...");
							config.memoryData = readMemory(51, 0);
						}
						if (downloadLevel >= 4) {
							if (readBackupWellTest) {
								// read the well test procedure
								handleData("Reading backup well test data...");
								config.backupTestData = readMemory(82, 0);
							}
							if (readBackupVoltage) {
								// read the well test procedure
								handleData("Reading backup battery voltage data...");
								config.backupBatteryVoltageData = readMemory(88, 0);
							}
						}
					}
					else {
						//PMR-S4 and up
						// read well test memory
						handleData("Reading well test data...");
						config.memoryData = readMemory(51, 0);

						if (readBackupWellTest) {
							// read the well test procedure
							handleData("Reading backup well test data...");
							config.backupTestData = readMemory(103, 0);
						}

					}

				}

				//reset the tool type in config from above
				config.pmrFlag = isPMR();
				config.toolInternalRevision = memTool.toolInternalRevision;

				// set various items for detecting what was parsed
				config.wellTestProcLength = 0;
				config.backupWellTestProcLength = 0;
				config.voltageDataLength = 0;
				config.rawDataLength = 0;
				config.backupTestDataLength = 0;
				config.backupVoltageLength = 0;

				if (config.wellTestProcData != null) {
					config.wellTestProcLength = config.wellTestProcData.Length;
				}
				if (config.backupWellTestProcData != null) {
					config.backupWellTestProcLength = config.backupWellTestProcData.Length;
				}
				if (config.batteryVoltageData != null) {
					config.voltageDataLength = config.batteryVoltageData.Length;
				}
				if (config.memoryData != null) {
					config.rawDataLength = config.memoryData.Length;
				}
				if (config.backupTestData != null) {
					config.backupTestDataLength = config.backupTestData.Length;
				}
				if (config.backupBatteryVoltageData != null) {
					config.backupVoltageLength = config.backupBatteryVoltageData.Length;
				}



				// These flags are cleared only after the download path finishes without an
				// exception.
				resetFlag = false;
				resetCounter = 0;
				hasDownloadData = true;
				clearErrors();
				handleData("Parsing well test data...");
				config.postToolDownload();

				close();
				portUpdate(8, string.Format("Download on {0} Complete", port.port));
			}
			catch (Exception e) {
				readingMode = GaugeReadingMode.Done;
				updatedData = string.Format("Error reading port {0} {1}", port.port, e.Message);
				setError(updatedData);
				close();
			}
			ResumeNormalMode();
		}


		public bool isPMR() {
			// Checks tool for null but dereferences memTool. A tool assigned without memTool will
			// throw here.
			if (tool != null && memTool.toolInternalModel.Contains("75A"))
				return true;
			return false;
		}

		public bool isQMR() {
			if (tool != null && memTool.toolInternalModel.Contains("85A"))
				return true;
			return false;
		}




		private bool readConfig() {
			// read the configuration data from the tool
			string modelStr = "";
			bool goodRead = false;

			//this allows us to read the configurationfirst
			handleData("Reading tool configuration...");

			bool expectDST = false;
			if (modelExpected.Contains("DST")) {
				expectDST = true;
				//going out on a limb
				blockQuery();
			}
			else
				commandGauge((byte)'C', 12);

			port.readBinary();

			if (port.getBinaryDataSize() > 0) {
				if (!expectDST)
					modelStr = System.Text.Encoding.ASCII.GetString(port.binaryData, 0, 12);
				else {
					//HACK - Hard Code DST like AM40 which is 0711 A1
					if (port.binaryData[2] == 0x37 && port.binaryData[3] == 0xA1) {
						modelStr = "QDST";
						memTool.toolInternalModel = "DST";
					}
				}
			}


			// For DST, goodRead is true only when both the configuration and calibration queries
			// succeed.
			if (modelStr.Contains("DST")) {
				if (!blockQueryConfiguration())
					goodRead = false;
				else
					goodRead = true;
				if (!blockQueryCalibration())
					goodRead = false;

			}
			else if (modelStr.Contains("85A")) {
				memTool.toolInternalRevision = 1;
				// Text before the last space is the model and text after it is the firmware
				// revision. The revision is raised to 4 only when the firmware parses above 9.5.
				int spacePos = modelStr.LastIndexOf(" ");
				if (spacePos >= 0) {
					memTool.toolInternalModel = modelStr.Substring(0, spacePos);
					memTool.FirmwareRev = modelStr.Substring(spacePos + 1);
					if (memTool.toolInternalModel.Contains("85A3043") || memTool.toolInternalModel.Contains("85A3045")) {
						memTool.toolInternalRevision = 2;
						memTool.memToolsType = 9;
						try {
							// The parse reads tool.firmwareRev, not the FirmwareRev assigned just
							// above. A parse failure leaves the revision at 2.
							if (double.Parse(tool.firmwareRev) > 9.5)
								memTool.toolInternalRevision = 4;

						}
						catch (Exception) { }
					}
					else if (memTool.toolInternalModel.Contains("85A5153")) {
						//digital electronics gauge
						memTool.toolInternalRevision = 2;
					}

				}
				else {
					memTool.toolInternalModel = modelStr;
					double firm = 0;
					try {
						firm = double.Parse(modelStr);
					}
					catch (Exception) { }
					memTool.toolInternalRevision = 2;
					// The no-space case parses the whole model string as firmware. When that parse
					// fails, firm stays 0 and the revision stays 2.
					if (firm > 9.5 && !memTool.toolInternalModel.Contains("85A5153"))
						memTool.toolInternalRevision = 4;

				}
				commandGauge((byte)'E', 201);
				parseConfigInfo(port.binaryData);
				//we can return the calcData
				commandGauge((byte)'1', 16383);
				parseCalInfo(port.binaryData);
				goodRead = true;

			}
			else if (modelStr.Contains("75A")) {
				// PMR, goes backwards from EMS
				memTool.memToolsType = 15;
				// PMR model text is taken from every byte received, not just the first 12.
				modelStr = System.Text.Encoding.ASCII.GetString(port.binaryData, 0, port.getBinaryDataSize());

				memTool.splitFirmwareID(modelStr);

				//fetch the memory map to get rev number
				commandGauge((byte)'E', 220);
				port.readBinary();
				parseConfigInfo(port.binaryData);

                commandGauge((byte)'W', 10);
                port.readBinary();
                gain = port.binaryData[0];

				//we can return the calcData
				commandGauge((byte)'1', 16383);

				parseCalInfo(port.binaryData);

				goodRead = true;

			}

			memTool.model = GaugeTypes.getMemToolsModel(memTool.memToolsType);

			// Runs even when the read failed, so config.calData must already be set here or this
			// throws.
			if (config != null)
				memTool.calibrated = Parser.getShortDate(config.calData.DateCalib);

			return goodRead;
		}


		public override void startReadTool() {
			readingMode = GaugeReadingMode.Info;

			if (tool == null) {
				memTool = new MemGauge();
				tool = memTool;
				tool.toolIO = this;
			} else {
				memTool = tool as MemGauge;
			}

			try {
				// set the serial port communcations parameters
				port.open();

				if (port.hasError()) {
					setError(string.Format("Error opening port: {0}\n", port.getError()));
				} else {
					// config binary serial data input
					port.setToBinary(17000);


					if (!readConfig()) {
						string s = string.Format("Gauge Not Found on Port {0}", port.port);
						setError(s);
						resetFlag = true;

					}

					else {
						resetFlag = false;
						clearErrors();

						createVariables();

						memTool.toolInfoText = string.Format("Read Tool Info for\nSerial Number: {0}\n", memTool.toolConfigGaugeSN);

						string newSerial = memTool.toolConfigGaugeSN;
						if (memTool.serialNumber != null && memTool.serialNumber.Length > 0) {
							if (!memTool.serialNumber.Equals(newSerial)) {
								memTool.prevSerialNumber = memTool.serialNumber;
								memTool.serialNumber = newSerial;
							}
						} else {
							memTool.serialNumber = newSerial;
						}
						hasShowData = true;
					}

					readingMode = GaugeReadingMode.Done;
				}

			} catch (Exception e) {
				readingMode = GaugeReadingMode.Done;
				updatedData = string.Format("Error reading port {0}. {1}", port.port, e.Message);
				setError(updatedData);
			}

			close();
			portUpdate(1, "Done Reading Configuration");
		}



		/// <summary>
		/// Sends a single-byte memory command and reads the reply. PMR tools get a 5000 ms timeout
		/// instead of 1500 ms.
		/// </summary>
		public byte[] readMemory(byte command, int returnsize) {
			int delay = 1500;
			if (isPMR()) {
				delay = 5000;
			}
			port.binaryClear();
			port.write(command);
			return port.readBinary(returnsize, delay);
		}

		/// <summary>
		/// calculate the block checksum
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="lineOut"></param>
		public void calcDataCRC(int start, int end, byte[] lineOut) {
			lineOut[end + 1] = 0;
			for (int i = start; i <= end; i++) {
				ushort u1 = lineOut[end + 1];
				ushort u2 = lineOut[i];
				u1 = (ushort)(u1 ^ u2);
				lineOut[end + 1] = (byte)u1;
			}
		}

		public bool isEMS() {
			if (memTool.emsToolsType == 0 ||
				memTool.emsToolsType == 2 ||
				memTool.emsToolsType == 4 ||
				memTool.emsToolsType == 5 ||
				memTool.emsToolsType == 7 ||
				memTool.toolInternalModel.Contains("DST"))
				return true;
			return false;

		}


		public void blockQueryRealTime() {
			byte[] eOut = new byte[14];
			int curPos = 0;
			eOut[0] = 255;
			eOut[1] = 255;
			eOut[2] = 0x37;
			eOut[3] = 0x02;
			ushort blockDelay = 100;

			if (isEMS()) {
				// Bits 8 to 11 of blockDelay become the low nibble of bytes 5 and 8, and the low 8
				// bits go in bytes 6 and 9. For 100 that gives d = 0 and bytes 5/6 = 112/100.
				byte d = (byte)((blockDelay & 3840) / 256);
				eOut[4] = 8;
				eOut[5] = (byte)(112 + d);
				eOut[6] = (byte)(blockDelay & 255);
				eOut[7] = 12;
				eOut[8] = (byte)(240 + d);
				eOut[9] = eOut[6];
				eOut[10] = 0;
				eOut[11] = 168;
				eOut[12] = 85;
				curPos = 12;
			}
			else {
				eOut[4] = 5;
				eOut[5] = (byte)tempGate;
				eOut[6] = (byte)pressGate;
				eOut[7] = 168;
				eOut[8] = 85;
				curPos = 8;
			}

			// The XOR checksum covers bytes 2..curPos and is written at curPos+1. The write sends
			// curPos+2 bytes so that the checksum byte is included.
			calcDataCRC(2, curPos, eOut);

			port.binaryClear();
			port.write(eOut, 0, curPos + 2);

			port.waitForBytes(20, 25000);
		}

		public void blockQuery() {

			// send a valid block to the tool
			byte[] eOut = new byte[21];

			eOut[0] = 255;
			eOut[1] = 255;
			eOut[2] = 0x37;   //'7' 
			eOut[3] = 0x01;   //1
			eOut[4] = 3;
			eOut[5] = (byte)0;
			eOut[6] = 168;
			eOut[7] = 85;
			calcDataCRC(2, 7, eOut);
			port.binaryClear();
			port.write(eOut, 0, 10);

			// now wait
			port.waitForBytes(14, 2500);
			return;

		}

		/// <summary>
		/// Advances to the first 0x37 byte, then reads the next four bytes. A header counts as
		/// recognised when byte 0 is 0xA1 and byte 2 is 0x01. Otherwise the stream is stepped
		/// back four bytes.
		/// </summary>
		public void blockFindStart(BinaryReader reader) {
			byte b;

			do {
				b = reader.ReadByte();
			} while (b != (byte)0x37 && reader.BaseStream.Position < reader.BaseStream.Length);

			int idx = 0;
			int blnum = 0;
			do {
				b = reader.ReadByte();
				if (idx == 0 && b == 0xA1)
					blnum++;
				if (idx == 2 && b == 0x01)
					blnum++;
				idx++;
			} while (idx < 4);

			if (blnum < 2)
				reader.BaseStream.Seek(-4, System.IO.SeekOrigin.Current);
		}


		public bool blockQueryConfiguration() {
			return blockQuery((byte)0, (byte)1);
		}


		public bool blockQueryCalibration() {
			return blockQuery((byte)0, (byte)3);
		}


		/// <summary>
		/// Requests one section/block and accepts the reply only if it reaches 8197 bytes (8192
		/// plus 5). It makes up to 3 attempts and returns whether any attempt succeeded.
		/// </summary>
		public bool blockQuery(byte section, byte block) {
			bool readGood = false;
			byte[] eOut = new byte[21];
			int index = 3;
			int bytesRead = 0;
			int bytesExpected = 8192 + 5;
			while (true) {

				// send a valid block to the tool
				eOut[0] = 255;
				eOut[1] = 255;
				eOut[2] = 0x37;   //'7' 
				eOut[3] = 0x40;
				eOut[4] = 6;
				eOut[5] = section;
				eOut[6] = block;

				eOut[7] = 0;
				eOut[8] = 0;
				eOut[9] = 168;
				eOut[10] = 85;
				// The checksum covers bytes 2..10 and lands in byte 11. The 13-byte write includes
				// it.
				calcDataCRC(2, 10, eOut);
				port.binaryClear();
				port.write(eOut, 0, 13);

				if (block == 1)
					handleData("Reading Configuration");
				else
					handleData("Reading Calibration");

				//we want to wait until we get the size we requested
				byte[] responseData = port.readBinary(bytesExpected, 3000);

				if (responseData != null)
					bytesRead = responseData.Length;

				if (bytesRead >= bytesExpected) {
					readGood = true;
					if (section == 0 && block == 1)
						parseConfigInfo(responseData);
					else {
						parseCalInfo(responseData);
					}
				}

				if (bytesRead >= bytesExpected)
					break;
				// index starts at 3, so at most three requests are sent before giving up.
				if (--index <= 0)
					break;

			}
			return readGood;
		}


		public void commandGauge(byte command, int returnsize) {
			if (!port.isOpen())
				port.open();
			//reset binary data and send command
			int timeout = 1500;
			// Replies over 1000 bytes get three times the timeout, which is 4500 ms.
			if (returnsize > 1000)
				timeout *= 3;
			port.binaryClear();
			port.write(command);

			// don't return until we get some data
			if (returnsize > 0)
				port.waitForBytes(returnsize, timeout);
		}





		private void createVariables() {
			memTool.variables = new System.Collections.Hashtable();

			memTool.variables.Add("InternalModel", memTool.toolInternalModel);
			memTool.variables.Add("InternalRev", memTool.toolInternalRevision);
			memTool.variables.Add("FirmwareRev", memTool.FirmwareRev);
			memTool.variables.Add("ID1", memTool.toolConfigID1);
			memTool.variables.Add("ID2", memTool.toolConfigID2);
			memTool.variables.Add("Rev", memTool.toolConfigRev);
			memTool.variables.Add("GaugeType", memTool.toolConfigGaugeType);
			memTool.variables.Add("TempRange", memTool.toolConfigTempRange);
			memTool.variables.Add("TempRangeValues", memTool.getTempRangeText());
			memTool.variables.Add("GaugeSN", memTool.toolConfigGaugeSN);
			memTool.variables.Add("BoardSN", memTool.toolConfigBoardSN);
			memTool.variables.Add("BoardOperator", memTool.toolConfigBoardOperator);
			memTool.variables.Add("SetupDate", Parser.getDTFromRealTime(memTool.toolConfigSetupDate));

			if (isPMR()) {
				memTool.variables.Add("XDucerSN", memTool.toolConfigXDucerSN);
			}

			if (config != null && config.calData != null)
				config.calData.addVariables(memTool.variables);
		}





		public string getMemoryText() {
			if (config == null)
				return "Memory has not been downloaded\n";
			return config.getMemoryText();
		}



		private void parseConfigInfo(byte[] data) {
			BinaryReader reader = new BinaryReader(new MemoryStream(data, false));
			parseConfigInfo(reader);
		}


		/// <summary>
		/// Field layout depends on the model: DST uses 20-byte strings, 75A adds a temperature
		/// range and a transducer serial number, and config rev 1 adds the temperature range. A
		/// setup-date double always follows.
		/// </summary>
		private void parseConfigInfo(BinaryReader reader) {
			handleData("Parsing tool configuration information...");

			memTool.toolConfigGaugeSN = "";
			memTool.toolConfigBoardOperator = "";

			if (this.isEMS()) {
				blockFindStart(reader);
			}

			memTool.toolConfigID1 = reader.ReadByte();
			memTool.toolConfigID2 = reader.ReadByte();
			memTool.toolConfigRev = reader.ReadByte();
			memTool.toolConfigGaugeType = reader.ReadByte();

			if (memTool.toolInternalModel.Contains("DST")) {
				memTool.toolConfigGaugeSN = Parser.readShortString(reader, 20);
				memTool.toolConfigBoardOperator = Parser.readShortString(reader, 20);
			}

			else if (memTool.toolInternalModel.StartsWith("75A")) {
				//new PMR

				memTool.toolConfigTempRange = reader.ReadByte();
				memTool.toolConfigGaugeSN = Parser.readShortString(reader, 30);
				memTool.toolConfigBoardSN = Parser.readShortString(reader, 30);
				memTool.toolConfigXDucerSN = Parser.readShortString(reader, 30);
				memTool.toolConfigBoardOperator = Parser.readShortString(reader, 30);


			}

			else if (memTool.toolConfigRev == 1) {
				//EMS
				memTool.toolConfigTempRange = reader.ReadByte();
				memTool.toolConfigGaugeSN = Parser.readShortString(reader, 30);
				memTool.toolConfigBoardSN = Parser.readShortString(reader, 30);
				memTool.toolConfigBoardOperator = Parser.readShortString(reader, 30);

			}

			else {
				//rev 0
				memTool.toolConfigGaugeSN = Parser.readShortString(reader, 30);

				// Rev 0 does not have board operator, this might cause issues with the
				// setup date being read incorrectly.
				memTool.toolConfigBoardOperator = Parser.readShortString(reader, 30);
			}

			memTool.toolConfigSetupDate = reader.ReadDouble();

			if (config != null) {
				config.copyFromGauge(memTool);
				config.toolType = memTool.memToolsType;
				if (memTool.sensors != null)
					memTool.sensors.Clear();
				memTool.createSensors(config.XDucerSN, config.boardSN);
				//attach what's known about this gauge to the sensor
				//even though we are reading an EMS it could be a new gauge body
				GaugeSensor sen = memTool.findSensor(memTool.toolConfigGaugeSN, config.XDucerSN);
				sen.gaugeSN = memTool.toolConfigGaugeSN;
				sen.sensorSN = config.XDucerSN;
				sen.pCB_SN = config.boardSN;
				sen.firmware= memTool.toolInternalModel;
				sen.tempRange= memTool.toolConfigTempRange;
				sen.operatorName= memTool.toolConfigBoardOperator;
				memTool.sensor = config.XDucerSN;

			}
		}


		/// <summary>
		/// On non-EMS gauges the calibration buffer begins with a configuration block, so it is
		/// parsed first to move the reader past it. EMS blocks skip two bytes after the header
		/// instead.
		/// </summary>
		private void parseCalInfo(byte[] binaryData) {

			handleData("Parsing calibration data...");
			if (config == null)
				config = new MemConfig();
			config.calData = new CalibrationData();
			BinaryReader reader = new BinaryReader(new MemoryStream(binaryData, false));
			if (isEMS()) {
				blockFindStart(reader);
				reader.ReadByte();
				reader.ReadByte();
			} else
				parseConfigInfo(reader);

			// One byte is skipped before the calibration record.
			reader.ReadByte();
			config.calData.readElecRev2(reader);
			config.calData.source = "Download";
			config.QMSSN = "Default";
			config.TeMult = 1.0;
			config.PrMult = 1.0;
			config.GaugeType = 0;
		}

		public override void startAuditMode() {
			// read the tool first if we have not
			if (!hasToolInfo()) {
				startReadTool();
			}
			//switch to audit mode
			setMode(MEMAuditModeCmd);
		}

		public override void startCalibrationMode() {
			// no need to read model
			setMode(MEMCalibrateModeCmd);
		}

		public void setMode(char mode) {
			resetFlag = false;
			if (tool == null) {
				memTool = new MemGauge();
				tool = memTool;
			}
			tool.toolIO = this;
			string rateName;
			if (mode == MEMCalibrateModeCmd) {
				readingMode = GaugeReadingMode.Calibrate;
				rateName = "C";
			} else {
				readingMode = GaugeReadingMode.Audit;
				rateName = "A";
			}
			bool curStoreFlag = savingToDB;

			tool.startRun(storageMode, GaugePointType.Single, rateName, savingToDB);
			tool.CurrentRunMgr.setStorageOptions(storageRate, storageRetention, storageSelection);

			// The mode is captured here so any outside change to readingMode ends the polling loop
			// below.
			GaugeReadingMode _myMode = readingMode;
			port.open();

			// check if it was opened correctly
			if (port.hasError()) {
				setError(string.Format("Error opening port: {0}\n", port.getError()));
				return;
			}

			port.clearBuffer();

			port.dataEvent = dataEvent;

			//get the calibration data if we have it
			CalibrationData cal = null;
			if (tool != null && config != null && config.calData != null) {
				memTool.storedCalData = config.calData;
				cal = memTool.storedCalData;
			}

			if (mode == MEMCalibrateModeCmd) {
				portUpdate(0, "      ,  Temp Freq,  Pressure Freq\n");
			}
			else {
				portUpdate(0, "      ,  Temp Freq,  Temp Deg C, Pressure Freq, Press PSI\n");
			}
			
			bool nullPressTemp = isPMR();

			double[] pressAvg = null;
			double[] tempAvg = null;
			bool convertFreq = true;

			// Block-protocol gauges (memToolsType 3 or EMS) are polled with blockQueryRealTime;
			// all others use the single '6' command. Both block and PMR readings skip the
			// count-to-frequency conversion and are averaged.
			bool retByte = tool.memToolsType == 3 || this.isEMS();

            if (tool.memToolsType == 2 || retByte || nullPressTemp)
				convertFreq = false;

			// allocate arrays for average counts
			if (retByte || nullPressTemp) {
				tempAvg = new double[10];
				pressAvg = new double[10];
			}

			string line;
			double calcTemp = 0;
			double calcPress = 0;
			double tempFreq = 0;
			double pressFreq = 0;

			port.setToBinary(20);
			avgCounts = 0;

			//data offset
			int idx = 0;

			// EMS block frames carry their 3-byte values most significant byte first.
			bool bigEndian = false;
			if (this.isEMS())
				bigEndian = true;

			// Loops until another thread changes readingMode. readingMode is checked again after
			// each sleep and after each request so the loop can stop without waiting a full cycle.
			do {
				// sleep before looking for data to reduce the chance of
				// seeing residual date from the previous reading.
				System.Threading.Thread.Sleep(pollingInterval);

				//special handling for calibration
				if (readingMode != _myMode)
					break;

				if (retByte)
					blockQueryRealTime();
				else
					commandGauge((byte)'6', 6);

				//special handling for calibration
				if (readingMode != _myMode)
					break;

				port.readBinary();

				if (port.getBinaryDataSize() != 0) {
					if (retByte) {
						//get offset for block realtime
						idx = 11;
						//find the start byte, '7' 
						int o;
						// If no 0x37 is present, o ends at the buffer length and idx points past
						// the data.
						for (o = 0; o < port.binaryData.Length; o++) {
							if (port.binaryData[o] == (byte)0x37)
								break;
						}
						// The reading starts 11 bytes past the first 0x37 start byte. For example,
						// with 0x37 at index 2 the temperature field is read from index 13 and
						// pressure from index 16.
						idx += o;
					}
					// get the values
					if (port.hasNewData()) {
						tempFreq = MemGauge.bufGetDoubleNo(idx, 3, bigEndian, port.binaryData);
						pressFreq = MemGauge.bufGetDoubleNo(idx + 3, 3, bigEndian, port.binaryData);
						if (convertFreq == true) {
							// convert the data if needed
							tempFreq = 7195000 / tempFreq * 10000.0;
							pressFreq = 7195000 / pressFreq * 10000.0;
						}
					}

					// backup the frequency incase we want them
					if (retByte || nullPressTemp) {
						// calc the running average
						if (avgIndex >= maxAverageCounts)
							avgIndex = 0;
						if (avgCounts < maxAverageCounts)
							avgCounts++;

						// The arrays hold 10 slots, so maxAverageCounts must stay at 10 or below
						// or this index overruns.
						tempAvg[avgIndex] = pressFreq;
						pressAvg[avgIndex] = tempFreq;

						double acc = 0.0;
						double acc2 = 0.0;
						for (int j = 0; j < avgCounts; j++) {
							acc += pressAvg[j];
							acc2 += tempAvg[j];
						}
						if (avgCounts != 0) {
							// Running average over the last avgCounts samples (at most
							// maxAverageCounts, default 5). tempAvg receives pressFreq and
							// pressAvg receives tempFreq, and the sums are swapped back here, so
							// tempFreq ends up as the mean of temperature readings and pressFreq
							// as the mean of pressure readings.
							tempFreq = acc / avgCounts;
							pressFreq = acc2 / avgCounts;
						}

						avgIndex++;
					}

					if (cal != null) {
						// calculate temperature and pressure
						calcTemp = cal.getCalcTemp(tempFreq);
						calcPress = cal.getCalcPress(tempFreq, pressFreq);
					}

					dtUpdatedData = DateTime.Now;

					// string for temperature and pressure
					if (mode == MEMCalibrateModeCmd) {
						line = String.Format("{0}, {1}, {2:F4}, {3:F4}\n",
							dtUpdatedData,
							tool.serialNumber,
							tempFreq, pressFreq);
					} else {
						line = String.Format("{0}, {1}, {2:F4}, {3:F4}, {4:F4}, {5:F4}\n",
							dtUpdatedData,
							tool.serialNumber,
							tempFreq, calcTemp, pressFreq, calcPress);
					}

					//catch when the event has been cleared
					if (!curStoreFlag && savingToDB)
						curStoreFlag = tool.setSavingData(savingToDB);
					else if (curStoreFlag && !savingToDB)
						curStoreFlag = tool.setSavingData(savingToDB);

					lastCombinedPoint = new GaugePoint();

					lastCombinedPoint.dt = dtUpdatedData;
					lastCombinedPoint.calcPr = calcPress;
					lastCombinedPoint.calcTe = calcTemp;
					lastCombinedPoint.tempFreq = tempFreq;
					lastCombinedPoint.pressFreq = pressFreq;

					updatedData = line;
					if (this.autoInsertPoints) {
						tool.addPoint(lastCombinedPoint);
					}
					tool.CurrentRunMgr.lastCombinedPoint = lastCombinedPoint;

					portUpdate(0, line);

					// any error messages
					if (port.hasError())
						setError(port.getError());
					else if (hasErrors())
						clearErrors();
				}
			} while (readingMode == _myMode);

			if (tool != null) {
				tool.stopRun();
			}

			clearErrors();
		}

		public bool pollNow(ref double teFreq, ref double prFreq) {
			teFreq = prFreq = 0.0;
			bool result = false;

			commandGauge((byte)'6', 6);
			port.readBinary();
			if (port.hasNewData()) {
				teFreq = MemGauge.bufGetDoubleNo(0, 3, false, port.binaryData);
				prFreq = MemGauge.bufGetDoubleNo(3, 3, false, port.binaryData);
				result = true;
				bool convertFreq = true;
				// The conversion is skipped for types 2 and 3. Unlike the polling loop, this never
				// applies to EMS or PMR tools.
				if (tool.memToolsType == 2 || tool.memToolsType == 3)
					convertFreq = false;

				if (convertFreq == true) {
					// convert the data if needed
					teFreq = 7195000 / teFreq * 10000.0;
					prFreq = 7195000 / prFreq * 10000.0;
				}


			}

			return result;
		}

		public double calcTemp(double teFreq) {
			double temp = teFreq;
			CalibrationData cal = null;
			if (tool != null && config != null && config.calData != null) {
				memTool.storedCalData = config.calData;
				cal = memTool.storedCalData;
			}
			if (cal != null) {
				// calculate temperature
				temp = cal.getCalcTemp(teFreq);
			}

			return temp;
		}

		public double calcPress(double teFreq, double prFreq) {
			double press=prFreq;
			// get the calibration data if we have it
			CalibrationData cal = null;
			if (tool != null && config != null && config.calData != null) {
				memTool.storedCalData = config.calData;
				cal = memTool.storedCalData;
			}
			if (cal != null) {
				// calculate pressure
				press = cal.getCalcPress(teFreq, prFreq);
			}

			return press;
		}

		public void cancelWrite() {
			escapeFlag = true;
		}

		public bool uploadConfig() {
			bool writeFlag = false;
			escapeFlag = false;

			// get the byte stream to write
			byte[] eout = config.createConfig();

			try {
				// set the serial port communcations parameters
				port.open();

				// config binary serial data input
				commandGauge((byte)'5', 0);
				// Up to 40 s is allowed for the gauge to acknowledge entering config mode.
				port.waitForBytes(1, 40000);

				//ok, we should be in config mode now
				for (int i = 0; i < eout.Length && !escapeFlag; i++) {
					port.write(eout[i]);
					port.flush();
					if (ConfigDelay > 0) {
						System.Threading.Thread.Sleep(ConfigDelay);
					}
				}
				// close the port and leave things the same as they
				// were when we found them
				port.close();

				writeFlag = !escapeFlag;
			} catch (Exception) {
				writeFlag = false;
			}

			return writeFlag;
		}

		public void beginProgramming(byte[] image) {
			programImage = image;
			System.Threading.Thread prog = new System.Threading.Thread(startProgramming);
			prog.Start();
		}

		public void startProgramming() {
			writeWellTestProc(programImage);
		}


		public void writeWellTestProc(byte[] image) {

			portUpdate(9, "Programming Gauge..");
			escapeFlag = false;

			port.open();
			//put into programming mode
			commandGauge((byte)'4', 0);
			System.Threading.Thread.Sleep(400);

			//ok, we should be in config mode now
			for (int i = 0; i < image.Length && !escapeFlag; i++) {
				handleData("Writing " + i.ToString() + " of " + image.Length.ToString());
				// After byte 102 the gauge erases a sector, so writing pauses 400 ms.
				if (i == 102) {
					//wait for PMR to erase a sector
					System.Threading.Thread.Sleep(400);
				}
				port.write(image[i]);
				port.flush();
				if (WTProcDelay > 0) {
					System.Threading.Thread.Sleep(WTProcDelay);
				}
			}

			// Cancelling leaves the port open and the gauge in programming mode.
			if (escapeFlag) {
				return;
			}

			handleData("Waiting on gauge to reply...");
			// Erasing can take up to three minutes. A reply byte confirms the procedure was
			// accepted, after which it is read back with command 50.
			port.waitForBytes(1, 180000);

			// verify that we wrote the well test procedure
			handleData("Checking for data on port...");
			if (port.hasNewData()) {
				handleData("Waiting for port to finish...");
				port.waitForQuiet(150);
				config.wellTestProcData = readMemory(50, 0);
			} else {
				StringBuilder ss = new StringBuilder();

				ss.Append("Timed out waiting for tool to erase\n" +
					"Tool may not be erased\n\n");
				ss.Append("* Battery voltage may be low\n\n");
				ss.Append("* Well Test Procedure delay may be too short\n" +
					" (Increase the delay in the tool preferences)\n\n");
				ss.Append("Turn Tool Power OFF then ON");
				setError(ss.ToString());
				portUpdate(2, ss.ToString());
			}

			handleData("Closing port...");
			portUpdate(10, "Done Programming");
			port.close();
		}

		// erase the memory and set the counter to zero
		public bool eraseTool() {
			// Non-PMR tools report success without sending anything.
			if (!isPMR()) {
				// all other tools undefined
				return true;
			}

			bool writeFlag = false;

			try {
				port.open();

				// config binary serial data input
				port.setToText();

				commandGauge((byte)'I', 0);
				// The wait count is 0, so only what arrives within the 120 ms timeout is examined.
				port.waitForBytes(0, 120);
				if (port.hasNewData()) {
					string ss = port.getAllLinesReceived();
					if (ss.IndexOf("erase done") >= 0) {
						writeFlag = true;     // short write
						// A "fail" at index 0 is not detected, because the test is > 0.
						if (ss.IndexOf("fail") > 0) {
							writeFlag = false;
							if (ss.IndexOf("mem0") >= 0) {
								setError("Memory chip #0 failed to erase\r\n");
							} else if (ss.IndexOf("mem1") >= 0) {
								setError("Memory chip #1 failed to erase\r\n");
							}
						}
					}
				}
				// close the port and leave things the same as they
				// were when we found them
				port.close();

			} catch (Exception) {
				// stop data communication with tool
				writeFlag = false;
			}

			return writeFlag;
		}

		public void determineType() {
			reader = new System.Threading.Thread(startDetermineType);
			reader.Start();
		}


		public void startDetermineType() {
			bool goodRead = false;
			int tryCount = 0;
			string startString;
			string prefix;
			int byteread = 12;

			// before we start reading, need to sleep the thread, so that it waits until the
			// reader thread is done, the reader thread is the one that closes the port too
			System.Threading.Thread.Sleep(6000);

			// set the serial port communications parameters
			port.setToBinary(17000);
			startString = "115200;N;8;1;None";
			prefix = "PMR";

			try {
				// Tries 115200 baud expecting a PMR (12-byte ID), then 57600 baud expecting a QMR
				// (9-byte ID).
				while (tryCount < 2) {
					if (tryCount == 1) {
						port.close();
						startString = "57600;N;8;1;None";// Baud the 85A-S1
						prefix = "QMR";
						byteread = 9;
					}
					bool reading = false;

					port.setCommString(startString);
					do {
						// do the reading
						port.open();

						// check if it was opened correctly
						if (port.hasError()) {
							portUpdate(2, string.Format("Error Reading {0}...\n", port.port));
							return;
						}

						commandGauge((byte)'C', 12);
						port.readBinary();

						//parse the results
						string ss = System.Text.Encoding.ASCII.GetString(port.binaryData, 0, byteread);

						if (ss.Contains("75A") || ss.Contains("85A")) {
							BaseGauge newtool = GaugeTypes.getGauge(prefix);
							// Hack to fix modelExpected
							modelExpected = prefix;
							setTool(newtool);
							try {
								MemGauge memtool = (MemGauge)newtool;
								memtool.serialNumber = memtool.toolConfigGaugeSN;
							}
							catch (Exception) { }
							// don't save data
							setSaveToDB(false);
							// because we just read configure it asks us not to
							if (!hasToolInfo()) {
								startReadTool();
							}
							goodRead = true;
						}
					} while (!goodRead && reading);
					port.close();

					if (goodRead)
						break;
					tryCount++;

				}

				if (!goodRead) {
					portUpdate(4, string.Format("No Gauge Found on {0}...\n", port.port));
				} else {
					portUpdate(3, string.Format("Found {0} on {1}...\n", modelExpected, port.port));
				}


			} catch (Exception e) {
				portUpdate(2, string.Format("Error Reading {0}...{1}\n", port.port, e.Message));
			}

		}
	}
}
