using System;
using System.IO;

namespace InstantCore.Managers
{
    public class InstantMediaDownloadedEventArgs : EventArgs
    {
        public InstantStatus Status;
        public InstantMedia Media;
        /// <summary>
        /// The menu and the section or item the media belongs to; null when not known.
        /// </summary>
        public DradarixObj Dradarix;
        public InstantObject Object;

        public InstantMediaDownloadedEventArgs(InstantStatus status, InstantMedia media, DradarixObj dradarix = null, InstantObject obj = null)
        {
            Status = status;
            Media = media;
            Dradarix = dradarix;
            Object = obj;
        }
    }

    /// <summary>
    /// Downloads media from their HyperLink and stores their data in files.
    /// </summary>
    public class InstantMediaManager
    {
        public event EventHandler<InstantMediaDownloadedEventArgs> MediaDownloaded;

        /// <summary>
        /// Writes the media's Data to path (its folder is made) and makes path its LocalUrl.
        /// </summary>
        public InstantStatus SaveMedia(InstantMedia media, string path)
        {
            try
            {
                if (media?.Data == null || string.IsNullOrEmpty(path))
                    return InstantStatus.INVALID_PARAMETER;
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);
                File.WriteAllBytes(path, media.Data);
                media.LocalUrl = path;
                return InstantStatus.SUCCESS;
            }
            catch (Exception)
            {
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// Downloads the media's data, saves it to its LocalUrl when one is set and raises
        /// MediaDownloaded with the owner when the owner is a menu object.
        /// </summary>
        public InstantStatus DownloadMediaSync(InstantMedia media, object owner, DradarixObj dradarix = null)
        {
            var status = new RESTManager().DownloadFile(media.HyperLink, out RestResult result);
            if (status == InstantStatus.SUCCESS)
            {
                media.Data = result.Result;
                if (!string.IsNullOrEmpty(media.LocalUrl))
                    status = SaveMedia(media, media.LocalUrl);
            }
            MediaDownloaded?.Invoke(this, new InstantMediaDownloadedEventArgs(status, media, dradarix, owner as InstantObject));
            return status;
        }
    }
}
