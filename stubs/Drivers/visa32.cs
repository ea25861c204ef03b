// Stand-in for the VISA library's P/Invoke wrapper (visa32), which has no VISA install here.
// Every instrument session is a TCP connection to 127.0.0.1 on the port named by the environment
// variable VISA_STUB_PORT; viPrintf sends text, viRead/viScanf read the replies. It has no answers of
// its own: the instrument is played by hand or by a test on that port.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using System.Text;

public static class visa32
{
    public const int VI_SUCCESS = 0;
    public const int VI_ERROR_TMO = -1073807339;
    public const int VI_ERROR_INV_OBJECT = -1073807346;
    public const int VI_ERROR_RSRC_NFOUND = -1073807343;
    public const int VI_ERROR_IO = -1073807298;
    public const int VI_ATTR_TMO_VALUE = 0x3FFF001A;
    public const int VI_ATTR_ASRL_BAUD = 0x3FFF0021;
    public const int VI_ATTR_ASRL_DATA_BITS = 0x3FFF0022;
    public const int VI_ATTR_ASRL_PARITY = 0x3FFF0023;
    public const int VI_ATTR_ASRL_STOP_BITS = 0x3FFF0024;
    public const int VI_ATTR_ASRL_FLOW_CNTRL = 0x3FFF0025;

    private static readonly Dictionary<int, TcpClient> sessions = new Dictionary<int, TcpClient>();
    private static int nextId = 1;

    public static int viOpenDefaultRM(out int sesn)
    {
        lock (sessions) { sesn = nextId++; }
        return VI_SUCCESS;
    }

    public static int viOpen(int sesn, string rsrcName, int accessMode, int timeout, out int vi)
    {
        vi = 0;
        int port;
        if (!int.TryParse(Environment.GetEnvironmentVariable("VISA_STUB_PORT"), out port))
            return VI_ERROR_RSRC_NFOUND;
        try
        {
            TcpClient c = new TcpClient("127.0.0.1", port);
            c.ReceiveTimeout = 2000;
            lock (sessions) { vi = nextId++; sessions[vi] = c; }
            return VI_SUCCESS;
        }
        catch (SocketException) { return VI_ERROR_RSRC_NFOUND; }
    }

    public static int viClose(int vi)
    {
        TcpClient c;
        lock (sessions)
        {
            if (!sessions.TryGetValue(vi, out c)) return VI_SUCCESS;
            sessions.Remove(vi);
        }
        c.Close();
        return VI_SUCCESS;
    }

    public static int viSetAttribute(int vi, int attribute, int attrState)
    {
        TcpClient c = get(vi);
        if (c == null) return VI_ERROR_INV_OBJECT;
        // VISA's 0 means "return at once"; a socket's 0 means "wait forever", so 1 ms stands in.
        if (attribute == VI_ATTR_TMO_VALUE) c.ReceiveTimeout = attrState > 0 ? attrState : 1;
        return VI_SUCCESS;
    }

    public static int viSetAttribute(int vi, int attribute, short attrState)
    {
        return viSetAttribute(vi, attribute, (int)attrState);
    }

    public static int viPrintf(int vi, string writeFmt)
    {
        TcpClient c = get(vi);
        if (c == null) return VI_ERROR_INV_OBJECT;
        try
        {
            byte[] b = Encoding.ASCII.GetBytes(writeFmt);
            c.GetStream().Write(b, 0, b.Length);
            return VI_SUCCESS;
        }
        catch (Exception) { return VI_ERROR_IO; }
    }

    /// <summary>
    /// Reads up to count bytes, stopping after a line feed; on a timeout the bytes read so far are
    /// returned with VI_ERROR_TMO.
    /// </summary>
    public static int viRead(int vi, out string buffer, int count)
    {
        StringBuilder sb = new StringBuilder();
        buffer = "";
        TcpClient c = get(vi);
        if (c == null) return VI_ERROR_INV_OBJECT;
        int status = VI_SUCCESS;
        try
        {
            NetworkStream s = c.GetStream();
            while (sb.Length < count)
            {
                int b = s.ReadByte();
                if (b < 0) { status = VI_ERROR_IO; break; }
                sb.Append((char)b);
                if (b == '\n') break;
            }
        }
        catch (System.IO.IOException) { status = VI_ERROR_TMO; }
        buffer = sb.ToString();
        return status;
    }

    public static int viScanf(int vi, string readFmt, out int val)
    {
        double d;
        int status = scan(vi, out d);
        val = (int)d;
        return status;
    }

    public static int viScanf(int vi, string readFmt, out float val)
    {
        double d;
        int status = scan(vi, out d);
        val = (float)d;
        return status;
    }

    public static int viScanf(int vi, string readFmt, out double val)
    {
        return scan(vi, out val);
    }

    private static int scan(int vi, out double val)
    {
        string line;
        int status = viRead(vi, out line, 256);
        val = 0;
        if (status >= 0 && !double.TryParse(line.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
            status = VI_ERROR_IO;
        return status;
    }

    private static TcpClient get(int vi)
    {
        TcpClient c;
        lock (sessions) { sessions.TryGetValue(vi, out c); }
        return c;
    }
}
