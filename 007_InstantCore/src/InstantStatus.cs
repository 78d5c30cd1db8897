/*
 * Defines the result codes returned across the core, plus an extension that reports whether a code
 * means success.
 */
namespace InstantCore
{
    public enum InstantStatus
    {
        /// <summary>
        /// As the first member, SUCCESS has the value 0. An InstantStatus field that is never
        /// assigned therefore reads as SUCCESS, as TranslateResult.Status does when its constructor
        /// is given no status.
        /// </summary>
        SUCCESS,
        INVALID_INPUT,
        ERROR,
        ERROR_DB_CONNECTION,
        OBJ_REQUIRED,
        NO_ITEM_FIND,
        XPO_SESSION_REQUIRED,
        INVALID_ID,
        INVALID_IP,
        INVALID_DB_NAME,
        FILE_NOT_FOUND,
        KEY_EXIST,
        ACCESS_DENIED,
        CANCELED,
        INVALID_LOGIN,
        INVALID_COUNT,
        EMPTY_ENVIRONMENT,
        ERROR_SERIALIZE,
        ERROR_LOAD_VIEW,
        RELATION_REQUIRED,
        INITIALIZE_LOGGER,
        ITEMS_REQUIRED,
        INVALID_PARAMETER,
        FAILED,
        INVALID_HANDLE,
        CONTEXT_ERROR,
        INVALID_NUMBER,
        INVALID_CAST,
        ELIMINATION_NOT_ALLOWED,
        KEY_NOT_EXIST,
        OPERATION_NOT_ALLOWED,
        CHECK_RELATION,
        TYPE_NOT_IMPLEMENTED,
        INVALID_HEADER,
        COMMAND_NOT_FOUND,
        NOT_IMPLEMENTED,
        INVALID_ASSOCIATION,
        ALREADY_INITIALIZED,
        INVALID_GUID,
        GUID_REQUIRED,
        NO_CONNECTION,
        PERMISSION_DENIED,
        DUPLICATE_SERIAL_CODE,
        DATABASE_UPDATED,
        CHECK_SERIES_RELATION,
        AVAILABLE,
        UNAVAILABLE,
        EXPIRED,
        UPDATED,
        OUTDATED,
        PRINTER_ERROR
    }
}

namespace InstantCore
{
    /// <summary>
    /// Lets callers write status.Check() instead of comparing with SUCCESS themselves.
    /// </summary>
    public static class InstantStatusExtensions
    {
        /// <summary>
        /// True for SUCCESS only.
        /// </summary>
        public static bool Check(this InstantStatus status)
        {
            return status == InstantStatus.SUCCESS;
        }
    }
}
