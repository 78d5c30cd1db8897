/*
 * Turns a menu held in memory into the flat models posted to the service, with field names that
 * the matching Create methods read back. MenuModel.Create copies the menu fields and then calls
 * SectionModel.CreateFromInstantSection once per section, in list order. Items are not reached
 * from the menu: Content.CreateFromInstantItem builds each one separately, for a section id the
 * caller passes in. Media become attachments through BuildAttachmentModel, both for a section's
 * background and for each item media. Every Create method reports its result as an InstantStatus
 * and hands the model back through an out parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstantCore.Models
{
    /// <summary>
    /// A menu as posted to the service, under the names DradarixObj.Create reads back.
    /// </summary>
    public class MenuModel
    {
        public int MenuOid { get; set; }
        public string MenuName { get; set; }
        public string Description { get; set; }
        public int MenuVersion { get; set; }
        public int OwnerId { get; set; }
        public Typology Typology { get; set; }
        public SharedType TypeShared { get; set; }
        public ePaymentMode PaymentMode { get; set; }
        public double MenuPrice { get; set; }
        public DateTime Expiration { get; set; }
        public bool TranslationEnabled { get; set; }
        public string Options { get; set; }
        public string SplashScreen { get; set; } = "";
        public int SplashScreenType { get; set; }
        public List<SectionModel> Sections { get; set; } = new List<SectionModel>();

        /// <summary>
        /// A null menu gives INVALID_PARAMETER and a null model. Otherwise model is assigned before
        /// the sections are walked, so a failing section leaves the caller holding a model with
        /// only the sections before it.
        /// </summary>
        public static InstantStatus Create(DradarixObj dradarix, out MenuModel model)
        {
            model = null;
            if (dradarix == null)
                return InstantStatus.INVALID_PARAMETER;
            // With no SplashScreen the link is empty and the type is 0, which match the property
            // defaults.
            model = new MenuModel
            {
                MenuOid = dradarix.Oid,
                MenuName = dradarix.Name,
                Description = dradarix.Description,
                MenuVersion = dradarix.Version,
                OwnerId = dradarix.OwnerId,
                Typology = dradarix.Typology,
                TypeShared = dradarix.TypeShared,
                PaymentMode = dradarix.PaymentMode,
                MenuPrice = dradarix.Price,
                Expiration = dradarix.Expiration,
                TranslationEnabled = dradarix.TranslationEnabled,
                Options = dradarix.Options,
                SplashScreen = dradarix.SplashScreen?.HyperLink ?? "",
                SplashScreenType = (int)(dradarix.SplashScreen?.Type ?? 0)
            };
            foreach (var section in dradarix.Sections)
            {
                // A null entry in Sections makes this call return INVALID_PARAMETER, and that
                // status stops the whole menu at that point.
                var status = SectionModel.CreateFromInstantSection(section, out SectionModel sectionModel);
                if (status != InstantStatus.SUCCESS)
                    return status;
                model.Sections.Add(sectionModel);
            }
            return InstantStatus.SUCCESS;
        }
    }

    /// <summary>
    /// A section as posted to the service, under the names InstantSection.Create reads back.
    /// </summary>
    public class SectionModel
    {
        public int SectionOid { get; set; }
        public string Label { get; set; }
        public int ParentSectionOid { get; set; }
        public int Sort { get; set; }
        public string Options { get; set; }
        public VisibilityType TypeVisibility { get; set; }
        public string UnlockCode { get; set; }
        public string ForeignId { get; set; }
        public string Tag { get; set; }
        public List<AttachmentModel> Attachments { get; set; } = new List<AttachmentModel>();

        /// <summary>
        /// Name is renamed to Label and OrderIndex to Sort. Only Background becomes an attachment,
        /// so Attachments ends up with zero or one entry.
        /// </summary>
        public static InstantStatus CreateFromInstantSection(InstantSection section, out SectionModel model)
        {
            model = null;
            if (section == null)
                return InstantStatus.INVALID_PARAMETER;
            model = new SectionModel
            {
                SectionOid = section.Oid,
                Label = section.Name,
                ParentSectionOid = section.ParentSectionOid,
                Sort = section.OrderIndex,
                Options = section.Options,
                TypeVisibility = section.TypeVisibility,
                UnlockCode = section.UnlockCode,
                ForeignId = section.ForeignId,
                Tag = section.Tag
            };
            // With no background the list stays as the empty list made by the property
            // initializer.
            if (section.Background != null)
                model.Attachments.Add(section.Background.BuildAttachmentModel());
            return InstantStatus.SUCCESS;
        }
    }

    /// <summary>
    /// An item posted to a section, under the names InstantItem.Create reads back.
    /// </summary>
    public class Content
    {
        public int Oid { get; set; }
        public int SectionOid { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string Options { get; set; }
        public int RelatedId { get; set; }
        public string TableName { get; set; }
        public string ForeignId { get; set; }
        public int Sort { get; set; }
        public List<AttachmentModel> Attachments { get; set; } = new List<AttachmentModel>();

        /// <summary>
        /// SectionOid comes from sectionId and never from the item, so the caller decides the
        /// target section. Null Medias gives an empty Attachments list; otherwise there is one
        /// attachment per media, in the same order.
        /// </summary>
        public static InstantStatus CreateFromInstantItem(InstantItem item, out Content model, int sectionId)
        {
            model = null;
            if (item == null)
                return InstantStatus.INVALID_PARAMETER;
            model = new Content
            {
                Oid = item.Oid,
                SectionOid = sectionId,
                Label = item.Label,
                Description = item.Description,
                Options = item.Options,
                RelatedId = item.RelatedId,
                TableName = item.TableName,
                ForeignId = item.ForeignId,
                Sort = item.OrderIndex,
                Attachments = (item.Medias ?? new List<InstantMedia>()).Select(media => media.BuildAttachmentModel()).ToList()
            };
            return InstantStatus.SUCCESS;
        }
    }

    /// <summary>
    /// A media as posted to the service, under the names InstantMedia.Create reads back.
    /// </summary>
    public class AttachmentModel
    {
        public int Oid { get; set; }
        public string HyperLink { get; set; }
        public string FileName { get; set; }
        public MediaType MediaType { get; set; }
        public string Note { get; set; }
        public int PluginType { get; set; }

        /// <summary>
        /// This method reads media without a null check, unlike the other Create methods, so the
        /// caller must pass a media. SUCCESS is the only status it returns.
        /// </summary>
        public static InstantStatus CreateFromInstantMedia(InstantMedia media, out AttachmentModel model)
        {
            model = new AttachmentModel
            {
                Oid = media.Oid,
                HyperLink = media.HyperLink,
                FileName = media.FileName,
                MediaType = media.Type,
                Note = media.Note,
                PluginType = media.PluginType
            };
            return InstantStatus.SUCCESS;
        }
    }

    public class UserModelSearchCriteria
    {
        /// <summary>
        /// Nullable, so a criteria object can leave Oid unset rather than sending 0.
        /// </summary>
        public Nullable<int> Oid { get; set; }
    }
}
