/*
 * Turns a dynamic listing object into an InstantListing wrapped in an InstantResult, adding its
 * category, location, attachments and custom fields and stamping it with the service's Provider.
 * It returns INVALID_CAST only when ToObject yields null.
 */
using Google.Cloud.Translation.V2;
using InstantCore.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using InstantCore.Search;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {

        private InstantResult castToListing(dynamic listing)
        {
            InstantResult result = new InstantResult();

            InstantListing ilisting = listing.ToObject<InstantListing>();

            if (ilisting == null)
            {
                result.Status = InstantStatus.INVALID_CAST;
                return result;
            }

            if (listing.ModelCategory != null)
                ilisting.Category =  listing.ModelCategory.ToObject<InstantCategory>();

            checkForLocation(ilisting, listing);

            if (listing.Attachments != null)
            {
                // The attachment list is rebuilt only when the source has attachments; otherwise
                // it stays as ToObject left it.
                ilisting.Attachments = new List<InstantMedia>();

                foreach (var attachment in listing.Attachments)
                {
                    InstantMedia imedia = new InstantMedia();
                    // Each attachment's Create overwrites result, and an attachment that fails is
                    // skipped without stopping the loop.
                    result = imedia.Create(attachment);

                    if (result.Status == InstantStatus.SUCCESS)
                        ilisting.Attachments.Add(imedia);
                }
            }

            if (listing.CustomFields != null)
            {
                ilisting.CustomFields = new List<InstantFieldValue>();

                foreach (var customField in listing.CustomFields)
                {   
                    ilisting.CustomFields.Add(new InstantFieldValue(customField));
                }
            }

            ilisting.Provider = Provider;

            // The status is set here whatever the attachments returned, so a failed attachment
            // never reaches the caller.
            result.Status = InstantStatus.SUCCESS;
            result.Result = ilisting;

            return result;
        }
    }
}
