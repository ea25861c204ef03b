using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using MELDARA.Common;

namespace MELDARA.CommonUI
{
    public class FormUtils
    {
        /// <summary>
        /// shows a progress-meter form that moves the progress-messages from the progress-ctrl to the progress-meter-form
        /// thus, the progress-ctrl on the mainForm remains unchanged while the progressmeterform gets the progress-messages
        /// 
        /// the left/top-positions of the forms are coordinated
        /// </summary>
        /// <param name="parentForm"></param>
        /// <param name="progressMeterForm"></param>
        public static DialogResult ShowWithMeterOnTop(Form parentForm, IProgressMeter progressMeterForm)
        {
            DialogResult drRes = DialogResult.Cancel;
            // The meter must also be a Form; it is cast, not copied.
            Form progForm = progressMeterForm as Form; 
            progForm.StartPosition = FormStartPosition.CenterParent;
            progForm.Left = parentForm.Left; progForm.Top = parentForm.Top;
            // Kept hidden until the ProgressBox has closed.
            progForm.Visible = false;

            // progress form: only used to stay on top of mainform and coordinate progress-messages
            ProgressBox progressForm = new ProgressBox();
            progressForm.Left = parentForm.Left; 
            progressForm.Top = parentForm.Top; 
            progressForm.StartPosition = FormStartPosition.CenterParent;
            // The box forwards its progress messages to the meter form through this reference.
            progressForm.iProgressMeter = progressMeterForm; // so we can move info messages to the custom progress form
            // Hidden before ShowDialog so only the dialogs are on screen while they run.
            parentForm.Visible = false;
            
            // Blocks until the ProgressBox closes; the meter form is shown only after that.
            progressForm.ShowDialog(); 

            //coordinate left position - this way it's above(focused) on the mainform
            progForm.Left = progressForm.Left; progForm.Top = progressForm.Top; // same position

            try
            {
                // A thrown exception is reported in a message box, and the result then stays
                // Cancel.
                drRes = progForm.ShowDialog();//show customProgress on mainForm: effectively modal(can move it over mainform of course)
            }
#pragma warning disable
            catch (Exception ex)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendFormat("Exception '{0}'\r\n", ex.Message);
                System.Diagnostics.StackTrace strace = new System.Diagnostics.StackTrace(ex, true);
                foreach (System.Diagnostics.StackFrame sframe in strace.GetFrames())
                {
                    sb.AppendLine(sframe.GetFileName() + ": " + sframe.GetMethod() + ": " + sframe.GetFileLineNumber());
                }
                MessageBox.Show(sb.ToString());
            }
#pragma warning restore

            // Only the horizontal position is carried back to the parent; its Top is left as it
            // was.
            parentForm.Left = progForm.Left; parentForm.Visible = true; //coordinate back

            return drRes;
        }


        public static DialogResult ShowDialogOnTop(Form parentForm, Form displayForm)
        {
            return FormUtils.ShowDialogOnTop(parentForm, displayForm, 0, 0);
        }
        /// <summary>
        /// Width and height are percentages of the parent's screen; values outside 1..100 leave
        /// that dimension unchanged, and both at or below zero just center the form.
        /// </summary>
        public static DialogResult ShowDialogOnTop(Form parentForm, Form displayForm, int widthPcnt, int heightPcnt)
        {
            DialogResult drRes = DialogResult.Cancel;
            if ((heightPcnt <= 0) && (widthPcnt <= 0))
            {  
                displayForm.StartPosition = FormStartPosition.CenterParent;
                displayForm.Left = parentForm.Left; displayForm.Top = parentForm.Top;
            }
            else
            {
                ///width or height parameter specified
                Rectangle desktopRtangle = Screen.FromControl(parentForm).Bounds; 
                double dbWidth  = displayForm.Width, dbHeight = displayForm.Height;
                displayForm.Left = parentForm.Left; displayForm.Top = parentForm.Top;
                if ((widthPcnt > 0) && (widthPcnt <= 100))
                {
                    // Integer arithmetic: on a 1920-pixel screen, 50 gives 960, and 33 gives 633
                    // after truncation.
                    dbWidth = desktopRtangle.Width * widthPcnt / 100;
                    displayForm.Width = (int) dbWidth;
                    displayForm.StartPosition = FormStartPosition.CenterParent;
                }
                if ((heightPcnt > 0) && (heightPcnt <= 100))
                {
                    dbHeight = desktopRtangle.Height * heightPcnt / 100;
                    displayForm.Height = (int) dbHeight;
                    displayForm.StartPosition = FormStartPosition.CenterParent;
                }
            }
            // The parent stays hidden for as long as the dialog is open, and is made visible again
            // even if ShowDialog throws.
            parentForm.Visible = false;
 
            try
            {   
                drRes = displayForm.ShowDialog(); 
            }
#pragma warning disable
            catch (Exception ex)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendFormat("Exception '{0}'\r\n", ex.Message);
                System.Diagnostics.StackTrace strace = new System.Diagnostics.StackTrace(ex, true);
                foreach (System.Diagnostics.StackFrame sframe in strace.GetFrames())
                {
                    sb.AppendLine(sframe.GetFileName() + ": " + sframe.GetMethod() + ": " + sframe.GetFileLineNumber());
                }
                MessageBox.Show(sb.ToString());
            }
#pragma warning restore


            // Only the horizontal position is copied back, so a dialog moved sideways moves the
            // parent with it.
            parentForm.Left = displayForm.Left; parentForm.Visible = true; //coordinate back

            return drRes;
        }
        
        
    }
}
