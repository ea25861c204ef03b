// Stands in for DevExpress.XtraBars (bar manager, bars, bar items), built on Windows Forms ToolStrips.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    public enum BarDockStyle { None, Left, Top, Right, Bottom }
    [Flags] public enum BarCanDockStyle { Bottom = 16, All = 63 }
    public enum BarItemVisibility { Always, Never, OnlyInRuntime }
    public enum BarItemPaintStyle { CaptionGlyph }
    [Flags] public enum BarLinkUserDefines { PaintStyle = 4 }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    // Each item owns one ToolStripItem that the bar (or sub menu) it is linked into shows.
    public abstract class BarItem : Component
    {
        internal readonly ToolStripItem tsi;
        BarItemVisibility visibility;
        Image glyph, largeGlyph;

        protected BarItem(ToolStripItem item)
        {
            tsi = item;
            tsi.Click += (s, e) => ItemClick?.Invoke(this, new ItemClickEventArgs(this));
        }
        public event ItemClickEventHandler ItemClick;
        public string Caption { get => tsi.Text; set => tsi.Text = value; }
        public int Id { get; set; }
        public string Name { get => tsi.Name; set => tsi.Name = value; }
        public string Hint { get => tsi.ToolTipText; set => tsi.ToolTipText = value; }
        public SuperToolTip SuperTip { set => tsi.ToolTipText = value?.ToString(); }
        public bool Enabled { get => tsi.Enabled; set => tsi.Enabled = value; }
        public Image Glyph { get => glyph; set { glyph = value; showImage(); } }
        public Image LargeGlyph { get => largeGlyph; set { largeGlyph = value; showImage(); } }
        internal virtual void showImage() { tsi.Image = glyph ?? largeGlyph; }
        internal virtual void paintStyle(BarItemPaintStyle style)
        {
            tsi.DisplayStyle = style == BarItemPaintStyle.CaptionGlyph || tsi.Image == null ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Image;
        }
        public BarItemVisibility Visibility
        {
            get => visibility;
            set { visibility = value; tsi.Visible = value == BarItemVisibility.Always || value == BarItemVisibility.OnlyInRuntime; }
        }
    }

    public class BarButtonItem : BarItem
    {
        public BarButtonItem() : base(new ToolStripButton()) { }
    }
    public class BarLargeButtonItem : BarItem
    {
        public BarLargeButtonItem() : base(new ToolStripButton { ImageScaling = ToolStripItemImageScaling.None, TextImageRelation = TextImageRelation.ImageAboveText }) { }
        internal override void showImage() { tsi.Image = LargeGlyph ?? Glyph; }
        internal override void paintStyle(BarItemPaintStyle style) { tsi.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText; }
    }
    public class BarCheckItem : BarItem
    {
        public BarCheckItem() : base(new ToolStripButton { CheckOnClick = true })
        {
            ((ToolStripButton)tsi).CheckedChanged += (s, e) => CheckedChanged?.Invoke(this, new ItemClickEventArgs(this));
        }
        public event ItemClickEventHandler CheckedChanged;
        public bool Checked { get => ((ToolStripButton)tsi).Checked; set => ((ToolStripButton)tsi).Checked = value; }
    }
    public class BarSubItem : BarItem
    {
        public BarSubItem() : base(new ToolStripDropDownButton()) { }
        public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
    }
    public class BarStaticItem : BarItem
    {
        public BarStaticItem() : base(new ToolStripLabel()) { }
        public StringAlignment TextAlignment
        {
            get => tsi.TextAlign == ContentAlignment.MiddleCenter ? StringAlignment.Center : tsi.TextAlign == ContentAlignment.MiddleRight ? StringAlignment.Far : StringAlignment.Near;
            set => tsi.TextAlign = value == StringAlignment.Center ? ContentAlignment.MiddleCenter : value == StringAlignment.Far ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
        }
    }

    // Hosts an editor made from the repository item given as Edit.
    public class BarEditItem : BarItem
    {
        RepositoryItem edit;
        object editValue;
        public BarEditItem() : base(new ToolStripControlHost(new Box { Size = new Size(100, 22) })) { }
        Control box => ((ToolStripControlHost)tsi).Control;
        IEdit editor => box.Controls.Count > 0 ? box.Controls[0] as IEdit : null;
        public RepositoryItem Edit
        {
            get => edit;
            set
            {
                edit = value;
                box.Controls.Clear();
                Control c = value?.CreateEditor();
                if (c == null) return;
                c.Dock = DockStyle.Fill;
                box.Controls.Add(c);
                if (editValue != null) ((IEdit)c).EditValue = editValue;
            }
        }
        public object EditValue
        {
            get => editor != null ? editor.EditValue : editValue;
            set { editValue = value; if (editor != null) editor.EditValue = value; }
        }
        public int Width { get => box.Width; set => box.Width = tsi.Width = value; }
        public int EditWidth { get => Width; set => Width = value; }
        internal override void paintStyle(BarItemPaintStyle style) { }
        class Box : Panel { public override Size GetPreferredSize(Size proposedSize) => Size; }
    }

    public class LinkPersistInfo
    {
        internal readonly BarItem item;
        internal readonly BarItemPaintStyle style;
        internal readonly bool beginGroup, visible = true;
        public LinkPersistInfo(BarItem item) { this.item = item; }
        public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, BarItemPaintStyle paintStyle) { this.item = item; style = paintStyle; }
        /// <summary>
        /// The userDefine argument is ignored in this stub, so a link's width, glyph and keyTip
        /// never apply. DevExpress uses the settings that these flags select.
        /// </summary>
        public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, string keyTip, bool beginGroup, bool mostRecentlyUsed, bool visible, int width, Image glyph, BarItemPaintStyle paintStyle)
        {
            this.item = item; this.beginGroup = beginGroup; this.visible = visible; style = paintStyle;
        }

        internal static void addLinks(ToolStripItemCollection to, IEnumerable<LinkPersistInfo> links)
        {
            foreach (var l in links.Where(l => l.visible && l.item != null))
            {
                if (l.beginGroup && to.Count > 0) to.Add(new ToolStripSeparator());
                l.item.paintStyle(l.style);
                to.Add(l.item.tsi);
                if (l.item is BarSubItem sub) addLinks(((ToolStripDropDownItem)sub.tsi).DropDownItems, sub.LinksPersistInfo);
            }
        }
    }
    public class LinksInfo : List<LinkPersistInfo> { }

    public class BarOptions
    {
        public bool AllowQuickCustomization { get; set; } = true;
        public bool DisableClose { get; set; }
        public bool DisableCustomization { get; set; }
        public bool DrawBorder { get; set; } = true;
        public bool DrawDragBorder { get; set; } = true;
        public bool MultiLine { get; set; }
        public bool UseWholeRow { get; set; }
    }

    /// <summary>
    /// This stub only ever shows docked bars, since a bar whose DockStyle is None never gets a
    /// strip. FloatLocation, Offset and OptionsBar are stored but not used. DevExpress shows a bar
    /// with DockStyle None floating at FloatLocation.
    /// </summary>
    public class Bar : Component
    {
        internal ToolStrip strip;
        public string BarName { get; set; }
        public string Text { get; set; }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public BarDockStyle DockStyle { get; set; }
        public BarCanDockStyle CanDockStyle { get; set; } = BarCanDockStyle.All;
        public DefaultBoolean HideWhenMerging { get; set; }
        public Point FloatLocation { get; set; }
        public int Offset { get; set; }
        public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
        public BarOptions OptionsBar { get; } = new BarOptions();
    }

    // One side of the form; on creation it shows the manager's bars docked on that side.
    public class BarDockControl : Panel
    {
        internal BarManager manager;
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if (manager == null) return;
            bool vertical = Dock == System.Windows.Forms.DockStyle.Left || Dock == System.Windows.Forms.DockStyle.Right;
            var side = vertical ? (Dock == System.Windows.Forms.DockStyle.Left ? BarDockStyle.Left : BarDockStyle.Right)
                : Dock == System.Windows.Forms.DockStyle.Bottom ? BarDockStyle.Bottom : BarDockStyle.Top;
            foreach (Bar bar in manager.Bars.Where(b => b.DockStyle == side && b.strip == null).OrderBy(b => b.DockRow).ThenBy(b => b.DockCol))
            {
                bar.strip = bar == manager.StatusBar ? new StatusStrip { SizingGrip = false } : new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
                bar.strip.Text = bar.Text;
                bar.strip.Dock = vertical ? System.Windows.Forms.DockStyle.Left : System.Windows.Forms.DockStyle.Top;
                if (vertical) bar.strip.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
                LinkPersistInfo.addLinks(bar.strip.Items, bar.LinksPersistInfo);
                // Sized to the tallest item so large glyphs with captions fit.
                if (!vertical && bar.strip.Items.Count > 0)
                {
                    bar.strip.AutoSize = false;
                    bar.strip.Height = Math.Max(bar.strip.Height, bar.strip.Items.Cast<ToolStripItem>().Max(i => i.GetPreferredSize(Size.Empty).Height) + 4);
                }
                bar.strip.SizeChanged += (s, e) => fit(vertical);
                Controls.Add(bar.strip);
            }
            fit(vertical);
        }
        void fit(bool vertical)
        {
            int n = Controls.Cast<Control>().Sum(c => vertical ? c.Width : c.Height);
            if (vertical) Width = n; else Height = n;
        }
    }

    public class BarManager : Component, ISupportInitialize
    {
        public BarManager() { DockControls = new BarDockControlCollection(this); }
        public BarManager(IContainer container) : this() { container?.Add(this); }
        public BarCollection Bars { get; } = new BarCollection();
        public BarDockControlCollection DockControls { get; }
        public Control Form { get; set; }
        public BarItemCollection Items { get; } = new BarItemCollection();
        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
        public int MaxItemId { get; set; }
        public Bar StatusBar { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }
    public class BarCollection : List<Bar> { }
    public class BarItemCollection : List<BarItem> { }
    public class BarDockControlCollection : System.Collections.ObjectModel.Collection<BarDockControl>
    {
        readonly BarManager owner;
        internal BarDockControlCollection(BarManager owner) { this.owner = owner; }
        protected override void InsertItem(int index, BarDockControl item) { item.manager = owner; base.InsertItem(index, item); }
    }
}

namespace DevExpress.XtraBars.Docking
{
    public enum DockingStyle { Float }

    // Callers only float it, so it stays out of the form's layout.
    public class DockPanel : Panel
    {
        /// <summary>
        /// This Dock only stores the style and hides Control.Dock, so a Float panel gets no window
        /// of its own here. DevExpress shows a floating panel in its own window at FloatLocation.
        /// </summary>
        public new DockingStyle Dock { get; set; }
        public Point FloatLocation { get; set; }
        public Guid ID { get; set; }
        public Size OriginalSize { get; set; }
    }
    public class ControlContainer : Panel { }
}
