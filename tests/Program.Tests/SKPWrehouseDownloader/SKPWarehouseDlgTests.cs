/*
 * Tests the warehouse download dialog end to end: a local HttpListener serves a byte array as an
 * attachment, the dialog runs on its own STA thread, and its embedded Chromium browser loads that
 * URL. A wrapping download handler records the final download update and closes the dialog. One
 * test checks that a finished download overwrites an existing file and reports its path. The other
 * holds the response after its first block so a timer can press Cancel on the progress dialog.
 * Directory, listener and gate belong to one test instance and are released in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using SKPWrehouseDownloader;
using Xunit;

namespace Program.Tests.SKPWrehouseDownloader
{
    public class SKPWarehouseDlgTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own empty directory.
        /// </summary>
        readonly string m_csDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "skp-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// 300000 bytes of a repeating pattern (i * 7 truncated to a byte), well past the
        /// 65536-byte first block, so there is a second part to hold back.
        /// </summary>
        readonly byte[] m_cModel = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();
        readonly ManualResetEventSlim m_cGate = new ManualResetEventSlim();
        readonly HttpListener m_cListener = new HttpListener();
        string m_csUrl;

        public void Dispose()
        {
            // Set before Close so a server thread still blocked in Wait returns at once instead of
            // waiting out its timeout.
            m_cGate.Set();
            m_cListener.Close();
            Directory.Delete(m_csDir, true);
        }

        // Serves the model as an attachment on a free port; with bStall the answer stops after the first block until the gate opens.
        void Serve(bool bStall)
        {
            m_csUrl = "http://127.0.0.1:" + Servers.HttpStandIn.FreePort() + "/";
            m_cListener.Prefixes.Add(m_csUrl);
            m_cListener.Start();
            new Thread(() =>
            {
                try
                {
                    HttpListenerContext cCtx = m_cListener.GetContext();
                    cCtx.Response.ContentType = "application/octet-stream";
                    cCtx.Response.AddHeader("Content-Disposition", "attachment; filename=\"model.skp\"");
                    cCtx.Response.ContentLength64 = m_cModel.Length;
                    // Flushing the first 65536 bytes makes the browser start the download and show
                    // progress while the rest is still pending.
                    cCtx.Response.OutputStream.Write(m_cModel, 0, 65536);
                    cCtx.Response.OutputStream.Flush();
                    // Bounded at 10 seconds, so the thread still ends if the gate is never set.
                    if (bStall) m_cGate.Wait(10000);
                    cCtx.Response.OutputStream.Write(m_cModel, 65536, m_cModel.Length - 65536);
                    cCtx.Response.Close();
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        // Shows the dialog, clicks the served file in its browser, calls onTick every 50 ms, and closes it when the download ends.
        DownloadItem RunDialog(SKPWarehouseDlg cDlg, Action onTick)
        {
            // Written by the handler callback and read only after Join, once the dialog has
            // closed.
            DownloadItem cLast = null;
            Thread cUi = new Thread(() =>
            {
                cDlg.StartAddress = "about:blank";
                cDlg.DownloadPath = m_csDir;
                cDlg.Shown += (s, e) =>
                {
                    ChromiumWebBrowser cBrowser = cDlg.Controls.OfType<ChromiumWebBrowser>().Single();
                    // The dialog's own handler stays in place as Inner; BeginInvoke queues Close
                    // on the dialog's thread rather than closing from inside the browser callback.
                    cBrowser.DownloadHandler = new Watch() { Inner = cBrowser.DownloadHandler, Ended = i => { cLast = i; cDlg.BeginInvoke(new Action(cDlg.Close)); } };
                    cBrowser.Load(m_csUrl + "download?id=1");
                };
                System.Windows.Forms.Timer cTimer = new System.Windows.Forms.Timer() { Interval = 50 };
                // After 20 seconds the dialog closes regardless, so a hung download fails the
                // asserts instead of blocking the test.
                DateTime tEnd = DateTime.Now.AddSeconds(20);
                cTimer.Tick += (s, e) => { onTick(); if (DateTime.Now > tEnd) cDlg.Close(); };
                cTimer.Start();
                cDlg.ShowDialog();
                cTimer.Dispose();
            });
            // The WinForms dialog and browser need an STA thread; Join keeps the test waiting
            // until the dialog closes.
            cUi.SetApartmentState(ApartmentState.STA);
            cUi.Start();
            cUi.Join();
            return cLast;
        }

        [Fact]
        public void DownloadsModelReplacingOlderCopy()
        {
            Serve(false);
            File.WriteAllText(Path.Combine(m_csDir, "model.skp"), "older copy");
            string csPath = null;
            SKPWarehouseDlg cDlg = new SKPWarehouseDlg();
            cDlg.DownloadCompletedEvent += (s, p) => csPath = p;

            DownloadItem cItem = RunDialog(cDlg, () => { });
            // If no final update arrived, cItem is null, the nullable result is null, and
            // Assert.True fails.
            Assert.True(cItem?.IsComplete);
            Assert.Equal(Path.Combine(m_csDir, "model.skp"), csPath);
            Assert.Equal(m_cModel, File.ReadAllBytes(csPath));
        }

        [Fact]
        public void CancelOnProgressDialogCancelsDownload()
        {
            Serve(true);
            bool bCompleted = false;
            SKPWarehouseDlg cDlg = new SKPWarehouseDlg();
            cDlg.DownloadCompletedEvent += (s, p) => bCompleted = true;

            DownloadItem cItem = RunDialog(cDlg, () =>
            {
                Form cProgress = Application.OpenForms.OfType<SKPDownloadDlg>().FirstOrDefault();
                // Ticks do nothing until the progress dialog exists and is visible.
                if (cProgress == null || !cProgress.Visible) return;
                ((Button)cProgress.CancelButton).PerformClick();
                // Releasing the stalled server after the click lets its thread finish or fail
                // instead of waiting 10 seconds.
                m_cGate.Set();
            });
            Assert.True(cItem?.IsCancelled);
            Assert.False(bCompleted);
            Assert.False(File.Exists(Path.Combine(m_csDir, "model.skp")));
        }

        // Passes every call on to the dialog and reports the download's last update.
        class Watch : IDownloadHandler
        {
            public IDownloadHandler Inner;
            public Action<DownloadItem> Ended;

            public void OnBeforeDownload(IWebBrowser w, IBrowser b, DownloadItem i, IBeforeDownloadCallback c) => Inner.OnBeforeDownload(w, b, i, c);

            public void OnDownloadUpdated(IWebBrowser w, IBrowser b, DownloadItem i, IDownloadItemCallback c)
            {
                Inner.OnDownloadUpdated(w, b, i, c);
                // Passes both completed and cancelled updates to Ended, which the tests tell apart
                // through the item's flags.
                if (i.IsComplete || i.IsCancelled) Ended(i);
            }
        }
    }
}
