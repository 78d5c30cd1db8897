using System;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using System.IO;

namespace SKPWrehouseDownloader
{
    public partial class SKPWarehouseDlg : Form, IDownloadHandler
    {
        /// <summary>
        /// The path where the download will be stored. Defaults to the default temp path of the system.
        /// </summary>
        public String DownloadPath { get; set; }

        /// <summary>
        /// The address the browser opens first. Defaults to the model warehouse.
        /// </summary>
        public String StartAddress { get; set; }

        /// <summary>
        /// The progress dialog being shown to the user.
        /// </summary>
        private SKPDownloadDlg m_cProgressDlg;

        /// <summary>
        /// The built-in web browser.
        /// </summary>
        ChromiumWebBrowser m_cBrowser;

        /// <summary>
        /// The downloaded file name
        /// </summary>
        private String m_csOutputFilename = "";

        // --------------------------------------------------------------------

        /// <summary>
        /// Retuns the full path to the downloaded file.
        /// </summary>
        public event EventHandler<String> DownloadCompletedEvent;
                
        // --------------------------------------------------------------------

        public SKPWarehouseDlg()
        {
            InitializeComponent();

            DownloadPath = Path.GetTempPath();
            StartAddress = "https://3dwarehouse.sketchup.com/";
        }

        // --------------------------------------------------------------------
        
        public new void Show()
        {
            this.ShowDialog();
        }

        /// <summary>
        /// Both Show overloads open the form modally, so a caller using Show gets a blocking dialog
        /// and regains control only once the window closes.
        /// </summary>
        public new void Show(IWin32Window owner)
        {
            this.ShowDialog(owner);
        }
               
        // IDownloadHandler ---------------------------------------------------

        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            // Show the progress dialog
            m_cProgressDlg = new SKPDownloadDlg();
            // BeginInvoke queues the modal progress dialog on the UI thread, so this callback
            // returns at once and the download can continue while the dialog runs its own message
            // loop.
            this.BeginInvoke(new Action(() => m_cProgressDlg.ShowDialog()));

            // Begin the download
            m_csOutputFilename = Path.Combine(DownloadPath, downloadItem.SuggestedFileName);

            // Remove the file if it already exists
            if(File.Exists(m_csOutputFilename))
            {
                // An older copy is deleted first, so the saved file always ends up under the
                // suggested name rather than a renamed variant.
                File.Delete(m_csOutputFilename);
            }

            // showDialog false skips the browser's save prompt, so the file goes straight to
            // DownloadPath.
            callback.Continue(m_csOutputFilename, showDialog: false);
        }

        // --------------------------------------------------------------------

        /// <summary>
        /// 
        /// </summary>
        /// <param name="chromiumWebBrowser"></param>
        /// <param name="browser"></param>
        /// <param name="downloadItem"></param>
        /// <param name="callback"></param>
        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            // Check if cancelled
            if(m_cProgressDlg?.DialogResult == DialogResult.Cancel)
            {
                // Clearing the field makes the cancel branch run only once; later updates go on to
                // the completion or progress branches.
                m_cProgressDlg = null;
                callback.Cancel();

                return;
            }

            // Check if done
            if (downloadItem.IsComplete)
            {
                this.BeginInvoke(new Action(() =>
                {
                    // close the busy dialog on the Forms Thread.
                    m_cProgressDlg?.Close();
                    m_cProgressDlg = null;
                }));

                // This event is raised on the thread that delivers download updates, not
                // necessarily the Forms thread, so handlers that touch controls must marshal back
                // themselves.
                DownloadCompletedEvent?.Invoke(this, m_csOutputFilename);
            }
            // Update progress
            else
            {
                this.BeginInvoke(new Action(() =>
                {
                    // update the busy dialog on the Forms Thread.
                    m_cProgressDlg?.UpdateProgress(downloadItem.PercentComplete);
                }));
            }
        }
                
        // --------------------------------------------------------------------

        private void SKPWarehouseDlg_Load(object sender, EventArgs e)
        {
            CefSettings cSettings = new CefSettings();
            cSettings.CachePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\CEF_SKPWarehouse";
            cSettings.PersistSessionCookies = true;

            BrowserSettings cBrowserSettings = new BrowserSettings();
            cBrowserSettings.ApplicationCache = CefState.Enabled;

            // Cef.Initialize may be called only once per process, so reopening this dialog reuses
            // the earlier settings, including the cache path.
            if (!Cef.IsInitialized)
            {
                Cef.Initialize(cSettings);
            }
                        
            m_cBrowser = new ChromiumWebBrowser(StartAddress, null);            
            m_cBrowser.BrowserSettings = cBrowserSettings;
            this.Controls.Add(m_cBrowser);
            m_cBrowser.Dock = DockStyle.Fill;

            // The download handler is set after creation; every download started from this browser
            // then goes through OnBeforeDownload.
            m_cBrowser.DownloadHandler = this;
        }
    }
}
