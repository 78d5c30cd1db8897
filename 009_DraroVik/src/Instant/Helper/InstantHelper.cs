/*
 * Wraps the Dradarix service in static methods. GetSerial reads the serial from the current user's
 * registry, and DradarixAccess creates the service on first use and logs in with that serial. The
 * loading, browsing, creating and QR methods then work through the same service instance. A failed
 * login or logout drops the instance, so the next DradarixAccess builds a new one. Most failing
 * service results become LOGIN_ERROR, NO_ITEM_FIND becomes NoItemFound in the two loaders, and
 * exceptions become ExceptionThrow.
 */
using DraroVik.Instant;
using BrateBex;
using InstantCore;
using InstantCore.Managers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace Instant.Helper
{
    /// <summary>
    /// Static wrapper over one shared DradarixService; each call clears LastError and reports
    /// failures as a Status with the message in LastError.
    /// </summary>
    public class InstantHelper
    {
        /// <summary>
        /// This holds only the message of the latest failing call, because every call resets it
        /// first; read it right after the call that failed.
        /// </summary>
        public static string LastError { get; private set; } = "";
        /// <summary>
        /// Null until the first DradarixAccess, and set back to null when a login or logout fails.
        /// </summary>
        public static DradarixService InstantService { get; private set; }

        #region Serial Management

        // Serial STORED IN REGISTRY
        private const string ANLIC_KEY = @"SOFTWARE\Melbelix Group\Serial\CurrentVersion";
        private const string KEY_CODE_SERIAL = "QSerial";
        private const string KEY_QOUT = "QOut";
        private const string REGISTRY_PATH_CUSTOMER_GUID = @"SOFTWARE\Melbelix Group\Serial\CurrentVersion\CustomerGUID";
        private const string KEY_CUSTOMER_GUID = "GUID";
        private const string KEY_PRODUCT_CODE_FOR_HRD_KEY = "CodeProductForHrdKey";
        private const string KEY_HRD_KEY = "HrdKey";

        public static void GetSerial(out string csSerial)
        {
            csSerial = String.Empty;

            // Opens the key read-only under HKEY_CURRENT_USER; a missing key or value leaves
            // csSerial empty.
            RegistryKey keyregistry = Registry.CurrentUser.OpenSubKey(ANLIC_KEY, false);
            if (keyregistry != null)
            {
                csSerial = Convert.ToString(keyregistry.GetValue(KEY_CODE_SERIAL, String.Empty));
            }
        }
        #endregion

        public static Status DradarixAccess(string csSerial)
        {
            LastError = "";
            try
            {
                // An existing instance is reused, and if it already has access the serial is not
                // sent again and Success is returned.
                if (InstantService == null)
                    InstantService = new DradarixService(InstantProvider.Master);
                if (InstantService.HasAccess == false)
                {
                    var cResult = InstantService.AccessWithSerial(csSerial);
                    if (cResult.Status != InstantStatus.SUCCESS)
                    {
                        LastError = cResult.Error.Message;
                        // Dropping the instance makes the next DradarixAccess start over with a
                        // new service.
                        InstantService = null;
                        return Status.LOGIN_ERROR;
                    }
                }
                return Status.Success;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return Status.ExceptionThrow;
            }
        }

        public static Status Logout()
        {
            LastError = "";
            try
            {
                // Without a service, or one that is not logged in, there is nothing to do and
                // Success is returned. After a successful logout the instance is kept, so
                // DradarixAccess reuses it and logs in again if HasAccess is false.
                if (InstantService != null && InstantService.HasAccess == true)
                {
                    var cResult = InstantService.Logout();
                    if (cResult.Status != InstantStatus.SUCCESS)
                    {
                        LastError = cResult.Error.Message;
                        InstantService = null;
                        return Status.LOGIN_ERROR;
                    }
                }
                return Status.Success;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return Status.ExceptionThrow;
            }
        }

        /// <summary>
        /// The other loaders use InstantService without a null check, so DradarixAccess must have
        /// succeeded first.
        /// </summary>
        public static Status LoadDradarixs(out List<DradarixObj> cOutDradaRixs)
        {
            LastError = "";
            cOutDradaRixs = new List<DradarixObj>();
            try
            {
                // If no service exists yet, this dereference throws and the catch reports
                // ExceptionThrow.
                var cResult = InstantService.LoadDradarixs(out cOutDradaRixs);
                if (cResult.Status != InstantStatus.SUCCESS)
                {
                    LastError = cResult.Error.Message;
                    if (cResult.Status == InstantStatus.NO_ITEM_FIND)
                        return Status.NoItemFound;
                    return Status.LOGIN_ERROR;
                }

                // Each loaded object has its sections sorted before it is returned.
                foreach (var cInstant in cOutDradaRixs)
                    cInstant.SortSections();

                if (cOutDradaRixs.Count > 0)
                    return Status.Success;
                // A successful call that returns no objects is still reported as NoItemFound.
                return Status.NoItemFound;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return Status.ExceptionThrow;
            }
        }

        public static Status LoadSectionItems(InstantSection cSection, out List<InstantItem> cOutItems)
        {
            LastError = "";
            cOutItems = new List<InstantItem>();
            try
            {
                if (cSection == null)
                    return Status.ParamNotReferenced;

                // The result is read back from cSection.Items afterwards, so this call fills the
                // section passed in.
                var cResult = InstantService.GetSectionItems(cSection);
                if (cResult.Status != InstantStatus.SUCCESS)
                {
                    LastError = cResult.Error.Message;
                    if (cResult.Status == InstantStatus.NO_ITEM_FIND)
                        return Status.NoItemFound;
                    return Status.LOGIN_ERROR;
                }

                if (cSection.Items.Count > 0)
                    cOutItems = cSection.Items;
                else
                    return Status.NoItemFound;
                    
                return Status.Success;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return Status.ExceptionThrow;
            }
        }

        public static Status OpenInBrowser(int nOid)
        {
            LastError = "";
            try
            {
                var cResult = InstantService.OpenInBrowser(nOid.ToString());
                if (cResult.Status != InstantStatus.SUCCESS)
                {
                    LastError = cResult.Error.Message;
                    return Status.LOGIN_ERROR;
                }
                return Status.Success;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return Status.ExceptionThrow;
            }
        }

        public static Status CreateInstantItem(string csElementName, string csUrl, int nSectionId)
        {
            LastError = "";
            try
            {
                var cItem = new InstantItem(csElementName);
                cItem.TableName = "BC_tblMenuSectionContent";
                // The new item carries one web-page media entry named "Link" that points to csUrl.
                cItem.Medias.Add(new InstantMedia{HyperLink = csUrl, FileName = "Link", Type = MediaType.WebPage});

                // The service may replace cItem through ref, but the updated item is not handed
                // back to the caller.
                var cResult = InstantService.SaveItemToSection(ref cItem, nSectionId);
                if (cResult.Status != InstantStatus.SUCCESS)
                {
                    LastError = cResult.Error.Message;
                    return Status.LOGIN_ERROR;
                }
                return Status.Success;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return Status.ExceptionThrow;
            }
        }

        /// <summary>
        /// On any failure cOutDradarix is null; on success it holds the object as returned through
        /// ref by SaveDradarix, with its one named section.
        /// </summary>
        public static Status CreateDradarix(string csInstName, string csSectionName, out DradarixObj cOutDradarix)
        {
            cOutDradarix = null;
            LastError = "";
            try
            {
                cOutDradarix = new DradarixObj(csInstName);
                cOutDradarix.AddSection(new InstantSection(csSectionName));

                var cResult = InstantService.SaveDradarix(ref cOutDradarix);
                if (cResult.Status != InstantStatus.SUCCESS)
                {
                    cOutDradarix = null;
                    LastError = cResult.Error.Message;
                    return Status.LOGIN_ERROR;
                }
                return Status.Success;
            }
            catch (Exception ex)
            {
                cOutDradarix = null;
                LastError = ex.Message;
                return Status.ExceptionThrow;
            }
        }

        public static Status GetQR(int nId, out string csBase64)
        {
            csBase64 = null;
            LastError = "";
            try
            {
                // On a failing result csBase64 keeps whatever the service wrote, so check the
                // Status before using it.
                var cResult = InstantService.GetDradarixQRCode(nId, out csBase64);
                if (cResult.Status != InstantStatus.SUCCESS)
                {
                    LastError = cResult.Error.Message;
                    return Status.LOGIN_ERROR;
                }

                return Status.Success;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return Status.ExceptionThrow;
            }

        }
    }
}
