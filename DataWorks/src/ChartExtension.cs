using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

/// <summary>
/// Adds wheel zoom and drag scroll to whichever chart axis is under the mouse.
/// </summary>
public class ChartExtension
{
    //Class Initializer
    public ChartExtension(Chart chart)
    {
        friendChart = chart;
    }

    /// <summary>
    /// Fraction of the visible range trimmed from each end per wheel notch. With 0.1 and range
    /// 0–100, one notch in gives 10–90.
    /// </summary>
    public double ZoomFactor = 0.1;    // When zooming this amount decides how fast it does the zoom
    public bool ZoomMouseWheelReversed = false;   // Depending on who you ask the mouse wheel goes the wrong way, well they may be corrent but i prefer to reverse it.

    public MouseButtons ScrollButton = MouseButtons.Left;  // Wicn mouse button to use for scrolling
    private Chart friendChart;    // The chart you are extending
    private Point from;           // To Start from

    #region PublicMethods
    public void AddZoomAndScroll()
    {
        friendChart.MouseEnter += friendChart_MouseEnter;
        friendChart.MouseLeave += friendChart_MouseLeave;
        friendChart.MouseWheel += friendChart_MouseWheel;
        friendChart.MouseMove += friendchart_MouseMove;
        friendChart.MouseDown += friendchart_MouseDown;
        friendChart.Disposed += friendchart_Disposed;
    }


    #endregion

    #region PrivateMethods

    void friendChart_MouseLeave(object sender, EventArgs e)
    {
        // Gives focus back to the parent so the wheel stops going to the chart after the mouse
        // leaves.
        if (friendChart.Focused)
            friendChart.Parent.Focus();
    }

    void friendChart_MouseEnter(object sender, EventArgs e)
    {
        // Focus is taken on enter because the chart receives MouseWheel only while it is focused.
        if (!friendChart.Focused)
            friendChart.Focus();
    }

    private void friendchart_Disposed(object sender, EventArgs e)
    {
        friendChart.MouseEnter -= friendChart_MouseEnter;
        friendChart.MouseLeave -= friendChart_MouseLeave;
        friendChart.MouseWheel -= friendChart_MouseWheel;
        friendChart.MouseMove -= friendchart_MouseMove;
        friendChart.MouseDown -= friendchart_MouseDown;
        friendChart.Disposed -= friendchart_Disposed;
    }

    private Axis getAxisUnderPoint(Point loc)
    {
        HitTestResult res = friendChart.HitTest(loc.X, loc.Y, ChartElementType.Axis);
        return res == null ? null : res.Axis;
    }

    private void friendchart_MouseDown(object sender, MouseEventArgs e)
    {
        if (getAxisUnderPoint(e.Location) != null)
            from = e.Location;
    }

    private void friendchart_MouseMove(object sender, MouseEventArgs e)
    {
        Axis axis = getAxisUnderPoint(e.Location);
        if (axis == null)
        {
            friendChart.Cursor = Cursors.Default;
            return;
        }

        Point to = e.Location;
        // from is set only on a press over an axis. Dragging that starts elsewhere scrolls from an
        // old or default point.
        if (to == from)
            return;

        bool horizontal = (axis.AxisName == AxisName.X || axis.AxisName == AxisName.X2);
        friendChart.Cursor = horizontal ? Cursors.NoMoveHoriz : Cursors.NoMoveVert;

        if (e.Button == ScrollButton)
        {
            // Calculate how many units the current minimum and maximum position is worth in pixels 
            double pxInterval = axis.PixelPositionToValue(horizontal ? to.X : to.Y) - axis.PixelPositionToValue(horizontal ? from.X : from.Y);

            // Suspending updates lets Minimum and Maximum change together with one redraw.
            friendChart.ChartAreas.SuspendUpdates();

            // Adjust the minimum and maximum to make the chart scroll
            axis.Minimum -= Math.Round(pxInterval, 2);
            axis.Maximum -= Math.Round(pxInterval, 2);

            friendChart.ChartAreas.ResumeUpdates();

            // Moving the origin makes each move apply only its own increment.
            from = to;
        }
    }

    private void friendChart_MouseWheel(object sender, MouseEventArgs e)
    {
        Axis axis = getAxisUnderPoint(e.Location);
        if (axis == null)
            return;

        double interval = axis.Maximum - axis.Minimum;
        // The XOR flips direction when reversed. A positive interval shrinks the range to zoom in,
        // and a negative one widens it.
        interval = ((e.Delta > 0) ^ ZoomMouseWheelReversed) ? interval * ZoomFactor : -interval * ZoomFactor;

        friendChart.ChartAreas.SuspendUpdates();

        axis.Minimum += Math.Round(interval, 2);
        axis.Maximum -= Math.Round(interval, 2);

        friendChart.ChartAreas.ResumeUpdates();
    }

    #endregion
}
