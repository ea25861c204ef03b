namespace MELDARA.Gauge
{
    /// <summary>
    /// Wire type codes; values are fixed by the protocol, so do not renumber.
    /// </summary>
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
        Press = 0x09
    }

    /// <summary>
    /// Unit codes step by 4 except Cond and Press; keep values as they are.
    /// </summary>
    public enum OEMLoudUnitType
    {
        Count = 0x00,
        Temp = 0x04,
        Volt = 0x08,
        Amps = 0x0C,
        Flow = 0x10,
        Cond = 0x18,
        Press = 0x20
    }  

    /// <summary>
    /// Stored by number. Values follow declaration order, so new members go at the end.
    /// </summary>
    public enum GaugeStorageMode
    {
	    SQLTable = 0,
	    Binary,
	    Text
    };

    public enum GaugePointType
    {
        Combined = 0,
        Single = 1,
        BurnIn = 2
    };

    /// <summary>
    /// Values are implicit and follow declaration order. Inserting a member shifts every value
    /// after it.
    /// </summary>
    public enum GaugeFeature
    {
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

    /// <summary>
    /// Implicit values from 0 upward. Appending keeps existing values stable.
    /// </summary>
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
        Resetting
   }
}
