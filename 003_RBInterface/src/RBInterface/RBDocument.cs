/*
 * Defines RBStatus, the result code of the RBConnect operations, and process-wide static state:
 * the credentials, the project and date slot chosen in the wizard, and the last upload reply.
 */
using System;
using RealBimInterface.Object;
using System.Windows.Forms;

namespace RBInterface
{
    public enum RBStatus
    {
        eOk,
        eError,
        eFailConnection,
        eBadLogin,
        eCancel,
        eBadParameter
    }

    public static class RBDocument
    {
        public static RBProject SelectedProject { get; set; }
        public static DateTime? SelectedSlot { get; set; }

        public static String Login { get; set; } = "admin";
        public static String Pwd { get; set; } = "admin";

        public static String UploadedFile { get; set; } = null;

    }
}
