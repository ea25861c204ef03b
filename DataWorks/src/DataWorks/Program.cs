using System;
using System.Windows.Forms;

namespace DataWorks
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // As on Windows, an error in a screen is shown and the program goes on.
            Application.ThreadException += delegate (object sender, System.Threading.ThreadExceptionEventArgs e)
            {
                MELDARA.Common.Logger.writeItem("DataWorks", e.Exception.ToString());
                MessageBox.Show(e.Exception.Message, "DataWorks");
            };
            Application.Run(new MainForm());
        }
    }
}
