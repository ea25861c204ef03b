/*
 * Event arguments carrying a status value with its minimum and maximum.
 */
using System;

namespace MELDARA.Common
{
    public class MeterEvent : EventArgs
    {
        public int StatusMin;
        public int StatusMax;
        public int StatusValue;
    }
}
