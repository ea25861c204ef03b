using System;
using System.Collections.Generic;
using System.Threading;
using FTD2XX_NET;

namespace MELDARA.Gauge
{
	public class FTDIHelper
	{
		private FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList;
		private UInt32 ftdiDeviceCount;
		private string[] portNames;
		
		public FTDIHelper() {
			
		}
		
		/// <summary>
		/// Returns true once the named port is found and reset, and tries up to 3 times. The wait
		/// between attempts happens only when the port is not in the list.
		/// </summary>
		public bool resetPort(string name)
		{
			UInt32 ftIndexToTOpen = 0;
			bool tryAgain = false;
			int attempt = 3;
			
			do {
				initFTDI();
				if (ftdiDeviceList != null)
				{
					ftIndexToTOpen = 0;
					FTDI.FT_DEVICE_INFO_NODE foundNode = null;
					
					for (int index = 0; index < ftdiDeviceList.Length; index ++)
					{
						// portNames lines up one-to-one with ftdiDeviceList; initFTDI keeps
						// the list only when the names were read.
						if (portNames[index].Equals(name))
						{
							foundNode = ftdiDeviceList[index];
							break;
						}
						// The running index becomes the device index passed to OpenByIndex.
						ftIndexToTOpen += 1;
					}

					if (foundNode != null)
					{   
						FTDI ftdiDevice = new FTDI();
						
						//now reseting it
						ftdiDevice.OpenByIndex(ftIndexToTOpen);
						ftdiDevice.ResetDevice();
						ftdiDevice.ResetPort();
						ftdiDevice.CyclePort();
						ftdiDevice.Close();
						
						tryAgain = true;
					}
					else
					{
						tryAgain = false;
						
						//if not found, means some other program has it open. Best thing I could do here is to just try a few times 
						FTDI ftdiDevice = new FTDI();
						ftdiDevice.CyclePort();
						ftdiDevice.Close();
						Thread.Sleep(2000);
					}
				}
				if (tryAgain) break;
			} while (--attempt > 0);
			
			return tryAgain;
		}
		
		public void checkFTDI(List<PortStatus> ports)
		{
			initFTDI();
			if (ftdiDeviceList != null)
			{
				for (UInt32 index = 0; index < ftdiDeviceList.Length; index ++)
				{
					for (int i = 0; i < ports.Count; i++)
					{
						// Port names match regardless of case, and only the first matching entry
						// takes each description.
						if (portNames[index].Equals(ports[i].Port, StringComparison.CurrentCultureIgnoreCase))
						{
							ports[i].description = ftdiDeviceList[index].Description;
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Rebuilds the device list and the parallel COM port names. Any exception is swallowed, so
		/// the results may be incomplete.
		/// </summary>
		public void initFTDI()
		{
			try 
			{
				ftdiDeviceCount = 0;
				ftdiDeviceList = null;
				portNames = null;
				FTDI myFtdiDevice = new FTDI();

				FTDI.FT_STATUS ftStatus = myFtdiDevice.GetNumberOfDevices(ref ftdiDeviceCount);
				
				if ((ftStatus == FTDI.FT_STATUS.FT_OK) && (ftdiDeviceCount > 0))
				{
					// When no devices are found, the list and names stay empty.
					ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];
					ftStatus = myFtdiDevice.GetDeviceList(ftdiDeviceList);
					string comPort = "";
					portNames = null;
					if (ftStatus == FTDI.FT_STATUS.FT_OK)
					{
						portNames = new string[ftdiDeviceCount];
						for (UInt32 index = 0; index < ftdiDeviceCount; index ++)
						{
							comPort = "";
							// Each device must be opened to read its COM port name, and is closed
							// again right after.
							myFtdiDevice.OpenByIndex(index);
							myFtdiDevice.GetCOMPort(out comPort);
							portNames[index] = comPort;
							myFtdiDevice.Close();
						}
					}
					else
					{
						ftdiDeviceList = null;
					}
				}
			}
			catch (Exception)
			{
				ftdiDeviceList = null;
			}
		}
	}
}
