// Stand-in for CefSharp.WinForms.ChromiumWebBrowser: a plain control that renders nothing. Navigating
// fetches the address over HTTP on a worker thread; a page (text/html) is not shown, any other answer
// is a file and goes to the DownloadHandler as a browser hands it on: OnBeforeDownload (the handler
// chooses the path through the callback), OnDownloadUpdated after each block written, then once more
// when complete or cancelled (a cancelled file is deleted).
using System;
using System.IO;
using System.Net;
using System.Net.Mime;
using System.Threading;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public ChromiumWebBrowser(string address, IRequestContext requestContext = null)
        {
            Load(address);
        }

        public string Address { get; private set; }

        public BrowserSettings BrowserSettings { get; set; }

        public IDownloadHandler DownloadHandler { get; set; }

        public void Load(string url)
        {
            Address = url;
            if (url != null && (url.StartsWith("http://") || url.StartsWith("https://")))
                new Thread(() => Navigate(url)) { IsBackground = true }.Start();
        }

        private void Navigate(string url)
        {
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)WebRequest.Create(url).GetResponse())
                {
                    IDownloadHandler handler = DownloadHandler;
                    if (handler == null || (response.ContentType ?? "").StartsWith("text/html"))
                        return;
                    string disposition = response.Headers["Content-Disposition"];
                    DownloadItem item = new DownloadItem()
                    {
                        Url = url,
                        SuggestedFileName = string.IsNullOrEmpty(disposition) ? Path.GetFileName(Uri.UnescapeDataString(response.ResponseUri.AbsolutePath)) : new ContentDisposition(disposition).FileName,
                        TotalBytes = response.ContentLength,
                        PercentComplete = response.ContentLength > 0 ? 0 : -1,
                        IsInProgress = true
                    };
                    Callback callback = new Callback();
                    handler.OnBeforeDownload(this, null, item, callback);
                    // Without Continue there is no download.
                    if (string.IsNullOrEmpty(callback.Path))
                        return;
                    item.FullPath = callback.Path;
                    using (Stream input = response.GetResponseStream())
                    using (FileStream output = File.Create(item.FullPath))
                    {
                        byte[] buffer = new byte[64 * 1024];
                        int n;
                        while (!callback.Cancelled && (n = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, n);
                            item.ReceivedBytes += n;
                            if (item.TotalBytes > 0)
                                item.PercentComplete = (int)(item.ReceivedBytes * 100 / item.TotalBytes);
                            handler.OnDownloadUpdated(this, null, item, callback);
                        }
                    }
                    item.IsInProgress = false;
                    if (callback.Cancelled)
                    {
                        File.Delete(item.FullPath);
                        item.IsCancelled = true;
                    }
                    else
                    {
                        item.IsComplete = true;
                        item.PercentComplete = 100;
                    }
                    handler.OnDownloadUpdated(this, null, item, callback);
                }
            }
            catch (Exception)
            {
                // An address that can't be reached leaves the control blank, as an error page would.
            }
        }

        private class Callback : IBeforeDownloadCallback, IDownloadItemCallback
        {
            public string Path;
            public volatile bool Cancelled;

            public void Continue(string downloadPath, bool showDialog)
            {
                Path = downloadPath;
            }

            public void Cancel()
            {
                Cancelled = true;
            }
        }
    }
}
