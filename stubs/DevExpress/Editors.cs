// Stands in for DevExpress.XtraEditors: editors on the matching Windows Forms controls, with repository items as their Properties.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    // What the grid (and a bar) needs of an editor made by RepositoryItem.CreateEditor.
    internal interface IEdit
    {
        object EditValue { get; set; }
        bool Quiet { get; set; }
    }

    static class Look
    {
        internal static void apply(Control c, AppearanceObject a)
        {
            if (a.Options.UseFont && a.Font != null) c.Font = a.Font;
            if (a.Options.UseForeColor) c.ForeColor = a.ForeColor;
            if (a.Options.UseBackColor) c.BackColor = a.BackColor;
        }
    }

    // Editor events are the Properties' events, raised with the editor as sender.
    public class TextEdit : TextBox, IEdit
    {
        bool q = true;
        public TextEdit() : this(new RepositoryItemTextEdit()) { }
        internal TextEdit(RepositoryItemTextEdit p) { Properties = p; p.Changed += apply; apply(); q = false; }
        public RepositoryItemTextEdit Properties { get; }
        bool IEdit.Quiet { get => q; set => q = value; }
        /// <summary>
        /// EditValue here is always the text as a string, so a number set through it reads back as
        /// its text; a DevExpress TextEdit returns the object it was given until the user edits it.
        /// </summary>
        public object EditValue { get => Text; set => Text = Convert.ToString(value); }
        void apply() { ReadOnly = Properties.ReadOnly; Look.apply(this, Properties.Appearance); }
        protected override void OnHandleCreated(EventArgs e) { Look.apply(this, Properties.Appearance); base.OnHandleCreated(e); }
        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); if (!q) Properties.raiseEditValueChanged(this); }
        protected override void OnLeave(EventArgs e) { Properties.raiseLeave(this); base.OnLeave(e); }
    }

    public class ComboBoxEdit : ComboBox, IEdit
    {
        bool q = true;
        public ComboBoxEdit() : this(new RepositoryItemComboBox()) { }
        internal ComboBoxEdit(RepositoryItemComboBox p) { Properties = p; p.Changed += apply; apply(); q = false; }
        public RepositoryItemComboBox Properties { get; }
        bool IEdit.Quiet { get => q; set => q = value; }
        public object EditValue { get => SelectedIndex >= 0 ? SelectedItem : Text; set => Text = Convert.ToString(value); }
        public new event EventHandler SelectedIndexChanged { add => Properties.SelectedIndexChanged += value; remove => Properties.SelectedIndexChanged -= value; }

        void apply()
        {
            var t = Text; bool was = q; q = true;
            DropDownStyle = Properties.TextEditStyle == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            BeginUpdate();
            Items.Clear();
            Items.AddRange(Properties.Items.ToArray());
            Sorted = Properties.Sorted;
            EndUpdate();
            MaxDropDownItems = Math.Max(1, Math.Min(100, Properties.DropDownRows));
            Look.apply(this, Properties.Appearance);
            Text = t; q = was;
        }
        protected override void OnHandleCreated(EventArgs e) { Look.apply(this, Properties.Appearance); base.OnHandleCreated(e); }
        protected override void OnSelectedIndexChanged(EventArgs e) { base.OnSelectedIndexChanged(e); if (!q) Properties.raiseSelectedIndexChanged(this); }
        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); if (!q) Properties.raiseEditValueChanged(this); }
        protected override void OnLeave(EventArgs e) { Properties.raiseLeave(this); base.OnLeave(e); }
    }

    // MinValue = MaxValue = 0 means no limits; IsFloatValue false means whole numbers.
    public class SpinEdit : NumericUpDown, IEdit
    {
        bool q = true, inText;
        public SpinEdit() : this(new RepositoryItemSpinEdit()) { }
        internal SpinEdit(RepositoryItemSpinEdit p) { Properties = p; p.Changed += apply; apply(); q = false; }
        public RepositoryItemSpinEdit Properties { get; }
        public object MenuManager { get; set; }
        bool IEdit.Quiet { get => q; set => q = value; }
        public object EditValue { get => Value; set => Value = value == null || value is DBNull ? 0 : Convert.ToDecimal(value); }
        public new bool ReadOnly { get => Properties.ReadOnly; set => Properties.ReadOnly = value; }
        public new event EventHandler ValueChanged { add => Properties.ValueChanged += value; remove => Properties.ValueChanged -= value; }

        public new decimal Value
        {
            get => base.Value;
            set
            {
                if (Properties.IsFloatValue) DecimalPlaces = Math.Max(DecimalPlaces, Math.Min(6, scale(value)));
                base.Value = Math.Max(Minimum, Math.Min(Maximum, value));
            }
        }

        // Mono marks its own sets as changing text and clears the mark on the text box's change event, which a
        // set to the same text never raises: the mark is cleared here, or the user's next keystroke is not seen as an edit.
        public override string Text { get => base.Text; set { base.Text = value; if (inText) return; inText = true; ValidateEditText(); inText = false; ChangingText = false; } }
        static int scale(decimal d) => (decimal.GetBits(d)[3] >> 16) & 0xFF;

        void apply()
        {
            var p = Properties;
            Minimum = decimal.MinValue; Maximum = decimal.MaxValue;
            if (p.MinValue != 0 || p.MaxValue != 0) { Minimum = p.MinValue; Maximum = p.MaxValue; }
            Increment = p.Increment;
            DecimalPlaces = p.IsFloatValue ? Math.Max(2, scale(p.Increment)) : 0;
            base.ReadOnly = p.ReadOnly || p.TextEditStyle != TextEditStyles.Standard;
            Look.apply(this, p.Appearance);
        }
        public override void UpButton() { if (Properties?.ReadOnly != true) base.UpButton(); }
        public override void DownButton() { if (Properties?.ReadOnly != true) base.DownButton(); }
        protected override void OnHandleCreated(EventArgs e) { Look.apply(this, Properties.Appearance); base.OnHandleCreated(e); }
        protected override void OnValueChanged(EventArgs e) { base.OnValueChanged(e); if (!q) { Properties.raiseValueChanged(this); Properties.raiseEditValueChanged(this); } }
        protected override void OnLeave(EventArgs e) { Properties.raiseLeave(this); base.OnLeave(e); }
    }

    // Lists the items of Properties.DataSource; EditValue is the ValueMember of the chosen item.
    public class LookUpEdit : ComboBox, IEdit
    {
        bool q = true;
        internal LookUpEdit(RepositoryItemLookUpEdit p) { Properties = p; DropDownStyle = ComboBoxStyle.DropDownList; p.Changed += apply; apply(); q = false; }
        public RepositoryItemLookUpEdit Properties { get; }
        bool IEdit.Quiet { get => q; set => q = value; }
        static object member(object o, string m) => o == null || string.IsNullOrEmpty(m) ? o : TypeDescriptor.GetProperties(o)[m]?.GetValue(o) ?? o;
        public object EditValue
        {
            get => member(SelectedItem, Properties.ValueMember);
            set => SelectedIndex = Items.Cast<object>().ToList().FindIndex(o => Equals(member(o, Properties.ValueMember), value));
        }

        void apply()
        {
            BeginUpdate();
            Items.Clear();
            if (Properties.DataSource != null && ListBindingHelper.GetList(Properties.DataSource) is IEnumerable e) foreach (var o in e) Items.Add(o);
            EndUpdate();
            var dm = Properties.DisplayMember;
            DisplayMember = Items.Count > 0 && !string.IsNullOrEmpty(dm) && TypeDescriptor.GetProperties(Items[0])[dm] != null ? dm : "";
            MaxDropDownItems = Math.Max(1, Math.Min(100, Properties.DropDownRows));
            Look.apply(this, Properties.Appearance);
        }
        protected override void OnSelectedIndexChanged(EventArgs e) { base.OnSelectedIndexChanged(e); if (!q) Properties.raiseEditValueChanged(this); }
        protected override void OnLeave(EventArgs e) { Properties.raiseLeave(this); base.OnLeave(e); }
    }

    /// <summary>
    /// A plain Windows Forms CheckBox with no Properties or EditValue; the DevExpress CheckEdit has
    /// both, and its EditValue follows the check state.
    /// </summary>
    public class CheckEdit : CheckBox { }

    public class LabelControl : Label
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        /// <summary>
        /// The appearance is applied only when the handle is created, so changes made after the
        /// label is shown are not seen; a DevExpress LabelControl repaints with a changed
        /// appearance.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e) { Look.apply(this, Appearance); base.OnHandleCreated(e); }
    }

    public class ProgressBarControl : ProgressBar
    {
        public ProgressBarControl() { Properties.Changed += () => { Minimum = Properties.Minimum; Maximum = Properties.Maximum; }; }
        public RepositoryItemProgressBar Properties { get; } = new RepositoryItemProgressBar();
        public int Position { get => Value; set => Value = Math.Max(Minimum, Math.Min(Maximum, value)); }
    }

    // Radio buttons laid out in Properties.Columns columns (0: all in one row).
    public class RadioGroup : Panel
    {
        RadioButton[] btns = new RadioButton[0];
        public RadioGroup() { BorderStyle = BorderStyle.FixedSingle; Properties.Changed += build; }
        public RepositoryItemRadioGroup Properties { get; } = new RepositoryItemRadioGroup();
        public object MenuManager { get; set; }
        public int SelectedIndex
        {
            get => Array.FindIndex(btns, b => b.Checked);
            set { for (int i = 0; i < btns.Length; i++) btns[i].Checked = i == value; }
        }

        void build()
        {
            Controls.Clear();
            btns = Properties.Items.Select(it => new RadioButton { Text = it.Description }).ToArray();
            Controls.AddRange(btns);
            Look.apply(this, Properties.Appearance);
            PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            int n = btns.Length;
            if (n == 0) return;
            int cols = Properties.Columns > 0 ? Math.Min(Properties.Columns, n) : n, rows = (n + cols - 1) / cols;
            int w = ClientSize.Width / cols, h = ClientSize.Height / rows;
            for (int i = 0; i < n; i++) btns[i].Bounds = new System.Drawing.Rectangle(i % cols * w + 4, i / cols * h, w - 4, h);
        }
    }

    // ItemCheck is raised after the check state has changed.
    public class CheckedListBoxControl : CheckedListBox, System.ComponentModel.ISupportInitialize
    {
        bool inSet;
        public void BeginInit() { }
        public void EndInit() { }
        public CheckedListBoxControl() { Items = new CheckedListBoxItemCollection(this); }
        public new CheckedListBoxItemCollection Items { get; }
        public new event Controls.ItemCheckEventHandler ItemCheck;
        internal ObjectCollection baseItems => base.Items;

        internal void setState(CheckedListBoxItem it, CheckState s)
        {
            int i = base.Items.IndexOf(it);
            inSet = true; SetItemCheckState(i, s); inSet = false;
            ItemCheck?.Invoke(this, new Controls.ItemCheckEventArgs());
        }

        protected override void OnItemCheck(System.Windows.Forms.ItemCheckEventArgs e)
        {
            base.OnItemCheck(e);
            if (!inSet && IsHandleCreated) BeginInvoke((Action)(() => ItemCheck?.Invoke(this, new Controls.ItemCheckEventArgs())));
        }
    }

    public class CheckedListBoxItemCollection : IEnumerable
    {
        readonly CheckedListBoxControl o;
        internal CheckedListBoxItemCollection(CheckedListBoxControl o) { this.o = o; }
        public int Count => o.baseItems.Count;
        public CheckedListBoxItem this[int i] => (CheckedListBoxItem)o.baseItems[i];
        public int Add(object value)
        {
            int i = o.baseItems.Add(new CheckedListBoxItem(value) { owner = o });
            if (o.SelectedIndex < 0) o.SelectedIndex = 0;
            return i;
        }
        public IEnumerator GetEnumerator() => o.baseItems.GetEnumerator();
    }

    public enum NavigatorButtonType { First, Prev, Next, Last, Append, Remove, EndEdit, CancelEdit }

    public class NavigatorButton
    {
        internal NavigatorButton(NavigatorButtonType t) { ButtonType = t; }
        public NavigatorButtonType ButtonType { get; }
    }

    public class NavigatorButtonClickEventArgs : EventArgs
    {
        internal NavigatorButtonClickEventArgs(NavigatorButton b) { Button = b; }
        public NavigatorButton Button { get; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatorButtonClickEventHandler(object sender, NavigatorButtonClickEventArgs e);

    // Moves through DataSource; a click not marked Handled does the button's own action.
    public class DataNavigator : ToolStrip
    {
        readonly BindingSource bs = new BindingSource();
        readonly ToolStripLabel pos = new ToolStripLabel();

        public DataNavigator()
        {
            GripStyle = ToolStripGripStyle.Hidden;
            var names = new[] { "|<", "<", ">", ">|", "+", "-", "\u2713", "x" };
            for (int i = 0; i < names.Length; i++)
            {
                var b = new NavigatorButton((NavigatorButtonType)i);
                Items.Add(new ToolStripButton(names[i], null, (s, e) => click(b)) { ToolTipText = b.ButtonType.ToString() });
            }
            Items.Add(pos);
            bs.PositionChanged += (s, e) => { show(); PositionChanged?.Invoke(this, e); };
            bs.ListChanged += (s, e) => show();
        }

        public object DataSource { get => bs.DataSource; set => bs.DataSource = value; }
        public int Position { get => bs.Position; set => bs.Position = value; }
        public event EventHandler PositionChanged;
        public event NavigatorButtonClickEventHandler ButtonClick;
        void show() => pos.Text = string.Format("{0} of {1}", bs.Position + 1, bs.Count);

        void click(NavigatorButton b)
        {
            var e = new NavigatorButtonClickEventArgs(b);
            ButtonClick?.Invoke(this, e);
            if (e.Handled) return;
            switch (b.ButtonType)
            {
                case NavigatorButtonType.First: bs.MoveFirst(); break;
                case NavigatorButtonType.Prev: bs.MovePrevious(); break;
                case NavigatorButtonType.Next: bs.MoveNext(); break;
                case NavigatorButtonType.Last: bs.MoveLast(); break;
                case NavigatorButtonType.Append: bs.AddNew(); break;
                case NavigatorButtonType.Remove: if (bs.Count > 0) bs.RemoveCurrent(); break;
                case NavigatorButtonType.EndEdit: bs.EndEdit(); break;
                case NavigatorButtonType.CancelEdit: bs.CancelEdit(); break;
            }
        }
    }

    public enum FormatCondition { None, Equal }

    public class FormatConditionRuleValue
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public FormatCondition Condition { get; set; }
        public object Value1 { get; set; }
        internal bool fits(object v) => Condition == FormatCondition.Equal && Convert.ToString(v) == Convert.ToString(Value1);
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
    public enum ButtonPredefines { Combo }
    public enum ExceptionMode { DisplayError, ThrowException, NoAction, Ignore }
    public enum EditValueChangedFiringMode { Default }

    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind) { }
    }

    public class EditorButtonCollection : System.Collections.Generic.List<EditorButton> { }

    // Tells its owner when the items change.
    public class ItemCollectionBase<T> : Collection<T>
    {
        internal Action changed;
        public void AddRange(T[] items) { foreach (var i in items) Items.Add(i); changed?.Invoke(); }
        protected override void InsertItem(int i, T item) { base.InsertItem(i, item); changed?.Invoke(); }
        protected override void SetItem(int i, T item) { base.SetItem(i, item); changed?.Invoke(); }
        protected override void RemoveItem(int i) { base.RemoveItem(i); changed?.Invoke(); }
        protected override void ClearItems() { base.ClearItems(); changed?.Invoke(); }
    }

    public class ComboBoxItemCollection : ItemCollectionBase<object> { }
    public class RadioGroupItemCollection : ItemCollectionBase<RadioGroupItem> { }

    public class RadioGroupItem
    {
        /// <summary>
        /// The value argument is dropped: items here keep only their description, and a choice is
        /// read through SelectedIndex; a DevExpress RadioGroupItem keeps its Value, which becomes
        /// the group's EditValue.
        /// </summary>
        public RadioGroupItem(object value, string description) { Description = description; }
        public string Description { get; set; }
    }

    public class CheckedListBoxItem
    {
        internal CheckedListBoxControl owner;
        public CheckedListBoxItem(object value) { Value = value; }
        public object Value { get; set; }
        public CheckState CheckState
        {
            get => owner.GetItemCheckState(owner.baseItems.IndexOf(this));
            set => owner.setState(this, value);
        }
        public override string ToString() => Convert.ToString(Value);
    }

    /// <summary>
    /// These arguments carry no Index or State here, unlike the DevExpress ones, so a handler has
    /// to read the items' CheckState itself.
    /// </summary>
    public class ItemCheckEventArgs : EventArgs { }

    public delegate void ItemCheckEventHandler(object sender, ItemCheckEventArgs e);
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : Component, ISupportInitialize
    {
        bool ro;
        public string Name { get; set; }
        /// <summary>
        /// AutoHeight is stored but never read, so editors keep their Windows Forms height; in
        /// DevExpress it makes an editor size its height to its font.
        /// </summary>
        public bool AutoHeight { get; set; } = true;
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public bool ReadOnly { get => ro; set { ro = value; changed(); } }
        public event EventHandler EditValueChanged, Leave;
        internal event Action Changed;
        protected void changed() => Changed?.Invoke();
        internal void raiseEditValueChanged(object s) => EditValueChanged?.Invoke(s, EventArgs.Empty);
        internal void raiseLeave(object s) => Leave?.Invoke(s, EventArgs.Empty);
        // A new editor control using this item as its Properties.
        public virtual Control CreateEditor() => null;
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>
    /// EditMask is stored but never applied, so typing is not restricted; a DevExpress mask limits
    /// what can be typed.
    /// </summary>
    public class MaskProperties { public string EditMask { get; set; } }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        public MaskProperties Mask { get; } = new MaskProperties();
        public override Control CreateEditor() => new TextEdit(this);
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        TextEditStyles style;
        /// <summary>
        /// The buttons are stored but never drawn, and this item makes a plain TextEdit; a
        /// DevExpress ButtonEdit shows its buttons beside the text.
        /// </summary>
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public TextEditStyles TextEditStyle { get => style; set { style = value; changed(); } }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        bool sorted;
        int rows = 7;
        public RepositoryItemComboBox() { Items.changed = changed; }
        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
        public AppearanceObject AppearanceDropDown { get; } = new AppearanceObject();
        public bool Sorted { get => sorted; set { sorted = value; changed(); } }
        public int DropDownRows { get => rows; set { rows = value; changed(); } }
        public event EventHandler SelectedIndexChanged;
        internal void raiseSelectedIndexChanged(object s) => SelectedIndexChanged?.Invoke(s, EventArgs.Empty);
        public override Control CreateEditor() => new ComboBoxEdit(this);
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        decimal min, max, inc = 1;
        bool isFloat = true;
        public decimal MinValue { get => min; set { min = value; changed(); } }
        public decimal MaxValue { get => max; set { max = value; changed(); } }
        public decimal Increment { get => inc; set { inc = value; changed(); } }
        public bool IsFloatValue { get => isFloat; set { isFloat = value; changed(); } }
        public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }
        public event EventHandler ValueChanged;
        internal void raiseValueChanged(object s) => ValueChanged?.Invoke(s, EventArgs.Empty);
        public override Control CreateEditor() => new SpinEdit(this);
    }

    public class RepositoryItemLookUpEdit : RepositoryItemButtonEdit
    {
        object ds;
        string dm;
        int rows = 7;
        public object DataSource { get => ds; set { ds = value; changed(); } }
        public string DisplayMember { get => dm; set { dm = value; changed(); } }
        public string ValueMember { get; set; }
        public int DropDownRows { get => rows; set { rows = value; changed(); } }
        /// <summary>
        /// NullText, ShowHeader, ShowFooter and AppearanceDropDown are stored but never read: the
        /// editor here is a plain drop-down list, with no null text and no popup header or footer,
        /// which the DevExpress lookup has.
        /// </summary>
        public string NullText { get; set; }
        public bool ShowHeader { get; set; } = true;
        public bool ShowFooter { get; set; } = true;
        public AppearanceObject AppearanceDropDown { get; } = new AppearanceObject();
        public override Control CreateEditor() => new LookUpEdit(this);
    }

    public class RepositoryItemProgressBar : RepositoryItem
    {
        int min, max = 100;
        public int Minimum { get => min; set { min = value; changed(); } }
        public int Maximum { get => max; set { max = value; changed(); } }
    }

    public class RepositoryItemRadioGroup : RepositoryItem
    {
        int cols;
        public RepositoryItemRadioGroup() { Items.changed = changed; }
        public RadioGroupItemCollection Items { get; } = new RadioGroupItemCollection();
        public int Columns { get => cols; set { cols = value; changed(); } }
    }

    public class RepositoryItemCollection : System.Collections.Generic.List<RepositoryItem> { }
}
