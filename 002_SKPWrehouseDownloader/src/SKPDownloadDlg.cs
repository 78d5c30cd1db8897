using System;
using System.Windows.Forms;

namespace SKPWrehouseDownloader
{
    /// <summary>
    /// Progress of a running download; Cancel closes it with DialogResult.Cancel, which the
    /// warehouse dialog reads to cancel the download.
    /// </summary>
    public partial class SKPDownloadDlg : Form
    {
        public SKPDownloadDlg()
        {
            InitializeComponent();
        }

        // --------------------------------------------------------------------

        /// <summary>
        /// Shows the percent done; a negative value (size unknown) shows 0.
        /// </summary>
        public void UpdateProgress(int percent)
        {
            m_cProgressBar.Value = Math.Max(0, Math.Min(100, percent));
        }
    }
}
