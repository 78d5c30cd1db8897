/*
 * Records what is cached for one model: the source file, its key, the archive and its dates, and
 * publishing counters for the Real target and the Dradarix target.
 */
using System;

namespace DraroVik
{
    public class CachedModel
    {
        public string OriginFilename { get; set; } = "";

        public string DocumentNameKey { get; set; } = "";

        public string ArchiveFilename { get; set; } = "";

        public DateTime ArchiveCreationDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The default is 15 days after the moment this object is constructed.
        /// </summary>
        public DateTime ExpireTo { get; set; } = DateTime.Now.AddDays(15);

        public string ThumbFilename
        {
            // Looks for "<StorageFolder>\\<DocumentNameKey>.png" on disk and falls back to a
            // relative resource path when that file does not exist.
            get
            {
                var cThumb = App.StorageFolder + "\\" + DocumentNameKey + ".png";
                if (System.IO.File.Exists(cThumb))
                    return cThumb;

                return "Media/NoThumb.png";
            }
        }

        public bool IsExpired => false;

        public string RealUrl { get; set; } = "";

        public int RealPublishedTimes { get; set; } = 0;

        public DateTime RealPublishedDate { get; set; } = DateTime.MinValue;

        public string RealProjectName { get; set; } = "";

        public int InstantPublishedTimes { get; set; } = 0;

        public DateTime LastInstantPublishedDate { get; set; } = DateTime.MinValue;

        public string LastInstantWherePublish { get; set; } = "";

        public string LastInstantQRFilename { get; set; } = "";

        /// <summary>
        /// This value depends only on the instant publish counter and ignores the date and target
        /// fields.
        /// </summary>
        public bool IsPublishedOnDradarix => (InstantPublishedTimes > 0);
    }
}
