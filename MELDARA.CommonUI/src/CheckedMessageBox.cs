using System;
using System.Windows.Forms;

namespace MELDARA.CommonUI
{
    /// <summary>
    /// An OK/Cancel message box with one check box, e.g. "Do Not Show This Again".
    /// </summary>
    public partial class CheckedMessageBox : Form
    {
        public CheckedMessageBox(string text, string caption, string checkText)
        {
            InitializeComponent();
            this.lblText.Text = text;
            this.Text = caption;
            this.checkBox1.Text = checkText;
        }

        public bool CheckedState
        {
            get { return this.checkBox1.Checked; }
        }
    }
}
