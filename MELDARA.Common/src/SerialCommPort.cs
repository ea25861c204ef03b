/*
 * Wraps a System.IO.Ports.SerialPort and exchanges data over it in two ways. In text mode,
 * incoming characters are split at CR/LF into entries of the received list, which callers consume
 * through readIndex. In binary modes, bytes are stored in the fixed binaryData array, tracked by a
 * write offset, a read offset and a count of unread bytes. The DataReceived handler, or a polling
 * thread under Mono, sends bytes one way or the other by currentDataMode, and Xmodem mode leaves
 * them to the XModem object. bufferLock guards the buffers, readLock serialises direct port reads,
 * and readDataEvent wakes the wait loops. Static helpers parse comm strings and list ports through
 * WMI.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.IO.Ports;
using System.Collections.Generic;
using System.Text;
using System.Management;
using System.IO;

namespace MELDARA.Common
{
    public class SerialCommPort
    {
        /// <summary>
        /// Several names are aliases of the same value: Binary and BinaryRead equal TextBin, and
        /// TextLines, Separated and modeSync equal Text. A comparison against any alias therefore
        /// matches its base member, so the DataReceived handler has only three distinct branches:
        /// Xmodem, Text and everything else.
        /// </summary>
        public enum DataMode
        {
            Text,
            Hex,
            TextBin,
            Xmodem,
            Binary = TextBin,
            BinaryRead = TextBin,
            TextLines = Text,
            Separated = Text,
            modeSync = Text
        }
        /// <summary>
        /// Only Error changes behaviour in log(): it is routed to setError and always reaches the
        /// Logger. The other types are written only while logging is true.
        /// </summary>
        public enum LogMsgType
        {
            Incoming,
            Outgoing,
            Normal,
            Warning,
            Error,
        }
        /// <summary>
        /// Defaults to text mode at 38400 baud, 8 data bits, no parity and one stop bit. port stays
        /// null until assigned, so translatePort returns "" for it.
        /// </summary>
        public SerialCommPort()
        {
            currentDataMode = DataMode.Text;
            received = new System.Collections.Generic.List<string>();
            readIndex = 0;
            speed = 38400;
            parity = System.IO.Ports.Parity.None;
            dataBits = 8;
            stopBits = System.IO.Ports.StopBits.One;
        }
        /// <summary>
        /// Port settings come only from setCommString. If parsing stops partway, fields not yet
        /// reached keep their type defaults (0 or the enum's zero value), not the 38400/8N1 used by
        /// the parameterless constructor.
        /// </summary>
        public SerialCommPort( string comstr )
        {
            currentDataMode = DataMode.Text;
            received = new System.Collections.Generic.List<string>();
            readIndex = 0;
            setCommString(comstr);
        }

        public delegate void OpenEventHandler();
        public event OpenEventHandler openCallBack;
        public delegate void CloseEventHandler();
        public event CloseEventHandler closeCallBack;
        /// <summary>
        /// Null until getNewComPort or open runs. Many methods dereference it without a null check
        /// and so need the port to have been created first.
        /// </summary>
        SerialPort comport;
        public string port;
        public int speed;
        public int dataBits;
        public System.IO.Ports.Parity parity;
        public System.IO.Ports.StopBits stopBits;
        /// <summary>
        /// Holds the last string passed to setCommString; it is used only to prefix error messages.
        /// </summary>
        public string comString = "";
        public string address;
        public DataMode currentDataMode;
        /// <summary>
        /// Holds text entries that end in CR and/or LF, except possibly the last one. addData keeps
        /// extending that last entry until a terminator arrives.
        /// </summary>
        public List<string> received;
        /// <summary>
        /// Index of the next unread entry in received. getLine advances it, and clearReadLines,
        /// getAllLinesReceived and getAllReceived reset it to 0.
        /// </summary>
        public int readIndex;
        public int rawIndex;
        public bool logging;
        /// <summary>
        /// When true, getLine returns only an entry that already holds a line terminator and leaves
        /// a partial line unread. open() also closes and reopens a port that is already open.
        /// </summary>
        public bool readByLine;
        /// <summary>
        /// Applied only in writeLine and the text branch of write(string), not in byte writes.
        /// </summary>
        public int writeDelay = 100;            // delay in ms after each write
        /// <summary>
        /// Scratch buffer for write(byte); only index 0 is ever written.
        /// </summary>
        public byte[] wbytes = new byte[10];
        /// <summary>
        /// Guards received, readIndex and all binary buffer fields. The DataReceived handler and
        /// callers touch these on different threads.
        /// </summary>
        object bufferLock = new object();
        /// <summary>
        /// Serialises reads taken straight from comport (readReceived, getAllReceived, the echo
        /// check in write(byte)) and also close and the driver discard in binaryClear.
        /// </summary>
        object readLock = new object();
        /// <summary>
        /// Pushed to comport.ReceivedBytesThreshold in open only when useDataEvents is set, and by
        /// setDataThreshHold when a port exists.
        /// </summary>
        public int defaultThreshHold = 1;
        /// <summary>
        /// Set by eventTrigger and by the binary branch of the handler. As an AutoResetEvent, each
        /// Set releases a single waiter, so the wait loops also use timeouts and recheck their
        /// conditions after every wake.
        /// </summary>
        public AutoResetEvent readDataEvent = new AutoResetEvent( false );
        /// <summary>
        /// Optional event supplied from outside, set together with readDataEvent on every
        /// eventTrigger.
        /// </summary>
        public AutoResetEvent dataEvent = null;
        public bool useDataEvents;
        /// <summary>
        /// Its messages pass through log(), so they appear only when logging is also true.
        /// </summary>
        public bool dataTracking = false;

        /// <summary>
        /// Both timeouts are in milliseconds and are copied onto comport in open and setTimeouts.
        /// </summary>
        public int writeTimeout = 500;
        public int readTimeout = 500;
        public string lastError = "";
        
        /// <summary>
        /// Allocated by setToBinary. The binary read paths and the handler index into it, so it
        /// must be allocated before binary data arrives.
        /// </summary>
        public byte[] binaryData = null;

        public const byte SoH = 0x01;   // start of packet
        public const byte STX = 0x02;   // start of text
        public const byte EOT = 0x04;   // end of transmission
        public const byte ACK = 0x06;   // Acknowledge, message accepted or received
        public const byte NAK = 0x15;   // Not acknowledge, rejected or message not recieved
        public const byte CAN = 0x18;   // Cancel, message aborted
        public const string Ctrl_Esc = "\x1b";
        public const byte Ctrl_M = 0x0D;
        public const byte Ctrl_C = 0x03;

        private char binaryProtocol = ' ';
        /// <summary>
        /// binaryMaxSize is the capacity. binaryWriteOffset is the next slot the port fills.
        /// binaryReadOffset is the next slot a reader takes. binaryDataSize counts unread bytes.
        /// binaryReceived is the running total of readBinary(int,long), which getBinaryDataReceived
        /// adds to the unread count.
        /// </summary>
        int binaryMaxSize = 0;
        int binaryDataSize = 0;
        int binaryWriteOffset = 0;
        int binaryReadOffset = 0;
        int binaryReceived = 0;
        /// <summary>
        /// Set to 1 while readReceived runs, so the DataReceived handler skips its own parse and
        /// only signals the event.
        /// </summary>
        int usingRead = 0;
        /// <summary>
        /// Time of the last handler error. Further errors inside one second update it but are not
        /// logged again.
        /// </summary>
        DateTime lastErrorRecieving = DateTime.MinValue;

        /// <summary>
        /// Static, so it is shared by every instance: setting it ends the wait loops and the open
        /// retries on all ports.
        /// </summary>
        private static bool Shutdown = false;

        public static bool shutdown
        {
            get { return Shutdown; }
            set { Shutdown = value; }
        }
        /// <summary>
        /// Marks a line that echoes what is sent. write(byte) and write(string) consume that echo,
        /// and XModem objects receive the flag.
        /// </summary>
        public bool isSingleLine;
        /// <summary>
        /// Handed to the next XModem upload and then cleared, so it affects only that one upload.
        /// </summary>
        public bool hasFirstNAK;

        public void setSingleLine( bool flag)
        {
            isSingleLine = flag;
        }
        /// <summary>
        /// Replaces the buffer with a new array of maxsize, dropping any unread bytes, and resets
        /// all offsets. It switches to TextBin so the handler fills binaryData instead of the line
        /// list. binaryReceived is left as it was.
        /// </summary>
        public void setToBinary( int maxsize )
        {
            binaryProtocol = ' ';
            currentDataMode = DataMode.TextBin;
            binaryData = new byte[maxsize];
            binaryReadOffset = 0;
            binaryWriteOffset = 0;
            binaryDataSize = 0;
            binaryMaxSize = maxsize;
        }
        public void setProtocol( char type )
        {
            binaryProtocol = type;
        }
        public void setToText()
        {
            currentDataMode = DataMode.Text;
        }
        public event EventHandler listener;
        /// <summary>
        /// Raises listener with a progress event, reporting 100 as the percent.
        /// </summary>
        public void sendMessage( ProgressMeterEventType type, string message )
        {
            if (listener != null)
                listener(this, ProgressMeterEvent.meterEvent(type, message, 100));
        }
        /// <summary>
        /// Same as the overload above, with the percent supplied by the caller.
        /// </summary>
        public void sendMessage(ProgressMeterEventType type, string message, double percent )
        {
            if (listener != null)
                listener(this, ProgressMeterEvent.meterEvent(type, message, percent));
        }
        /// <summary>
        /// Stores the count for later opens and applies it to a port that already exists.
        /// </summary>
        public void setDataThreshHold(int count)
        {
            defaultThreshHold = count;
            if (comport != null)
                setThreshold(count);
        }
        /// <summary>
        /// Mono does not implement the threshold and throws; its ports keep their default of 1 byte.
        /// </summary>
        private void setThreshold(int count)
        {
            try
            {
                comport.ReceivedBytesThreshold = count;
            }
            catch (NotImplementedException)
            {
            }
        }
        /// <summary>
        /// Receives a file with XModem in Xmodem mode, so the DataReceived handler leaves the bytes
        /// for the XModem object, and then restores the mode it had before. The mode is also
        /// restored if XModemReceive throws.
        /// </summary>
        public byte[] xmodemDownload(bool useCRC)
        {
            DataMode sm = currentDataMode;
            currentDataMode = DataMode.Xmodem;
            // The XModem object reads and writes comport directly. The handler returns early in
            // Xmodem mode, so it does not compete for those bytes.
            XModem xmodem = new XModem(comport);
            xmodem.singleLine = isSingleLine;
            // listener is attached only if it is non-null at the time of the call.
            if (listener != null)
                xmodem.PacketReceived += listener;
            byte[] rc;
            try
            {
                rc = xmodem.XModemReceive(useCRC);
            }
            finally
            {
                currentDataMode = sm;
            }
            return rc;
        }
        /// <summary>
        /// Uploads without padding.
        /// </summary>
        public bool xmodemUpload( byte[] bytes, int offset, int len )
        {
            return xmodemUpload(bytes, offset, len, false);
        }
        /// <summary>
        /// Makes up to two transmit attempts, with a 500 ms pause after each failure. An error
        /// message containing "cancel" ends it after the first attempt. Exceptions are recorded in
        /// lastError and reported to listener, never rethrown. Afterwards pending input is drained
        /// and the previous mode restored.
        /// </summary>
        public bool xmodemUpload( byte[] bytes, int offset, int len, bool padWithFF )
        {
            bool rc = false;
            DataMode sm = currentDataMode;
            // The loop runs while --tries stays positive: attempt one, tries becomes 1, attempt
            // two, tries becomes 0 and the loop exits. A cancel sets -1, which --tries turns into
            // -2, so no retry follows.
            int tries = 2;
            currentDataMode = DataMode.Xmodem;
            XModem xmodem = new XModem( comport );
            xmodem.singleLine = isSingleLine;
            xmodem.hasFirstNAK = hasFirstNAK;
            // Cleared at once so the flag covers only this call, whatever the outcome.
            hasFirstNAK = false;
            xmodem.padWithFF = padWithFF;
            if (listener != null)
                xmodem.PacketSent += listener;
            lastError = "";
            double percent = 0;
            do
            {
                try
                {
                    int xrc = xmodem.XmodemTransmit(bytes, offset, len);
                    // XmodemTransmit returns the number of bytes it sent; any count below len
                    // counts as a failed attempt.
                    if (xrc < len)
                    {
                        setError(String.Format("rc = {0} Bytes Len={1}. {2}. Packets={3} BytesSent={4} BytesRead={5}",
                            xrc, len, xmodem.errorMsg, xmodem.packetsSent, xmodem.bytesSent, xmodem.bytesRead));
                        if (xmodem.errorMsg.ToLower().Contains("cancel"))
                            tries = -1;
                        if (xmodem.bytesSent > 0)
                        {
                            percent = (len / xmodem.bytesSent) * 100;
                            if (listener != null)
                                listener(this, ProgressMeterEvent.meterEvent(ProgressMeterEventType.percent, "Transfering", (len / xmodem.bytesSent)));
                        }
                        // The error event carries percent, which stays 0 unless some bytes were
                        // sent.
                        if ( listener != null )
                            listener(this, ProgressMeterEvent.meterEvent(ProgressMeterEventType.error, String.Format("Xmodem Error after {0} bytes sent", xmodem.bytesSent), percent));
                    }
                    else
                    {
                        rc = true;
                        if (listener != null)
                            listener(this, ProgressMeterEvent.meterEvent(ProgressMeterEventType.percent, "Transfer Successful", 100));
                    }
                }
                catch (Exception e)
                {
                    rc = false;
                    if (xmodem.bytesSent > 0)
                        percent = (len / xmodem.bytesSent) * 100;
                    lastError = String.Format("Exception='{0}' X-Error='{1}', Packets Sent: {2} Bytes Sent: {3}  Bytes Read={4} retryCount={5}",
                        e.Message, xmodem.errorMsg, xmodem.packetsSent, xmodem.bytesSent, xmodem.bytesRead, xmodem.retry);
                    Logger.writeItem("SerialCommPort.xmodemUpload", lastError);
                    if (listener != null)
                        listener(this, ProgressMeterEvent.meterEvent(ProgressMeterEventType.error, String.Format("Xmodem Exception. after {0} bytes ", xmodem.bytesSent), percent));
                }
                // The pause also follows the final failed attempt, before the method returns.
                if ( !rc )
                    Thread.Sleep(500);
                if (rc)
                    break;
            } while (--tries > 0);

            // Drains the line list and any bytes still pending on the port, throwing the text
            // away, before text mode returns.
            getAllReceived();
            currentDataMode = sm;
            return rc;
        }
        public bool xmodemUpload(string filename)
        {
            return xmodemUpload(filename, false);
        }
        /// <summary>
        /// Reads the whole file into memory and makes a single transmit attempt. Any exception,
        /// whether from the file or from the port, yields false. The previous mode is restored in
        /// both cases.
        /// </summary>
        public bool xmodemUpload(string filename, bool padWithFF)
        {
            bool rc = true;
            DataMode sm = currentDataMode;
            currentDataMode = DataMode.Xmodem;

            try
            {
                System.IO.FileInfo finfo = new System.IO.FileInfo(filename);
                byte[] data = new byte[finfo.Length];
                using (System.IO.FileStream fp = new FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    BinaryReader br = new BinaryReader(fp);
                    br.Read(data, 0, (int)finfo.Length);
                    br.Close();
                }

                XModem xmodem = new XModem(comport);
                xmodem.singleLine = isSingleLine;
                xmodem.PacketSent += listener;
                xmodem.padWithFF = padWithFF;
                // Succeeds only if the full file length was transmitted.
                if (xmodem.XmodemTransmit(data, 0, data.Length) != data.Length)
                    rc = false;
            }
            catch (Exception)
            {
                rc = false;
            }
            currentDataMode = sm;
            return rc;
        }
        /// <summary>
        /// Stores the values even if applying them fails, so the next open still uses them.
        /// Exceptions from the port are ignored.
        /// </summary>
        public void setTimeouts(int readTimeout, int writeTimeout)
        {
            this.readTimeout = readTimeout;
            this.writeTimeout = writeTimeout;
            if (comport != null)
                try
                {
                    comport.ReadTimeout = readTimeout;
                    comport.WriteTimeout = writeTimeout;
                }
                catch (Exception)
                {
                }
        }
        public int getReadTimeout()
        {
            return readTimeout;
        }
        public int getWriteTimeout()
        {
            return writeTimeout;
        }
        /// <summary>
        /// Drops both DTR and RTS. With no comport, the resulting exception is caught and recorded
        /// in lastError and the log.
        /// </summary>
        public void clearDTR()
        {
            try 
            {
                comport.DtrEnable = false;
                comport.RtsEnable = false;
            }
            catch (Exception e)
            {
                lastError = String.Format("Port {0} Exception='{1}' Setting Dtr/Rts", this.port, e.Message);
                Logger.writeItem("SerialPort::setDtr", lastError);
            }
        }
        /// <summary>
        /// Raises both DTR and RTS; does nothing when no comport exists.
        /// </summary>
        public void setDTR()
        {
            try
            {
                if (comport != null)
                {
                    comport.DtrEnable = true;
                    comport.RtsEnable = true;
                }
            }
            catch (Exception e)
            {
                lastError = String.Format("Port {0} Exception='{1}' Setting Dtr/Rts", this.port, e.Message);
                Logger.writeItem("SerialPort::setDtr", lastError);
            }
        }
        /// <summary>
        /// Raises RTS only, leaving DTR as it is.
        /// </summary>
        public void setRTS()
        {
            try
            {
                comport.RtsEnable = true;
            }
            catch (Exception e)
            {
                lastError = String.Format("Port {0} Exception='{1}' Setting Rts", this.port, e.Message);
                Logger.writeItem("SerialPort::setRTS", lastError);
            }
        }
        /// <summary>
        /// binaryClear zeroes the array, resets binaryReceived and discards the driver buffers;
        /// clearBuffer then empties the line list.
        /// </summary>
        public void clearAll()
        {
            binaryClear();
            clearBuffer();
        }
        /// <summary>
        /// Resets the line list and the binary offsets only. Unlike binaryClear, it leaves the
        /// array contents, binaryReceived and the driver buffers untouched.
        /// </summary>
        public void clearBuffer()
        {
            lock (bufferLock)
            {
                received.Clear();
                readIndex = 0;
                binaryWriteOffset = 0;
                binaryReadOffset = 0;
                binaryDataSize = 0;
            }
        }
        public int getBinaryDataSize()
        {
            return binaryDataSize;
        }
        /// <summary>
        /// Total of bytes already returned by readBinary(int,long) plus bytes still unread in the
        /// buffer.
        /// </summary>
        public int getBinaryDataReceived()
        {
            return (binaryReceived + binaryDataSize);
        }
        /// <summary>
        /// Takes a buffered byte first and otherwise reads one straight from the port. It returns
        /// false when both are empty. With an empty buffer and no comport, it throws.
        /// </summary>
        public bool getByte( ref byte b )
        {
            bool rc = false;
            lock (bufferLock)
            {
                if (binaryDataSize > 0)
                {
                    b = this.binaryData[binaryReadOffset++];
                    // binaryDataSize counts the unread bytes, so it is decremented as
                    // binaryReadOffset advances, as in read() and readAll.
                    binaryDataSize--;
                    // Resets the buffer to empty once the read position has reached the write
                    // position.
                    if (binaryReadOffset >= binaryWriteOffset)
                    {
                        binaryWriteOffset = 0;
                        binaryReadOffset = 0;
                        binaryDataSize = 0;
                    }
                    rc = true;
                }
                else if ( comport.BytesToRead > 0)
                {
                    b = (byte)comport.ReadByte();
                    rc = true;
                }
            }
            return rc; 
        }
        /// <summary>
        /// Only in Text mode, and only for the entry at readIndex; in any other mode it returns
        /// false.
        /// </summary>
        public bool hasNewLine()
        {
            if (currentDataMode == DataMode.Text)
                if (received.Count > readIndex)
                {
                    if (received[readIndex].Contains("\n") || received[readIndex].Contains("\r"))
                        return true;
                }
            return false;
        }
        /// <summary>
        /// Writes a snapshot of the binary buffer state and the port's pending byte count to the
        /// Logger.
        /// </summary>
        public void logBinaryData()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Size={0} Offset={1} Rcvd={2} Mode={3} ByteToRead={4} Max={5}  WritePoos={6}",
                binaryDataSize, binaryReadOffset, binaryReceived, currentDataMode.ToString(),
                comport != null ? comport.BytesToRead : 0, binaryMaxSize, binaryWriteOffset
                );
            Logger.writeItem("SerialCommPort.LogBinaryData", sb.ToString());
        }
        public int bytesToRead()
        {
            if (comport != null)
                return comport.BytesToRead;
            return 0;
        }
        /// <summary>
        /// In Text mode only unread entries count, not pending port bytes. In other modes the
        /// buffer is checked first, then the port; a port exception, such as a null comport, falls
        /// through to false.
        /// </summary>
        public bool hasNewData()
        {
            if (currentDataMode == DataMode.Text)
                return (received.Count > readIndex);
            if (binaryDataSize > 0)
                return true;
            try
            {
                if (comport.BytesToRead > 0)
                    return true;
            }
            catch
            {
            }
            if (binaryDataSize > 0)
                return true;
            return false;
        }
        /// <summary>
        /// Waits up to 3000 ms for a terminated line. If none arrives, it waits 50 ms for input to
        /// settle, then returns the next entry, which can be a partial line or "".
        /// </summary>
        public string readLine()
        {
            this.waitForNewLine(3000);
            if (!hasNewLine())
                waitForQuiet();
            return getLine();
        }
        /// <summary>
        /// Same as readLine(), with the caller's timeout in milliseconds.
        /// </summary>
        public string readLine( int timeout)
        {
            waitForNewLine(timeout);
            if (!hasNewLine())
                waitForQuiet();
            return getLine();
        }
        /// <summary>
        /// Pulls pending port characters into the list first. It returns the entry at readIndex and
        /// advances readIndex, or returns "" when nothing is unread or when readByLine holds back
        /// an unterminated entry.
        /// </summary>
        public string getLine()
        {
            string line = "";
            if (readIndex <= received.Count)
                readReceived();
            lock (bufferLock)
            {
                if (readIndex < received.Count)
                {
                    if (!readByLine || (readByLine && (received[readIndex].Contains("\r") || received[readIndex].Contains("\n"))))
                        line = received[readIndex++];
                      
                }
            }
            return line;
        }
        /// <summary>
        /// Drops entries already consumed so the list does not keep growing. It acts only while
        /// unread entries remain: with 5 entries and readIndex 3 it removes 3 and sets readIndex to
        /// 0, but with 3 entries and readIndex 3 it changes nothing.
        /// </summary>
        public void clearReadLines()
        {
            lock (bufferLock)
            {
                if (readIndex > 0 && received.Count > readIndex )
                {
                    received.RemoveRange(0, readIndex);
                    readIndex = 0;
                }
            }
        }
        /// <summary>
        /// Random access that never moves readIndex. Pending port data is parsed only when index is
        /// already within the list.
        /// </summary>
        public string getLine( int index )
        {
            string line = "";
            if (index < received.Count)
                readReceived();
            lock (bufferLock)
            {
                if (index < received.Count)
                {
                    line = received[index];
                }
            }
            return line;
        }
        /// <summary>
        /// Wipes the array and every binary counter under bufferLock. It then discards both driver
        /// buffers under readLock, so a concurrent readReceived is not cut off mid-read. The
        /// received list is not touched.
        /// </summary>
        public void binaryClear()
        {
            lock (bufferLock)
            {
                if (binaryData != null)
                    Array.Clear(binaryData, 0, binaryData.Length);
                binaryDataSize = 0;
                binaryReadOffset = 0;
                binaryWriteOffset = 0;
                binaryReceived = 0;
            }
            lock (readLock)
            {
                if (comport != null && comport.IsOpen)
                {
                    try
                    {
                        comport.DiscardInBuffer();
                        comport.DiscardOutBuffer();
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
        }
        /// <summary>
        /// Returns every entry that ends in CR or LF, including ones already read, and keeps a
        /// trailing partial line. ["a\r\n","b\r\n","c"] returns "a\r\nb\r\n" and leaves ["c"] with
        /// readIndex 0.
        /// </summary>
        public string getAllLinesReceived()
        {
            string data = "";
            readReceived();
            lock ( bufferLock )
            {
                int cnt = received.Count;
                if (cnt > 0 && !received[cnt - 1].Contains("\r") && !received[cnt - 1].Contains("\n"))
                    cnt--;
                if (cnt > 0)
                {
                    for (int i = 0; i < cnt; i++)
                        data += received[i];
                    received.RemoveRange(0, cnt);
                }
                readIndex = 0;
            }
            return data;
        }
        /// <summary>
        /// Concatenates all entries, read, unread and partial, and clears the list. It then appends
        /// ReadExisting output until the port reports no more bytes. Port errors go through log()
        /// and so end up in lastError.
        /// </summary>
        public string getAllReceived()
        {
            string data = "";
            readReceived();
            lock ( bufferLock )
            {
                for ( int i = 0; i < received.Count; i++)
                    data += received[i];
                received.Clear();
                readIndex = 0;
            }
            try
            {
                lock (readLock)
                {
                    // Repeats while more bytes arrive between reads; it stops early if the port
                    // closes.
                    do
                    {
                        if (!comport.IsOpen)
                            break;
                        data += comport.ReadExisting();
                    } while (comport.BytesToRead > 0);
                }
            }
            catch (Exception e)
            {
                log( LogMsgType.Error, string.Format( "Port '{0}' Error getting all received: {1}", port, e.Message) );
            }
            return data;
        }
        /// <summary>
        /// Waits up to 3000 ms.
        /// </summary>
        public bool waitForInput()
        {
            return waitForInput(3000);
        }
        /// <summary>
        /// Waits for nCount bytes, then makes up to three rounds of pulling port bytes into
        /// binaryData and copying them out, with a 2 ms sleep between rounds. It returns the count
        /// copied, which may be below nCount; callers must check it.
        /// </summary>
        public int read(byte[] buffer, int offset, int nCount, long timeout = 10000)
        {
            waitForBytes( nCount, timeout );
            int need = nCount;
            int destOff = offset;
            int cnt = 3;
            int read = 0;
            do
            {
                readBinary();
                if (binaryDataSize > 0)
                {
                    // The copy size is capped by the bytes still wanted, the bytes unread, and the
                    // room left before binaryMaxSize. With nCount 10, 6 unread and read offset 0,
                    // one round copies 6.
                    need = nCount - read;
                    if (need > binaryDataSize)
                        need = binaryDataSize;
                    if (need + binaryReadOffset > binaryMaxSize)
                        need = binaryMaxSize - binaryReadOffset;

                    lock (bufferLock)
                    {
                        Array.Copy(binaryData, binaryReadOffset, buffer, destOff, need);
                        binaryReadOffset += need;
                        binaryDataSize -= need;
                        read += need;
                        destOff += need;

                        // Rewinds both offsets to 0 once the buffer is drained or the read
                        // position hits capacity, so new bytes are stored from the start of the
                        // array.
                        if (binaryDataSize <= 0 || (binaryReadOffset >= binaryMaxSize))
                        {
                            binaryReadOffset = 0;
                            binaryWriteOffset = 0;
                            if (binaryDataSize < 0)
                                binaryDataSize = 0;
                        }
                    }
                }
                // read counts only the bytes copied by this call, so offset does not affect the
                // test.
                if (read < nCount)
                    Thread.Sleep(2);
                if (read >= nCount)
                    break;
            } while (--cnt > 0);
            return read;
        }
        /// <summary>
        /// Non-blocking. It pulls pending port bytes, then copies up to buffer.Length unread bytes
        /// into the start of buffer. It returns the number copied, or 0 when nothing is unread.
        /// </summary>
        public int readAll(byte[] buffer)
        {
            int nCount = buffer.Length;
            int avail = 0;
            readBinary();
            if (binaryDataSize > 0)
            {
                if (nCount > binaryDataSize)
                    nCount = binaryDataSize;
                lock (bufferLock)
                {
                    Array.Copy(binaryData, binaryReadOffset, buffer, 0, nCount);
                    binaryDataSize -= nCount;
                    avail = nCount;
                    if (binaryDataSize == 0)
                    {
                        binaryReadOffset = 0;
                        binaryWriteOffset = 0;
                    }
                    else
                        binaryReadOffset += nCount;
                }
            }
            return avail;
        }
        /// <summary>
        /// Moves port bytes into binaryData until the port is empty or the buffer is full; bytes
        /// beyond capacity stay in the driver. It needs comport and binaryData to exist.
        /// </summary>
        public void readBinary()
        {
            lock (bufferLock)
            {

                if (comport.IsOpen && comport.BytesToRead > 0)
                {
                    while (comport.BytesToRead > 0 && binaryWriteOffset < binaryMaxSize )
                    {
                        binaryData[binaryWriteOffset++] = (byte)comport.ReadByte();
                        binaryDataSize++;
                    }
                }
            }
        }
        /// <summary>
        /// Collects bytes into a growing result until expected bytes have arrived (when expected
        /// &gt; 0), or until timeout ms pass after the last byte while the port is empty, or until
        /// the port throws. The result can be longer than expected, and it is empty rather than
        /// null when nothing arrived.
        /// </summary>
        public byte[] readBinary(int expected, long timeout)
        {
            byte[] data = null;
            int expect = expected;
            int dlen = 0;
            bool done = false;
            DateTime lastRead = DateTime.Now;

            // Resets the running total that getBinaryDataReceived reports for this read.
            binaryReceived = 0;
            // A missing or too-small buffer is replaced via setToBinary, 1000 bytes when expected
            // is not positive. That also switches the mode to TextBin.
            if (binaryData == null || binaryData.Length < expected)
                this.setToBinary( expected > 0 ? expected : 1000 );
            do
            {
                waitForBytes(expect, timeout);
                lock (bufferLock)
                {
                    try
                    {
                        if (comport.BytesToRead > 0)
                        {
                            while (comport.BytesToRead > 0 && binaryWriteOffset < binaryMaxSize)
                            {
                                binaryData[binaryWriteOffset++] = (byte)comport.ReadByte();
                                binaryDataSize++;
                            }
                        }
                    }
                    catch
                    {
                    }
                    // Grows the result by copying the old bytes and then appending the new ones.
                    // With dlen 4 and 3 new bytes, the array becomes 7 long.
                    if (data == null)
                        data = new byte[binaryDataSize];
                    else if (binaryDataSize > 0)
                    {
                        byte[] bdata = data;
                        data = new byte[dlen + binaryDataSize];
                        Array.Copy(bdata, data, dlen);
                    }
                    // Copies from index 0 and then resets all offsets, so the whole buffer is
                    // handed over on every pass.
                    Array.Copy(binaryData, 0, data, dlen, binaryDataSize);
                    dlen += binaryDataSize;
                    // Lowers the target so the next waitForBytes waits only for the remainder.
                    if (expect > 0)
                        expect -= binaryDataSize;
                    if (binaryDataSize > 0)
                        lastRead = DateTime.Now;
                    binaryWriteOffset = 0;
                    binaryDataSize = 0;
                    binaryReadOffset = 0;
                    binaryReceived = dlen;
                }
                // With expected at 0 or below, the loop can end only through the quiet timeout or
                // a port error.
                if (expected > 0 && dlen >= expected)
                    done = true;
                else
                {
                    double dif = DateTime.Now.Subtract(lastRead).TotalMilliseconds;
                    if (lastRead != DateTime.MinValue && dif >= timeout )
                        done = true;
                    try
                    {
                        if (comport.BytesToRead > 0)
                            done = false;
                    }
                    catch (Exception)
                    {
                        done = true;
                    }
                }
            } while (!done);
            return data;
        }

        /// <summary>
        /// Polls readDataEvent in slices of up to 250 ms until unread plus pending bytes reach
        /// expected. It also stops when timeout ms pass without growth, when the buffer is full, or
        /// on shutdown. Each time the count grows, the timer restarts. It returns the final count,
        /// or 0 on an exception.
        /// </summary>
        public int waitForBytes(int expected, long timeout)
        {
            DateTime start = DateTime.Now;
 
            int avail = 0;
            int cnt = 0;
            try
            {
                int rwait = 250;
                int waited = 0;
                TimeSpan span;
                do
                {
                    cnt = avail;
                    lock (bufferLock)
                        avail = binaryDataSize + comport.BytesToRead;

                    // BytesToRead is already included in avail.
                    if (avail >= expected)
                        break;
                    readDataEvent.WaitOne(rwait, false);
                    if (rwait > (timeout - waited))
                        rwait = (int)(timeout - waited);
                    waited += rwait;
                    // Any growth since the previous check restarts the timeout window, so a steady
                    // stream keeps the wait going.
                    if (avail > cnt)
                    {
                        start = DateTime.Now;
                        waited = 0;
                    }

                    span = DateTime.Now.Subtract(start);
                    if (span.TotalMilliseconds >= timeout)
                        break;
                    if (expected > 0 && (expected < 0 || avail >= expected))
                        break;
                } while (binaryDataSize < binaryMaxSize && !shutdown);
            }
            catch (Exception e)
            {
                log(LogMsgType.Error, string.Format("Port '{0}' Error waiting for binary input: {1}", port, e.Message));
                return 0;
            }
            // Re-read after the loop, so bytes that arrived during the last wait are counted.
            avail = binaryDataSize + comport.BytesToRead;
            return avail;
        }

        /// <summary>
        /// Returns true when port bytes are pending or hasNewData reports data; in Text mode that
        /// means unread entries. It loops until the timeout, port close or shutdown. An exception
        /// returns false and is recorded via log().
        /// </summary>
        public bool waitForInput(long timeout)
        {
            DateTime start = DateTime.Now;
            try
            {
                int rt = 250;
                int waited = 0;
                do
                {
                    // Shortens the last slice to the time still left.
                    if (rt > (timeout - waited))
                        rt = (int)(timeout - waited);
                    if (comport.BytesToRead == 0 && !hasNewData())
                        readDataEvent.WaitOne(rt, false);
                    waited += rt;
                    TimeSpan span = DateTime.Now.Subtract(start);
                    if (span.TotalMilliseconds >= timeout)
                        break;
                } while (comport.BytesToRead == 0 && !hasNewData() && isOpen() && !shutdown);
            }
            catch (Exception e)
            {
                log(LogMsgType.Error, string.Format("Port '{0}' Error waiting for input: {1}  {2}ms", port, e.Message, timeout));
                return false;
            }
            try
            {
                return (comport.BytesToRead > 0 || hasNewData() == true);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Also stops early once raw bytes are pending, but returns only hasNewLine. It can
        /// therefore return false while unparsed bytes wait, leaving the caller to fall back to
        /// waitForQuiet.
        /// </summary>
        public bool waitForNewLine(long timeout)
        {
            DateTime start = DateTime.Now;
            try
            {
                int rt = 250;
                int waited = 0;
                do
                {
                    if (rt > (timeout - waited))
                        rt = (int)(timeout - waited);
                    if (comport.BytesToRead == 0 && !hasNewLine())
                        readDataEvent.WaitOne(rt, false);
                    waited += rt;
                    TimeSpan span = DateTime.Now.Subtract(start);
                    if (span.TotalMilliseconds >= timeout)
                        break;
                } while (comport.BytesToRead == 0 && isOpen() && !hasNewLine() && !shutdown);
            }
            catch (Exception e)
            {
                log(LogMsgType.Error, string.Format("Port '{0}' Error waiting for input: {1}", port, e.Message));
                return false;
            }
            return hasNewLine();
        }
        /// <summary>
        /// Uses a 50 ms quiet window.
        /// </summary>
        public void waitForQuiet()
        {
            waitForQuiet(50);
        }
        /// <summary>
        /// Returns once timeout ms pass with the port's pending byte count unchanged; each change
        /// restarts the window. In Text mode the handler usually drains the port, so the count
        /// tends to stay 0.
        /// </summary>
        public void waitForQuiet(long timeout)
        {
            DateTime start = DateTime.Now;
            TimeSpan span;
            int cnt = 0;
            try
            {
                do
                {
                    readDataEvent.WaitOne((int)timeout, false);
                    span = DateTime.Now.Subtract(start);
                    if (comport.BytesToRead != cnt)
                    {
                        cnt = comport.BytesToRead;
                        start = DateTime.Now;
                    }
                } while (span.TotalMilliseconds < timeout && !shutdown && isOpen());
            }
            catch (Exception e)
            {
                log( LogMsgType.Error, string.Format("Port '{0}' Error waiting for quiet: {1} {2}ms", port, e.Message, timeout) );
            }
            return;
        }
        /// <summary>
        /// Appends a fragment to the last entry unless that entry ends in CR or LF, in which case
        /// it starts a new entry. With last entry "ab", "c\r\n" makes "abc\r\n", and a following
        /// "d" becomes a new entry. Every call signals the events.
        /// </summary>
        public void addData(string data)
        {
 
            string lastData;
            int dataIndex = 0;

            lock (bufferLock)
            {
                if (dataTracking)
                    log(LogMsgType.Outgoing, string.Format("Port '{0}' addData: index={1} '{2}'\n", port, received.Count - 1, data));
                if (received.Count > 0)
                {
                    lastData = received[received.Count - 1];
                    if (lastData.Length > 0)
                        dataIndex = lastData[lastData.Length - 1];
                    if (dataIndex != 13 && dataIndex != 10)

                        received[received.Count - 1] += data;
                    else
                        received.Add( data );
                }
                else
                    received.Add(data);
                eventTrigger();
            }
        }
        /// <summary>
        /// Sets the external event, if any, and always sets readDataEvent.
        /// </summary>
        private void eventTrigger()
        {
            if (dataEvent != null)
                dataEvent.Set();
            readDataEvent.Set();
        }
        /// <summary>
        /// Reads characters until the port is empty and splits them after "\r\n", a lone "\r", a
        /// lone "\n", or "\n\r", where the "\r" is dropped. A trailing fragment is stored too, and
        /// later input extends it. It returns true only if a terminated line was added.
        /// </summary>
        bool readReceived()
        {
            string dataLine = "";
            char readChar;
            bool added = false;

            if (comport == null || !comport.IsOpen)
                return false;

            lock (readLock)
            {
                usingRead = 1;
                try
                {
                    while (comport.BytesToRead > 0)
                    {
                        readChar = (char)comport.ReadChar();
                        if (readChar == '\r')
                        {
                            dataLine += readChar;
                            // A CR is emitted as its own line when nothing follows yet; a later LF
                            // then becomes a separate "\n" entry.
                            if (comport.BytesToRead > 0)
                            {
                                readChar = (char)comport.ReadChar();
                                if (readChar == '\n')
                                {
                                    dataLine += readChar;
                                    addData(dataLine);
                                    added = true;
                                    dataLine = "";
                                }
                                else
                                {
                                    addData(dataLine);
                                    dataLine = "";
                                    added = true;
                                    dataLine += readChar;
                                }
                            }
                            else
                            {
                                addData(dataLine);
                                dataLine = "";
                                added = true;
                            }
                        }
                        else
                        {
                            if (readChar == '\n')
                            {
                                dataLine += readChar;
                                addData(dataLine);
                                added = true;
                                dataLine = "";
                                // Peeks at the next character so a "\r" right after "\n" is
                                // swallowed instead of starting a new entry.
                                if (comport.BytesToRead > 0)
                                {
                                    readChar = (char)comport.ReadChar();
                                    if (readChar != '\r')
                                        dataLine += readChar;
                                }
                            }
                            else
                                dataLine += readChar;
                        }
                    }
                }
                catch (Exception e)
                {
                    string p = this.comString;
                    // Puts the port name before the comm string when the comm string does not
                    // already contain it.
                    if (port != null && !p.Contains(port))
                        p = port + " " + p;
                    log(LogMsgType.Error, string.Format("{0} Error during ReadRecieved Data: {1}",
                           p, e.Message));
                }
                if (dataLine.Length > 0)
                    addData(dataLine);
                usingRead = 0;
            }
            return added;
        }
        /// <summary>
        /// In Xmodem mode it returns at once. In Text mode it parses into lines unless readReceived
        /// is already running elsewhere, and always signals. In other modes it copies as many bytes
        /// as fit at the write offset: with capacity 100, offset 90 and 20 pending, it reads 10 and
        /// leaves the rest in the driver.
        /// </summary>
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {

            if (currentDataMode == DataMode.Xmodem)
                return;
            if (currentDataMode == DataMode.Text)
            {
                try
                {
                    if (usingRead <= 0 && comport.BytesToRead > 0)
                        readReceived();
                    eventTrigger();
                }
                catch (Exception exc)
                {
                    // Logs the first error, and then at most one more per second, while errors
                    // keep happening.
                    if ( lastErrorRecieving == DateTime.MinValue ||
                        DateTime.Now.Subtract( lastErrorRecieving).TotalSeconds > 1)
                        log(LogMsgType.Error, string.Format("{0} Error Recieving Data: {1}",
                            comString, exc.Message));
                    lastErrorRecieving = DateTime.Now;
                }
            }
            else
            {
                int rd = 0;
                lock (bufferLock)
                {
                    try
                    {
                        rd = comport.BytesToRead;
                    }
                    catch (Exception)
                    {
                        ;
                    }
                    int rn = rd;
                    if ((binaryWriteOffset + rd) > binaryMaxSize)
                        rn = binaryMaxSize - binaryWriteOffset;
                    if (rn > 0)
                    {
                        int cnt = 0;
                        try
                        {
                            cnt = comport.Read(binaryData, binaryWriteOffset, rn);
                        }
                        catch (Exception)
                        {
                            ;
                        }
                        binaryWriteOffset += cnt;
                        // The size grows by the bytes just read, so it stays the count of
                        // unread bytes from binaryReadOffset.
                        binaryDataSize += cnt;
                        readDataEvent.Set();
                    }
                }
            }
        }
        /// <summary>
        /// Removes spaces and parses each pair of characters as base-16: "0A 1b" gives {0x0A,
        /// 0x1B}.
        /// </summary>
        private Byte[] HexStringToByteArray(String s)
        {
            s = s.Replace(" ", "");
            Byte[] buffer = new Byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = (byte)Convert.ToByte(s.Substring(i, 2), 16);
            return buffer;
        }
        /// <summary>
        /// Formats each byte as two uppercase hex digits followed by a space, so {0x0A, 0xFF} with
        /// len 2 gives "0A FF ".
        /// </summary>
        private string ByteArrayToHexString(Byte[] data, int len)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            int cnt = 0;
            foreach (byte b in data)
            {
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
                if (++cnt > len)
                    break;
            }
            return sb.ToString().ToUpper();
        }
        /// <summary>
        /// Returns false when no comport exists yet.
        /// </summary>
        public bool isOpen()
        {
            if (comport == null)
                return false;
            return comport.IsOpen;
        }
        private void comport_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            UpdatePinState();
        }
        private void UpdatePinState()
        {
        }
        /// <summary>
        /// Takes readLock so the close does not interrupt a readReceived pass, and signals waiters
        /// first so they recheck isOpen. closeCallBack runs only after a successful Close, and
        /// exceptions are ignored. comport is kept so open can reuse it.
        /// </summary>
        public void close()
        {
            lock (readLock)
            {
                if (comport != null && comport.IsOpen)
                {
                    eventTrigger();
                    try
                    {
                        comport.Close();
                        if (closeCallBack != null)
                            closeCallBack();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Logged only when both dataTracking and logging are set.
            if (dataTracking)
            {
                log(LogMsgType.Outgoing, string.Format("Close: port='{0},{1},{2},{3},{4}'\n",
                    port, speed, parity, dataBits, stopBits));
            }
        }
        public bool hasComPort()
        {
            return comport != null;
        }
        /// <summary>
        /// If the full constructor throws, it falls back to the name-only constructor, which uses
        /// the SerialPort defaults. open() assigns the stored settings anyway while the port is
        /// closed.
        /// </summary>
        public void getNewComPort()
        {
            string lookupPort = translatePort(port);
            try
            {
                comport = new SerialPort(lookupPort, speed, parity, dataBits, stopBits);
            }
            catch (Exception)
            {
                comport = new SerialPort(lookupPort);
            }
        }
        /// <summary>
        /// Stored for later opens and applied at once to an existing port.
        /// </summary>
        public void setBaudRate(int newbaud)
        {
            speed = newbaud;
            if (comport != null)
                comport.BaudRate = newbaud;
        }
        /// <summary>
        /// Under Mono, pollReceived calls port_DataReceived directly, so received data is still
        /// handled there after this unsubscribes.
        /// </summary>
        public void disableDataReceivedListener()
        {
            comport.DataReceived -= new SerialDataReceivedEventHandler(port_DataReceived);
        }
        /// <summary>
        /// Resets buffers and the error, then creates the port if needed, applying settings only
        /// while it is closed. It tries to open up to three times, 500 ms apart, stopping early on
        /// shutdown. Failures land in lastError and are never thrown, so callers check isOpen or
        /// hasError.
        /// </summary>
        public void open()
        {
            clearBuffer();
            binaryClear();
            clearError();
            // With readByLine, an open port is closed so the reopen below picks up fresh settings.
            if (readByLine)
            {
                if (comport != null && comport.IsOpen)
                {
                    close();
                    clearError();
                }
            }
            string lookupPort = translatePort(port);
            if (comport == null)
                getNewComPort();
            if (!comport.IsOpen)
            {
                comport.BaudRate = speed;
                comport.DataBits = dataBits;
                comport.StopBits = stopBits;
                comport.Parity = parity;
                comport.PortName = lookupPort;
            }
            if (dataTracking)
                log(LogMsgType.Incoming, string.Format("Open: port='{0},{1},{2},{3},{4}'\n",
                        port, speed, parity, dataBits, stopBits));

            comport.ReadTimeout = readTimeout;
            comport.WriteTimeout = writeTimeout;
            // Removing before adding keeps a single subscription across repeated open calls.
            comport.DataReceived -= new SerialDataReceivedEventHandler(port_DataReceived); 
            comport.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
            if (useDataEvents)
                setThreshold(defaultThreshHold);

            string op = "";
            int rt = 3;
            bool fail;
            do
            {
                fail = false;
                try
                {
                    // A port that is already open counts as a success, and openCallBack is not
                    // raised again.
                    if (comport.IsOpen == false)
                    {
                        op = "open";
                        comport.Open();
                        // op names the current step, so an error message says which step failed.
                        op = "discardINBuffer";
                        comport.DiscardInBuffer();
                        op = "discardOutBuffer";
                        comport.DiscardOutBuffer();
                        // Mono's SerialPort never raises DataReceived, so there a thread polls for it.
                        if (Type.GetType("Mono.Runtime") != null)
                            new Thread(pollReceived) { IsBackground = true }.Start(comport);
                        if (openCallBack != null)
                            openCallBack();
                    }
                }
                catch (Exception e)
                {
                    setError(string.Format("Port '{0}' Open Error {1} during {2}", port, e.Message, op));
                    fail = true;
                    Thread.Sleep(500);
                }
                if (!fail)
                    break;
            } while (--rt > 0 && !shutdown);
        }
        /// <summary>
        /// Calls the DataReceived handler whenever bytes wait, until this port is closed.
        /// </summary>
        private void pollReceived(object sp)
        {
            // Dispatches only while this port is still the current comport, so a replaced port's
            // thread goes idle until that port closes. Any exception ends the thread.
            SerialPort p = (SerialPort)sp;
            try
            {
                while (p.IsOpen)
                {
                    if (p == comport && p.BytesToRead > 0)
                        port_DataReceived(p, null);
                    Thread.Sleep(10);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Flushes the underlying stream only when the port is open.
        /// </summary>
        public void flush()
        {
            if (comport.IsOpen)
                comport.BaseStream.Flush();
        }
        public void write(byte[] buffer, int len)
        {
            write(buffer, 0, len);
        }
        /// <summary>
        /// Errors are recorded in lastError through log() rather than thrown.
        /// </summary>
        public void write(byte[] buffer, int index, int len)
        {
            try
            {
                comport.Write(buffer, index, len);
            }
            catch (Exception e)
            {
                log(LogMsgType.Error, string.Format("Port {0}  Error sending bytes from {1} to {2} Error={3}\n", port, index, len, e.Message));
            }
        }
        /// <summary>
        /// In single-line mode the write and echo check run under readLock. All pending input is
        /// read, and only its first character is compared with the byte; the rest is discarded. A
        /// mismatch is recorded as an error.
        /// </summary>
        public void write( byte b )
        {
            try
            {
                this.wbytes[0] = (byte)b;
                if (isSingleLine)
                {
                    lock (readLock)
                    {
                        comport.Write(wbytes, 0, 1);
                        flush();
                        if (comport.BytesToRead > 0)
                        {
                            string d = comport.ReadExisting();
                            if (d.Length > 0)
                            {
                                if (d[0] != (char)b)
                                    log(LogMsgType.Error, string.Format("Port {0} Didnt get expected echo character '{1}' recieved '{2}'",
                                        port, b, d[0]));
                            }
                        }
                    }
                }
                else
                {
                    comport.Write(wbytes, 0, 1);
                    flush();
                }
                if (logging)
                {
                    // The byte is logged as a decimal number.
                    log(LogMsgType.Outgoing, string.Format(  "{0}\n", b ));
                }
            }
            catch (Exception e)
            {
                log(LogMsgType.Error, string.Format("Port {0}  Error sending byte {1}  Error={2}\n", port, b, e.Message));
            }
        }
        /// <summary>
        /// Opens the port first if it is closed. WriteLine appends the port's NewLine, and
        /// writeDelay is applied after the flush.
        /// </summary>
        public void writeLine(string text)
        {
            try
            {
                if (!isOpen())
                    open();
                comport.WriteLine(text);
                flush();
                if (dataTracking)
                    log(LogMsgType.Outgoing, string.Format("Port '{0}' WriteLine: '{1}'\n", port, text));
                if (writeDelay > 0)
                    Thread.Sleep(writeDelay);
            }
            catch (Exception e)
            {
                log(LogMsgType.Error, string.Format("Port '{0}' Exception '{1}' writing to port: {2}\n",
                    port, e.Message, text));
            }

        }
        /// <summary>
        /// Text and TextBin, including their aliases, send the string as is. Hex and Xmodem treat
        /// it as hex digits. In single-line mode, up to text.Length echoed bytes are read and
        /// discarded; it gives up once 100 ms have passed since it started waiting and nothing is
        /// pending.
        /// </summary>
        public void write(string text)
        {
            if (currentDataMode == DataMode.Text || currentDataMode == DataMode.TextBin)
            {
                try
                {
                    comport.Write(text);
                    if (dataTracking)
                        log(LogMsgType.Outgoing, string.Format("Port '{0}' [Write: '{1}'\n", port, text));
                    if (writeDelay > 0)
                        Thread.Sleep(writeDelay);
                    if (isSingleLine)
                    {
                        int need = text.Length;
                        DateTime st = DateTime.Now;
                        while (need > 0)
                        {
                            if (comport.BytesToRead > 0)
                            {
                                comport.ReadByte();
                                need--;
                            }
                            else
                            {
                                Thread.Sleep(10);
                                TimeSpan span = DateTime.Now.Subtract(st);
                                if (span.TotalMilliseconds > 100d && comport.BytesToRead == 0)
                                    break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log(LogMsgType.Error, string.Format("Port '{0}' Exception '{1}'  writing to port:  {2}\n", port, e.Message, text));
                }
            }
            else
            {
                try
                {
                    // A badly formatted hex string is reported through the FormatException handler
                    // and nothing is written.
                    Byte[] data = HexStringToByteArray(text);
                    comport.Write(data, 0, data.Length);
                    log(LogMsgType.Outgoing, ByteArrayToHexString(data, data.Length) + "\n");
                }
                catch (System.FormatException)
                {
                    log(LogMsgType.Error, string.Format("Port '{0}' Not properly formatted hex string: {1}\n", port, text));
                }
            }
        }
        public string getPortName()
        {
            return port;
        }
        /// <summary>
        /// Parses "port,speed,parity,databits,stopbits[,address]", with ';', ',' or space as
        /// separators. The first field is taken as the port only when it contains "com" or "port" or is a /dev/ path;
        /// otherwise parsing starts at speed and the port stays as it was. Example:
        /// "COM3,9600,N,8,1" gives 9600 baud, no parity, 8 data bits and 1 stop bit. Returns false
        /// if a field is missing.
        /// </summary>
        public bool setCommString( string commstr )
        {
            comString = commstr;
            bool rc = true;
            try
            {
                Parser p = new Parser();
                p.splitLine(commstr, ";, ", false, true);
                int pos = 0;
                string com = p[pos].ToLower();
                if (!com.Contains("com") && !com.Contains("port") && !com.StartsWith("/dev/"))
                    pos = 0;
                else
                    port = p[pos++];
                // A non-numeric speed field falls back to 9600.
                if (!int.TryParse(p[pos++], out speed))
                    speed = 9600;
                // Any parity letter other than N, E, O, M or S leaves None.
                parity = Parity.None;
                if (p[pos].ToUpper().StartsWith("N"))
                    parity = Parity.None;
                else if (p[pos].ToUpper().StartsWith("E"))
                    parity = Parity.Even;
                else if (p[pos].ToUpper().StartsWith("O"))
                    parity = Parity.Odd;
                else if (p[pos].ToUpper().StartsWith("M"))
                    parity = Parity.Mark;
                else if (p[pos].ToUpper().StartsWith("S"))
                    parity = Parity.Space;
                pos++;
                // A non-numeric data-bits field falls back to 8.
                if (!int.TryParse(p[pos++], out dataBits))
                    dataBits = 8;
                // Any stop-bits text other than "1", "2" or "1.5" gives one stop bit.
                if (p[pos].Equals("1"))
                    stopBits = StopBits.One;
                else if (p[pos].Equals("2"))
                    stopBits = StopBits.Two;
                else if (p[pos].Equals("1.5"))
                    stopBits = StopBits.OnePointFive;
                else
                    stopBits = StopBits.One;
                // pos is incremented before the compare, so the address field is read only when it
                // is present.
                if (++pos < p.dataCount())
                    address = p[pos];
            }
            catch (Exception)
            {
                log(LogMsgType.Error, string.Format("Error Parsing Comm String: '{0}'", commstr));
                rc = false;
            }
            return rc;
        }
        /// <summary>
        /// Returns the first field whether or not it looks like a port name.
        /// </summary>
        public static string getPortName(string commStr)
        {
            Parser p = new Parser();
            p.splitLine(commStr, ";, ", true, true);
            return p[0];
        }
        /// <summary>
        /// Fields are assigned by position: port, speed and parity, then the fourth field to stop
        /// and the fifth to data. It always returns true.
        /// </summary>
        public static bool splitString(string commStr, ref string port, ref string speed,
            ref string parity, ref string stop, ref string data)
        {
            bool rc = true;

            Parser p = new Parser();
            p.splitLine(commStr, ";, ", true, true);
            port = p[0];
            speed = p[1];
            parity = p[2];
            stop = p[3];
            data = p[4];
            return rc;
        }
        public void findUSB()
        {
            ManagementObjectSearcher searcher =
            new ManagementObjectSearcher("Select * from CIM_USBDevice");

            ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject devices in collection)
            {
                try 
                {
                    object dcap = devices["Caption"];
                    object dname = devices["Name"];
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// A name starting with COM is returned uppercased, and a /dev/ path is matched to the OS
        /// port list ignoring case. Otherwise the WMI device entries are searched for a marker name
        /// whose "Port" number matches, and the text inside its bracketing field is returned. It
        /// returns "" when nothing matches.
        /// </summary>
        public string translatePort(string port)
        {
            if (port == null)
                return "";
            string rc = "";
            string portname = port.ToUpper();
            if ( portname.StartsWith("COM"))
                return portname;
            // A device path, as ports are named under Mono on Linux, is matched to the listed
            // port of that name in any case, since callers may have lowered it.
            if (port.StartsWith("/dev/"))
                return Array.Find(SerialPort.GetPortNames(), n => n.Equals(port, StringComparison.OrdinalIgnoreCase)) ?? port;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_PnPEntity"))
            {
                ManagementObjectCollection collection = searcher.Get();
                Parser p = new Parser();
                string pname;
                // Compared as an exact string against each entry's ClassGUID.
                string serialClass = "{4D36E978-E325-11CE-BFC1-08002BE10318}";
                foreach (ManagementObject devices in collection)
                {
                    pname = Convert.ToString(devices["Name"]);
                    if (Convert.ToString(devices["ClassGUID"]).Equals(serialClass) || pname.Contains("RealPort"))
                    {
                        if (pname.Contains("RealPort") || pname.Contains("Etherlite"))
                        {
                            // ind points at the field after the port number. Tokens "a b c d Port
                            // 3 (COM7)" give pname "Port3", and if that matches, p[6] without its
                            // first and last character gives "COM7".
                            int ind = 6;
                            p.splitLine(pname, " ", true, true);
                            if (p[4].Equals("Port"))
                                pname = string.Format("Port{0}", p[5]);
                            else if (p[5].Equals("Port"))
                            {
                                pname = string.Format("Port{0}", p[6]);
                                ind = 7;
                            }
                            if (pname.ToUpper().Equals(portname))
                            {
                                rc = p[ind].Substring(1, p[ind].Length - 2);
                                break;
                            }
                        }
                    }
                }
            }
            return rc;
        }
        /// <summary>
        /// Returns the OS list of port names without any WMI lookup.
        /// </summary>
        public static string[] getAvailablePorts()
        {
            return SerialPort.GetPortNames();
        }
        /// <summary>
        /// Inserts portname in order: Port-prefixed names come before COM names, each group sorted
        /// by its number. [Port1, COM2, COM10] plus COM5 gives [Port1, COM2, COM5, COM10]. Names
        /// without a positive number are appended, and a parse error in an existing entry logs and
        /// appends.
        /// </summary>
        public static void addPortToList(List<string> portList, string portname)
        {
            if (portList.Count == 0)
            {
                portList.Add(portname);
                return;
            }
            int ind2;
            int ind1 = -1;
            string p = portname;
            int pind = 3;
            try
            {
                if (p.StartsWith("Port"))
                {
                    ind1 = int.Parse(p.Substring(4));
                    pind = 4;
                }
                if (p.StartsWith("COM"))
                {
                    ind1 = int.Parse( p.Substring(3));
                }
                int ln = 3;
                int j = 0;
                if (ind1 > 0)
                {
                    for (int i = 0; i < portList.Count; i++)
                    {
                        p = portList[i];
                        if (p.StartsWith("Port"))
                            ln = 4;
                        if (p.StartsWith("COM"))
                            ln = 3;
                        ind2 = int.Parse(p.Substring(ln));
                        // The loop stops before a larger number of the same kind, or, for a new
                        // Port name, at the first COM entry.
                        if ((ln == pind && ind2 > ind1) || (pind == 4 && ln == 3))
                            break;
                        j++;
                    }
                }
                else
                    j = portList.Count;
                if (j >= portList.Count)
                    portList.Add(portname);
                else
                    portList.Insert(j, portname);
            }
            catch (Exception)
            {
                Logger.writeItem("SerialCommPort", string.Format("Error parsing {0} ", p));
                portList.Add(portname);
            }
        }
        
        /// <summary>
        /// Clears portList and fills it from WMI device entries, retrying the query up to three
        /// times 1 s apart. LPT1 is skipped. OS port names not matched to any entry are added
        /// afterwards. If an exception leaves the list empty, it falls back to the raw OS names.
        /// </summary>
        public static void getAvailablePorts(List<string> portList )
        {
            string pname;
            string[] portnames = SerialPort.GetPortNames();
            if (portnames == null)
                Logger.writeItem("SerialCommPort", "Port Names returned null ");
            bool[] found = null;
            if (portnames != null)
                found = new bool[portnames.Length];
            try
            {
                portList.Clear();
                bool fail = false;
                int pass = 3;
                do
                {
                    ManagementObjectCollection collection = null;
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_PnPEntity");
                    if (searcher == null)
                        Logger.writeItem("SerialCommPort", "ManObjSearch == null");
                    if (searcher != null)
                    {
                        try
                        {
                            collection = searcher.Get();
                            fail = false;
                        }
                        catch (Exception)
                        {
                            fail = true;
                            Thread.Sleep(1000);
                        }
                        if (!fail)
                        {
                            Parser p = new Parser();
                            if (collection == null)
                                Logger.writeItem("SerialCommPort", "Management Object returned null ");
                            string nameProp;
                            int cnt = 0;
                            string cGuid;
                            string serialClass = "{4D36E978-E325-11CE-BFC1-08002BE10318}";
                            if (collection != null)
                            {
                                foreach (ManagementObject devices in collection)
                                {
                                    cnt++;
                                    if (devices["Name"] != null)
                                    {
                                        nameProp = pname = devices["Name"].ToString();
                                        cGuid = devices["ClassGUID"].ToString();
                                        if (nameProp == null)
                                            Logger.writeItem("SerialCommPort", "Management Object 'Name' returned null ");
                                        if (cGuid == null)
                                            Logger.writeItem("SerialCommPort", "Management Object 'ClassGUID' returned null ");
                                        if (cGuid != null && pname != null)
                                        {
                                            if (cGuid.Equals(serialClass) || pname.Contains("RealPort"))
                                            {
                                                if (pname.Contains("LPT1") == false)
                                                {
                                                    if (pname.Contains("RealPort") || pname.Contains("Etherlite"))
                                                    {
                                                        p.splitLine( pname, " ", true, true);
                                                        if (p[4].Equals("Port"))
                                                            pname = string.Format("Port{0}", p[5]);
                                                        else if (p[5].Equals("Port"))
                                                            pname = string.Format("Port{0}", p[6]);
                                                        if (portnames != null)
                                                        {
                                                            for (int i = 0; i < portnames.Length; i++)
                                                            {
                                                                // Marks the OS name as seen when the device name
                                                                // contains it followed by ")", so it is not added a
                                                                // second time at the end.
                                                                if (nameProp.Contains(portnames[i] + ")"))
                                                                {
                                                                    found[i] = true;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (pname.Contains("COM"))
                                                    {
                                                        if (portnames != null)
                                                        {
                                                            for (int i = 0; i < portnames.Length; i++)
                                                            {
                                                                // A device name such as "Device (COM3)" is replaced
                                                                // by the matching OS name, "COM3".
                                                                if (pname.Contains(portnames[i] + ")"))
                                                                {
                                                                    pname = portnames[i];
                                                                    found[i] = true;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // Only names that contain COM or start with Port are
                                                    // added; other serial-class entries are skipped.
                                                    if (pname.Contains("COM") || pname.StartsWith("Port"))
                                                    {
                                                        addPortToList(portList, pname);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (!fail)
                        break;
                } while (--pass > 0);

                // OS names that no WMI entry matched are added in order, except LPT1.
                if (portnames != null && found != null)
                {
                    for (int i = 0; i < portnames.Length; i++)
                    {
                        if (found[i] == false)
                        {
                            if (portnames[i].Contains("LPT1") == false)
                                addPortToList(portList, portnames[i]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.writeItem("SerialCommPort", string.Format("Mgmt Object Look failed: {0}", e.Message));
                if (portList.Count == 0 && portnames != null)
                {
                    if (portnames.Length > 0)
                        for (int i = 0; i < portnames.Length; i++)
                            portList.Add(portnames[i]);
                }
            }
        }
        /// <summary>
        /// Errors go only to setError, which always logs them, records lastError and wakes waiters.
        /// Other types reach the Logger only while logging is true.
        /// </summary>
        public void log( LogMsgType msgType, string msg )
        {
            if (msgType == LogMsgType.Error)
            {
                setError(msg);
                return;
            }
            if (logging)
                Logger.writeItem("SerialCommPort", msg, msgType.ToString());
        }
        /// <summary>
        /// True while lastError is non-empty, that is, until clearError or the next open.
        /// </summary>
        public bool hasError()
        {
            return lastError.Length > 0;
        }
        /// <summary>
        /// Signalling the events wakes any wait loop, so it can recheck the port after a failure.
        /// </summary>
        public void setError(string msg)
        {
            lastError = msg;
            Logger.writeItem("SerialCommPort", msg);
            eventTrigger();
        }
        public string getError()
        {
            return lastError;
        }
        public void clearError()
        {
            lastError = "";
        }

        public void beginThread()
        {
        }
    }
}
