/*
 * Defines string error codes and helpers that raise them as plain System.Exception objects, so
 * callers can pick out a failure by comparing Exception.Message with one of the constants. Each
 * Throw overload builds the exception and throws it at once, so none of them ever returns.
 */
using System;
namespace InstantCore.Managers
{
    public class InstantError
    {
        /// <summary>
        /// Unlike most codes here, this value carries a usage hint after the code name, so an exact
        /// Message comparison must use the whole constant.
        /// </summary>
        public const String ACCESS_REQUIRED = "ACCESS_REQUIRED - Access to the provider is required first. Use one of the access methods available (ex. AccessWithSerial)";
        public const String ACCESS_FAILED = "ACCESS_FAILED";
        public const String NETWORK_ERROR = "NETWORK_ERROR";
		public const String SERVER_ERROR = "SERVER_ERROR";
        public const String OPERATION_ERROR = "OPERATION_ERROR";
        public const String LICENSE_MISSING = "LICENSE_MISSING";
        public const String LICENSE_EXPIRED = "LICENSE_EXPIRED";
        public const String MISSING_TOKEN = "MISSING_TOKEN";
        public const String MISSING_SERIAL = "MISSING_SERIAL";
		public const String ERROR_SAVING_SECTION_ITEM_REMOTE = "ERROR_SAVING_SECTION_ITEM_REMOTE";
		public const String ERROR_CREATING_DRADARIX_FROM_DYNAMIC = "ERROR_CREATING_DRADARIX_FROM_DYNAMIC";
		public const String ERROR_CREATING_ITEM = "ERROR_CREATING_ITEM";
		public const String ERROR_CREATING_CONTENT_MODEL = "ERROR_CREATING_CONTENT_MODEL";
		public const String ERROR_CREATING_MESSAGE_MODEL = "ERROR_CREATING_MESSAGE_MODEL";
		public const String ERROR_CREATING_MENU_MODEL = "ERROR_CREATING_MENU_MODEL";
		public const String ERROR_CREATING_SECTION_MODEL = "ERROR_CREATING_SECTION_MODEL";
        public const String PROVIDER_URL_MISSING = "PROVIDER_URL_MISSING";
        public const String ERROR_GETTING_QR_CODE = "ERROR_GETTING_QR_CODE";
        public const String EMPTY_QR_CODE = "EMPTY_QR_CODE";
        public const String ERROR_MODEL_FROM_SECTION = "ERROR_MODEL_FROM_SECTION";
        public const String ERROR_MODEL_FROM_ITEM = "ERROR_MODEL_FROM_ITEM";
        public const String ERROR_MODEL_FROM_MEDIA = "ERROR_MODEL_FROM_MEDIA";
        public const String NO_CATEGORIES = "NO_CATEGORIES";

        /// <summary>
        /// These values equal their field names, so the Message text doubles as the code.
        /// </summary>
        public const String MISSING_DRADARIX_PROVIDER = "MISSING_DRADARIX_PROVIDER";
        public const String MISSING_USER_PROVIDER = "MISSING_USER_PROVIDER";
        public const String INVALID_PROVIDER = "INVALID_PROVIDER";
        public const String UNSAVED_DRADARIX = "UNSAVED_DRADARIX";
        public const String INVALID_DRADARIX = "INVALID_DRADARIX";
        public const String UNMATCHED_PROVIDER = "UNMATCHED_PROVIDER";
		public const String MISSING_DRADARIX_DIRECTORY = "MISSING_DRADARIX_DIRECTORY";
		public const String MISSING_DRADARIX_FILE = "MISSING_DRADARIX_FILE";
		public const String MISSING_FILENAME = "MISSING_FILENAME";
		public const String MISSING_FILE_DATA = "MISSING_FILE_DATA";
		public const String MISSING_FILE_PATH = "MISSING_FILE_PATH";
		public const String NO_COMPANY = "NO_COMPANY";
		public const String NO_USER = "NO_USER";
		public const String WRONG_MEDIA_FOR_SLIDE = "WRONG_MEDIA_FOR_SLIDE";
		public const String NO_SHOWCASE = "NO_SHOWCASE";
		public const String NO_LISTING = "NO_LISTING";
		public const String CHAT_HAS_NO_IDENTIFIER = "CHAT_HAS_NO_IDENTIFIER";
		public const String MISSING_CHAT_BASE_DIRECTORY = "MISSING_CHAT_BASE_DIRECTORY";

        /// <summary>
        /// A call with only the code binds here, because C# prefers the overload that needs no
        /// omitted optional arguments. The compiler does not know this void method never returns,
        /// so callers may still need a return after it.
        /// </summary>
        public static void Throw(String error)
        {
            throw new Exception(error);
        }
        
        public static void Throw(String error, Exception innerException = null)
        {
            // When innerException is null, the thrown exception's InnerException is also null.
            throw new Exception(error, innerException);
        }
        
        public static void Throw(String error, String innerError = null)
        {
            // An inner exception is created only for non-empty text. For example,
            // Throw(ACCESS_FAILED, "timeout") throws Message "ACCESS_FAILED" with
            // InnerException.Message "timeout", while "" gives no inner exception.
            Exception e = null;
            if (!String.IsNullOrEmpty(innerError)) {
                e = new Exception(innerError);
            }
            throw new Exception(error, e);
        }
        
    }
}
