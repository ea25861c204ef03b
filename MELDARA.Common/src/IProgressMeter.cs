using System;

namespace MELDARA.Common
{
    /// <summary>
    /// A window that shows a progress meter and the owner that feeds it events.
    /// </summary>
    public interface IProgressMeter
    {
        void progressMeterStart(IProgressMeter meter);
        void progressMeterUpdate(object sender, EventArgs e);
    }
}
