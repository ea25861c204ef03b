namespace MELDARA.Common
{
    /// <summary>
    /// Kinds of progress meter events. Names used by the different parts for the same meaning share a value.
    /// </summary>
    public enum ProgressMeterEventType
    {
        close = 0, CLOSE = close, meterClose = close, Success = close, Terminate = close,
        error = 1, ERROR = error, Error = error,
        message = 2, MESSAGE = message, Message = message, TextMessage = message,
        percent = 3, UPDATE = percent,
        setBarMax = 4,
        setStep = 5,
        meterIncrement = 6,
        meterEnd = 7, END = meterEnd, End = meterEnd,
        SHOW = 8,
        ProgressStart = 9,
        Progress = 10,
        Button = 11,
        Complete = 12
    }
}
