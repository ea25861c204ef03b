/*
 * Tracks the serial ports on the machine and which of them has a gauge answering, and keeps that
 * picture current as Windows reports devices plugged in or removed. handleWindowsMessage stamps
 * the message time and starts at most one scan thread. beginPortScan waits for the burst to
 * settle, then calls refreshPorts, which compares the system port list with ports, adds new
 * PortStatus entries, and closes and drops vanished ones. Probing goes through scanPort or
 * findGauges, which call getGaugeInfo on each PortStatus. Events from ports and from the manager
 * itself pass through portUpdate, which maintains the connected list and forwards every event to
 * listener. Several accessors build ports on first use through initPorts.
 */
namespace MELDARA.Gauge
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using MELDARA.Common;

    /// <summary>
    /// Keeps the list of serial ports and the subset with a connected gauge. Device-change messages
    /// are collapsed into one background rescan.
    /// </summary>
    public class PortManager
    {
        /// <summary>
        /// Windows device-change message and its event codes as defined by the Win32 API.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x219;

        public const int DBT_DEVICEARRIVAL = 0x8000;

        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        
        public const int DBT_DEVNODES_CHANGED = 7;

        /// <summary>
        /// beginPortScan passes this value to refreshPorts as startup, so ports that appear during
        /// a background rescan are probed only while it is true.
        /// </summary>
        public bool autoScan = true;

        public bool inScan;

        /// <summary>
        /// Taken by portUpdate around every change to connected.
        /// </summary>
        private object bufferLock = new object();

        /// <summary>
        /// Stays null until initPorts runs, and is replaced as a whole when initPorts runs again.
        /// Device-change rescans then add and remove entries in place.
        /// </summary>
        private System.Collections.Generic.List<PortStatus> ports;
        
        /// <summary>
        /// Ports whose PortStatus raised a type 3 event and no later type 5 event. Created lazily
        /// by getConnected or portUpdate.
        /// </summary>
        private System.Collections.Generic.List<PortStatus> connected;

        /// <summary>
        /// Guards portScanThread, so checking it, starting a thread and clearing it cannot
        /// interleave.
        /// </summary>
        private object portScanLock = new object();

        /// <summary>
        /// Guards dtLastMessage, which the message handler writes and the scan thread reads.
        /// </summary>
        private object portScanLastMsgTimeLock = new object();

        /// <summary>
        /// Time of the most recent device message. Each new message pushes back the moment
        /// beginPortScan stops waiting.
        /// </summary>
        private DateTime dtLastMessage;

        /// <summary>
        /// Non-null while a scan thread is running. handleWindowsMessage uses it as the flag that
        /// blocks a second thread.
        /// </summary>
        private Thread portScanThread;

        /// <summary>
        /// Receives every event from every subscribed port and from the manager itself, after
        /// portUpdate has applied it to connected.
        /// </summary>
        public event System.EventHandler listener;

        public PortManager() { }

        /// <summary>
        /// Passes false, so newly found ports are added and announced but not probed.
        /// </summary>
        public void refreshPorts()
        {
            this.refreshPorts(false);
        }

        /// <summary>
        /// Marks the port for automatic scanning before probing it.
        /// </summary>
        public void scanPort(MELDARA.Gauge.PortStatus ps)
        {
            this.scanPort(ps, true);
        }

        /// <summary>
        /// Compares the model by exact match, unlike the substring tests in scanPort. It does not
        /// call initPorts, so ports must already exist.
        /// </summary>
        public bool hasType(string type)
        {
            foreach (MELDARA.Gauge.PortStatus ps in this.ports)
            {
                if (ps.model.Equals(type))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The model name selects a probe index from 1 to 5, which is then decremented to 0–4. An
        /// unrecognised model ends at -1. The model is cleared before probing so getGaugeInfo can
        /// set it from the reply.
        /// </summary>
        public void scanPort(MELDARA.Gauge.PortStatus ps, bool autoscan)
        {
            this.listenerUpdate(1, $"Checking Port {ps.Port} For {ps.model}", ps);
            ps.Enabled = true;
            ps.autoScan = autoscan;
            ps.autoTypeIndex = 0;
            // Order matters here. A model containing both "GIC" and "ESP" gets 5, because the GIC
            // test comes first. For example, "ESP-2" sets 1, which the decrement below turns into
            // 0.
            if (ps.model.Contains("GIC"))
            {
                ps.autoTypeIndex = 5;
            }
            else if (ps.model.Contains("ESP"))
            {
                ps.autoTypeIndex = 1;
            }
            else if (ps.isFSK())
            {
                ps.autoTypeIndex = 2;
            }
            else if (ps.model.Contains("SPS"))
            {
                ps.autoTypeIndex = 3;
            }
            else if (ps.model.Contains("SCOUT"))
            {
                ps.autoTypeIndex = 4;
            }

            ps.model = "";
            ps.autoTypeIndex--;
            ps.getGaugeInfo();
        }

        /// <summary>
        /// On the first call this only builds the list through initPorts. No comparison is made and
        /// no add or remove events are raised.
        /// </summary>
        public void refreshPorts(bool startup)
        {
            if (ports == null)
            {
                initPorts();
            }
            else
            {
                System.Collections.Generic.List<string> availablePorts = new System.Collections.Generic.List<string>();
                MELDARA.Common.SerialCommPort.getAvailablePorts(availablePorts);
               
                // An empty or null result skips both passes, so existing entries are neither added
                // to nor removed.
                if ((availablePorts != null) && (availablePorts.Count > 0))
                {
                    bool found = false;
					//look for new ports
                    foreach (string str in availablePorts)
                    {
                        found = false;
                        foreach (MELDARA.Gauge.PortStatus ps in this.ports)
                        {
                            if (ps.Port.Equals(str))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            // A new port starts disabled and is stamped with the time it was seen.
                            MELDARA.Gauge.PortStatus item = new MELDARA.Gauge.PortStatus();
                            item.portDetected = DateTime.Now;
                            item.Port = str;
                            item.Enabled = false;
                            ports.Add(item);
                            // Unsubscribing before subscribing keeps the handler from being
                            // attached twice.
                            item.listener -= new System.EventHandler(this.portUpdate);
                            item.listener += new System.EventHandler(this.portUpdate);
                            if (startup)
                            {
                                // Only the startup path probes a new port at once. Otherwise it
                                // waits for an explicit scan.
                                this.scanPort(item);
                            }
                            // Type 6 announces the new port to listener through portUpdate.
                            this.listenerUpdate(6, $"Port {str} Added", item);
                        }
                    }
                    // Indices are gathered and removed after the loop, because ports cannot be
                    // changed while it is being enumerated.
                    int index = -1;
                    System.Collections.Generic.List<int> removed = new System.Collections.Generic.List<int>();
                    //clear out removed com ports
                    foreach (MELDARA.Gauge.PortStatus ps in this.ports)
                    {
                        index++;
                        found = false;
                        foreach (string str in availablePorts)
                        {
                            if (str.Equals(ps.Port))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            // The connection is closed before the entry is dropped, so the port is
                            // not left open on a device that is gone.
                            if (ps.gaugeIO != null)
                            {
                                ps.gaugeIO.close();
                            }

                            // Type 5 also removes the port from the connected list via portUpdate.
                            this.listenerUpdate(GaugeIOEventType.RemovingPort, $"Port {ps.Port} Removed", ps);
                            removed.Add(index);
                        }
                    }

                    if (removed.Count > 0)
                    {
                        // Removing from the highest index down keeps the lower indices valid. For
                        // example, removed [1, 3] deletes 3 first and then 1.
                        removed.Reverse();
                        foreach (int i in removed)
                        {
                            ports.RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the scan thread. It polls every 500 ms until no device message has arrived for
        /// over 2 s, so a burst of messages from one plug-in yields one rescan.
        /// </summary>
        public void beginPortScan()
        {
            bool waiting = false;
            DateTime lastMsgTime;
            object syncLock;
            bool locked;

            do
            {
                syncLock = portScanLastMsgTimeLock;
                locked = false;
                try
                {
                    // The Enter overload with a ref flag and a finally block is the same pattern
                    // the C# lock statement uses. The lock is released only if it was actually
                    // taken.
                    System.Threading.Monitor.Enter(syncLock, ref locked);
                    lastMsgTime = dtLastMessage;
                }
                finally
                {
                    if (locked)
                    {
                        System.Threading.Monitor.Exit(syncLock);
                    }
                }

                //wait until no windows message has arrived for over 2 seconds
                if (DateTime.Now.Subtract(lastMsgTime).TotalMilliseconds > 2000)
                {
                    waiting = true;
                }
                else
                {
                    System.Threading.Thread.Sleep(500);
                }
            }
            while (!waiting);

            // When no list existed yet, every port is probed whatever its Enabled state. The
            // refreshPorts call that follows then finds nothing new to add.
            if (ports == null)
            {
                initPorts();
                scanAllPorts();
            }

            // autoScan decides whether ports that appeared since the last list are probed
            // immediately.
            refreshPorts(autoScan);

            // Clearing the thread reference under the lock lets the next device message start a
            // new scan.
            syncLock = portScanLock;
            locked = false;
            try
            {
                System.Threading.Monitor.Enter(syncLock, ref locked);
                portScanThread = null;
            }
            finally
            {
                if (locked)
                {
                    System.Threading.Monitor.Exit(syncLock);
                }
            }
        }

        /// <summary>
        /// Records the message time and starts a scan thread only if none is running. It always
        /// returns false.
        /// </summary>
        public bool handleWindowsMessage(int n)
        {
            // Nothing assigns b, so the caller always gets false.
            bool b = false;
            object syncLock = portScanLastMsgTimeLock;
            bool locked = false;
            try
            {
                System.Threading.Monitor.Enter(syncLock, ref locked);
                dtLastMessage = DateTime.Now;
            }
            finally
            {
                if (locked)
                {
                    System.Threading.Monitor.Exit(syncLock);
                }
            }
            syncLock = portScanLock;
            locked = false;
            try
            {
                System.Threading.Monitor.Enter(syncLock, ref locked);
                // A message that arrives while a scan thread is waiting only updates
                // dtLastMessage. That extends the wait instead of starting a second thread.
                if (portScanThread == null)
                {
                    portScanThread = new Thread(beginPortScan);
                    portScanThread.Name = "PortManager.handleWindowsMessage";
                    portScanThread.Start();
                }
            }
            finally
            {
                if (locked)
                {
                    System.Threading.Monitor.Exit(syncLock);
                }
            }
            return b;
        }

        public void checkInitPorts()
        {
            if (ports == null)
            {
                initPorts();
            }
        }

        /// <summary>
        /// Builds the list from scratch without raising events or probing. The connected list is
        /// left as it was.
        /// </summary>
        public void initPorts()
        {
            ports = new System.Collections.Generic.List<PortStatus>();
            System.Collections.Generic.List<string> availablePorts = new System.Collections.Generic.List<string>();
            MELDARA.Common.SerialCommPort.getAvailablePorts(availablePorts);
            if ((availablePorts != null) && (availablePorts.Count > 0))
            {
                foreach (string str in availablePorts)
                {
                    MELDARA.Gauge.PortStatus item = new MELDARA.Gauge.PortStatus();
                    item.Port = str;
                    item.Enabled = false;
                    item.portDetected = DateTime.Now;
                    // The items are brand new, so no earlier subscription has to be removed first,
                    // unlike in refreshPorts.
                    item.listener += new System.EventHandler(this.portUpdate);
                    ports.Add(item);
                }
            }
        }

        /// <summary>
        /// Port names must match exactly. Returns null when no entry has that name.
        /// </summary>
        public MELDARA.Gauge.PortStatus getPort(string portName)
        {
            if (ports == null)
            {
                initPorts();
            }
            foreach (MELDARA.Gauge.PortStatus ps in ports)
            {
                if (ps.Port.Equals(portName))
                {
                    return ps;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the manager's own list, not a copy, so changes made by callers or by a rescan
        /// are seen on both sides.
        /// </summary>
        public System.Collections.Generic.List<MELDARA.Gauge.PortStatus> getPorts()
        {
            if (ports == null)
            {
                initPorts();
            }
            return ports;
        }

        /// <summary>
        /// The names are copied into a fresh array in list order, so the result does not change
        /// with later rescans.
        /// </summary>
        public string[] getPortNames()
        {
            if (ports == null)
            {
                initPorts();
            }
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            foreach (MELDARA.Gauge.PortStatus ps in ports)
            {
                list.Add(ps.Port);
            }
            return list.ToArray();
        }
        
        /// <summary>
        /// Returns the same list instance that portUpdate adds to and removes from.
        /// </summary>
        public System.Collections.Generic.List<MELDARA.Gauge.PortStatus> getConnected()
        {
            if (connected == null)
            {
                connected = new System.Collections.Generic.List<PortStatus>();
            }
            return connected;
        }

        /// <summary>
        /// Probes every port regardless of Enabled, leaving each port's autoScan as it was.
        /// </summary>
        public void scanAllPorts()
        {
            this.findGauges(false);
        }
        /// <summary>
        /// Sets autoScan on every port and then probes all of them. It does not call initPorts, so
        /// ports must already exist.
        /// </summary>
        public void scanAllPorts(bool autoScan)
        {
            foreach (MELDARA.Gauge.PortStatus ps in ports)
            {
                ps.autoScan = autoScan;
            }
            this.findGauges(false);
        }

        /// <summary>
        /// Probes only ports already marked Enabled, for example those scanPort has touched.
        /// </summary>
        public void findGauges()
        {
            this.findGauges(true);
        }

        /// <summary>
        /// All open gauge connections are closed before any probing begins. With useEnabled, only
        /// enabled ports are probed. It always returns true.
        /// </summary>
        public bool findGauges(bool useEnabled)
        {
            if (ports == null)
            {
                initPorts();
            }
            foreach (MELDARA.Gauge.PortStatus ps in ports)
            {
                if (ps.gaugeIO != null)
                {
                    ps.gaugeIO.close();
                }
            }
            foreach (MELDARA.Gauge.PortStatus ps in ports)
            {
                // With useEnabled false, this condition is true for every port.
                if (ps.Enabled || !useEnabled)
                {
                    ps.getGaugeInfo();
                }
            }
			return true;
        }

        /// <summary>
        /// Routes the manager's own events through portUpdate so they update the connected list
        /// just like port events.
        /// </summary>
        private void listenerUpdate(int type, string msg, object obj)
        {
           System.EventArgs args = new MELDARA.Gauge.GaugeIOEvent(type, msg, obj);
		   portUpdate(this, args);
        }

        /// <summary>
        /// Type 3 adds a port to the connected list and type 5 removes it, with no duplicates.
        /// bufferLock guards that list. Every event is then forwarded to listener.
        /// </summary>
        private void portUpdate(object sender, System.EventArgs e)
        {
            // Arguments that are not GaugeIOEvent skip the list update but are still forwarded to
            // listener.
            if (e is MELDARA.Gauge.GaugeIOEvent)
            {
                MELDARA.Gauge.GaugeIOEvent event2 = (MELDARA.Gauge.GaugeIOEvent)e;
                if ((event2.type == 3) || (event2.type == 5))
                {
                    // For types 3 and 5 the event's obj is taken to be the PortStatus the event
                    // concerns.
                    MELDARA.Gauge.PortStatus item = (MELDARA.Gauge.PortStatus)event2.obj;
                    lock (bufferLock)
                    {
                        if (event2.type == 3)
                        {
                            if (connected == null)
                            {
                                connected = new System.Collections.Generic.List<PortStatus>();
                            }
                            if (!connected.Contains(item))
                            {
                                connected.Add(item);
                            }
                        }
                        else if (event2.type == 5)
                        {
                            if ((connected != null) && connected.Contains(item))
                            {
                                connected.Remove(item);
                            }
                        }
                    }
                }
            }
            if (listener != null)
            {
                // Handlers run synchronously on the raising thread, which can be the background
                // scan thread started by handleWindowsMessage.
                listener.Invoke(sender, e);
            }
        }
    }
}
