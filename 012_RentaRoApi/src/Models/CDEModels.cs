/*
 * Plain property holders for CDE projects, folders, items, handlers, components, licences and
 * shares, with no behaviour of their own. Records point at their parent by its Oid: a folder
 * through ProjectOid, an item through FolderOid, and handlers, components and shares through
 * ItemOid.
 */
using System;
namespace RentaRo.Api.Models
{
    // CDE project, folder, item and upload models.
    public class CDEProjectRestModel
    {
        public int Oid { get; set; }
        public string Name { get; set; }
    }

    public class CDEFolderRestModel
    {
        public int Oid { get; set; }
        public int ProjectOid { get; set; }
        public string Name { get; set; }
    }

    public class CDEItemRestModel
    {
        public int Oid { get; set; }
        public int FolderOid { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Size is a long, so values above int's 2,147,483,647 still fit.
        /// </summary>
        public long Size { get; set; }
        public bool Completed { get; set; }
    }

    public class CDEHandlerRestModel
    {
        public int Oid { get; set; }
        public int ItemOid { get; set; }
        public long Size { get; set; }
        public DateTime Expires { get; set; }
    }

    public class CDEComponentRestModel
    {
        public int Oid { get; set; }
        public int ItemOid { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
    }

    public class CDELicenseRestModel
    {
        public int Oid { get; set; }
    }

    public class CDEShareRestModel
    {
        public int Oid { get; set; }
        public int ItemOid { get; set; }
        public string Url { get; set; }
    }
}
