/*
 * Declares the enumerations shared by the gauge code: reading types and unit codes, storage modes,
 * point types, feature flags, Modbus word order, calibration types, motor sensors, time formats
 * and reading-mode states. Several enums give a second name to an existing value, and those names
 * compare equal.
 */
namespace MELDARA.Gauge
{
    public enum OEMLoudType
    {
        SN = 0,
        Time = 0x01,
        Count = 0x02,
        Vibe = 0x03,
        Temp = 0x04,
        Volt = 0x05,
        Amps = 0x06,
        Flow = 0x07,
        Cond = 0x08,
        Press = 0x09,
        Temperature = Temp, Press_0_1 = Press, Vibration = Vibe
    }

    public enum OEMLoudUnitType
    {
        /// <summary>
        /// Unit codes step by 4 up to Flow (0x10), then jump to 0x18 and 0x20; the aliases reuse
        /// the Temp, Press and Count values.
        /// </summary>
        Count = 0x00,
        Temp = 0x04,
        Volt = 0x08,
        Amps = 0x0C,
        Flow = 0x10,
        Cond = 0x18,
        Press = 0x20,
        Ieee754Float = Temp, IeeeFloat0_1 = Press, None = Count
    }  

    public enum GaugeStorageMode
    {
	    SQLTable = 0,
	    Binary,
	    Text,
        /// <summary>
        /// Members after Text number on from it, so SERIAL is 3 and GAUGES_AND_DATA is 13.
        /// </summary>
        SERIAL, TRANSIENT, TEXT, DB, DataComplete, R900PC, v3dot00, Ram, Teac, STATISTIC, GAUGES_AND_DATA
    };

    public enum GaugePointType
    {
        Combined = 0,
        Single = 1,
        BurnIn = 2,
        AUDIT = 3
    };

    public enum GaugeFeature
    {
            /// <summary>
            /// Numbered from 0 in declaration order, from Memory at 0 through Wye at 24.
            /// </summary>
            Memory = 0,
            Discharge,
            Vibration,
            MotorRTD,
            NoRealTime,
            ITempFreq,
            ITemp,
            IPressFreq,
            IPress,
            DTempFreq,
            DTemp,
            DPressFreq,
            DPress,
            VibT,
            VibX,
            VibY,
            VibZ,
            WaterCut,
            LineVolt,
            Leakage,
            TwoWay,
            Flow,
            Spare,
            None,
            Wye
    }

    public enum GaugeModbusOrder { AB = 0, BA = 1 }

    public enum eCalibrationType { None = 0, Standard = 1, TwoPoint = 2 }

    /// <summary>
    /// Same order as ESPChannel.motorTempSensorDesc.
    /// </summary>
    public enum eMotorTempSensors { RTD = 0, ThermocoupleJ, ThermocoupleK, UserDefined }

    /// <summary>
    /// GIC time formats, in the order of the time format list; REALTIME needs the clock.
    /// </summary>
    public enum timeFormat { DeltaHours = 0, DeltaMinutes, DeltaSeconds, DDDHHMMSS, REALTIME }

    public enum GaugeReadingMode
   {
        Unknown = 0,
        Info,
        StartCalibration,
        Calibrate,
    	StartAudit,
        Audit,
        Binary,
        Measurment,
        StartDownload,
        Download,
        StartUpload,
        Upload,
        Done,
        Error,
        StartInfo,
    	StartFrequency,
        Frequency,
        Stopping,
        Pausing,
        Paused,
        Resetting,
        None, HighSpeed, LowPower, SensorAudit, SensorConfig, RawData,
        /// <summary>
        /// PAUSED and STOPPED alias Paused (19) and Stopping (17). Members after an alias count on
        /// from it, so IN_PROGRESS, SUSPENDED and IDLE are 18, 19 and 20, equal to Pausing, Paused
        /// and Resetting.
        /// </summary>
        CLOSING, CLOSED, PAUSED = Paused, STOPPED = Stopping, IN_PROGRESS, SUSPENDED, IDLE
   }
}
