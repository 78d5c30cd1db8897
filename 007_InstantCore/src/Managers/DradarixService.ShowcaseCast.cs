/*
 * Turns a dynamic showcase object into an InstantShowcase wrapped in an InstantResult. It copies
 * ZipCode into Zip and rebuilds Attachments through InstantMedia.Create.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {
        //--- Seção Genérica ---

        private InstantResult castToShowcase(dynamic showcase)
        {
            InstantResult result = new InstantResult();
            // A null input returns at once with OBJ_REQUIRED and no Result.
            if (showcase == null)
            {
                result.Status = InstantStatus.OBJ_REQUIRED;
                return result;
            }

            InstantCore.Support.InstantShowcase showcaseObj = showcase.ToObject<InstantCore.Support.InstantShowcase>();
            if (showcaseObj == null)
            {
                result.Status = InstantStatus.INVALID_CAST;
                return result;
            }
            // ZipCode is copied by hand into Zip, which ToObject leaves unset.
            if (showcase.ZipCode != null)
                showcaseObj.Zip = showcase.ZipCode;
            if (showcase.Attachments != null)
            {
                showcaseObj.Attachments = new List<InstantMedia>();
                foreach (var attach in showcase.Attachments)
                {
                    InstantMedia media = new InstantMedia();

                    // Create's outcome replaces result, and media is added only on SUCCESS. With
                    // three attachments where the second fails, the list holds two.
                    result = media.Create(attach);
                    if (result.Status == InstantStatus.SUCCESS)
                        showcaseObj.Attachments.Add(media);
                }
            }

            // Once the cast succeeds, the status is always set to SUCCESS, whatever any attachment
            // returned.
            result.Status = InstantStatus.SUCCESS;
            result.Result = showcaseObj;

            return result;
        }
    }
}
