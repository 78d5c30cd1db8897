using System;
using System.Collections.Generic;
using System.IO;

using InstantCore.Models;
using Newtonsoft.Json;
using SQLite;

namespace InstantCore
{

    [Table("Media")]
    public class InstantMedia
    {
        #region [Column fields]
        [Column("Oid"), PrimaryKey]
        public int Oid { get; set; }

        [Ignore, JsonProperty("tempOid")] private string tempOid { get; set; }


        [Column("hyperLink")]
        public string HyperLink { get; set; }


        [Column("localUrl")]
        public string LocalUrl { get; set; }


        [Column("fileName")]
        public string FileName { get; set; }


        [Column("type")]
        public MediaType Type { get; set; }

        [Ignore]

        public bool CanBeShared { get; set; }

        [Ignore]
        public int Group { get; set; }

        [Ignore, JsonIgnore]
        public byte[] Data { get; set; }

        [Ignore, JsonIgnore]
        public object Object { get; set; }

        [Column("note")]
        public string Note { get; set; }

        [Ignore]
        public int PluginType { get; set; }

        [JsonIgnore, Ignore]
        public dynamic Options
        {
            get
            {
                // Note holds the options as JSON text; missing or invalid JSON gives null rather
                // than an exception.
                if (!string.IsNullOrEmpty(this.Note))
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(this.Note);
                    }
                    catch
                    {
                        return null;
                    }
                }
                return null;
            }
        }
        #endregion

        public InstantMedia()
        {
            // The hash of a new Guid gives an id for telling unsaved objects apart; two objects
            // can still get the same value.
            tempOid = Guid.NewGuid().GetHashCode().ToString();
        }

        /// <summary>
        /// This function is used to create InstantMedia object from a resource file
        /// </summary>
        /// <param name="remoteUrl">The URL or complete path to the external local media</param>
        /// <param name="type">The type of media</param>
        public InstantMedia(string remoteUrl, MediaType type)
        {
            if (!string.IsNullOrEmpty(remoteUrl))
            {
                // Spaces become %20 so the link can be used as a URL; no other characters are
                // escaped. A null or empty link leaves HyperLink null.
                this.HyperLink = remoteUrl.Replace(" ", "%20");
            }
            this.Type = type;
            tempOid = Guid.NewGuid().GetHashCode().ToString();
        }

        /// <summary>
        /// This function is used to create a copy of another InstantMedia object
        /// </summary>
        /// <param name="media">The media to copy</param>
        public InstantMedia(InstantMedia media)
        {
            this.Oid = media.Oid;
            // The copy gets a fresh tempOid, so Equals matches it to the source only through Oid,
            // and only when Oid is above zero.
            tempOid = Guid.NewGuid().GetHashCode().ToString();
            this.HyperLink = media.HyperLink;
            this.CanBeShared = media.CanBeShared;
            this.FileName = media.FileName;
            this.Note = media.Note;
            this.Type = media.Type;
            this.PluginType = media.PluginType;
            // Each attachment is copied with this constructor, so nested attachments are copied to
            // any depth. With none, Attachments stays as its initializer's empty list.
            if (media.Attachments?.Count > 0)
            {
                this.Attachments = new List<InstantMedia>();
                foreach (InstantMedia attachment in media.Attachments)
                {
                    this.Attachments.Add(new InstantMedia(attachment));
                }
            }
        }

        /// <summary>
        /// This function is used to create InstantMedia object from a dynamic object
        /// </summary>
        /// <param name="dynamicMedia">A dynamic that must contain a InstantMedia object</param>
        /// <returns>A result object</returns>
        public InstantResult Create(dynamic dynamicMedia)
        {
            InstantResult result = new InstantResult();
            try
            {
                // Any missing or mistyped member throws here or below, and the catch returns
                // FAILED. Fields set before the failing line keep their new values.
                this.Oid = (int)dynamicMedia.Oid;
                // A null HyperLink makes ToString throw, so the input must always carry a link.
                this.HyperLink = (string)dynamicMedia.HyperLink.ToString().Replace(" ", "%20");
                this.FileName = (string)dynamicMedia.FileName;
                if (dynamicMedia.Note != null)
                {
                    this.Note = (string)dynamicMedia.Note;
                    // A Note that is not valid JSON gives null from GetOptions, so Group keeps its
                    // value instead of failing the whole call.
                    dynamic obj = this.GetOptions(dynamicMedia.Note.ToString());
                    if (obj != null)
                    {
                        if (obj.group != null)
                        {
                            this.Group = (int)obj.group;
                        }
                    }
                }
                // The input's member is named MediaType, not Type.
                this.Type = (MediaType)dynamicMedia.MediaType;
                this.PluginType = (int)dynamicMedia.PluginType;
                // The HasProperty check comes first, so input without Attachments keeps the
                // existing list instead of throwing.
                if (InstantCore.Support.ObjSupp.HasProperty(dynamicMedia, "Attachments") && dynamicMedia.Attachments != null)
                {
                    this.Attachments = (List<InstantMedia>)dynamicMedia.Attachments.ToObject<List<InstantMedia>>();
                }
                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception ex)
            {
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        /// <summary>
        /// A non-empty basePath overwrites LocalUrl with basePath joined to FileName, even when
        /// that file does not exist. The local file wins when it exists on disk; otherwise the
        /// remote link is returned, or an empty string when there is none. Example: basePath
        /// "C:\media" and FileName "dog.jpg" give "C:\media\dog.jpg" if that file exists.
        /// </summary>
        public string ResolveUrl(string basePath = "")
        {
            if (!string.IsNullOrEmpty(basePath))
            {
                this.LocalUrl = Path.Combine(basePath, this.FileName);
            }

            bool resolved = true;
            if (string.IsNullOrEmpty(this.LocalUrl))
            {
                resolved = false;
            }
            else if (!File.Exists(this.LocalUrl))
            {
                resolved = false;
            }

            if (!resolved)
            {
                if (string.IsNullOrEmpty(this.HyperLink))
                {
                    return string.Empty;
                }
                return this.HyperLink;
            }

            return this.LocalUrl;
        }

        public bool HasData()
        {
            return this.Data != null;
        }

        /// <summary>
        /// This function is used for comparing this object to another InstantMedia object
        /// </summary>
        /// <param name="media"></param>
        /// <returns></returns>
        public bool Equals(InstantMedia media)
        {
            // A null argument throws here. A match on tempOid covers objects not yet saved; an Oid
            // of zero or less never counts as a match.
            if (media.tempOid == this.tempOid) { return true; }
            if (this.Oid > 0 && this.Oid == media.Oid) { return true; }
            return false;
        }

        #region [Extra media support]

        /// <summary>
        /// This function is used to convert this instant media object into an attachment model
        /// </summary>
        /// <returns></returns>
        public AttachmentModel BuildAttachmentModel()
        {
            AttachmentModel.CreateFromInstantMedia(this, out AttachmentModel reModel);
            return reModel;
        }

        /// <summary>
        /// This function is used to convert the Note into optional property
        /// </summary>
        /// <param name="optionString"></param>
        /// <returns></returns>
        public object GetOptions(string optionString)
        {
            object result = null;
            try
            {
                if (!string.IsNullOrEmpty(optionString))//It is Json string
                {
                    result = JsonConvert.DeserializeObject(optionString);
                }
                return result;
            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// This function is used to return only filename from url of hyperlink
        /// </summary>
        /// <returns>RelativeFile name (Exp: dog.jpg)</returns>
        public string GetRemoteFileName()
        {
            if (string.IsNullOrEmpty(this.HyperLink)) { return string.Empty; }

            return Path.GetFileName(this.HyperLink);
        }


        /// <summary>
        /// This function is used to return the physical path of the media file inside the given directory.
        /// </summary>
        /// <param name="csObjectDirectory"></param>
        /// <returns></returns>
        public string GetColoredFileName(string csObjectDirectory)
        {
            if (string.IsNullOrEmpty(csObjectDirectory)) { return string.Empty; }
            if (!Directory.Exists(csObjectDirectory)) { return string.Empty; }
            // The name is built from Oid and the extension for Type, so an Image with Oid 42 gives
            // "42.jpg". A type without an extension yields a name with no extension. An empty
            // result means the directory is missing.
            return Path.Combine(csObjectDirectory, this.Oid.ToString() + InstantMedia.MediaTypeExtension(this.Type));
        }
        #endregion

        #region [Extra functions]
        /// <summary>
        /// This function is used to return a Relative File extension base on type.
        /// </summary>
        /// <param name="eType"></param>
        /// <returns></returns>
        public static string MediaTypeExtension(MediaType eType)
        {
            // Slides share the image extension and slide sounds share the audio one, so
            // ExtensionToMediaType maps them back as Image and Audio, not Slide or SlideSound.
            switch (eType)
            {
                case MediaType.Image:
                case MediaType.Slide:
                    return ".jpg";
                case MediaType.Audio:
                case MediaType.SlideSound:
                    return ".mp3";
                case MediaType.Video:
                    return ".mp4";
                case MediaType.PDF:
                    return ".pdf";
                default:
                    return String.Empty;
            }
        }

        public static MediaType? ExtensionToMediaType(string extension)
        {
            // A null extension throws. Matching ignores case and needs the leading dot, so ".JPG"
            // gives Image and "jpg" gives null.
            switch (extension.ToLower())
            {
                case ".jpg": return MediaType.Image;
                case ".png": return MediaType.Image;
                case ".gif": return MediaType.Image;
                case ".jpeg": return MediaType.Image;
                case ".mp3": return MediaType.Audio;
                case ".mp4": return MediaType.Video;
                case ".pdf": return MediaType.PDF;
                default: return null;
            }
        }
        #endregion

        #region [Using for REST services properties]
        [Ignore]
        public List<InstantMedia> Attachments { get; set; } = new List<InstantMedia>();
        #endregion
    }


}
