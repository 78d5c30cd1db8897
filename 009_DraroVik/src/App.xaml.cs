/*
 * Prepares start-up state for the application. On start-up it makes sure a per-user storage folder
 * under the roaming application data exists, and it ends the process if that folder cannot be
 * created. It then reads the command-line arguments into two static properties: a file to load and
 * a batch publish mode. The first argument is kept only if the validator accepts it as a file and
 * it ends with "ifc" or "obj". An optional second argument can set the batch mode.
 */
using Ookii.Dialogs.Wpf;
using System;
using System.IO;
using System.Windows;

namespace DraroVik
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        internal enum BatchPublishMode
        {
            None,
            RealBim,
            Dradarix
        }

        /// <summary>
        /// SOLUZIONE PER L'ERRORE:
        /// GetFullPathName failed for "user.config".
        /// Specificare un percorso esplicito
        /// </summary>
        internal static string StorageFolder
        {
            // The path is rebuilt on every read, and FullName returns it in absolute, normalized
            // form with backslashes, so callers can append "\\" and a file name.
            get
            {
                System.IO.DirectoryInfo d = new System.IO.DirectoryInfo
                (
                    Path.Combine
                    (
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "Melbelix Group/DraroVik/History"
                    )
                );
                return d.FullName;
            }
        }

        internal static string InternalLoadfilename
        {
            get;
            set;
        }

        internal static BatchPublishMode InternalBatchMode
        {
            get;
            set;
        }

        internal static void InternalTrySetupLoadFilename(string[] cArgs)
        {
            // With no arguments the current value is kept, which is null unless something set it
            // earlier, and the validation below still runs on it.
            if (cArgs != null && cArgs.Length > 0)
                InternalLoadfilename = cArgs[0];

            int nMode = 0;

            if (BrateBex.Valid.Validate(ref nMode, "file:" + InternalLoadfilename) != BrateBex.Status.Success)
            {
                InternalLoadfilename = null;
            }
            else if (!InternalLoadfilename.EndsWith("ifc", StringComparison.InvariantCultureIgnoreCase) &&
                !InternalLoadfilename.EndsWith("obj", StringComparison.InvariantCultureIgnoreCase))
            {
                InternalLoadfilename = null;
            }

            // A drop that carries no files passes a null array.
            if (cArgs != null && cArgs.Length > 1)
            {
                string csOption = cArgs[1]?.ToLowerInvariant();

                if (!string.IsNullOrWhiteSpace(csOption))
                {
                    // Only an exact "-realbim" or "-dradarix" (case-insensitive) changes the
                    // mode; anything else leaves it as it was.
                    if (csOption == "-realbim")
                        InternalBatchMode = BatchPublishMode.RealBim;
                    if (csOption == "-dradarix")
                        InternalBatchMode = BatchPublishMode.Dradarix;
                }
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            try
            {
                System.IO.DirectoryInfo d = new System.IO.DirectoryInfo(StorageFolder);
                if (!d.Exists)
                    d.Create();
            }
            catch (System.Exception ex)
            {
                // The error is reported first, then the process is killed and the return stops the
                // argument parsing, so the rest of the app never runs without the storage folder.
                BrateBex.ErrorMngr.RaiseEx(ex, true);
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                return;
            }
            // Runs only after the storage folder is known to exist.
            InternalTrySetupLoadFilename(e.Args);
        }
    }

    internal class Common
    {
        internal const string DEF_SN = "0000000000";
    }
}
