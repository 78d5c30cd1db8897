/*
 * Holds the relative MPCDEWeb endpoint paths as string constants, and the request methods pick one
 * of them per call. The Project and License paths serve the plain admin calls. The MicroService
 * paths are posted with a serviceKey and an eLog flag in the body.
 */
namespace RentaRo.Api.Apis.MPCDEWeb
{
    public class APICalls
    {
        public const string CDE_GET_PROJECT = "admin/MPCDEWeb/Project/Edit";
        public const string CDE_GET_PROJECTS = "admin/MPCDEWeb/Project/GetProjects";
        public const string CDE_LICENSE_INFO = "admin/MPCDEWeb/License/Info";

        public const string CDE_MS_SAVE_PROJECT = "admin/MPCDEWeb/MicroService/SaveProject";
        public const string CDE_MS_GET_PROJECT = "admin/MPCDEWeb/MicroService/GetProject";

        public const string CDE_MS_SAVE_FOLDER = "admin/MPCDEWeb/MicroService/SaveFolder";
        public const string CDE_MS_GET_FOLDER = "admin/MPCDEWeb/MicroService/GetFolder";

        public const string CDE_MS_GET_ITEM = "admin/MPCDEWeb/MicroService/GetItem";
        /// <summary>
        /// The shadow and Json upload paths come as groups of init, complete and rollback. In
        /// ApiRequests the complete and rollback calls take a handler oid rather than the item.
        /// </summary>
        public const string CDE_MS_INIT_ITEM_UPLOAD_SHADOW = "admin/MPCDEWeb/MicroService/InitItemUploadShadow";
        public const string CDE_MS_GET_HANDLER = "admin/MPCDEWeb/MicroService/GetHandler";
        public const string CDE_MS_COMPLETE_ITEM_UPLOAD_SHADOW = "admin/MPCDEWeb/MicroService/CompleteItemUploadShadow";
        public const string CDE_MS_ROLLBACK_ITEM_UPLOAD_SHADOW = "admin/MPCDEWeb/MicroService/RollbackItemUploadShadow";
        public const string CDE_MS_SHARE_PUBLIC_SHADOW = "admin/MPCDEWeb/MicroService/SharePublicShadow";
        public const string CDE_MS_SHARE_PUBLIC_SHADOW_REMOVE = "admin/MPCDEWeb/MicroService/SharePublicShadowRemove";

        public const string CDE_MS_LICENSE_INFO = "admin/MPCDEWeb/MicroService/LicenseInfo";

        public const string CDE_MS_INIT_ITEM_UPLOAD_JSON = "admin/MPCDEWeb/MicroService/InitItemUploadJson";

        public const string CDE_MS_COMPLETE_ITEM_UPLOAD_JSON = "admin/MPCDEWeb/MicroService/CompleteItemUploadJson";
        public const string CDE_MS_ROLLBACK_ITEM_UPLOAD_JSON = "admin/MPCDEWeb/MicroService/RollbackItemUploadJson";

        /// <summary>
        /// SpeechToText is the one path sent as a multipart file upload rather than a JSON body.
        /// </summary>
        public const string CDE_MS_SPEECH_TO_TEXT = "admin/MPCDEWeb/MicroService/SpeechToText";
    }
}
