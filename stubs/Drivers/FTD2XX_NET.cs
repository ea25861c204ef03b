// Stand-in for FTDI's managed driver wrapper (FTD2XX_NET, FTD2XX.DLL), which has no FTDI driver
// here: it reports no devices, so callers find no FTDI ports to list or reset.
namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS { FT_OK = 0, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED }

        public class FT_DEVICE_INFO_NODE
        {
            public string Description = "";
        }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = 0;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByIndex(uint index)
        {
            return FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS GetCOMPort(out string ComPortName)
        {
            ComPortName = "";
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS ResetDevice() { return FT_STATUS.FT_DEVICE_NOT_OPENED; }
        public FT_STATUS ResetPort() { return FT_STATUS.FT_DEVICE_NOT_OPENED; }
        public FT_STATUS CyclePort() { return FT_STATUS.FT_DEVICE_NOT_OPENED; }
        public FT_STATUS Close() { return FT_STATUS.FT_OK; }
    }
}
