/*
 * Asks Windows, through the Win32 SetThreadExecutionState call, to keep the system and display
 * awake, and later to let them sleep again.
 */
using System.Runtime.InteropServices;

namespace MELDARA.Common
{
    public static class SleepUtil
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint SetThreadExecutionState(EXECUTION_STATE esFlags);

        public static void KeepAlive()
        {
            // A zero return means the call failed, so the flags are sent again without away mode.
            // ES_CONTINUOUS keeps them in force until the next call.
            if (SetThreadExecutionState(EXECUTION_STATE.ES_SYSTEM_REQUIRED | EXECUTION_STATE.ES_DISPLAY_REQUIRED | EXECUTION_STATE.ES_AWAYMODE_REQUIRED | EXECUTION_STATE.ES_CONTINUOUS) == 0)
            {
                //Error wihtut ES_AWAYMODE_REQUIRED...
                SetThreadExecutionState(EXECUTION_STATE.ES_SYSTEM_REQUIRED | EXECUTION_STATE.ES_DISPLAY_REQUIRED | EXECUTION_STATE.ES_CONTINUOUS);
            }
        }

        public static void ResumeNormal()
        {
            // ES_CONTINUOUS alone clears the requirements set earlier.
            SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS);
        }
    }
}
