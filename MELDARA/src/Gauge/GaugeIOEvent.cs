using System;

namespace MELDARA.Gauge
{
    /// <summary>
    /// Event sent by gauge IO, port status and port manager listeners. type is one of the int
    /// codes below; obj carries the PortStatus for found, model, serial and port events.
    /// </summary>
    public class GaugeIOEvent : EventArgs
    {
        public int type;
        public string message;
        public object obj;

        public GaugeIOEvent(int type, string message)
        {
            this.type = type;
            this.message = message;
        }

        public GaugeIOEvent(int type, string message, object obj)
            : this(type, message)
        {
            this.obj = obj;
        }

        /// <summary>
        /// Codes seen by the memory download and file open screens.
        /// </summary>
        public static class IOType
        {
            public const int MEM_BEGIN = GaugeIOEventType.STATUS_MESSAGE;
            public const int TELEGRAM_END = GaugeIOEventType.FOUND;
            public const int MEM_END = GaugeIOEventType.DONE;
            public const int OPENFILEPROGRESS = GaugeIOEventType.PERCENT;
            public const int OPENFILE_COMPLETE = GaugeIOEventType.OPENFILE_COMPLETE;
            public const int TELEGRAM_RETRYSTART = GaugeIOEventType.RETRY_START;
        }

        /// <summary>
        /// Codes seen by the firmware update screen.
        /// </summary>
        public static class eventType
        {
            public const int ERROR = GaugeIOEventType.ERROR;
            public const int UPLOAD_REQUESTED = GaugeIOEventType.STATUS_MESSAGE;
            public const int UPLOAD_STARTED = GaugeIOEventType.UPLOAD_MESSAGE;
            public const int RESPONSE = GaugeIOEventType.UPLOAD_COMPLETE;
            public const int UPLOAD_PERCENTAGE = GaugeIOEventType.PERCENT;
        }
    }

    /// <summary>
    /// Gauge event codes, one number per meaning; names used by different screens for the same
    /// meaning share it. The numbers are the ones the gauge IO classes send as literals:
    /// 0 data, 1 status, 2 error, 3 found (its port is added), 4 not found, 5 port removed, 7 model or
    /// progress text, 8 serial or download done, 9 begin, 10 done (ProgressMeterEventType.Progress),
    /// 11 upload begin, 12 upload end, 13 percent as text, 14 file open done, 15 comm lost.
    /// </summary>
    public static class GaugeIOEventType
    {
        public const int RECEIVED_DATA = 0, NewData = 0, TransferPacketReceived = 0;
        public const int STATUS_MESSAGE = 1, StatusUpdate = 1, Terminate = 1;
        public const int ERROR = 2, Error = 2;
        public const int FOUND = 3, UploadBoardSuccessful = 3, AddingPort = 3;
        public const int NoToolFound = 4;
        public const int RemovingPort = 5;
        public const int DownloadStatusUpdate = 7;
        public const int DownloadFinished = 8;
        public const int DONE = 10, STATUS = 10, GET_READING = 10;
        public const int UPLOAD_MESSAGE = 11;
        public const int UPLOAD_COMPLETE = 12;
        public const int PERCENT = 13, NEW_PROGRESS = 13, UPLOAD_DONE = 13, PROGRESS_UPDATE = 13,
            READING_RECEVIED = 13, ReceivedPercentage = 13, MasterDebugLevel = 13;
        public const int OPENFILE_COMPLETE = 14;
        public const int MasterError = 15;
        public const int RETRY_START = 17;
    }

    /// <summary>
    /// Results a reader thread reports through portUpdate.
    /// </summary>
    public static class ThreadReadResult
    {
        public const int Other = GaugeIOEventType.RECEIVED_DATA;
        public const int Good = GaugeIOEventType.FOUND;
    }
}
