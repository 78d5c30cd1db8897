/*
 * Runs the warehouse download dialog without a user: once it is shown, its embedded browser is
 * sent to the given address, the first completed download closes it, and a 30-second Windows Forms
 * timer closes it otherwise. The exit code says whether a file was saved.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CefSharp.WinForms;
using SKPWrehouseDownloader;

namespace Examples
{
    /// <summary>skp &lt;url-of-a-file&gt; [folder]: shows the warehouse dialog, sends its browser to the file (the user's click), prints the saved path.</summary>
    public static class SkpExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 1) { Console.Error.WriteLine("usage: skp <url-of-a-file> [folder]"); return 2; }
            string csSaved = null;
            SKPWarehouseDlg cDlg = new SKPWarehouseDlg() { StartAddress = "about:blank" };
            if (args.Length > 1) cDlg.DownloadPath = args[1];
            cDlg.Shown += (s, e) => cDlg.Controls.OfType<ChromiumWebBrowser>().First().Load(args[0]);
            // BeginInvoke runs Close on the dialog's own thread, whichever thread raises the
            // event.
            cDlg.DownloadCompletedEvent += (s, csPath) => { csSaved = csPath; cDlg.BeginInvoke(new Action(cDlg.Close)); };
            Timer cTimeout = new Timer() { Interval = 30000 };
            cTimeout.Tick += (s, e) => cDlg.Close();
            cTimeout.Start();
            cDlg.ShowDialog();
            Console.WriteLine(csSaved != null ? "saved: " + csSaved : "no download");
            return csSaved != null ? 0 : 1;
        }
    }
}
