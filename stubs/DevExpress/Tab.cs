// Stands in for DevExpress.XtraTab, built on the Windows Forms TabControl.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraTab
{
    public class XtraTabPage : TabPage
    {
        bool visible = true;
        internal XtraTabControl owner;
        public bool PageVisible { get => visible; set { visible = value; owner?.sync(); } }
        public bool PageEnabled { get; set; } = true;
        // Mono's TabControl lays out its tabs again when a page's text changes: done on its UI thread.
        public override string Text { get => base.Text; set { if (owner != null && owner.InvokeRequired) owner.BeginInvoke((Action)(() => base.Text = value)); else base.Text = value; } }
    }

    /// <summary>
    /// Carries no data in this stub, unlike DevExpress, whose arguments give the previous and the
    /// newly selected page.
    /// </summary>
    public class TabPageChangedEventArgs : EventArgs { }
    public delegate void TabPageChangedEventHandler(object sender, TabPageChangedEventArgs e);

    public class PageAppearance { public AppearanceObject HeaderDisabled { get; } = new AppearanceObject(); }

    // Holds every page; the tab control shows only those with PageVisible.
    public class XtraTabPageCollection : Collection<XtraTabPage>
    {
        readonly XtraTabControl owner;
        internal XtraTabPageCollection(XtraTabControl owner) { this.owner = owner; }
        public void AddRange(XtraTabPage[] pages) { foreach (var p in pages) Add(p); }
        protected override void InsertItem(int index, XtraTabPage item) { item.owner = owner; base.InsertItem(index, item); owner.sync(); }
        protected override void RemoveItem(int index) { this[index].owner = null; base.RemoveItem(index); owner.sync(); }
        protected override void ClearItems() { foreach (var p in this) p.owner = null; base.ClearItems(); owner.sync(); }
    }

    public class XtraTabControl : TabControl, ISupportInitialize
    {
        XtraTabPage wanted, last;
        bool syncing;

        public XtraTabControl() { TabPages = new XtraTabPageCollection(this); }
        public new XtraTabPageCollection TabPages { get; }
        public PageAppearance AppearancePage { get; } = new PageAppearance();
        public event TabPageChangedEventHandler SelectedPageChanged;
        /// <summary>
        /// Both do nothing in this stub, while DevExpress uses this pair to hold back layout and
        /// updates until initialization ends.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }

        public XtraTabPage SelectedTabPage
        {
            get => SelectedTab as XtraTabPage;
            set { wanted = value; if (value != null && base.TabPages.Contains(value)) SelectedTab = value; }
        }
        public int SelectedTabPageIndex
        {
            get => TabPages.IndexOf(SelectedTabPage);
            set => SelectedTabPage = value >= 0 && value < TabPages.Count ? TabPages[value] : null;
        }

        // Readers' threads change pages too; Mono's tabs change only on the UI thread. Pages that stay are
        // left in place: removing the page that holds the focus makes Mono select inside an empty control.
        internal void sync()
        {
            if (InvokeRequired) { BeginInvoke((Action)sync); return; }
            XtraTabPage sel = SelectedTabPage ?? wanted;
            var shown = TabPages.Where(p => p.PageVisible).ToArray();
            syncing = true;
            foreach (TabPage p in base.TabPages.Cast<TabPage>().Except(shown).ToList())
                base.TabPages.Remove(p);
            for (int i = 0; i < shown.Length; i++)
                if (i == base.TabPages.Count || base.TabPages[i] != shown[i])
                    base.TabPages.Insert(i, shown[i]);
            if (sel != null && shown.Contains(sel)) SelectedTab = sel;
            syncing = false;
            changed();
        }

        void changed()
        {
            var page = SelectedTabPage;
            if (syncing || page == last) return;
            last = page;
            SelectedPageChanged?.Invoke(this, new TabPageChangedEventArgs());
        }
        protected override void OnSelectedIndexChanged(EventArgs e) { base.OnSelectedIndexChanged(e); changed(); }
        protected override void OnSelecting(TabControlCancelEventArgs e)
        {
            if (e.TabPage is XtraTabPage p && !p.PageEnabled) e.Cancel = true;
            base.OnSelecting(e);
        }
    }
}
