// Stands in for DevExpress.Utils (appearance, formats, tooltips), built on Windows Forms.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevExpress.Utils.Drawing;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum FormatType { Numeric }

    public class AppearanceOptions
    {
        public bool UseFont { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseBackColor { get; set; }
    }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
    }

    public class AppearanceObject
    {
        Font font; Color foreColor, backColor;
        public Color BackColor2 { get; set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();
        public LinearGradientMode GradientMode { get; set; }
        public Font Font { get => font; set { font = value; Options.UseFont = value != null; } }
        public Color ForeColor { get => foreColor; set { foreColor = value; Options.UseForeColor = !value.IsEmpty; } }
        public Color BackColor { get => backColor; set { backColor = value; Options.UseBackColor = !value.IsEmpty; } }

        public void Assign(AppearanceObject a)
        {
            font = a.font; foreColor = a.foreColor; backColor = a.backColor; BackColor2 = a.BackColor2; GradientMode = a.GradientMode;
            Options.UseFont = a.Options.UseFont; Options.UseForeColor = a.Options.UseForeColor; Options.UseBackColor = a.Options.UseBackColor;
            TextOptions.HAlignment = a.TextOptions.HAlignment;
        }

        // Overlays only what o sets.
        internal void combine(AppearanceObject o)
        {
            if (o.Options.UseFont) Font = o.font;
            if (o.Options.UseForeColor) ForeColor = o.foreColor;
            if (o.Options.UseBackColor) BackColor = o.backColor;
            if (o.TextOptions.HAlignment != HorzAlignment.Default) TextOptions.HAlignment = o.TextOptions.HAlignment;
        }

        public void DrawString(GraphicsCache cache, string text, Rectangle r)
        {
            // Always draws one line, centred vertically and trimmed with an ellipsis, from the
            // horizontal alignment alone; the DevExpress appearance also takes vertical alignment,
            // word wrapping and trimming from its TextOptions, which this stub does not have.
            var sf = new StringFormat(StringFormatFlags.NoWrap) { Trimming = StringTrimming.EllipsisCharacter, LineAlignment = StringAlignment.Center, Alignment =
                TextOptions.HAlignment == HorzAlignment.Center ? StringAlignment.Center :
                TextOptions.HAlignment == HorzAlignment.Far ? StringAlignment.Far : StringAlignment.Near };
            using (var b = new SolidBrush(foreColor.IsEmpty ? SystemColors.ControlText : foreColor))
                cache.Graphics.DrawString(text, font ?? Control.DefaultFont, b, r, sf);
        }
    }

    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; } = "";
        public IFormatProvider Format { get; set; }
    }

    public abstract class BaseToolTipItem
    {
        public string Text { get; set; }
    }
    public class ToolTipItem : BaseToolTipItem { public int LeftIndent { get; set; } }
    public class ToolTipTitleItem : BaseToolTipItem { }

    public class SuperToolTip
    {
        public List<BaseToolTipItem> Items { get; } = new List<BaseToolTipItem>();
        public DefaultBoolean AllowHtmlText { get; set; }
        public override string ToString() => string.Join(Environment.NewLine, Items.ConvertAll(i => i.Text));
    }

    public class ToolTipControlInfo
    {
        public ToolTipControlInfo(object obj, string text) { Object = obj; Text = text; }
        public object Object { get; }
        public string Text { get; }
    }

    public class ToolTipControllerGetActiveObjectInfoEventArgs : EventArgs
    {
        public ToolTipControllerGetActiveObjectInfoEventArgs(Control c, Point p) { SelectedControl = c; ControlMousePosition = p; }
        public Control SelectedControl { get; }
        public Point ControlMousePosition { get; }
        public ToolTipControlInfo Info { get; set; }
    }
    public delegate void ToolTipControllerGetActiveObjectInfoEventHandler(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e);

    // Asks its handler what the pointer is over and shows the returned text.
    public class ToolTipController : Component
    {
        readonly ToolTip tip = new ToolTip();
        object shown;
        public ToolTipController(IContainer container) { container?.Add(this); }
        public event ToolTipControllerGetActiveObjectInfoEventHandler GetActiveObjectInfo;

        internal void attach(Control c)
        {
            c.MouseMove += (s, e) =>
            {
                var a = new ToolTipControllerGetActiveObjectInfoEventArgs(c, e.Location);
                GetActiveObjectInfo?.Invoke(this, a);
                if (a.Info == null) { if (shown != null) tip.Hide(c); shown = null; }
                else if (!Equals(a.Info.Object, shown)) { shown = a.Info.Object; tip.Show(a.Info.Text, c, e.X + 12, e.Y + 16); }
            };
            c.MouseLeave += (s, e) => { tip.Hide(c); shown = null; };
        }
    }
}

namespace DevExpress.Utils.Drawing
{
    public class GraphicsCache
    {
        public GraphicsCache(Graphics g) { Graphics = g; }
        public Graphics Graphics { get; }
        public Brush GetGradientBrush(Rectangle r, Color c1, Color c2, LinearGradientMode mode) =>
            r.Width > 0 && r.Height > 0 ? new LinearGradientBrush(r, c1, c2, mode) : (Brush)new SolidBrush(c1);
    }

    public class ObjectInfoArgs { }
    public class ObjectPainter
    {
        public virtual void DrawObject(ObjectInfoArgs e, GraphicsCache cache) { }
        public static void DrawObject(GraphicsCache cache, ObjectPainter painter, ObjectInfoArgs e) => painter?.DrawObject(e, cache);
    }

    public class DrawElementInfo
    {
        public bool Visible { get; set; } = true;
        public ObjectPainter ElementPainter { get; set; }
        public ObjectInfoArgs ElementInfo { get; set; }
    }
}
