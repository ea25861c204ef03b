-- Tables the code reads and writes. MariaDB with sql_mode=MSSQL and lower_case_table_names=1.
CREATE DATABASE IF NOT EXISTS caldata;
CREATE DATABASE IF NOT EXISTS grcoffice;
USE caldata;

CREATE TABLE Controllers (ControllerID INT AUTO_INCREMENT PRIMARY KEY, Location VARCHAR(50), Type VARCHAR(50),
  Model VARCHAR(50), SerialNumber VARCHAR(50), Comm VARCHAR(100), Config VARCHAR(255), Enabled CHAR(1) DEFAULT 'Y',
  ReadOnly CHAR(1) DEFAULT 'N', Name VARCHAR(100), MachineName VARCHAR(100), MinSetPoint DOUBLE DEFAULT 0,
  MaxSetPoint DOUBLE DEFAULT 0, MinTolerance DOUBLE DEFAULT 0, MaxTolerance DOUBLE DEFAULT 0, MaxRiseTime DOUBLE DEFAULT 0,
  MaxFallTime DOUBLE DEFAULT 0, MinFailPointPercent DOUBLE DEFAULT 0, MaxFailPointPercent DOUBLE DEFAULT 0,
  AmbientPressOffset DOUBLE DEFAULT 0, AddressOfReading INT DEFAULT 0, AddressOfSetPoint INT DEFAULT 0,
  IsModbus CHAR(1) DEFAULT 'N', ModbusAddress INT DEFAULT 0, Multiplier DOUBLE DEFAULT 1);

CREATE TABLE CtrlCorrection (CtrlCorrectionID INT AUTO_INCREMENT PRIMARY KEY, EffectiveDate DATETIME, ControllerID INT,
  FitType VARCHAR(20), EqnOrder INT, c1 DOUBLE, c2 DOUBLE, c3 DOUBLE, c4 DOUBLE, c5 DOUBLE, c6 DOUBLE,
  Comments VARCHAR(255), IsBaseGauge CHAR(1) DEFAULT 'N');
CREATE TABLE CtrlCorrectionDtl (CtrlCorrectionDtlID INT AUTO_INCREMENT PRIMARY KEY, CtrlCorrectionID INT, x DOUBLE, y DOUBLE);

CREATE TABLE CalBatch (CalBatchID INT AUTO_INCREMENT PRIMARY KEY, Location VARCHAR(50), CalBatch VARCHAR(50),
  CalBatchType VARCHAR(50), Operator VARCHAR(50), OperatorID INT, Status VARCHAR(20), Bath VARCHAR(100),
  PressureSystem VARCHAR(100), BathComm VARCHAR(100), PressComm VARCHAR(100), TotalSteps INT, StepGaugeType VARCHAR(50),
  PressureLevel VARCHAR(50), TempLevel VARCHAR(50), CurrentStep INT DEFAULT 0, StartDate DATETIME, RestartDate DATETIME,
  EndDate DATETIME, Elapsed DOUBLE, StorageRate DOUBLE, StorageRetention DOUBLE, StorageSelection VARCHAR(50),
  FinishedTempSetPoint DOUBLE, FinishedPressSetPoint DOUBLE);
CREATE TABLE CalBatchDtl (CalBatchDtlID INT AUTO_INCREMENT PRIMARY KEY, CalBatchID INT, GaugeID INT DEFAULT 0,
  GaugeSN VARCHAR(50), ComPort VARCHAR(100), InProcessID INT DEFAULT 0, Position VARCHAR(20), AutoConfig CHAR(1),
  TempSrc VARCHAR(50), WorkOrder VARCHAR(50), Comment VARCHAR(255), AmbientPressOffset DOUBLE DEFAULT 0,
  PressSrc VARCHAR(50), Status VARCHAR(20), XferDtlID INT DEFAULT 0, XferFromDtlID INT DEFAULT 0);
CREATE TABLE CalBatchExtra (CalBatchExtraID INT AUTO_INCREMENT PRIMARY KEY, CalBatchID INT, ExtraName VARCHAR(50),
  ExtraValue VARCHAR(255));
CREATE TABLE CalBatchSteps (CalBatchStepsID INT AUTO_INCREMENT PRIMARY KEY, CalBatchID INT, TempPoint DOUBLE,
  GroupType VARCHAR(20), Seq INT, ValueType VARCHAR(20), Value DOUBLE, Time DOUBLE, StepType VARCHAR(20),
  Enabled CHAR(1), Started DATETIME, Ended DATETIME, StartEstimate DATETIME, EndEstimate DATETIME, Paused DATETIME,
  Restart DATETIME, LastAdj DATETIME, LastUpdate DATETIME, PausedReason VARCHAR(255), Elapsed DOUBLE);
CREATE TABLE CalTimes (CalTimesID INT AUTO_INCREMENT PRIMARY KEY, GaugeType VARCHAR(50), PressureLevel VARCHAR(50),
  TempLevel VARCHAR(50), PressController VARCHAR(50), Seq INT, TempPoint DOUBLE, GroupType VARCHAR(20), ValueType VARCHAR(20),
  Value DOUBLE, Time DOUBLE, StepType VARCHAR(20));
CREATE TABLE ControllerNIST (ControllerNISTID INT AUTO_INCREMENT PRIMARY KEY, ControllerID INT, Certificate VARCHAR(50),
  CalibrationDate DATETIME, DueDate DATETIME);

CREATE TABLE Gauges (GaugeID INT AUTO_INCREMENT PRIMARY KEY, GaugeSN VARCHAR(50), Model VARCHAR(50), GaugeType VARCHAR(50),
  MemToolsType INT DEFAULT 0, Sensor VARCHAR(50), Sensor2 VARCHAR(50), Sensor3 VARCHAR(50), Firmware VARCHAR(50),
  ConfigDate DATETIME, WorkOrder VARCHAR(50), FirmwareDate VARCHAR(50), BatterySN VARCHAR(50));
CREATE TABLE GaugeSensors (SensorID INT AUTO_INCREMENT PRIMARY KEY, GaugeID INT, GaugeSN VARCHAR(50), SensorName VARCHAR(50),
  SensorSN VARCHAR(50), Firmware VARCHAR(50), FirmwareDate VARCHAR(50), InProcessID INT DEFAULT 0, PCB_SN VARCHAR(50),
  CalHdrID INT DEFAULT 0, Transducer VARCHAR(50), TempRange INT DEFAULT -1, OperatorName VARCHAR(50));
CREATE TABLE BaseGaugeTypes (ID INT AUTO_INCREMENT PRIMARY KEY, GaugeType VARCHAR(50), GaugeFamily VARCHAR(50),
  NickName VARCHAR(50), ComType VARCHAR(20), Active CHAR(1) DEFAULT 'Y');
CREATE TABLE GaugeAccuracy (GaugeAccuracyID INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(50), Gauges VARCHAR(255),
  ModelType VARCHAR(50), MinPressure DOUBLE, MaxPressure DOUBLE, CurveFit CHAR(1), HysteresisTest CHAR(1),
  RepeatTest CHAR(1), MaxCFPressError DOUBLE, MaxHysteresisError DOUBLE, MaxRepeatError DOUBLE,
  MaxOverallPressError DOUBLE, MaxCFTempError DOUBLE, AuditTemps VARCHAR(100), AuditPressPoints VARCHAR(255),
  MaxAuditPressError DOUBLE, MaxAuditTempError DOUBLE, CustomerCertificate CHAR(1), SendCalData CHAR(1),
  CurveFitIndex INT);
CREATE TABLE GaugeAnotations (GaugeAnotationsID INT AUTO_INCREMENT PRIMARY KEY, LinkType INT, LinkKey INT,
  LinkKeyDt DATETIME, Content TEXT);

CREATE TABLE GaugeRun (GaugeRunID INT AUTO_INCREMENT PRIMARY KEY, GaugeID INT, GaugeSN VARCHAR(50), GaugeType VARCHAR(50),
  CalBatchDtlID INT, CalDataID INT, WellID INT, Started DATETIME, Ended DATETIME, DataType VARCHAR(10), PointType VARCHAR(10),
  Source VARCHAR(50), TempSrc VARCHAR(50), Path VARCHAR(255), PointCount INT);
CREATE TABLE GaugeRunHdr (GaugeRunHdrID INT AUTO_INCREMENT PRIMARY KEY, GaugeRunID INT, Seq INT, VarName VARCHAR(100),
  VarValue VARCHAR(255));
CREATE TABLE GaugeCombinedPt (GaugeCombinedPtID INT AUTO_INCREMENT PRIMARY KEY, GaugeRunID INT, Seq INT, DT DATETIME,
  ET DOUBLE, ExtTemp DOUBLE, ExtPress DOUBLE, TempFreq DOUBLE, PressFreq DOUBLE, CalcTe DOUBLE, CalcPr DOUBLE,
  DischTempFreq DOUBLE, DischPressFreq DOUBLE, DischCalcTe DOUBLE, DischCalcPr DOUBLE, VibeTempFreq DOUBLE, VibeCalcTe DOUBLE,
  VibeX DOUBLE, VibeY DOUBLE, MotorRTDOhms DOUBLE, MotorRTDCalc DOUBLE, LineADC DOUBLE, LineVolt DOUBLE, WaterCut DOUBLE,
  Spare1 DOUBLE, Flow DOUBLE);

CREATE TABLE CalHdr (CalHdrID INT AUTO_INCREMENT PRIMARY KEY, GaugeID INT, SensorID INT, GaugeSN VARCHAR(50),
  SensorSN VARCHAR(50), SensorName VARCHAR(50), SensorType CHAR(1), Model VARCHAR(50), CalDate DATETIME, DateCalib VARCHAR(50),
  DateVerified VARCHAR(50), Rev INT, CalibType INT, NoPrPts INT, NoTePts INT, NoTemps INT, PrFit INT, TeFit INT,
  PrFitTe INT, PrGenMode INT, TeGenMode INT, OverallError DOUBLE, CurveFitError DOUBLE, PrHyst DOUBLE,
  LTPrRepeat DOUBLE, TempError DOUBLE, AuditPressError DOUBLE, AuditTempError DOUBLE, GaugePR VARCHAR(50),
  PFreqMult DOUBLE, POffset DOUBLE, PScaleFactor DOUBLE, TFreqMult DOUBLE, TOffset DOUBLE, TScaleFactor DOUBLE,
  MotorTempFlag INT, MotorTempResistor DOUBLE, AuditHdrID INT, Source VARCHAR(50), Path VARCHAR(255));
CREATE TABLE CalCoeffs (CalCoeffsID INT AUTO_INCREMENT PRIMARY KEY, CalHdrID INT, Type CHAR(1), Seq INT,
  Temperature DOUBLE, TempFreq DOUBLE, TempFreqAdj DOUBLE, TempFreqAvg DOUBLE, CalibTemp DOUBLE, TC0 DOUBLE, TC1 DOUBLE,
  C0 DOUBLE, C1 DOUBLE, C2 DOUBLE, C3 DOUBLE, C4 DOUBLE, C5 DOUBLE, C6 DOUBLE, C7 DOUBLE);
CREATE TABLE CalPoints (CalPointsID INT AUTO_INCREMENT PRIMARY KEY, CalHdrID INT, Type CHAR(1), Seq INT, StepType CHAR(1),
  PrIdx INT, TeIdx INT, ExtPressure DOUBLE, ExtTemp DOUBLE, PressFreq DOUBLE, TempFreq DOUBLE, PressCalc DOUBLE,
  TempCalc DOUBLE, PressError DOUBLE, TempError DOUBLE, RawDataDtlID INT, RunIdx INT);
CREATE TABLE AuditHdr (AuditHdrID INT AUTO_INCREMENT PRIMARY KEY, CalHdrID INT, Revision INT, OrigProgram VARCHAR(50),
  ReportDate DATETIME, RawPathName VARCHAR(255), RawTestName VARCHAR(100), CalibSN VARCHAR(50),
  CalibPathName VARCHAR(255), ToolType TINYINT UNSIGNED, NoPrAuditPts TINYINT UNSIGNED, NoTeAuditPts TINYINT UNSIGNED,
  TableRevision TINYINT UNSIGNED, CalibRevision TINYINT UNSIGNED, AsciiFlag CHAR(1));

CREATE TABLE DefaultESPConfigHdr (ESPConfigHdrId INT AUTO_INCREMENT PRIMARY KEY, PartNumber VARCHAR(50), TwoWay BIT,
  Stream BIT, Model VARCHAR(50), Press VARCHAR(20), Temp VARCHAR(20), EfectiveDate DATETIME, Operator VARCHAR(50));
CREATE TABLE DefaultESPConfigChans (ESPConfigChanId INT AUTO_INCREMENT PRIMARY KEY, ESPConfigHdrId INT, ConfigType VARCHAR(20),
  ChanNumber INT, ChanName VARCHAR(50), Enabled BIT, DataLen INT, Decimals INT, Type INT, WarmTime INT, GateTime INT,
  StreamEnabled BIT, StreamLen INT);

CREATE TABLE BatteryPack (BatteryPackID INT AUTO_INCREMENT PRIMARY KEY, BatterySN VARCHAR(50), LastChange DATETIME,
  RemainingLife DOUBLE, MaxBatteryLife DOUBLE);
CREATE TABLE BatteryUsage (BatteryUsageID INT AUTO_INCREMENT PRIMARY KEY, BatteryPackID INT, DT DATETIME, MaxTemp DOUBLE,
  Power DOUBLE, Duration DOUBLE, Tool TINYINT UNSIGNED);
CREATE TABLE Wells (WellID INT AUTO_INCREMENT PRIMARY KEY, Latitude DOUBLE, Longitude DOUBLE, Owner VARCHAR(100),
  Description VARCHAR(255), Type VARCHAR(50));
CREATE TABLE WellLog (WellID INT AUTO_INCREMENT PRIMARY KEY, GaugeID INT, DT DOUBLE, Depth DOUBLE, ExtTemp DOUBLE,
  ExtPressure DOUBLE);
CREATE TABLE WellTestProc (WellTestProcID INT AUTO_INCREMENT PRIMARY KEY, ProcName VARCHAR(100), TotalSamples INT,
  TotalTime DOUBLE, GaugeRunID INT, GaugeID INT, Loaded DATETIME);
CREATE TABLE WellTestProcDtl (WellTestProcDtlID INT AUTO_INCREMENT PRIMARY KEY, WellTestProcID INT, Seq INT, ITime DOUBLE,
  SampleRate DOUBLE);
CREATE TABLE GClassSerial (id INT AUTO_INCREMENT PRIMARY KEY, [Date] DATETIME, LocationID INT, UserID INT,
  Reason VARCHAR(255), Comments VARCHAR(255), Name VARCHAR(100), ValKey VARCHAR(50), BlobValue LONGBLOB);

USE grcoffice;
CREATE TABLE InProcess (ID INT AUTO_INCREMENT PRIMARY KEY, [Serial Number] VARCHAR(50), Model VARCHAR(50),
  [Work Order] VARCHAR(50), Pressure VARCHAR(20), Temperature VARCHAR(20), Status VARCHAR(50), Calibration VARCHAR(50),
  [Start P-Cal] VARCHAR(50), [estimated completion] VARCHAR(50), [Over all] VARCHAR(20), [Curve Fit Error] VARCHAR(20),
  Hysteresis VARCHAR(20), [Repeat] VARCHAR(20), [Max Temp Error] VARCHAR(20), [Audit Press] VARCHAR(20),
  [Audit Temp] VARCHAR(20), [Curve Type] VARCHAR(50), [T Fit] VARCHAR(20), [P Fit] VARCHAR(20), DACSStatus VARCHAR(50));
CREATE TABLE espcertificates (ID INT AUTO_INCREMENT PRIMARY KEY, Serial VARCHAR(50));
