/*
 * Modal prompt form whose OK and Cancel buttons set DialogResult and close it. It is used in one
 * of three ways. The first is the designer's prompt label and text box, read back with getvalue.
 * The second is a radio group built from the constructor's choices and read with getCheckChoice.
 * The third is a hand-built layout: clearControls removes the designer inputs, then addLabel,
 * addEdit, addCheckbox, addComboBox and addNewLine place controls left to right along the cx, cy
 * cursor. Added controls are named CTRL0, CTRL1 and so on in creation order, and getValueByName
 * reads them back by name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace MELDARA.CommonUI {
    public partial class InputDialog : Form {
        private int ctop = 60;
        /// <summary>
        /// cmargin is the left edge each line starts at, cyinc is the drop per new line, and
        /// cvspace is the horizontal gap left after each added control.
        /// </summary>
        private int cmargin = 40;
        private int cyinc = 50;
        private int cvspace = 40;
        /// <summary>
        /// Layout cursor for the add methods. It starts at (0, 0) until clearControls sets it to
        /// (40, 40).
        /// </summary>
        private int cy;
        private int cx;
        /// <summary>
        /// Counter used by getNextCtrlName and shared by every method that names a control.
        /// </summary>
        private int ctrlCount;

        public InputDialog() {
            InitializeComponent();
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        }

        public InputDialog(string[] choices) {
            InitializeComponent();
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            AddRadioGroup(choices);
        }

        /// <summary>
        /// Lays out check boxes in columns of per = Length/across + 1 items, 30 pixels apart from y
        /// 20, ignoring the cx, cy cursor. Each column is as wide as the widest measured caption
        /// plus 10, and at least 20. For 5 choices across 2, per is 3: items go at y 20, 50 and 80,
        /// then column two at 20 and 50. lowy is 110, the bottom of the last full column, and the
        /// form grows to at least lowy + 100. With across 1 no column fills, so lowy stays 0.
        /// checks needs at least as many entries as choices.
        /// </summary>
        public void addMultipleChoice(string[] choices, bool[] checks, int across) {
            int cwidth;
            int top = 20;
            int left = 20;
            int per = (choices.Length / across) + 1;
            int i = 1;
            int lowy = 0;
            cwidth = 20;
            for (int j = 0; j < choices.Length; ++j) {
                int tw = (int)(this.getTextSize(choices[j], this.Font)) + 10;
                if (tw > cwidth)
                    cwidth = tw;
            }

            for (int j = 0; j < choices.Length; ++j) {
                DevExpress.XtraEditors.CheckEdit r = new DevExpress.XtraEditors.CheckEdit();
                r.Checked = checks[j];
                r.Text = choices[j];
                r.Name = getNextCtrlName();
                r.Left = left;
                r.Top = top;
                r.Width = cwidth;
                this.Controls.Add(r);

                top += 30;
                if (i++ == per) {
                    lowy = top;
                    i = 1;
                    top = 20;
                    left += cwidth + 10;
                }
            }
            if (this.Height < (lowy + 100)) {
                this.Height = lowy + 100;
            }
        }

        /// <summary>
        /// The group is named "Choices", the name setPrompt and getCheckChoice search for. Buttons
        /// sit 30 pixels apart from y 30. The first button is preselected, so getCheckChoice
        /// returns a value whenever choices is non-empty.
        /// </summary>
        private void AddRadioGroup(string[] choices) {
            System.Windows.Forms.GroupBox r = new System.Windows.Forms.GroupBox();
            r.Name = "Choices";
            this.labelControl1.Visible = false;
            this.textEdit1.Visible = false;
            for (int i = 0; i < choices.Length; ++i) {
                System.Windows.Forms.RadioButton rb = new System.Windows.Forms.RadioButton();
                rb.Text = choices[i];
                rb.AutoSize = true;
                rb.Location = new System.Drawing.Point(5, 30 * (i + 1));
                if (i == 0)
                    rb.Checked = true;
                r.Controls.Add(rb);
            }
            r.AutoSize = true;
            r.Location = new System.Drawing.Point(10, 20);
            this.Controls.Add(r);
        }

        /// <summary>
        /// Sets the designer label's text and, when the radio group exists, its caption.
        /// </summary>
        public void setPrompt(String prompt) {
            labelControl1.Text = prompt;
            foreach (Control c in this.Controls) {
                if (c.Name.Equals("Choices")) {
                    (c as GroupBox).Text = prompt;
                }
            }
        }

        public void setDefault(string text) {
            textEdit1.Text = text;
        }

        /// <summary>
        /// Returns the combo text only while comboBox1 is visible. Otherwise it returns the
        /// designer text box's text.
        /// </summary>
        public string getvalue() {
            if (comboBox1.Visible) {
                return comboBox1.Text;
            }
            return textEdit1.Text;
        }

        private void button2_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void button1_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Call this before the add methods. It removes the designer inputs and puts the cursor at
        /// (40, 40).
        /// </summary>
        public void clearControls() {
            this.Controls.Remove(this.textEdit1);
            this.Controls.Remove(this.comboBox1);
            this.Controls.Remove(this.labelControl1);
            cy = 40;
            cx = cmargin;
        }

        /// <summary>
        /// Post-increment, so the first name is CTRL0.
        /// </summary>
        private string getNextCtrlName() {
            return (String.Format("CTRL{0}", ctrlCount++));
        }
        public void addLabel(string txt) {
            Label l = new Label();
            l.Text = txt;
            l.AutoSize = true;
            l.Name = getNextCtrlName();
            l.Left = cx;
            l.Top = cy;
            this.Controls.Add(l);
            cx = cx + l.Width + cvspace;
        }
        public void addEdit(string txt) {
            addEdit(txt, 50);
        }
        /// <summary>
        /// Measures the pixel width of text using the Graphics of a throwaway 1x1 bitmap, so no
        /// visible control is needed.
        /// </summary>
        private float getTextSize(String text, Font font) {
            Image fakeImage = new Bitmap(1, 1);
            Graphics graphics = Graphics.FromImage(fakeImage);
            SizeF size = graphics.MeasureString(text, font);
            return size.Width;
        }
        /// <summary>
        /// A null txt gives an empty box. len is the width in pixels, and the one-argument overload
        /// uses 50.
        /// </summary>
        public void addEdit(string txt, int len) {
            DevExpress.XtraEditors.TextEdit t = new DevExpress.XtraEditors.TextEdit();
            if (txt != null) {
                t.Text = txt;
            } else {
                t.Text = "";
            }
            t.Name = getNextCtrlName();
            t.Left = cx;
            t.Top = cy;
            t.Width = len;
            this.Controls.Add(t);
            cx = cx + t.Width + cvspace;
        }

        public void addCheckbox(string label,bool check) {
            DevExpress.XtraEditors.CheckEdit r = new DevExpress.XtraEditors.CheckEdit();
            r.Checked = check;
            r.Text = label;
            r.AutoSize = true;
            r.Name = getNextCtrlName();
            r.Left = cx;
            r.Top = cy;
            this.Controls.Add(r);
            cx = cx + r.Width + cvspace;
        }

        /// <summary>
        /// index sets the initial text only when it lies inside choices. A null choices adds an
        /// empty box.
        /// </summary>
        public void addComboBox(String[] choices,int index) {
            ComboBox cb = new ComboBox();
            if (choices != null) {
                foreach (string s in choices) {
                    cb.Items.Add(s);
                }
                if (index >= 0 && index < choices.Length) {
                    cb.Text = choices[index];
                }
            }
            cb.AutoSize = true;
            cb.Name = getNextCtrlName();
            cb.Left = cx;
            cb.Top = cy;
            this.Controls.Add(cb);
            cx = cx + cb.Width + cvspace;
        }

        /// <summary>
        /// Searches only top-level controls, not the radio group's buttons. A CheckEdit gives "Y"
        /// or "N", any other control gives its Text, and an unknown name gives an empty string.
        /// </summary>
        public string getValueByName(string name) {
            foreach (Control c in this.Controls) {
                if (c.Name.Equals(name)) {
                    if (c is DevExpress.XtraEditors.CheckEdit) {
                        if ((c as DevExpress.XtraEditors.CheckEdit).Checked) return "Y";
                        else return "N";
                    } else {
                        return c.Text;
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Returns the caption of the first checked radio button in the "Choices" group. It returns
        /// an empty string when there is no group or no button is checked.
        /// </summary>
        public string getCheckChoice() {
            string ch = string.Empty;
            foreach (Control c in this.Controls) {
                if (c.Name.Equals("Choices")) {
                    foreach (Control d in c.Controls) {
                        RadioButton r = (RadioButton)d;
                        if (r.Checked) {
                            return r.Text;
                        }
                    }
                }
            }
            return ch;
        }
        /// <summary>
        /// When the new row would come within 20 pixels of the OK button's top, the form grows by
        /// 100. The OK button is anchored to the bottom, so it moves down with the form.
        /// </summary>
        public void addNewLine() {
            cx = cmargin;
            cy += cyinc;
            if (button1 != null && (cy + 20) > button1.Top) {
                this.Height += (cyinc * 2);
            }
        }

        /// <summary>
        /// Focuses the first control in the Controls collection that can take focus.
        /// </summary>
        private void InputDialog_Load(object sender, EventArgs e) {
            foreach (Control c in this.Controls) {
                if (c.CanFocus) {
                    c.Focus();
                    break;
                }
            }
        }
	}
}
