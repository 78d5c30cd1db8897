/*
 * Plain data models for showcases, companies, categories and a company search-history entry.
 * InstantShowcase and InstantCompany follow the same pattern. Their attachments are a list of
 * InstantMedia, and Logo and Cover pick the first attachment whose PluginType equals a fixed
 * image-type code. Their BuildModel flattens selected fields, plus each attachment's model, into
 * an anonymous object. Categories form a tree through SubCategories and ParentOid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstantCore.Support
{
    public class InstantShowcase
    {
        /// <summary>
        /// Values are 0, 1 and 2 in declaration order; InstantCategory reuses this enum.
        /// </summary>
        public enum eTypology:int
        {
            Listing,
            Product,
            Showcase
        }

        /// <summary>
        /// Matched against InstantMedia.PluginType. The numbers equal InstantCompany.ImageType, so
        /// both classes pick out the same attachments.
        /// </summary>
        public enum ImageType : int
        {
            Logo = 1448598372,
            Cover = -1858972970
        }

        public int Oid { get; set; }
        public string Name { get; set; }
        public int CompanyOid { get; set; }
        /// <summary>
        /// Get-only, with no initialiser or constructor setting it, so it always reads null;
        /// BuildModel does not include it.
        /// </summary>
        public string Denomination { get; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Zip { get; set; }
        public string TaxCode { get; set; }
        public string Vat { get; set; }
        public string Telephone { get; set; }
        public string Mobile { get; set; }
        public int State { get; set; }
        public DateTime Entry { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string Nation { get; set; }
        public string CivicNumber { get; set; }
        public List<InstantCategory> Categories { get; set; }
        /// <summary>
        /// Looked up on each read, not stored; null when Attachments is null or nothing matches.
        /// </summary>
        public InstantMedia Logo => GetMediaByImageType(ImageType.Logo);
        public InstantMedia Cover => GetMediaByImageType(ImageType.Cover);
        public List<InstantMedia> Attachments { get; set; } = new List<InstantMedia>();
        public int AdvertiseNumber { get; set; }
        public eTypology Typology { get; set; }

        /// <summary>
        /// Throws if Attachments has been set to null, unlike HasAttachments, which checks for it.
        /// Denomination, Categories, AdvertiseNumber and Typology are not included in the model.
        /// </summary>
        public object BuildModel()
        {
            List<object> attachments = new List<object>();
            foreach (InstantMedia media in Attachments)
            {
                attachments.Add(media.BuildAttachmentModel());
            }
            return new
            {
                Oid = Oid,
                City = City,
                Province = Province,
                Zip = Zip,
                TaxCode = TaxCode,
                Vat = Vat,
                Telephone = Telephone,
                Mobile = Mobile,
                State = State,
                Entry = Entry,
                Email = Email,
                Address = Address,
                Name = Name,
                Nation = Nation,
                CivicNumber = CivicNumber,
                Attachments = attachments
            };
        }

        /// <summary>
        /// False for a null or an empty attachment list.
        /// </summary>
        public bool HasAttachments()
        {
            if (Attachments == null)
            {
                return false;
            }
            if (!Attachments.Any())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// When several attachments share a type code, the first one in list order wins.
        /// </summary>
        private InstantMedia GetMediaByImageType(ImageType imageType)
        {
            if (Attachments == null)
            {
                return null;
            }
            return Attachments.FirstOrDefault(prop => prop.PluginType == (int)imageType);
        }
    }



    /// <summary>
    /// Company model built like InstantShowcase, adding code, manager, Pec and description fields.
    /// </summary>
    public class InstantCompany
    {
        /// <summary>
        /// Same codes as InstantShowcase.ImageType.
        /// </summary>
        public enum ImageType:int
        {
            Logo = 1448598372,
            Cover = -1858972970
        }

        public int Oid { get; set; }
        public string Denomination { get; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Zip { get; set; }
        public string TaxCode { get; set; }
        public string Vat { get; set; }
        public string Telephone { get; set; }
        public string Mobile { get; set; }
        public int State { get; set; }
        public DateTime Entry { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string ManagerTitle { get; set; }
        public string ManagerName { get; set; }
        public string ManagerSurname { get; set; }
        public string Nation { get; set; }
        public string CivicNumber { get; set; }
        public string Pec { get; set; }
        public string Description { get; set; }
        public List<InstantCategory> Categories { get; set; }
        public InstantMedia Logo => GetMediaByImageType(ImageType.Logo);
        public InstantMedia Cover => GetMediaByImageType(ImageType.Cover);
        public List<InstantMedia> Attachments { get; set; } = new List<InstantMedia>();
        public int AdvertiseNumber { get; set; }

        /// <summary>
        /// Like InstantShowcase.BuildModel, but it also includes Code, the manager fields, Pec and
        /// Description; it throws on a null Attachments.
        /// </summary>
        public object BuildModel()
        {
            List<object> attachments = new List<object>();
            foreach (InstantMedia media in Attachments)
            {
                attachments.Add(media.BuildAttachmentModel());
            }
            return new
            {
                Oid = Oid,
                City = City,
                Province = Province,
                Zip = Zip,
                TaxCode = TaxCode,
                Vat = Vat,
                Telephone = Telephone,
                Mobile = Mobile,
                State = State,
                Entry = Entry,
                Email = Email,
                Address = Address,
                Code = Code,
                Name = Name,
                ManagerTitle = ManagerTitle,
                ManagerName = ManagerName,
                ManagerSurname = ManagerSurname,
                Nation = Nation,
                CivicNumber = CivicNumber,
                Pec = Pec,
                Description = Description,
                Attachments = attachments
            };
        }

        public bool HasAttachments()
        {
            if (Attachments == null)
            {
                return false;
            }
            if (!Attachments.Any())
            {
                return false;
            }
            return true;
        }

        private InstantMedia GetMediaByImageType(ImageType imageType)
        {
            if (Attachments == null)
            {
                return null;
            }
            return Attachments.FirstOrDefault(prop => prop.PluginType == (int)imageType);
        }
    }

    /// <summary>
    /// Adds a category, location, field values and a title-only flag to the Key and Time of the
    /// base SearchHistoryEntry.
    /// </summary>
    public class InstantCompanySearchHistoryEntry: SearchHistoryEntry
    {
        public InstantCategory Category { get; set; }
        public InstantCity Location { get; set; }
        public List<InstantFieldValue> FieldsValues { get; set; }
        public bool SearchOnlyInTitle { get; set; }

        public InstantCompanySearchHistoryEntry() { }
        public InstantCompanySearchHistoryEntry(string key, InstantCategory category, InstantCity location, List<InstantFieldValue> fieldsValues, bool onlyInTitle = false) : base(key)
        {
            Category = category;
            Location = location;
            FieldsValues = fieldsValues;
            SearchOnlyInTitle = onlyInTitle;
        }

        /// <summary>
        /// Compares key, category Oid, title-only flag and time, so the same search made at two
        /// different times is not equal. Location and FieldsValues are ignored. A null entry or a
        /// null Category on either side throws.
        /// </summary>
        public bool Equals(InstantCompanySearchHistoryEntry entry)
        {
            return Key == entry.Key && Category.Oid == entry.Category.Oid && SearchOnlyInTitle == entry.SearchOnlyInTitle && Time == entry.Time;
        }
    }

    /// <summary>
    /// Category tree node; SubCategories starts empty.
    /// </summary>
    public class InstantCategory
    {
        public int Oid { get; set; }
        public int Sort { get; set; }
        public string Name { get; set; }
        public int Plugintype { get; set; }
        public int ParentOid { get; set; }
        public InstantShowcase.eTypology Typology { get; set; }
        public List<InstantCategory> SubCategories { get; set; } = new List<InstantCategory>();
    }
}
