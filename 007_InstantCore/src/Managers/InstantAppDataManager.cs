/*
 * Keeps app state as key-value pairs on top of abstract typed storage calls that a subclass
 * supplies. Complex values such as users, tickets, pending operations, descriptors and search
 * history are turned into JSON strings with Newtonsoft.Json. They are stored under fixed keys, or
 * under keys built from an identifier plus a suffix. Many writers go through Set, which dispatches
 * on the runtime type and then calls Save. The list helpers load a list through a Get method,
 * change it, and write the whole list back. Lookups report their outcome as an InstantStatus and
 * hand the value back through out parameters.
 */
using InstantCore.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstantCore.Managers
{
    /// <summary>
    /// Every helper below reads and writes only through the abstract members in the storage region,
    /// so a subclass decides where values live and what Save commits.
    /// </summary>
    public abstract class InstantAppDataManager
    {
        #region storage methods

        public abstract void SetString(string key, string value);

        public abstract void SetInt(string key, int value);

        public abstract void SetBool(string key, bool value);

        public abstract string GetString(string key);

        public abstract int GetInt(string key);

        public abstract bool GetBool(string key);

        public abstract void Save();

        public abstract void Unset(string key);

        /// <summary>
        /// Each type test runs on its own, and at most one can match. A value of any other type,
        /// such as a long or null, writes nothing, yet Save is still called once at the end.
        /// </summary>
        public virtual void Set(string key, object value)
        {
            if (value is string s)
                SetString(key, s);

            if (value is bool b)
                SetBool(key, b);

            // A DateTime is kept as a JSON string, and ShouldPromptDradarixUpdate reads it back
            // with JsonConvert, so both sides must keep this format.
            if (value is DateTime d)
                SetString(key, JsonConvert.SerializeObject(value));

            if (value is int i)
                SetInt(key, i);

            Save();
        }

        #endregion

        #region common values

        public virtual void StoreDeviceId(string deviceId) => Set("DeviceId", deviceId);

        /// <summary>
        /// Always returns SUCCESS. A missing or empty id is created and stored on the first call,
        /// so later calls return the same value.
        /// </summary>
        public virtual InstantStatus GetDeviceId(out string deviceId)
        {
            deviceId = GetString("DeviceId");

            if (string.IsNullOrEmpty(deviceId))
            {
                // Removing the hyphens from a Guid string leaves 32 hex characters, and the first
                // 20 of them become the id.
                deviceId = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 20);

                StoreDeviceId(deviceId);
            }

            return InstantStatus.SUCCESS;
        }

        public void SetPowerSavingNoticeShown() => Set("PowerSavingNoticeShown", true);

        public bool GetPowerSavingNoticeShown() => GetBool("PowerSavingNoticeShown");
        /// <summary>
        /// Hand-in a small version of the loaded Dradarix for later off-line usage.
        /// </summary>
        /// <param name="cDradarix">The reference to the loaded Dradarix</param>
        public void StoreLastDradarix(DradarixObj cDradarix)
        {
            // Only the InstantDescriptor built from the object is serialized, not the full
            // DradarixObj.
            var json = JsonConvert.SerializeObject(new InstantDescriptor(cDradarix));

            Set("LastDradarix", json);
        }
        /// <summary>
        /// Check whether out-of-touch Dradarix descriptor is available for off-line usage.
        /// </summary>
        /// <returns>The status of the lookup.</returns>
        /// <param name="baseDirectory">Local root directory path.</param>
        /// <param name="descriptor">out value descriptor.</param>
        public InstantStatus GetLastDradarix(string baseDirectory, out InstantDescriptor descriptor)
        {
            descriptor = null;

            // Any exception from reading or parsing, such as malformed JSON, is caught and
            // reported as FAILED rather than thrown.
            try
            {
                var serializedDescriptor = GetString("LastDradarix");

                // NO_ITEM_FIND means nothing was stored, which is different from FAILED, which
                // means stored text that could not be used.
                if (string.IsNullOrEmpty(serializedDescriptor))
                    return InstantStatus.NO_ITEM_FIND;

                using (var stream = new System.IO.MemoryStream(System.Text.UTF8Encoding.UTF8.GetBytes(serializedDescriptor)))
                using (var streamReader = new System.IO.StreamReader(stream))
                using (var reader = new JsonTextReader(streamReader))
                {

                    var serializer = new JsonSerializer();
                    // Deserialize<T> already returns InstantDescriptor, so no cast is needed; a
                    // null result comes from JSON text that is the literal null.
                    descriptor = serializer.Deserialize<InstantDescriptor>(reader);

                    if (descriptor == null)
                        return InstantStatus.FAILED;
                }

                return InstantStatus.SUCCESS;
            }
            catch
            {
                return InstantStatus.FAILED;
            }
        }

        public void RemoveLastDradarix() => Unset("LastDradarix");
        /// <summary>
        /// Hold Dradarix version update for 24 hours.
        /// </summary>
        /// <param name="dradarix">Dradarix.</param>
        public void PostponeDradarixUpdate(DradarixObj dradarix) => Set(dradarix.GetIdentifier() + "_lastVersionCheckTime", DateTime.Now);
        /// <summary>
        /// Cancels previous update delaying
        /// </summary>
        public void UnpostponeDradarixUpdate(DradarixObj dradarix) => Unset(dradarix.GetIdentifier() + "_lastVersionCheckTime");

        public bool HideDradarixCreationHints() => GetBool("HideDradarixCreationHints");

        public void SetHideDradarixCreationHints() => SetBool("HideDradarixCreationHints", true);
        /// <summary>
        /// Predicate method to discern whether there are update awaiting and they haven't been postponed.
        /// </summary>
        public bool ShouldPromptDradarixUpdate(DradarixObj dradarix)
        {
            var promptPostponedTime = GetString(dradarix.GetIdentifier() + "_lastVersionCheckTime");

            if (string.IsNullOrEmpty(promptPostponedTime))
                return true;

            // The stored text is the JSON form of a DateTime that Set wrote for
            // PostponeDradarixUpdate.
            var promptedTime = JsonConvert.DeserializeObject<DateTime>(promptPostponedTime);
            // Example: postponed at 10:00, then checked at 09:00 the next day, gives 23 hours, so
            // the result is false. Checked at 10:00 or later, it gives 24 hours or more, so the
            // result is true.
            var doPromptUpdate = (DateTime.Now - promptedTime).TotalHours >= 24;

            // Once the 24 hours have passed, the postponement is cleared, so later calls return
            // true without parsing again.
            if (doPromptUpdate) UnpostponeDradarixUpdate(dradarix);

            return doPromptUpdate;
        }

        public bool DradarixUpdatePostponingExplained() => GetBool("DradarixUpdatePostponingExplained");

        public void SetDradarixUpdatePostponingExplained()
        {
            SetBool("DradarixUpdatePostponingExplained", true);
            Save();
        }

        public void StoreUser(InstantUser loggedUser)
        {
            // This writes under "loggedUser", a key separate from the "users" list that GetUser
            // and GetStoredAccesses read.
            SetString("loggedUser", JsonConvert.SerializeObject(loggedUser));
            Save();
        }

        public InstantStatus GetUser(InstantProvider provider, out InstantUser loggedUser)
        {
            loggedUser = null;

            // A NO_ITEM_FIND from an empty "users" key is passed on unchanged, and loggedUser
            // stays null.
            var status = GetStoredAccesses(out var users);

            if (status != InstantStatus.SUCCESS)
                return status;

            // The predicate skips null entries and entries with no provider. Find returns the
            // first match only.
            loggedUser = users.Find(prop => prop?.Provider != null && prop.Provider.Equals(provider));

            if (loggedUser == null)
                return InstantStatus.NO_ITEM_FIND;

            return InstantStatus.SUCCESS;
        }

        public InstantStatus GetStoredAccesses(out List<InstantUser> users)
        {
            // Callers get an empty list, not null, when nothing is stored. AddAccess relies on
            // this when it ignores the status.
            users = new List<InstantUser>();

            string serializedUsers = GetString("users");

            if (string.IsNullOrEmpty(serializedUsers))
                return InstantStatus.NO_ITEM_FIND;

            users = JsonConvert.DeserializeObject<List<InstantUser>>(serializedUsers);

            return InstantStatus.SUCCESS;
        }

        public void AddAccess(InstantUser user)
        {
            // The status is ignored because the out list starts empty when no users are stored, so
            // the first access is added to an empty list.
            GetStoredAccesses(out var users);

            // This keeps one entry per provider. The first stored entry for the same provider is
            // removed, and the new user is appended at the end.
            var previousUser = users.Find(prop => prop?.Provider != null && prop.Provider.Equals(user.Provider));

            if (previousUser != null)
                users.Remove(previousUser);

            users.Add(user);
            StoreAccesses(users);
        }

        public void StoreAccesses(List<InstantUser> users) => Set("users", JsonConvert.SerializeObject(users));

        public void UserLogout(InstantProvider provider)
        {
            // When nothing is stored there is nothing to remove, and nothing is written.
            if (GetStoredAccesses(out var users) != InstantStatus.SUCCESS)
                return;

            var user = users.Find(prop => prop?.Provider != null && prop.Provider.Equals(provider));

            if (user == null)
                return;

            users.Remove(user);

            StoreAccesses(users);
        }

        /// <summary>
        /// Tokens are keyed by the provider url, so each url holds one token and a new call
        /// replaces the old one.
        /// </summary>
        public void StoreAccessTokenForProvider(string url, string token) => Set("AccessToken_" + url, token);

        public string GetAccessTokenForProvider(string url) => GetString("AccessToken_" + url);

        /// <summary>
        /// Gets a flag indicating whether the user has confirmed them arrival in an event.
        /// </summary>
        /// <returns><c>true</c>, if arrival was confirmed, <c>false</c> otherwise.</returns>
        /// <param name="eventId">Event identifier.</param>
        public bool GetEventSignStatus(string eventId) => GetBool("EV_SIGNED_" + eventId);

        /// <summary>
        /// Sets a flag indicating whether the user has confirmed them arrival in an event.
        /// </summary>
        /// <param name="eventId">Event identifier.</param>
        /// <param name="signedIn">Whether arrival was confirmed.</param>
        public void SetEventSignStatus(string eventId, bool signedIn) => Set("EV_SIGNED_" + eventId, signedIn);

        public bool GetStoredTicketsUnreadStatus() => GetBool("stored_tickets_unread");

        public void SetStoredTicketsUnreadStatus(bool status) => Set("stored_tickets_unread", status);

        /// <summary>
        /// Retrieve the list of stored tickets. Waiting to be uploaded.
        /// </summary>
        public InstantStatus GetStoredTickets(out List<InstantTicket> storedTickets)
        {
            // The out list is empty whenever the status is NO_ITEM_FIND, including when the stored
            // JSON is an empty array.
            storedTickets = new List<InstantTicket>();

            var loadedJsonString = GetString("stored_tickets");

            if (string.IsNullOrEmpty(loadedJsonString))
                return InstantStatus.NO_ITEM_FIND;

            storedTickets = JsonConvert.DeserializeObject<List<InstantTicket>>(loadedJsonString);

            if (storedTickets.Count < 1)
                return InstantStatus.NO_ITEM_FIND;

            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// Save locally the created ticket
        /// </summary>
        public void SaveStoredTickets(List<InstantTicket> storedTickets)
        => Set("stored_tickets", JsonConvert.SerializeObject(storedTickets));

        /// <summary>
        /// Adds ticket to local repository
        /// </summary>
        public void StoreTicket(InstantTicket ticket)
        {
            // Any non-SUCCESS status, including a stored empty list, starts from a new list, so
            // the ticket is always saved.
            if (GetStoredTickets(out var pickedStoredTickets) != InstantStatus.SUCCESS)
                pickedStoredTickets = new List<InstantTicket>();

            pickedStoredTickets.Add(ticket);

            SaveStoredTickets(pickedStoredTickets);
        }
        /// <summary>
        /// Delete ticket from local memory
        /// </summary>
        public void DeleteTicket(InstantTicket ticket)
        {
            if (GetStoredTickets(out var pickedStoredTickets) != InstantStatus.SUCCESS)
                return;

            // Every stored ticket that Equals the argument is removed, so duplicates go together.
            pickedStoredTickets.RemoveAll(prop => prop.Equals(ticket));

            SaveStoredTickets(pickedStoredTickets);
        }
        /// <summary>
        /// Retrieve the list of stored pending operations.
        /// </summary>
        public InstantStatus GetPendingOperations(out List<PendingOperation> pendingOperations)
        {
            pendingOperations = new List<PendingOperation>();

            var loadedJsonString = GetString("pending_operations");

            if (string.IsNullOrEmpty(loadedJsonString))
                return InstantStatus.NO_ITEM_FIND;

            pendingOperations =
                JsonConvert.DeserializeObject<List<PendingOperation>>(loadedJsonString);

            if (pendingOperations.Count < 1)
                return InstantStatus.NO_ITEM_FIND;

            return InstantStatus.SUCCESS;
        }

        public void PutPendingOperation(PendingOperation operation)
        {
            // With nothing stored, the out list is the empty list created at the top of
            // GetPendingOperations, so the operation becomes the only entry.
            GetPendingOperations(out var pendingOperations);

            pendingOperations.Add(operation);

            SavePendingOperations(pendingOperations);
        }

        /// <summary>
        /// Save locally the pending operations
        /// </summary>
        public void SavePendingOperations(List<PendingOperation> pendingOperations)
        => Set("pending_operations", JsonConvert.SerializeObject(pendingOperations));
        /// <summary>
        /// Recover the stored search history for an entry type
        /// </summary>
        /// <typeparam name="T">List of SearchHistory subclasses.</typeparam>
        /// <param name="type">Type of the history entries.</param>
        /// <param name="history">History collection out result variable</param>
        public void GetSearchHistory<T>(Type type, out T history)
        {
            // Activator.CreateInstance<T> needs a parameterless constructor on T. That new
            // instance is the result when no history is stored.
            history = Activator.CreateInstance<T>();

            var json = GetString(type.Name + "_History");

            if (!string.IsNullOrEmpty(json))
            {
                history = JsonConvert.DeserializeObject<T>(json);
                // Text that is the JSON literal null gives a null result, so it is replaced with a
                // new instance.
                if (history == null)
                    history = Activator.CreateInstance<T>();
            }

        }

        /// <summary>
        /// Save locally the search history.
        /// </summary>
        /// <typeparam name="T">List of SearchHistory subclasses.</typeparam>
        /// <param name="history">collection to be stored.</param>
        public void SaveSearchHistory<T>(T history)
        {
            if (history == null)
                return;

            // The key comes from the first generic argument of the collection. For a List of a
            // type named Foo this is "Foo_History", the same key GetSearchHistory builds from
            // type.Name.
            var collectionType = history.GetType().GetGenericArguments().First();
            SetString(collectionType.Name + "_History", JsonConvert.SerializeObject(history));

            Save();
        }

        public void AddSearchHistoryEntry<T>(T searchEntry)
        {
            var type = searchEntry.GetType();

            // The lookup key comes from the entry's runtime type, and the whole list is rewritten
            // after the new entry is added.
            GetSearchHistory(type, out List<T> history);
            history.Add(searchEntry);
            SaveSearchHistory(history);
        }

        public void RemoveSearchHistoryEntry(SearchHistoryEntry searchEntry)
        {
            var type = searchEntry.GetType();

            GetSearchHistory(type, out List<SearchHistoryEntry> history);
            // Entries are matched with Equals, so every equal entry is removed from that type's
            // history.
            history.RemoveAll(prop => prop.Equals(searchEntry));
            SaveSearchHistory(history);
        }

        public void SetDefaultChatValues(DradarixObj dradarix)
        {
            // Each object starts with 3 bleep charges and 3 flash charges, stored under its
            // identifier plus a suffix.
            SetInt(dradarix.GetIdentifier() + "_bleep_charges", 3);
            SetInt(dradarix.GetIdentifier() + "_flash_charges", 3);

            Save();
        }

        public int GetRemainingBleepCharges(InstantDescriptor dradarix) => GetInt(dradarix.GetIdentifier() + "_bleep_charges");

        public void DecreaseBleepCharges(InstantDescriptor dradarix)
        {
            // Read, decrement, write and save: a stored 3 becomes 2. The value is not checked
            // against any lower bound.
            int bleepCharges = GetRemainingBleepCharges(dradarix);
            bleepCharges--;
            SetInt(dradarix.GetIdentifier() + "_bleep_charges", bleepCharges);
            Save();
        }

        public int GetRemainingFlashCharges(InstantDescriptor dradarix) => GetInt(dradarix.GetIdentifier() + "_flash_charges");

        public void DecreaseFlashCharges(InstantDescriptor dradarix)
        {
            // Same steps as DecreaseBleepCharges on the flash key: a stored 2 becomes 1.
            int flashCharges = GetRemainingFlashCharges(dradarix);
            flashCharges--;
            SetInt(dradarix.GetIdentifier() + "_flash_charges", flashCharges);
            Save();
        }

        public void SetReferrerData(string data)
        {
            Set("referrer", data);
        }

        public bool GetReferrerData(out string data)
        {
            data = GetString("referrer");

            // An empty string counts as no referrer, which is how UnsetReferrerData clears it.
            return !string.IsNullOrEmpty(data);
        }

        public void UnsetReferrerData()
        {
            // The key is overwritten with an empty string rather than removed with Unset, and
            // GetReferrerData then returns false.
            Set("referrer", "");
        }
        #endregion
    }
}
