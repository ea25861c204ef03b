/*
 * Keeps a process-wide registry of named DataConnection objects in static fields, created on first
 * use by the constructor or getConnections. add replaces an entry that has the same name, remove
 * and clear disconnect whatever they drop, and the default connection is reset when it goes.
 */
using System;
using System.Collections;

namespace MELDARA.Common
{
    public class DataConnections
    {
        static Hashtable connections = null;
        static DataConnections instance;
        static DataConnection defaultConn;

        public DataConnections()
        {
            if (connections == null)
            {
                connections = new Hashtable();
            }
            if (instance == null)
            {
                instance = this;
            }
        }

        public static DataConnections getConnections()
        {
            if (instance == null)
            {
                instance = new DataConnections();
            }
            return instance;
        }

        public static void add( string dbname, DataConnection db)
        {
            if (connections == null)
            {
                getConnections();
            }
            if (connections.Count > 0 && connections.Contains(dbname))
            {
                connections[dbname] = db;
            }
            else
            {
                connections.Add(dbname, db);
            }
            // The default is set only when exactly one entry remains after adding. Add A sets A,
            // add B keeps A, remove A clears it, and adding C then leaves it null because two
            // entries remain.
            if (connections.Count == 1)
            {
                defaultConn = db;
            }
        }

        public static DataConnection getConnection( string dbname)
        {
            DataConnection db = null;
            try
            {
                if (connections != null)
                {
                    // A missing name yields null from the Hashtable, not an exception.
                    db = connections[dbname] as DataConnection;
                }
            }
            catch (Exception)
            {
                // Nothing happens
            }
            return db;
        }

        public static void remove(string dbname)
        {
            DataConnection db = DataConnections.getConnection(dbname) as DataConnection;

            if (db != null)
            {
                if (defaultConn == db)
                {
                    defaultConn = null; // the one we're removing is the current default
                }
                db.disConnect();
                connections.Remove(dbname);
            }
        }

        public static void clear()
        {
            foreach (DataConnection conn in connections.Values)
            {
                conn.disConnect();
            }
            connections.Clear();
            defaultConn = null;
        }
    }
}
