namespace MELDARA.CommonUI
{
    /// <summary>
    /// Kind of data passed to Charting.openData/closeData; the methods do not use it.
    /// </summary>
    public enum ChartingDataType
    {
    }
}
