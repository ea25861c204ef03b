/*
 * Connects ModbusBase to a serial port: frames carry a CRC and no transport header, and each
 * transport call is forwarded to the SerialCommPort given to the constructor. The slave address is
 * parsed from the port's address text. open opens the port only when it is closed, raises DTR when
 * useDTR is set, and makes sure the binary receive buffer holds at least 1000 bytes.
 */
using System;

namespace MELDARA.Common {
    public class ModBus: ModbusBase
    {
        public const byte ModbusCmd_Wait = 0x05;            // custom command for wait

        public const int MaxTickCount = 2500;               //milliseconds 

        SerialCommPort port;
        public bool useDTR = true;

        /// <summary>
        /// modbus master constructor.  Set port parameter before calling this constructor.
        /// </summary>
        /// <param name="port"></param>
        public ModBus(SerialCommPort port)
        {
            this.usesCRC = true;
            this.usesTransportHdr = false;
            this.port = port;
            try
            {
                if (port.address != null)
                {
                    // Text that is not a number sets the address to 0; a null address skips the
                    // assignment.
                    this.address = int.Parse(port.address);
                }
            }
            catch (Exception)
            {
                this.address = 0;
            }
            this.record = new ModbusBase.ModBusRecord();
            this.record.data = new byte[255];
        }

        public override string portName()
        {
            return port.getPortName();
        }

        public override bool open()
        {
            if (!isOpen())
            {
                port.open();
                if (port.isOpen() && this.useDTR)
                {
                    port.setDTR();
                }
            }
            // This buffer check runs on every call, even when the port was already open.
            if (port.binaryData == null || port.binaryData.Length < 1000)
            {
                port.setToBinary(1000);
            }
            return !port.hasError();
        }

        public override bool isOpen()
        {
            if (port == null)
            {
                return false;
            }
            return port.isOpen();
        }

        public override int readData(byte[] data, int offset, int expectedBytes, int timeout)
        {
            return port.read(data, offset, expectedBytes, timeout);
        }

        public override bool writeData(byte[] data, int size)
        {
            bool result = true;
            // Bytes left from earlier traffic are cleared before the request goes out, so the next
            // read sees only the reply. The method returns true whatever the port reports.
            port.binaryClear();
            port.write(data, 0, size);
            port.flush();
            return result;
        }


        public override int waitForData(int totalTime, int timeInterval)
        {
            // Returns the port's received count at once; totalTime and timeInterval are not used.
            return port.getBinaryDataReceived();
        }

        public override void close()
        {
            port.close();
        }

        public override bool hasError()
        {
            return port.hasError();
        }

        public override string getError()
        {
            return port.getError();
        }

        public override void clearData()
        {
           port.clearBuffer();
        }

    }
}
