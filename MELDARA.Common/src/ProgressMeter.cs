/*
 * Defines progress messages and a meter that holds a percent range, a current percent, a cancel
 * flag and a subscriber list. Every static factory on ProgressMeterEvent ends in the
 * three-argument meterEvent. Because ProgressMeterEvent derives from EventArgs, it can be handed
 * to EventHandler subscribers.
 */
using System;
using System.Linq;

namespace MELDARA.Common
{
    public class ProgressMeterEvent : EventArgs
    {
        public ProgressMeterEventType type;
        public String message;
        public double percent;

        /// <summary>
        /// Factories that carry no percentage store -1, so it is not confused with a real 0
        /// percent.
        /// </summary>
        public static ProgressMeterEvent close() { return meterEvent(ProgressMeterEventType.close, "", -1); }
        public static ProgressMeterEvent error(String msg) { return meterEvent(ProgressMeterEventType.error, msg, -1); }
        public static ProgressMeterEvent meterEvent(String msg) { return meterEvent(ProgressMeterEventType.message, msg, -1); }
        public static ProgressMeterEvent meterEvent(String msg, double pcnt) { return meterEvent(ProgressMeterEventType.message, msg, pcnt); }
        public static ProgressMeterEvent meterEvent(double pcnt) { return meterEvent(ProgressMeterEventType.percent, "", pcnt); }
        /// <summary>
        /// For setBarMax and setStep, the percent field carries the bar maximum or step size rather
        /// than a percentage.
        /// </summary>
        public static ProgressMeterEvent setBarMax(double max) { return meterEvent(ProgressMeterEventType.setBarMax, "", max); }
        public static ProgressMeterEvent setStep(double max) { return meterEvent(ProgressMeterEventType.setStep, "", max); }

        public static ProgressMeterEvent meterEvent(ProgressMeterEventType type, String msg, double pcnt)
        {
            ProgressMeterEvent values = new ProgressMeterEvent();
            values.type = type;
            values.message = msg;
            values.percent = pcnt;
            return values;
        }
    };

    public class ProgressMeter
    {
	    private event EventHandler _listener;

        /// <summary>
        /// The range defaults to 0 to 100; no code here clamps percent into it.
        /// </summary>
        public double maxPercent = 100;
        public double minPercent;
        public double percent;
        public bool isCancelled = false;

        public event EventHandler listener
        {           
            add
            {
                // A delegate already in the invocation list (same method and target) is skipped,
                // so subscribing it twice still calls it once per raise.
                if(_listener == null || ! _listener.GetInvocationList().Contains(value))
                  _listener += value;
            }
            remove
            {
                // Removing a handler that was never added leaves the list unchanged.
                _listener -= value;
            }
        }
    }
}
