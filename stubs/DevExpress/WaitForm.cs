// Stands in for DevExpress.XtraWaitForm: a "Please Wait" caption over a running marquee bar.
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraWaitForm
{
    public class ProgressPanel : Control
    {
        public ProgressPanel()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
            Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Bottom, Height = 10 });
        }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public AppearanceObject AppearanceCaption { get; } = new AppearanceObject();
        public AppearanceObject AppearanceDescription { get; } = new AppearanceObject();

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Font cf = AppearanceCaption.Font ?? new Font(Font.FontFamily, 12f);
            // This stub always draws the fixed texts "Please Wait" and "Loading ..."; the
            // DevExpress panel draws its Caption and Description properties instead.
            e.Graphics.DrawString("Please Wait", cf, Brushes.Black, 4, 0);
            e.Graphics.DrawString("Loading ...", AppearanceDescription.Font ?? Font, Brushes.DimGray, 4, cf.Height);
        }
    }
}
