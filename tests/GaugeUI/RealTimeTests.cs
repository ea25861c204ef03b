using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using MELDARA.Common;
using MELDARA.Gauge;
using MELDARA.GaugeUI;
using Xunit;

namespace Tests.GaugeUI
{
    public class RealTimeTests
    {
        // Job 6: a gauge found on a port gets its own tab, whose chart fills with the live readings.
        [Fact]
        public void foundGaugeGetsATabWithLiveChart()
        {
            Db.log();
            SerialCommPort port = new SerialCommPort { port = "DEMO1" };
            port.setCommString(GaugeTypes.getDefaultCommParams("DEMO"));
            DemoGaugeIO io = (DemoGaugeIO)GaugeTypes.getGaugeIO(GaugeStorageMode.SQLTable, "DEMO", port);
            io.pollingRate = io.pollingIntervalSlice = 20;
            using (RealTimeGaugeForm form = new RealTimeGaugeForm())
            {
                form.Show();
                // As the port manager relays its port's events to the form.
                MethodInfo portUpdate = typeof(RealTimeGaugeForm).GetMethod("portUpdate", BindingFlags.NonPublic | BindingFlags.Instance);
                PortStatus ps = new PortStatus { gaugeIO = io };
                ps.listener += (s, e) => form.BeginInvoke((MethodInvoker)(() => portUpdate.Invoke(form, new object[] { s, e })));
                io.listener += ps.portUpdate;
                io.readToolInfo();
                TabControl tabs = form.Controls.OfType<Control>().SelectMany(c => c.Controls.OfType<Control>().Prepend(c)).OfType<TabControl>().First();
                Assert.True(GaugeUITests.pump(() => tabs.TabPages.Count == 1, 5000));
                Assert.Equal("12345", tabs.TabPages[0].Text);
                ChartControl chart = ((SplitContainer)tabs.TabPages[0].Controls[0]).Panel1.Controls.OfType<ChartControl>().First();
                Assert.True(GaugeUITests.pump(() => chart.Series.Count > 0 && chart.Series[0].Points.Count >= 2, 5000));
                io.close();
            }
        }
    }
}
