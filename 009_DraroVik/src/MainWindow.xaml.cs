/*
 * Drives the main window of a model viewer: it loads an IFC or OBJ file into BimUC, shows or hides
 * buttons depending on whether an IFC model is present, and exports geometry and selected entity
 * data. Publishing goes through _realBIM, which exports OBJ into a temp folder named after a
 * sanitized document name, converts it with Obj2DrcAPI, zips the folder, shows the upload form and
 * records a CachedModel in UserPrefs. btnInstant_Click builds on _realBIM and then opens an
 * InstantDialog, and _checkCache turns the stored records into a pending notification and the
 * cache button's visibility. Loading restores settings and, in batch mode, loads and publishes
 * App.InternalLoadfilename.
 */
using BrateBex;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using Obj2Drc;
using Ookii.Dialogs.Wpf;
using RBInterface;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Messages;
using ToastNotifications.Position;
using ToastNotifications.Lifetime.Clear;
using Instant.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IOPath = System.IO.Path;

namespace DraroVik
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Kept so BtnCache_Click can unhook and close the previous cache dialog, and so
        /// _checkCache can tell whether the list is already open.
        /// </summary>
        private CacheDialog _cacheDlg = null;
        /// <summary>
        /// Only one compare dialog exists at a time; BimUC_CompareClicked closes the previous one
        /// before creating the next.
        /// </summary>
        private CompareDialog _compareDlg = null;
        /// <summary>
        /// Set on a successful load from the file name without extension, with spaces turned into
        /// underscores after the title is built; it is the default document name for publishing and
        /// the base name of exported files.
        /// </summary>
        public string ProjectName { get; private set; }
        /// <summary>
        /// Directory of the last loaded file, used as the starting folder of the export folder
        /// browser.
        /// </summary>
        public string ProjectDir { get; private set; }
        /// <summary>
        /// Shared toast notifier for the whole window; it is disposed in MetroWindow_Closed just
        /// before the process exits.
        /// </summary>
        public Notifier Notifier { get; private set; }
        /// <summary>
        /// Options for error toasts: clicking one opens the error log file and closes the toast.
        /// </summary>
        public MessageOptions ErrorNotificationOptions { get; private set; }
        /// <summary>
        /// Options for the success toast after an upload: clicking it opens a dashboard page whose
        /// address is built from RBConnect.GetSerial().
        /// </summary>
        private MessageOptions _RBNotificationOptions = null;

        public MainWindow()
        {
            InitializeComponent();
            // btnTest starts hidden, so it is not shown on a normal start.
            btnTest.Visibility = Visibility.Hidden;
            // Toasts sit at the bottom-right of the application's main window, shifted 80 px right
            // and 10 px up; each lives 8 seconds and at most 3 are kept at once. They use the
            // application dispatcher, so they can be raised from async continuations.
            Notifier = new Notifier(cfg =>
            {
                cfg.PositionProvider = new WindowPositionProvider(
                    parentWindow: Application.Current.MainWindow,
                    corner: Corner.BottomRight,
                    offsetX: 80,
                    offsetY: -10);

                cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
                    notificationLifetime: TimeSpan.FromSeconds(8),
                    maximumNotificationCount: MaximumNotificationCount.FromCount(3));

                cfg.Dispatcher = Application.Current.Dispatcher;
            });

            ErrorNotificationOptions = new MessageOptions()
            {
                FontSize = 14,
                UnfreezeOnMouseLeave = true,
                FreezeOnMouseEnter = true,
                NotificationClickAction = o =>
                {
                    // Process.Start opens the log file with its associated program; any failure is
                    // swallowed so the toast still closes.
                    try 
                    {
                        System.Diagnostics.Process.Start(ErrorMngr.LogFilename);
                    }
                    catch { }
                    o.Close();
                }
            };
            _RBNotificationOptions = new MessageOptions()
            {
                FontSize = 16,
                UnfreezeOnMouseLeave = true,
                FreezeOnMouseEnter = true,
                NotificationClickAction = o =>
                {
                    try
                    {
                        // A failure to build or open the dashboard address is ignored and the
                        // toast still closes.
                        System.Diagnostics.Process.Start("https://" + RBConnect.GetSerial() + ".mapservice.eu/realbim/dashboard");
                    }
                    catch { }
                    o.Close();
                }
            };

        }

        /// <summary>
        /// true hides the Export and Load buttons and false shows them again.
        /// </summary>
        public void SetBusyOfOperativeButtons(bool val)
        {
            if (val)
            {
                btnExport.Visibility = Visibility.Hidden;
                btnLoad.Visibility = Visibility.Hidden;
            }
            else
            {
                btnExport.Visibility = Visibility.Visible;
                btnLoad.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs as async void, so callers get control back at the first await. It aborts any
        /// running filter query and shows the loading panel, and the 100 ms wait lets the panel
        /// render before LoadModel runs synchronously on the UI thread.
        /// </summary>
        private async void _load(string filename)
        {
            filter.RequestCurrentQueryAbort();

            pnlLoading.Visibility = Visibility.Visible;
            await System.Threading.Tasks.Task.Delay(100);

            // The progress callback only writes the percentage to the console.
            if (BimUC.LoadModel(filename, (int perc, object status) =>
            {
                Console.WriteLine(perc);
            }))
            {
                // This path is what _realBIM later copies into its working folder and stores as
                // OriginFilename.
                App.InternalLoadfilename = filename;
                this.ProjectName = IOPath.GetFileNameWithoutExtension(filename);
                this.ProjectDir = IOPath.GetDirectoryName(filename);

                // A non-null ModelIFC means an IFC model is loaded. OBJ export, filter and regen
                // are offered only then, while the Melbelix export, RB publish and Instant buttons
                // stay available for other models, such as OBJ files.
                if (BimUC.ModelIFC != null)
                {
                    btnExportOBJ.Visibility = Visibility.Visible;
                    btnExportMelbelix.Visibility = Visibility.Visible;
                    btnRealBIM.Visibility = Visibility.Visible;
                    btnInstant.Visibility = Visibility.Visible;
                    btnFilter.Visibility = Visibility.Visible;
                    btnRegen.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExportOBJ.Visibility = Visibility.Hidden;
                    btnExportMelbelix.Visibility = Visibility.Visible;
                    btnRealBIM.Visibility = Visibility.Visible;
                    btnInstant.Visibility = Visibility.Visible;
                    btnFilter.Visibility = Visibility.Hidden;
                    btnRegen.Visibility = Visibility.Hidden;
                }

                this.bar1.Visibility = Visibility.Visible;
                this.bar2.Visibility = Visibility.Visible;
                this.lblLoadH.Visibility = Visibility.Hidden;
                // The title uses the upper-cased name before spaces are replaced: "my house.ifc"
                // gives "[ MY HOUSE ]" in the title and "my_house" as ProjectName.
                this.Title = "Melbelix IFC Explorer - [ " + this.ProjectName.ToUpper() + " ]";
                this.ProjectName = this.ProjectName.Replace(' ', '_');
            }
            else
            {
                // On a failed load the filename, project fields and buttons keep their previous
                // values; only an error toast is shown.
                Notifier.ShowError(
                   string.Format("{0}", BrateBex.Properties.Resources.ErrorsFound),
                   ErrorNotificationOptions);
            }
            pnlLoading.Visibility = Visibility.Hidden;

            // Reapplies the HQ checkbox to the viewer after every load attempt, whether it
            // succeeded or failed.
            _checkHQ();
        }

        /// <summary>
        /// Returns the new CachedModel, or null when the name is blank, the export fails or the
        /// conversion fails. copyIFC puts the source IFC into the archive and copyOBJ keeps the
        /// exported OBJ. The record is returned after the upload form closes with any result, but
        /// it is stored in UserPrefs only on OK. If an exception is thrown, it is logged and the
        /// method returns whatever cache holds at that point.
        /// </summary>
        private async System.Threading.Tasks.Task<CachedModel> _realBIM(bool copyIFC = true, bool copyOBJ = false)
        {
            // Cleared first so that btnInstant_Click can tell from a non-null UploadedFile that
            // this run uploaded something.
            RBDocument.UploadedFile = null;
            filter.RequestCurrentQueryAbort();
            // Check if the project has a similar name already uploaded on realBIM in the past
            string realDocName = DialogManager.ShowModalInputExternal(
                        this, 
                        BrateBex.Properties.Resources.PublishOnRealBIM,
                        BrateBex.Properties.Resources.ProjectName,
                        new MetroDialogSettings{ DefaultText = ProjectName });
            // A cancelled or blank prompt ends the publish with null.
            if (string.IsNullOrWhiteSpace(realDocName))
                return null;
          
            // Only ASCII letters, digits and underscore survive, so the name is usable as a temp
            // folder, file and cache key; a name made only of other characters becomes empty here
            // and ends the publish with null.
            realDocName = System.Text.RegularExpressions.Regex.Replace(realDocName, "[^A-Za-z0-9_]", "");
            // For example, "Tower A-1" becomes "TowerA1".
            if (string.IsNullOrWhiteSpace(realDocName))
                return null;
            // Publish counter: 1 for a new document, or 1 plus the stored count when overwriting,
            // so a record with RealPublishedTimes 2 gives 3.
            int pubNum = 1;
            // Records are keyed by the sanitized document name, so names differing only in
            // stripped characters share one record.
            var cache = UserPrefs.Get(realDocName);
            if (cache != null)
            {
                var res = DialogManager.ShowModalMessageExternal(
                    this,
                    BrateBex.Properties.Resources.PublishOnRealBIM,
                    string.Format("The document '{0}' already exists on RealBIM under the project '{1}' at {2}.\nOverwrite?",
                            realDocName,
                            cache.RealProjectName,
                            cache.RealPublishedDate.ToLongDateString()),
                     MessageDialogStyle.AffirmativeAndNegative,
                    new MetroDialogSettings()
                    {
                        AffirmativeButtonText = Instant.Locale.Yes,
                        NegativeButtonText = Instant.Locale.No,
                    });
                // Declining the overwrite asks for a name again by calling itself with the same
                // flags and returns that call's result; cancelling there returns null.
                if (res == MessageDialogResult.Negative)
                {
                    return await _realBIM(copyIFC, copyOBJ);
                }
                pubNum += cache.RealPublishedTimes;
            }

            try
            {
                // Clearing others
                try { Notifier.ClearMessages(new ClearAll()); }
                catch { }

                this.pnlLoading.Visibility = Visibility.Visible;
                labLoadingLog.Content = BrateBex.Properties.Resources.Progress5;
                // These short delays let the label and panel repaint between the synchronous
                // export, convert and zip steps.
                await System.Threading.Tasks.Task.Delay(750);

                // The working folder is named after the document and reused between runs; it is
                // emptied first so only the files of this publish are zipped.
                var workingDir = IOPath.Combine(IOPath.GetTempPath(), realDocName);
                // The folder is deleted recursively and recreated so leftovers from an earlier
                // publish under the same name are not zipped.
                if (Directory.Exists(workingDir))
                    Directory.Delete(workingDir, true);
                Directory.CreateDirectory(workingDir);

                // The IFC is copied only for IFC models with copyIFC set; btnInstant_Click passes
                // false, so its archive carries no IFC.
                if (BimUC.ModelIFC != null)
                {
                    var ifcToLoad = IOPath.Combine(workingDir, IOPath.GetFileName(App.InternalLoadfilename));
                    if (copyIFC)
                    {
                        if (File.Exists(ifcToLoad))
                            File.Delete(ifcToLoad);
                        File.Copy(App.InternalLoadfilename, ifcToLoad);
                    }
                }

                // The OBJ is exported under the document name inside the working folder so the
                // converter writes its output beside it.
                var tmpExportOBJFilename = IOPath.Combine(workingDir, realDocName + ".obj");
                var drcFilename = IOPath.Combine(workingDir, realDocName + ".drc");

                // IFC models export through ExportFromIfc and other models through Export; both
                // export buttons make the same choice.
                BrateBex.Status es = BimUC.ModelIFC != null
                    ? BimUC.Viewer3D.ExportFromIfc(tmpExportOBJFilename)
                    : BimUC.Viewer3D.Export(tmpExportOBJFilename);

                // The error toast shows the returned status and the message of the last logged
                // exception, if there is one.
                if (es != BrateBex.Status.Success)
                {
                    Notifier.ShowError(
                        string.Format("{0}\n{1} {2} - {3}", BrateBex.Properties.Resources.ErrorsFound, BrateBex.Properties.Resources.Error, es, ErrorMngr.LastEx?.Message),
                        ErrorNotificationOptions);
                    pnlLoading.Visibility = Visibility.Hidden;
                    return null;
                }
                
                labLoadingLog.Content = BrateBex.Properties.Resources.Progress30;
                await System.Threading.Tasks.Task.Delay(200);

                try
                {
                    // The converter writes its result into workingDir. The OBJ is then deleted
                    // unless copyOBJ is set, so by default the archive does not carry it.
                    Obj2DrcAPI.UnpackAsProject(tmpExportOBJFilename, workingDir);
                    if (!copyOBJ)
                    {
                        if (File.Exists(tmpExportOBJFilename))
                            File.Delete(tmpExportOBJFilename);
                    }
                }
                catch (Exception ex)
                {
                    ErrorMngr.Log(ex);

                    Notifier.ShowError(
                        string.Format("{0}\n{1} {2} - {3}", BrateBex.Properties.Resources.DracoEncodingErrors, BrateBex.Properties.Resources.Error, es, ErrorMngr.LastEx?.Message),
                        ErrorNotificationOptions);

                    pnlLoading.Visibility = Visibility.Hidden;
                    return null;
                }

                // A CSV of the selected entities is added only when something is selected; if
                // writing it fails, the user gets a warning and the publish continues.
                if (BimUC.SelectedEntities?.Count > 0)
                    if (!BrateBex.NewPresentation.ProductIOEngine.Serialize(BimUC.SelectedEntities, $@"{workingDir}\{realDocName}.csv", BrateBex.NewPresentation.ProductIOEngine.SerializationFormat.CSV))
                    {
                        // Warning - no need to early quit
                        Notifier.ShowWarning(BrateBex.Properties.Resources.IgnoredErrorsFound, ErrorNotificationOptions);
                        await System.Threading.Tasks.Task.Delay(200);
                    }

                labLoadingLog.Content = BrateBex.Properties.Resources.Progress50;
                await System.Threading.Tasks.Task.Delay(200);

                // The zip goes in the temp root beside the working folder, so it is not part of
                // what it compresses. An old zip is deleted first because
                // ZipFile.CreateFromDirectory throws when the destination exists.
                var outputZIPFilename = IOPath.Combine(IOPath.GetTempPath(), realDocName + ".zip");
                if (File.Exists(outputZIPFilename))
                    File.Delete(outputZIPFilename);
                System.IO.Compression.ZipFile.CreateFromDirectory(workingDir, outputZIPFilename);
                labLoadingLog.Content = BrateBex.Properties.Resources.Progress60;
                await System.Threading.Tasks.Task.Delay(200);

                RBInterface.RBDocument.UploadedFile = null;
                // WinForms visual styles are enabled before the upload form is shown modally from
                // this WPF window.
                System.Windows.Forms.Application.EnableVisualStyles();
                var frm = new RBBatchUploaderForm(outputZIPFilename, RBFileId.eDrc);
                System.Windows.Forms.DialogResult res = frm.ShowDialog();

                // The record reads SelectedProject and UploadedFile from RBDocument after the form
                // has closed; it expires 15 days from now and takes its archive date from the
                // zip's last write time.
                cache = new CachedModel() 
                { 
                    OriginFilename = App.InternalLoadfilename, 
                    ExpireTo = DateTime.Now.AddDays(15),
                    ArchiveFilename = outputZIPFilename,
                    ArchiveCreationDate = new FileInfo(outputZIPFilename).LastWriteTime,
                    DocumentNameKey = realDocName,
                    RealProjectName = RBInterface.RBDocument.SelectedProject.Title,
                    RealUrl = RBInterface.RBDocument.UploadedFile,
                    RealPublishedTimes = pubNum
                };
                // Only an OK result shows the success toast, takes a snapshot and saves the
                // record; otherwise the record is returned without being stored.
                if (res == System.Windows.Forms.DialogResult.OK)
                {
                    Notifier.ShowSuccess(
                        BrateBex.Properties.Resources.RealBIMPubOK,
                        _RBNotificationOptions);

                    // Make picture
                    var picFilename = App.StorageFolder + "\\" + cache.DocumentNameKey + ".png";
                    // The viewer snapshot is saved as a PNG named after the document key in
                    // App.StorageFolder.
                    this.BimUC.Viewer3D.SaveBitmap(picFilename);

                    // RealPublishedDate is set only on a confirmed upload, and the overwrite
                    // prompt shows it on the next publish of this name.
                    cache.RealPublishedDate = DateTime.Now;
                    UserPrefs.Set(realDocName, cache);
                }
            }
            catch (Exception ex)
            {
                ErrorMngr.Log(ex);
            }
            finally
            {
                // Runs on every path, including the early returns inside try, so the loading panel
                // never stays visible.
                labLoadingLog.Content = "";
                pnlLoading.Visibility = Visibility.Hidden;
            }
            await System.Threading.Tasks.Task.Delay(200);

            return cache;
        }

        /// <summary>
        /// Counts cached records whose InstantPublishedTimes is below 1, meaning they were uploaded
        /// but never passed through the Instant dialog. If there are any and the cache dialog is
        /// not open, it raises a toast whose click opens that dialog. It also shows the cache
        /// button only when records exist and closes an open dialog once the cache is empty.
        /// </summary>
        private void _checkCache()
        {
            int numPendings = UserPrefs.CacheDictionary.Values.Where(o => o.InstantPublishedTimes < 1).ToList().Count();
            int numCache = UserPrefs.CacheDictionary.Count;
            // Checking whether the dialog is open avoids a pending toast while the user is already
            // looking at the list.
            bool dlgOpen = (_cacheDlg != null && _cacheDlg.IsOpen);
            if (numPendings > 0 && !dlgOpen)
            {
                Notifier.ShowInformation(
                    BrateBex.Properties.Resources.PendingPublishOnDradarix,
                    new MessageOptions()
                    {
                        FontSize = 16,
                        FreezeOnMouseEnter = true,
                        UnfreezeOnMouseLeave = true,
                        NotificationClickAction = o =>
                        {
                            BtnCache_Click(null, null);
                            o.Close();
                        }
                    });
            }
                
            btnCache.Visibility = numCache > 0 ? Visibility.Visible : Visibility.Collapsed;

            // Closing the dialog raises IsOpenChanged, which calls this method once more, now with
            // the dialog closed.
            if (_cacheDlg != null && _cacheDlg.IsOpen && numCache == 0)
            {
                _cacheDlg?.Close();
            }
        }

        /// <summary>
        /// The contextual panel is shown only for a non-empty selection. A pending filter query is
        /// aborted only if the user confirms, while an idle filter gets an abort request anyway.
        /// Selections of 10 or more entities switch the filter to MODE_SEL, so 9 stay in MODE_ALL,
        /// and Raise notifies bindings of the change.
        /// </summary>
        private void BimUC_SelectionChanged(List<Xbim.Common.IPersistEntity> entities)
        {
            pnlContextualOperations.Visibility = Visibility.Hidden;
            if (entities != null && entities.Count > 0)
            {
                pnlContextualOperations.Visibility = Visibility.Visible;

                // Clearing others
                Notifier.ClearMessages(new ClearAll());

                if (filter.HasPendingQuery)
                {
                    if (DialogManager.ShowModalMessageExternal(
                                this,
                                BrateBex.Properties.Resources.BackgroundOp,
                                BrateBex.Properties.Resources.RequestQueryCancel, MessageDialogStyle.AffirmativeAndNegative, null) == MessageDialogResult.Affirmative)
                        filter.RequestCurrentQueryAbort();
                }
                else
                {
                    filter.RequestCurrentQueryAbort();
                }

                filter.FilterMode = entities.Count >= 10 ? FilterControl.MODE_SEL : FilterControl.MODE_ALL;
                filter.Raise(nameof(filter.FilterMode));
            }
            else
            {
                filter.FilterMode = FilterControl.MODE_ALL;
                filter.Raise(nameof(filter.FilterMode));
            }
        }

        /// <summary>
        /// With search set, existing filters are cleared, the property is added and a search runs
        /// without opening the panel. Otherwise, when AddFilter returns false the property is
        /// removed instead, and the panel stays open while at least one filter remains.
        /// </summary>
        private void BimUC_FilterChanged(BrateBex.NewPresentation.Models.AtomicProductProperty prop, bool search)
        {
            if (search)
                filter.ClearAll();
            if (!filter.AddFilter(prop) && !search)
                filter.RemoveFilter(prop);

            // Show Filter Panel
            this.pnlFilter.IsOpen = filter.FilterProperties.Count > 0 && !search;

            if (search)
                filter.CallSearch();
        }

        /// <summary>
        /// Compares the first two selected products, so at least two must be selected; filter
        /// requests from the dialog are routed to BimUC_FilterChanged.
        /// </summary>
        private async void BimUC_CompareClicked()
        {
            var ents = BimUC.TreeView.SelectedProducts;
            _compareDlg?.Close();
            _compareDlg = new CompareDialog(ents[0], ents[1]);
            this._compareDlg.FilterCallback = BimUC_FilterChanged;
            await ChildWindowManager.ShowChildWindowAsync(this, _compareDlg, ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        /// <summary>
        /// The old dialog's handler is unhooked before closing it, so only the new dialog drives
        /// _checkCache.
        /// </summary>
        private async void BtnCache_Click(object sender, RoutedEventArgs e)
        {
            if (_cacheDlg != null)
                _cacheDlg.IsOpenChanged -= _cacheDlg_IsOpenChanged;
            _cacheDlg?.Close();
            _cacheDlg = new CacheDialog();
            _cacheDlg.IsOpenChanged += _cacheDlg_IsOpenChanged;
            await ChildWindowManager.ShowChildWindowAsync(this, _cacheDlg, ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        /// <summary>
        /// Each open or close of the cache dialog refreshes the pending toast, the cache button and
        /// auto-closing.
        /// </summary>
        private void _cacheDlg_IsOpenChanged(object sender, RoutedEventArgs e)
        {
            _checkCache();
        }

        /// <summary>
        /// The 50 ms wait lets the loading panel render before the synchronous viewer call; isolate
        /// and select-similars use the same pattern.
        /// </summary>
        private async void BtnRegen_Click(object sender, RoutedEventArgs e)
        {
            pnlLoading.Visibility = Visibility.Visible;
            await System.Threading.Tasks.Task.Delay(50);

            BimUC.Viewer3D.Regen();

            pnlLoading.Visibility = Visibility.Hidden;
        }

        private async void BtnIsolateSelection_Click(object sender, RoutedEventArgs e)
        {
            pnlLoading.Visibility = Visibility.Visible;
            await System.Threading.Tasks.Task.Delay(50);

            BimUC.Viewer3D.IsolateSelection();

            pnlLoading.Visibility = Visibility.Hidden;
        }

        private async void BtnSelectSimilars_Click(object sender, RoutedEventArgs e)
        {
            pnlLoading.Visibility = Visibility.Visible;
            await System.Threading.Tasks.Task.Delay(50);

            BimUC.Viewer3D.SelectSimilars();

            pnlLoading.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Writes the selected entities to "&lt;ProjectName&gt;.csv" and
        /// "&lt;ProjectName&gt;_interop.json" in the chosen folder; one error toast covers failure
        /// of either file, and cancelling does nothing.
        /// </summary>
        private async void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            VistaFolderBrowserDialog ofd = new VistaFolderBrowserDialog();
            ofd.SelectedPath = ProjectDir;
            ofd.Description = BrateBex.Properties.Resources.Export;

            var dlgRes = ofd.ShowDialog();
            if (dlgRes.HasValue && dlgRes.Value == true && !string.IsNullOrWhiteSpace(ofd.SelectedPath))
            {
                this.pnlLoading.Visibility = Visibility.Visible;
                await System.Threading.Tasks.Task.Delay(50);

                bool csvOK = BrateBex.NewPresentation.ProductIOEngine.Serialize(BimUC.SelectedEntities, ofd.SelectedPath + "\\" + ProjectName + ".csv", BrateBex.NewPresentation.ProductIOEngine.SerializationFormat.CSV);
                bool jsonOK = BrateBex.NewPresentation.ProductIOEngine.Serialize(BimUC.SelectedEntities, ofd.SelectedPath + "\\" + ProjectName + "_interop.json", BrateBex.NewPresentation.ProductIOEngine.SerializationFormat.JSON);
                if (!csvOK || !jsonOK)
                {
                    Notifier.ShowError(BrateBex.Properties.Resources.ErrorsFound, ErrorNotificationOptions);
                }

                this.pnlLoading.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Cancelling the save dialog makes ShowDialog return false, so nothing is exported. A
        /// successful export prints a tagged line with the chosen path to the console.
        /// </summary>
        private async void BtnExportOBJ_Click(object sender, RoutedEventArgs e)
        {
            var sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = "OBJ File|*.obj";
            sfd.FileName = this.ProjectName + ".obj";

            if (sfd.ShowDialog().Value)
            {
                this.pnlLoading.Visibility = Visibility.Visible;
                await System.Threading.Tasks.Task.Delay(50);

                var es = BimUC.ModelIFC != null 
                        ? BimUC.Viewer3D.ExportFromIfc(sfd.FileName)
                        : BimUC.Viewer3D.Export(sfd.FileName);

                if (es != BrateBex.Status.Success)
                    Notifier.ShowError(
                        string.Format("{0}\n{1} {2} - {3}", BrateBex.Properties.Resources.ErrorsFound, BrateBex.Properties.Resources.Error, es, ErrorMngr.LastEx?.Message),
                        ErrorNotificationOptions);
                else
                    Console.WriteLine("[DRAROVIK_EXPORTOBJ_" + sfd.FileName + "]");

                pnlLoading.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Exports into "&lt;ProjectName&gt;_ANTemp" under the temp path, creating it when missing
        /// and never emptying it. A GUID in each file name keeps repeated exports from overwriting
        /// one another, and the path is reported only through the tagged console line.
        /// </summary>
        private async void BtnExportMelbelix_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.pnlLoading.Visibility = Visibility.Visible;
                await System.Threading.Tasks.Task.Delay(50);

                var workingDir = IOPath.Combine(IOPath.GetTempPath(), this.ProjectName + "_ANTemp");
                if (!Directory.Exists(workingDir))
                    Directory.CreateDirectory(workingDir);
                var unique = Guid.NewGuid().ToString();
                var tmpExportOBJFilename = IOPath.Combine(workingDir, this.ProjectName + "_" + unique + ".obj");

                var es = BimUC.ModelIFC != null
                        ? BimUC.Viewer3D.ExportFromIfc(tmpExportOBJFilename)
                        : BimUC.Viewer3D.Export(tmpExportOBJFilename);

                if (es != BrateBex.Status.Success)
                    Notifier.ShowError(
                        string.Format("{0}\n{1} {2} - {3}", BrateBex.Properties.Resources.ErrorsFound, BrateBex.Properties.Resources.Error, es, ErrorMngr.LastEx?.Message),
                        ErrorNotificationOptions);
                else
                    Console.WriteLine("[DRAROVIK_EXPORTMELBELIX_" + tmpExportOBJFilename + "]");
            }
            catch(Exception ex)
            {
                ErrorMngr.Log(ex);

                Notifier.ShowError(BrateBex.Properties.Resources.ErrorsFound, ErrorNotificationOptions);
            }
            finally
            {
                pnlLoading.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// _load is started without being awaited; it shows its own loading panel and errors.
        /// </summary>
        private async void BtnLoad_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "3D Model|*.ifc;*.obj";

            if (ofd.ShowDialog().Value)
            {
                _load(ofd.FileName);
            }
        }

        private void BtnCloseH_Click(object sender, RoutedEventArgs e)
        {
            btnHelp.IsChecked = false;
        }

        private void BtnUndoQuery_Click(object sender, RoutedEventArgs e)
        {
            filter.RequestCurrentQueryAbort();
        }

        /// <summary>
        /// Opens the clicked TextBlock's text through the shell; failures, including a sender that
        /// is not a TextBlock, are ignored.
        /// </summary>
        private void BtnLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock l = sender as TextBlock;
            try
            {
                System.Diagnostics.Process.Start(l?.Text);
            }
            catch { }
        }

        /// <summary>
        /// Publishes with the defaults (IFC copied, OBJ removed) and ignores the returned record.
        /// </summary>
        private void BtnRealBIM_Click(object sender, RoutedEventArgs e)
        {
            _realBIM();
        }

        /// <summary>
        /// Publishes without copying the IFC and, if an upload happened, opens the Instant dialog
        /// with the project title plus the selected slot date when one exists. After an Instant
        /// publish, the dialog's outputs are written to the record returned by _realBIM. Any
        /// exception is swallowed.
        /// </summary>
        private async void btnInstant_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var t = _realBIM(false);
                await t;
                if (RBInterface.RBDocument.UploadedFile != null)
                {
                    var projectTitle = RBInterface.RBDocument.SelectedProject?.Title + (RBInterface.RBDocument.SelectedSlot.HasValue ? " " + RBInterface.RBDocument.SelectedSlot.Value.ToShortDateString() : "").Trim();
                    var dlg = new DraroVik.Instant.InstantDialog(projectTitle, RBInterface.RBDocument.UploadedFile);
                    dlg.ShowDialog();
                    // The task has already been awaited, so Result returns at once.
                    var cache = t.Result;
                    if (dlg.OutPublishedTimes > 0)
                    {
                        cache.LastInstantQRFilename = dlg.OutQRFilename;
                        cache.LastInstantWherePublish = dlg.OutStrWherePublish;
                        cache.InstantPublishedTimes = dlg.OutPublishedTimes;
                        cache.LastInstantPublishedDate = DateTime.Now;
                    }
                    // Refreshes the pending count, since an Instant publish can clear a record's
                    // pending state.
                    _checkCache();
                }
            }
            catch
            {
            }
        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            _checkHQ();
        }

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            _checkHQ();
        }

        /// <summary>
        /// Reads chkHQ.IsChecked.Value, so the checkbox must hold a definite value; both toggle
        /// handlers and _load call this.
        /// </summary>
        private void _checkHQ()
        {
            this.BimUC.Viewer3D.SetHQ(chkHQ.IsChecked.Value);
        }

        /// <summary>
        /// Stores the HQ choice and user preferences. A failed logout is ignored, the notifier is
        /// disposed, and Environment.Exit(0) ends the whole process.
        /// </summary>
        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            // Save app settings
            DraroVik.Properties.Settings.Default.HQ = chkHQ.IsChecked.Value;
            UserPrefs.Save();

            try
            {
                InstantHelper.Logout();
            }
            catch { }

            Notifier.Dispose();
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Also called from BimUC_Drop with null arguments, so a drop reloads preferences and the
        /// HQ setting as well.
        /// </summary>
        private async void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            chkHQ.IsChecked = DraroVik.Properties.Settings.Default.HQ;
           
            // Load user preferences
            UserPrefs.Load();

            // Batch mode with input file
            if (DraroVik.App.InternalLoadfilename != null)
            {
                // _load returns at its first await, so the second 500 ms wait gives the load time
                // to finish before a batch publish starts.
                await System.Threading.Tasks.Task.Delay(500);
                _load(DraroVik.App.InternalLoadfilename);
                await System.Threading.Tasks.Task.Delay(500);
                // A batch RealBim run publishes through _realBIM with its defaults, and a Dradarix
                // run goes through btnInstant_Click, which leaves out the IFC copy.
                if (DraroVik.App.InternalBatchMode != DraroVik.App.BatchPublishMode.None)
                {
                    if (DraroVik.App.InternalBatchMode == DraroVik.App.BatchPublishMode.RealBim)
                        _realBIM();
                    if (DraroVik.App.InternalBatchMode == DraroVik.App.BatchPublishMode.Dradarix)
                        btnInstant_Click(null, null);
                }
            }
            else
            {
                // Pending-publish checks run only when no file was given at start.
                _checkCache();
            }
        }

        /// <summary>
        /// Escape aborts the running filter query, empties the selection and redraws the selection
        /// in the viewer.
        /// </summary>
        private void MetroWindow_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Abort query
                filter.RequestCurrentQueryAbort();

                // Reset selection
                BimUC.SelectedEntities.Clear();
                BimUC.Viewer3D.RegenSelection();
            }
        }

        /// <summary>
        /// The dropped paths go to App.InternalTrySetupLoadFilename, and the load handler then
        /// loads whatever path is now set.
        /// </summary>
        private void BimUC_Drop(object sender, DragEventArgs e)
        {
            DraroVik.App.InternalTrySetupLoadFilename((string[])e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop, false));
            MetroWindow_Loaded(null, null);
        }

        /// <summary>
        /// Opens an InstantDialog with a fixed title built from today's date, independent of any
        /// loaded model or upload.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Instant.InstantDialog("Test Project " + DateTime.Now.ToShortDateString(), "http://127.0.0.1/");
            dlg.ShowDialog();
        }
    }
}
