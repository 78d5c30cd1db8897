/*
 * Extends InstantUser with tracking data for a visitor, and builds a display label from the name
 * fields or, failing that, from a masked id.
 */
using System;

namespace InstantCore.Analytics
{
    //User class
    public class InstantVisitor : InstantUser
    {
        //Constructor
        public InstantVisitor() { }

        //Properties
        public string VisitorId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int VisitsCount { get; set; }
        public int Rating { get; set; }
        public string DeviceIdentifier { get; set; }
        public DateTime FirstAction { get; set; }
        public DateTime LastAction { get; set; }

        /// <summary>
        /// Name and Surname are joined with no separator. Only when both are blank does it fall
        /// back to VisitorId, then DeviceIdentifier. A fallback longer than five characters keeps
        /// its last four: "abcdefgh" becomes "****efgh", then the first run of three stars
        /// collapses to one, giving "**efgh". Five characters or fewer stay unmasked, and if both
        /// ids are null the result is null.
        /// </summary>
        public string GetIdentifier()
        {
            string csSignature = string.Empty;
            if (!string.IsNullOrWhiteSpace(Name))
                csSignature = Name;
            if (!string.IsNullOrWhiteSpace(Surname))
            {
                if (string.IsNullOrWhiteSpace(csSignature))
                {
                    csSignature = Surname;
                }
                else
                    csSignature += Surname;
            }
            if (string.IsNullOrWhiteSpace(csSignature))
            {
                csSignature = VisitorId;
                if (string.IsNullOrWhiteSpace(csSignature))
                    csSignature = DeviceIdentifier;
                if (!string.IsNullOrEmpty(csSignature))
                {
                    int iLength = csSignature.Length;
                    if(iLength > 5)
                    {
                        csSignature = new string('*', iLength - 4) + csSignature.Substring(iLength - 4);
                        csSignature = csSignature.Replace("***", "*");
                    }
                }
            }
            return csSignature;
        }
    }
}
