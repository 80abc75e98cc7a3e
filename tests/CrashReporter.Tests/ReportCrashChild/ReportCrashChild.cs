using System;
using System.Windows.Forms;
using Intuit.FenriVex.QBOWinClient.CrashReporter;

namespace QBOWinClient.Tests
{
    // Reports a crash as the client's exception handlers do, and answers the crash dialog itself:
    // args[0] is the button to press (sendButton or dontSendButton), args[1] the comment to type.
    static class ReportCrashChild
    {
        [STAThread]
        static void Main(string[] args)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is CrashUI)
                    {
                        timer.Stop();
                        form.Controls.Find("commentTextBox", true)[0].Text = args[1];
                        ((Button)form.Controls.Find(args[0], true)[0]).PerformClick();
                        Console.WriteLine("pressed " + args[0]);
                        return;
                    }
                }
            };
            timer.Start();

            try
            {
                throw new InvalidOperationException("Test crash");
            }
            catch (Exception ex)
            {
                QBCrashReporter.Instance.ReportCrash(ex);
            }
        }
    }
}
