/*
 * Central error sink: exceptions are echoed to the console, appended to a log file in the temp
 * folder and optionally shown in a message box, and the latest one is kept in LastEx. Check pairs
 * with Valid.Validate. It turns a failed status into a ValidateException that names the caller's
 * class, method and offending parameter, logs it, and returns true so the caller can bail out
 * early.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;

namespace BrateBex
{
    public static class ErrorMngr
    {
        // --- public ------------------------------------------------
        public static Exception LastEx { get; private set; }
        public static bool UseFileLog = true;
        public static string LogFilename = "";

        public static Status RaiseEx(Exception ex, bool notify = false) { Log(ex, notify); return Status.ExceptionThrow; }

        public static void Log(Exception ex, bool notify = false)
        {
            // A null exception leaves the previous LastEx in place and logs nothing.
            LastEx = (ex != null ? ex : LastEx);
            if (ex == null) return;

            Console.WriteLine("* ERROR ****************************************************");
            Console.WriteLine(ex.Message + "\n\n");
            Console.WriteLine(ex.StackTrace);
            Console.WriteLine("************************************************************");

            // FILE_LOG
            if (UseFileLog) try { File.AppendAllText(LogFilename, "\n\n" + ex.Message + "\n\n" + ex.StackTrace); } catch { }

            // The message box caption is the application's product name and version.
            if (notify) MessageBox.Show(ex.Message, $"{Application.ProductName} - {Application.ProductVersion}", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        public static void LogVerbose(string msg)
        {
            try
            {
                // The file is written before the console, so a failing file write also skips the
                // console output; UseFileLog is not consulted here.
                File.AppendAllText(LogFilename, "\n\n" + msg + "\n\n");
                Console.WriteLine("### VERBOSE LOG #############################################");
                Console.WriteLine(msg);
                Console.WriteLine("#############################################################");
            }
            catch { }
        }

        static ErrorMngr()
        {
            LogFilename = Path.Combine(Path.GetTempPath(), "log_" + Application.ProductName + ".log");
        }

        public static bool Check(Status e, int idx, string details = "", bool notify = false)
        {
            // LastEx is cleared up front so a success leaves it empty, while a failure refills it
            // through Log.
            LastEx = null;
            if (e == Status.Success) return false;

            // informazioni sul metodo chiamante
            MethodBase method = new StackTrace().GetFrame(1).GetMethod();
            // Frame 1 of the new stack trace is the method that called Check.
            string className = method.ReflectedType.Name;
            string methodName = method.Name;
            // idx is the 1-based position returned by Validate, mapped onto the caller's own
            // parameters, so the right name comes out only when values are validated in parameter
            // order; for FilterBy(ifc, typeName, list), idx 2 gives typeName.
            string paramName = method.GetParameters()[idx - 1].Name;
            ValidateException ex = new ValidateException($"{className}.{methodName}: '{paramName}' is not valid: {e}.\n\n{details}");
            Log(ex, notify);
            return true;
        }

        public class ValidateException : Exception { public ValidateException(string msg) : base(msg) { } }
    }
}
