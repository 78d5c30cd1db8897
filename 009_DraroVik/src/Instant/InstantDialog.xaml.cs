/*
 * A MahApps window that lets the user pick a section in a tree and publish a named link there.
 * When the window loads, a worker task runs three InstantHelper steps, and the resulting
 * DradarixObj list becomes top-level InstantTreeItem nodes with their nested sections. Selecting a
 * section loads its items lazily; the publish button validates the boxes, creates the item under
 * SelectedSection and, on success, fetches and shows a QR image. Workers report failures by
 * writing the shared m_csLog string through _reportErr, and each UI-thread continuation reads it
 * after the await to choose between a warning toast and updating the tree. Closing asks for
 * confirmation while nothing has been published, then disposes the notifier and the cancellation
 * sources.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using DraroVik.Instant;
using BrateBex;
using Instant.Helper;
using InstantCore;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Lifetime.Clear;
using ToastNotifications.Messages;
using ToastNotifications.Position;
using File = System.IO.File;
using TreeViewItem = System.Windows.Controls.TreeViewItem;

namespace DraroVik.Instant
{
    public partial class InstantDialog : MetroWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Source, token and task for each of the three background operations. Each operation
        /// disposes its previous source and creates a new one when it starts, so the token fields
        /// always hold the latest run's token.
        /// </summary>
        private CancellationTokenSource m_ctsLoad = null;
        private CancellationTokenSource m_ctsPublish = null;
        /// <summary>
        /// m_ctQR also identifies the latest QR fetch: a pending retry compares the token it
        /// captured with this field and gives up if they differ.
        /// </summary>
        private CancellationTokenSource m_ctsQR = null;
        private CancellationToken m_ctLoad;
        private CancellationToken m_ctPublish;
        private CancellationToken m_ctQR;
        private Task m_cLoadTask = null;
        private Task m_cPublishTask = null;
        private Task<string> m_cQRTask = null;

        private Notifier m_cNotifier = null;
        private MessageOptions m_cErrOptions = null;
        private MessageOptions m_cSuccOptions = null;

        /// <summary>
        /// Path shown in the details panel, e.g. "R→S" for section S under root R. Each successful
        /// publish then appends "→" and the item name, so publishing X gives "R→S→X", until
        /// selecting a section rebuilds it.
        /// </summary>
        public string OutStrWherePublish { get; private set; } = null;
        /// <summary>
        /// Set to a new GUID-named file in App.StorageFolder on each successful fetch, even when
        /// saving the file fails.
        /// </summary>
        public string OutQRFilename { get; private set; } = null;
        /// <summary>
        /// While this is zero, closing the window asks for confirmation.
        /// </summary>
        public int OutPublishedTimes { get; private set; } = 0;
        /// <summary>
        /// Set only when a node of kind Section is selected. Publish sends its Id, the QR fetch
        /// uses its Root.Oid, and name validation checks its Item children.
        /// </summary>
        public InstantTreeItem SelectedSection { get; private set; } = null;

        public Action<object> PublishAction { get; set; }
        public string ProjectName { get; }
        public string ProjectContent { get; }

        /// <summary>
        /// Written by LoadDradarixs on the load worker, and read on the UI thread only after that
        /// worker finished without a logged error.
        /// </summary>
        private List<DradarixObj> m_cDradarixObjs = null;

        /// <summary>
        /// Top-level nodes, bound through DataContext = this. Roots from the initial load are
        /// appended; a newly created root is inserted at index 0.
        /// </summary>
        public ObservableCollection<InstantTreeItem> InstantTree { get; private set; } = new ObservableCollection<InstantTreeItem>();
        /// <summary>
        /// Item loads in progress, keyed by section node: the running task, its source and its
        /// token. A new load for the same section cancels the stored source first. The map is only
        /// touched on the UI thread, before and after the await in _loadInstantItemsAsync.
        /// </summary>
        private Dictionary<InstantTreeItem, Tuple<System.Threading.Tasks.Task, CancellationTokenSource, CancellationToken>> m_cQueues = new Dictionary<InstantTreeItem, Tuple<Task, CancellationTokenSource, CancellationToken>>();
        /// <summary>
        /// Cleared at the start of each operation and again in its worker, then set by _reportErr
        /// (the last report wins) or by an exception message. A non-empty value after an await
        /// means the step failed.
        /// </summary>
        private String m_csLog = "";

        private bool m_bLoadBusy = false;

        /// <summary>
        /// The setter may run on any thread. It stores the flag at once and queues the spinner
        /// change on the dispatcher, so the getter can report the new value before the spinner has
        /// updated.
        /// </summary>
        public bool IsLoadBusy
        {
            get { return m_bLoadBusy; }
            private set
            {
                m_bLoadBusy = value;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (value)
                    {
                        loading.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        loading.Visibility = Visibility.Hidden;
                    }
                }));
            }
        }
        
        private bool m_bPublishBusy = false;
        /// <summary>
        /// While busy, the progress indicator replaces the publish button, so a second publish
        /// can't be started from that button.
        /// </summary>
        public bool IsPublishBusy
        {
            get { return m_bPublishBusy; }
            private set
            {
                m_bPublishBusy = value;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (value)
                    {
                        publishingProgress.Visibility = Visibility.Visible;
                        btnPublish.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        publishingProgress.Visibility = Visibility.Hidden;
                        btnPublish.Visibility = Visibility.Visible;
                    }
                }));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public InstantDialog()
        {
            // InitializeComponent runs first so that the named controls exist for the second
            // constructor and for the notifier's position provider.
            InitializeComponent();
            DataContext = this;
            _initNotifier();
        }
        /// <summary>
        /// Chains to the parameterless constructor, then prefills both forms. The link box is
        /// locked only when a non-blank name is passed, so csProjName "" leaves it editable.
        /// </summary>
        public InstantDialog(string csProjName = "", string csProjContent = "")
            : this()
        {
            this.Title += " - " + csProjName;
            ProjectName       = csProjName;
            ProjectContent    = csProjContent;
            
            txtNewItemName.Text     = ProjectName;
            txtNewItemLink.Text     = ProjectContent;

            txtNewInstName.Text     = ProjectName;
            txtNewInstSection.Text  = Locale.MainSectionCaption + ProjectName;
            
            txtNewItemLink.IsReadOnly = !String.IsNullOrWhiteSpace(csProjName);
        }

        internal void _InternalRaisePropertyChanged(string csProp)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(csProp));
            }
        }

        private void _initNotifier()
        {
            // Toasts are 420 wide, placed at the bottom-right of this window with offsets 10 and
            // -15; each lives 8 seconds, with at most 3 shown.
            m_cNotifier = new Notifier(cfg =>
            {
                cfg.DisplayOptions.Width      = 420;
                cfg.PositionProvider = new WindowPositionProvider(
                    this,  Corner.BottomRight, 10, -15   
                );

                cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
                    notificationLifetime: TimeSpan.FromSeconds(8),
                    maximumNotificationCount: MaximumNotificationCount.FromCount(3) 
                );

                cfg.Dispatcher = Application.Current.Dispatcher;
            });

            // Hovering freezes an error toast's lifetime. Clicking it tries to open
            // ErrorMngr.LogFilename with its associated program, ignores any failure and closes
            // the toast.
            m_cErrOptions = new MessageOptions
            {
                FontSize = 14,            
                UnfreezeOnMouseLeave = true,
                FreezeOnMouseEnter = true,
                NotificationClickAction = (o) =>
                {
                    try { System.Diagnostics.Process.Start(ErrorMngr.LogFilename); } catch { }
                    o.Close();
                },
            };

            m_cSuccOptions = new MessageOptions
            {
                FontSize = 16,            
                UnfreezeOnMouseLeave = true,
                FreezeOnMouseEnter = true,
                NotificationClickAction = (o) =>
                {
                    o.Close();
                },
            };
        }

        private async void _loadDradarixAsync()
        {
            // Fire-and-forget loader, started on window load and by the retry button. The worker
            // stops at the first failing step: empty serial, then DradarixAccess, then
            // LoadDradarixs. Back on the UI thread, a non-empty log shows a warning and the 404
            // panel; otherwise the roots are built. A NoItemFound result therefore also ends on
            // the 404 panel, with Locale.NoItems as its text.
            m_ctsLoad?.Dispose();
            m_ctsLoad = new CancellationTokenSource();
            m_ctLoad = m_ctsLoad.Token;
            
            IsLoadBusy = true;
            m_csLog = "";
            Exception cCaptureEx = null;

            // The token only stops the task from starting if it is already cancelled. The body
            // never checks it and catches every exception itself.
            m_cLoadTask = Task.Run(() => {
                try
                {
                    m_csLog = "";
                    string csSerial;
                    InstantHelper.GetSerial(out csSerial);
                    if (string.IsNullOrEmpty(csSerial))
                    {
                        _reportErr(Locale.ErrSerial, Status.InvalidString); return;
                    }

                    BrateBex.Status nStatus;
                    nStatus = InstantHelper.DradarixAccess(csSerial);
                    if (nStatus != Status.Success)
                    {
                        _reportErr(Locale.ErrAccess, nStatus); return;
                    }

                    nStatus = InstantHelper.LoadDradarixs(out m_cDradarixObjs);
                    if (nStatus != Status.Success)
                    {
                        _reportErr(nStatus == Status.NoItemFound ? Locale.NoItems : Locale.ErrGetRoots, nStatus);
                    }
                }
                catch(Exception ex)
                {
                    // Putting the exception message in the log makes the continuation treat the
                    // load as failed, so the 404 panel appears as well as the error toast.
                    m_csLog = ex.Message;

                    ErrorMngr.RaiseEx(ex, false);
                    cCaptureEx = ex;
                    m_cNotifier.ShowError(Locale.ErrGeneric + ex.Message, m_cErrOptions);
                }
            }, m_ctLoad);

            try
            {   
                // The await resumes on the UI thread, which lets _createDradaRixsRoots change the
                // bound InstantTree.
                await m_cLoadTask;

                if(!string.IsNullOrEmpty(m_csLog))
                {
                    m_cNotifier.ShowWarning(m_csLog, m_cErrOptions);
                    _show404(); return;
                }

                _createDradaRixsRoots();
            }
            catch(OperationCanceledException coex)
            {
                m_cNotifier.ShowWarning(Locale.Aborted + coex.Message, m_cErrOptions);
            }
            catch (Exception ex)
            {
                ErrorMngr.RaiseEx(ex, false);
                cCaptureEx = ex;
                m_cNotifier.ShowError(Locale.ErrGeneric + ex.Message, m_cErrOptions);
            }
            finally
            {
                IsLoadBusy = false;
                m_ctsLoad?.Dispose();
            }
        }
        
        private async Task<Task> _loadInstantItemsAsync(InstantTreeItem cSection)
        {
            // The outer task completes after the tree has been updated, and its result is the
            // worker task. While the load runs, a Loading placeholder sits under the section. The
            // finally block removes the placeholder, raises the change, disposes the source and
            // drops the queue entry in every outcome.
            if (m_cQueues.ContainsKey(cSection))
            {
                // The older worker sees the cancellation at its next token check and drops its
                // items. If it had not started yet, its task ends cancelled, and the older call's
                // outer catch shows the Aborted warning.
                m_cQueues[cSection].Item2?.Cancel();
                m_cQueues.Remove(cSection);
            }

            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken ct = cts.Token;

            InstantTreeItem loader = new InstantTreeItem(cSection, InstantTreeItemKind.Loading);
            cSection.Children.Add(loader);
            
            m_csLog = "";
            Exception cCaptureEx  = null;
            List<InstantItem> cItems = null;
            Status nStatus = Status.Success;

            Task cRet = Task.Run(()=> {
                try
                {
                    m_csLog = "";
                    // Starting from an empty list means that if LoadSectionItems throws, nStatus
                    // stays Success and the continuation adds nothing.
                    cItems = new List<InstantItem>();

                    // LoadSectionItems takes no token, so cancellation is checked just before and
                    // just after it. A cancel during the call is noticed only when the call
                    // returns.
                    if (ct.IsCancellationRequested) throw new OperationCanceledException();
                    nStatus = InstantHelper.LoadSectionItems(cSection.Data as InstantSection, out cItems);
                    if (ct.IsCancellationRequested) throw new OperationCanceledException();

                    if (nStatus != Status.Success)
                    {
                        _reportErr(nStatus == Status.NoItemFound ? Locale.NoItems : Locale.ErrGetItems, nStatus);
                    }
                }
                catch (OperationCanceledException coex)
                {
                    // The items already read stay out of the tree: the newer load adds them.
                    cItems = null;
                    m_cNotifier.ShowWarning(Locale.Aborted + coex.Message, m_cErrOptions);
                }
                catch (Exception ex)
                {
                    ErrorMngr.RaiseEx(ex, false);
                    cCaptureEx = ex;
                    m_cNotifier.ShowError(Locale.ErrGeneric + ex.Message, m_cErrOptions);
                }
            }, ct);
            
            try
            {
                // Stored here so that a later load for this section can find and cancel this one.
                m_cQueues[cSection] = new Tuple<Task, CancellationTokenSource, CancellationToken>(cRet, cts, ct);

                await cRet;

                if (nStatus != Status.Success)
                {
                    // Decided on this load's own status, as a publish may write the shared log
                    // meanwhile. An empty section shows as information, not as a warning.
                    if (nStatus == Status.NoItemFound)      m_cNotifier.ShowInformation(cSection.Name + " " + Locale.HasNoItems);
                    else                                    m_cNotifier.ShowWarning(m_csLog, m_cErrOptions);
                }
                else if (cItems != null)
                {
                    // cItems is null after a cancelled run, so a superseded load adds nothing.
                    // Each item becomes a leaf node.
                    foreach (InstantItem cItem in cItems)
                    {
                        _createBranches(cItem, cSection);
                    }
                }
            }
            catch (OperationCanceledException coex)
            {
                m_cNotifier.ShowWarning(Locale.Aborted + coex.Message, m_cErrOptions);
            }
            catch (Exception ex)
            {
                ErrorMngr.RaiseEx(ex, false);
                cCaptureEx = ex;
                m_cNotifier.ShowError(Locale.ErrGeneric + ex.Message, m_cErrOptions);
            }
            finally
            {
                cSection.Children.Remove(loader);
                _InternalRaisePropertyChanged("InstantTree");

                cts?.Dispose();
                m_cQueues.Remove(cSection);
            }

            return cRet;
        }

        /// <summary>
        /// Publishes the name and link typed in the boxes into SelectedSection. Returns true only
        /// when the service reports Ok: the shared log may be cleared meanwhile by a section load.
        /// </summary>
        private async Task<bool> _publishCurrentInstantItemAsync(InstantTreeItem cSection)
        {
            m_ctsPublish?.Dispose();
            m_ctsPublish = new CancellationTokenSource();
            m_ctPublish = m_ctsPublish.Token;

            // The texts are read on the UI thread before the worker starts, so edits made during
            // the publish don't affect it.
            string csName = txtNewItemName.Text;
            string csLink = txtNewItemLink.Text;
            
            bool bRet = false;

            IsPublishBusy = true;
            m_csLog = "";
            Exception cCaptureEx = null;

            m_cPublishTask = Task.Run(() => {
                try
                {
                    m_csLog = "";
                    // The item is created under SelectedSection.Id, while the new node goes under
                    // cSection. The only caller passes SelectedSection, so both refer to the same
                    // section.
                    BrateBex.Status nStatus = InstantHelper.CreateInstantItem(csName, csLink, SelectedSection.Id);
                    if (nStatus != Status.Success)
                    {
                        _reportErr(Locale.ErrPublishItem, nStatus); return;
                    }
                    OutPublishedTimes++;
                    OutStrWherePublish += "→" + csName;
                    bRet = true;
                }
                catch (Exception ex)
                {
                    m_csLog = ex.Message;

                    ErrorMngr.RaiseEx(ex, false);
                    cCaptureEx = ex;
                    m_cNotifier.ShowError(Locale.ErrGeneric + ex.Message, m_cErrOptions);
                }
            }, m_ctPublish);

            try
            {
                await m_cPublishTask;

                // bRet stays false both on a failing status and on an exception. After an
                // exception the log holds its message, so a warning follows the error toast.
                if (!bRet)
                {
                    m_cNotifier.ShowWarning(m_csLog, m_cErrOptions);
                    return bRet;
                }

                m_cNotifier.ShowSuccess("'" + csName + "' " + Locale.PublishOk, m_cSuccOptions);
                // The local node has Id -1 and kind Item. It therefore counts for duplicate-name
                // validation and keeps tree_SelectedItemChanged from reloading this section.
                cSection.Children.Add(new InstantTreeItem(cSection, InstantTreeItemKind.Item) { Id = -1, Name = csName });
            }
            catch (OperationCanceledException coex)
            {
                m_cNotifier.ShowWarning(Locale.Aborted + coex.Message, m_cErrOptions);
            }
            catch (Exception ex)
            {
                ErrorMngr.RaiseEx(ex, false);
                cCaptureEx = ex;
                m_cNotifier.ShowError(Locale.ErrGeneric + ex.Message, m_cErrOptions);
            }
            finally
            {
                IsPublishBusy = false;
                m_ctsPublish?.Dispose();
            }

            return bRet;
        }

        /// <summary>
        /// Fetches the catalogue's QR as base64, saves it as a JPEG in the storage folder and shows
        /// it. On any failure other than cancellation it shows the fallback image and retries every
        /// 7 seconds until the window closes or another fetch starts.
        /// </summary>
        private async void _getQRAsync(int nInstId)
        {
            m_ctsQR?.Dispose();
            m_ctsQR = new CancellationTokenSource();
            m_ctQR = m_ctsQR.Token;
            // Kept locally so that the retry check can tell whether a newer fetch has replaced
            // m_ctQR.
            CancellationToken ctQR = m_ctQR;
            
            Exception cCaptureEx = null;

            qrLog.Visibility = Visibility.Hidden;
            qrLogErr.Visibility = Visibility.Hidden;
            qrLoading.Visibility = Visibility.Visible;

            m_cQRTask = Task.Run(()=> {
                string csBase64 = "";
                try
                {
                    // A non-Success status becomes an exception, so it shares the catch path with
                    // unexpected errors. The cancellation check comes after the call because GetQR
                    // takes no token.
                    if (InstantHelper.GetQR(nInstId, out csBase64) != Status.Success) throw new Exception("Fail get QR");
                    if (m_ctQR.IsCancellationRequested) throw new OperationCanceledException();
                }
                catch(Exception ex)
                {
                    // Rethrowing faults the task, so the await below ends in the general catch,
                    // which records cCaptureEx.
                    csBase64 = null; throw ex;
                }

                return csBase64;
            }, m_ctQR);

            string csRet64 = "";

            try
            {
                csRet64 = await m_cQRTask;
            }
            catch (OperationCanceledException)
            {
                // With csRet64 null, the fallback image is shown with no error label and no retry.
                csRet64 = null;
            }
            catch (Exception ex)
            {
                cCaptureEx = ex;
                m_cNotifier.ShowError(Locale.ErrGeneric + ex.Message, m_cErrOptions);
                csRet64 = null;
            }
            finally
            {
                m_ctsQR?.Dispose();

                System.Windows.Media.Imaging.BitmapSource cBmpSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("Instant404.png", UriKind.RelativeOrAbsolute));

                if (csRet64 != null)
                {
                    System.Drawing.Bitmap   cQR = Utils.Base642Image(ref csRet64);
                    string                  csGuid = Guid.NewGuid().ToString();

                    // A new GUID per fetch gives each saved image its own file. A failed save is
                    // ignored.
                    OutQRFilename = App.StorageFolder + "\\" + csGuid + ".jpg";
                    try { cQR.Save(OutQRFilename); } catch { }

                    // Converts the GDI bitmap into a WPF BitmapSource scaled to 300 by 300.
                    cBmpSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                            cQR.GetHbitmap(),
                            IntPtr.Zero,
                            System.Windows.Int32Rect.Empty,
                            System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(300, 300));
                }
                
                Dispatcher.BeginInvoke(new Action(() => {
                    qr.Source = cBmpSource;
                    qrLoading.Visibility = Visibility.Hidden;

                    if (cCaptureEx != null)
                    {
                        qrLogErr.Visibility = Visibility.Visible;
                    }
                }));

                // Cancellation leaves cCaptureEx null and so stops the retry loop. Only real
                // errors retry, and only while the window is open and no newer fetch has started.
                if (cCaptureEx != null)
                {
                    // For example, fetch A fails and waits 7 seconds. If a publish starts fetch B
                    // after 3 seconds, m_ctQR now holds B's token, so A's check fails and only B
                    // goes on.
                    await Task.Delay(7000);
                    if (ctQR == m_ctQR && IsVisible) _getQRAsync(nInstId);
                }
            }
        }

        private void _showBlurFX(bool bShow)
        {
            // Animates the blurFx radius on root to 10, or back to 0, over 400 ms.
            MyAnimationMaker.Animate(root, new List<MyAnimation>()
            {
                new MyAnimation(BlurEffect.RadiusProperty, nameof(blurFx))
                {
                    Duration = TimeSpan.FromMilliseconds(400),
                    To = bShow ? 10 : 0
                }
            });
        }

        private bool _validateFields()
        {
            // RIMOZIONE degli errori
            VisualErrorAdorner.RemoveAllFrom(txtNewItemName);
            // Adorners from the previous attempt are removed first. Every check then runs, so all
            // failing boxes are marked at once, and the method returns true only when none failed.
            VisualErrorAdorner.RemoveAllFrom(txtNewItemLink);

            int nCount = 0;
            string csName = txtNewItemName.Text;
            // The name needs at least 3 characters and not only whitespace, so "ab" fails.
            if (String.IsNullOrWhiteSpace(csName) || csName.Length < 3)
            {
                VisualErrorAdorner.ShowOn(txtNewItemName, Locale.NameRequired);
                nCount++;
            }

            // Uses an exact, case-sensitive match against Item children only, so sub-sections and
            // Loading placeholders don't count. With no selected section the result is null and
            // the check passes.
            int? nDupl = SelectedSection?.Children?.Where(i => i.Name == csName && i.Kind == InstantTreeItemKind.Item)?.Count();
            if (nDupl.HasValue && nDupl.Value > 0)
            {
                VisualErrorAdorner.ShowOn(txtNewItemName, "'" + csName + "' " + Locale.NameDuplicate);
                nCount++;
            }

            string csLink = txtNewItemLink.Text;
            // The link needs at least 10 characters.
            if (String.IsNullOrWhiteSpace(csLink) || csLink.Length < 10)
            {
                VisualErrorAdorner.ShowOn(txtNewItemLink, Locale.LinkRequired ?? "");
                nCount++;
            }

            return nCount == 0;
        }

        private bool _validateNewInstFields()
        {
            // RIMOZIONE degli errori
            VisualErrorAdorner.RemoveAllFrom(txtNewInstName);
            VisualErrorAdorner.RemoveAllFrom(txtNewInstSection);

            // The new-root form follows the same rule for both boxes: at least 3 characters and
            // not blank.
            int nCount = 0;
            string csName    = txtNewInstName.Text;
            string csSection = txtNewInstSection.Text;
            if (String.IsNullOrWhiteSpace(csName) || csName.Length < 3)
            {
                VisualErrorAdorner.ShowOn(txtNewInstName, Locale.NameRequired);
                nCount++;
            }
            if (String.IsNullOrWhiteSpace(csSection) || csSection.Length < 3)
            {
                VisualErrorAdorner.ShowOn(txtNewInstSection, Locale.SectionRequired);
                nCount++;
            }

            return nCount == 0;
        }

        private void _show404()
        {
            // Queued on the dispatcher; it re-enables the retry button that btn404Retry_Click
            // disabled.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                btn404Retry.IsEnabled = true;
                err404.Visibility     = Visibility.Visible; 
            }));
        }

        private void _showDetails()
        {
            // Rebuilding OutStrWherePublish drops any names appended by earlier publishes. The
            // loop walks Parent links upward and inserts each name at the front: for sub-section B
            // under section A under root R it builds "A→", then "R→A→", and the result is "R→A→B".
            noDetailsAvail.Visibility   = Visibility.Hidden;
            detailPublish.Visibility    = Visibility.Visible;
            
            string csPath = "";
            InstantTreeItem p = SelectedSection?.Parent;
            while (p != null)
            {
                csPath = csPath.Insert(0, p.Name + "→");
                p = p.Parent;
            }
            OutStrWherePublish = csPath + SelectedSection?.Name;
            detailTree.Text    = OutStrWherePublish;
        }

        private void _reportErr(string csMsg, Status nStatus = Status.InvalidString)
        {
            // Both overloads overwrite m_csLog with the message and the status name, e.g. "...;
            // Error: NoItemFound"; one takes BrateBex.Status, the other InstantStatus.
            m_csLog = csMsg + "; Error: " + nStatus.ToString();
        }

        private void _reportErr(string csMsg, InstantStatus nStatus)
        {
            m_csLog = csMsg + "; Error: " + nStatus.ToString();
        }

        private void _createDradaRixsRoots()
        {
            // Must run on the UI thread because InstantTree is bound. Each loaded object gets one
            // root node, followed by its sections and their sub-sections.
            foreach(DradarixObj cDradarix in m_cDradarixObjs)
            {
                InstantTreeItem root = new InstantTreeItem(null, cDradarix);
                InstantTree.Add(root);
                
                foreach (InstantSection cSect in cDradarix.Sections)
                {
                    _createBranches(cSect, root);
                }
            }
        }
        private void _createBranches(InstantObject data, InstantTreeItem parent = null)
        {
            // A null parent puts the node at top level. Recursion is depth-first and only into an
            // InstantSection's SubSections, so items become leaves.
            var cSiblings = parent == null ? InstantTree : parent.Children;
            InstantTreeItem cItem = new InstantTreeItem(parent, data);
            cSiblings.Add(cItem);

            if (data is InstantSection)
            {
                foreach (InstantSection csub in (data as InstantSection).SubSections)
                {
                    _createBranches(csub, cItem);
                }
            }
        }

        #region Handlers
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _loadDradarixAsync();
        }

        private void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Root and Section nodes expand when selected. For a section with no Item children,
            // the item load starts without being awaited, so SelectedSection and the details
            // update at once. Only Item children count, so reselecting a section while its
            // placeholder shows starts a new load, which cancels the running one through
            // m_cQueues.
            object objSel = tree.SelectedItem;
            if (objSel == null) return;

            InstantTreeItem cSelItem  = objSel as InstantTreeItem;
            TreeViewItem    cSelBranch = _findBranch(cSelItem, tree);
            
            if (cSelItem.Kind == InstantTreeItemKind.Root || cSelItem.Kind == InstantTreeItemKind.Section) cSelBranch.IsExpanded = true;
            
            if (cSelItem.Kind == InstantTreeItemKind.Section)
            {
                int nCount = cSelItem.Children.Where(o => o.Kind == InstantTreeItemKind.Item).Count();
                if (nCount == 0) _loadInstantItemsAsync(cSelItem);

                SelectedSection = cSelItem;
                _showDetails();
            }
        }
        private TreeViewItem _findBranch(InstantTreeItem cInstItem, ItemsControl parentBranch)
        {
            // ContainerFromItem only finds direct children. When the item isn't one, the parent's
            // container is found the same way and searched instead. For an item under section S
            // under root R, R's container is found in the tree, S's container in R's, and the
            // item's in S's. The result is null when a container hasn't been generated or the
            // Parent chain runs out.
            if (parentBranch == null || cInstItem == null) return null;

            TreeViewItem cRet = parentBranch.ItemContainerGenerator.ContainerFromItem(cInstItem) as TreeViewItem;

            return  cRet == null ?
                                _findBranch(cInstItem, _findBranch(cInstItem.Parent, parentBranch)) :
                                cRet;
        }

        private void tree_Expanded(object sender, RoutedEventArgs e)
        {
        }
        
        private void newinstantDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void newinstantDlg_ClosingFinished(object sender, RoutedEventArgs e)
        {
            // Resets the blur directly once the inner dialog has finished closing.
            blurFx.Radius = 0;
        }

        private void newinstantDlg_IsOpenChanged(object sender, RoutedEventArgs e)
        {
            _showBlurFX(newinstantDlg.IsOpen);
        }

        // Publish on Dradarix - NEW
        private async void btnPublishNewInstant_Click(object sender, RoutedEventArgs e)
        {
            if (!_validateNewInstFields())
            {
                return;
            }
            
            // Reached only after validation passes. The button is swapped for progress, and a top
            // placeholder is shown while CreateDradarix runs on a worker. A null result means a
            // failing status (log set) or an exception (error toast, log left empty).
            newInstantProgress.Visibility      = Visibility.Visible;
            btnPublishNewInstant.Visibility    = Visibility.Hidden;

            InstantTreeItem loader = new InstantTreeItem(null, InstantTreeItemKind.Loading);
            InstantTree.Insert(0, loader);

            string csName       = txtNewInstName.Text;
            string csSection    = txtNewInstSection.Text;
            DradarixObj cDradarix = await Task.Run(async ()=> {
                m_csLog = "";
                DradarixObj cRet = null;
                try {
                    BrateBex.Status nStatus = InstantHelper.CreateDradarix(csName, csSection, out cRet);
                    if (nStatus != Status.Success) { _reportErr(Locale.ErrPublishInstant, nStatus); return null; }
                } catch(Exception ex)  {
                    ErrorMngr.RaiseEx(ex, false);
                    cRet = null;
                    m_cNotifier.ShowError(Locale.ErrGeneric + ex.Message, m_cErrOptions);
                }

                return cRet;
            });

            InstantTree.Remove(loader);

            newInstantProgress.Visibility      = Visibility.Hidden;
            btnPublishNewInstant.Visibility    = Visibility.Visible;

            if (cDradarix != null)
            {
                InstantTreeItem rootItem = new InstantTreeItem(null, cDradarix);
                InstantTree.Insert(0, rootItem);
                // Only Sections[0] is turned into a branch, so the created object must have at
                // least one section.
                _createBranches(cDradarix.Sections[0], rootItem);

                _InternalRaisePropertyChanged("InstantTree");
                
                // Expanding the subtree and waiting 250 ms lets the tree generate containers.
                // Selecting the first section then runs tree_SelectedItemChanged, which sets
                // SelectedSection.
                TreeViewItem cRootBranch = _findBranch(rootItem, tree);
                cRootBranch.ExpandSubtree();

                await Task.Delay(250);

                TreeViewItem cSectBranch = _findBranch(rootItem.Children[0], cRootBranch);
                if (cSectBranch != null) cSectBranch.IsSelected = true;

                m_cNotifier.ShowSuccess("'" + cDradarix.Name + "' " + Locale.PublishOk, m_cSuccOptions);
                await Task.Delay(250);
                newinstantDlg.IsOpen = false;
            }
            else if (!string.IsNullOrEmpty(m_csLog))
            {
                m_cNotifier.ShowWarning(m_csLog, m_cErrOptions);
            }
        }

        // Publish new Section
        private async void btnAddSection_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the root node it belongs to. A blank or cancelled name
            // ends the handler here.
            InstantTreeItem cRootItem = (sender as Button).DataContext as InstantTreeItem;
            
            _showBlurFX(true);
            string csSectionName = this.ShowModalInputExternal(cRootItem.Name + " - " + Locale.AddSection, Locale.WatermarkSectionName);
            _showBlurFX(false);
            if (String.IsNullOrWhiteSpace(csSectionName))
            {
                return;
            }

            TreeViewItem cTreeRootBranch = _findBranch(cRootItem, tree);
            cTreeRootBranch.ExpandSubtree();

            InstantTreeItem loader = new InstantTreeItem(cRootItem, InstantTreeItemKind.Loading);
            cRootItem.Children.Add(loader);

            InstantSection  cInstSect = new InstantSection(csSectionName);
            DradarixObj   cDradarix = cRootItem.Root;
            InstantStatus   nStatus   = await Task.Run(async () => {
                m_csLog = "";
                try
                {
                    // cInstSect is passed by ref, so the branch is built from whatever object
                    // SaveSection leaves in it.
                    InstantStatus n = InstantHelper.InstantService.SaveSection(ref cInstSect, cDradarix);
                    if (n != InstantStatus.SUCCESS) { _reportErr(Locale.ErrPublishSection, n); return n; }
                }
                catch (Exception ex)
                {
                    ErrorMngr.RaiseEx(ex, false);
                    m_cNotifier.ShowError(Locale.ErrGeneric + ex.Message, m_cErrOptions);
                    return InstantStatus.ERROR;
                }

                return InstantStatus.SUCCESS;
            });

             // The placeholder is removed first, so a new section ends up as the root's last
             // child, which is the one selected after 250 ms.
             cRootItem.Children.Remove(loader);

            if (nStatus == InstantStatus.SUCCESS)
            {
                _createBranches(cInstSect, cRootItem);
                _InternalRaisePropertyChanged("InstantTree");

                await Task.Delay(250);

                TreeViewItem cSectBranch = _findBranch(cRootItem.Children[cRootItem.Children.Count - 1], cTreeRootBranch);
                if (cSectBranch != null) cSectBranch.IsSelected = true;

                m_cNotifier.ShowSuccess("'" + csSectionName + "' " + Locale.PublishOk, m_cSuccOptions);
                await Task.Delay(250);
            }
            else
            {
                m_cNotifier.ShowWarning(m_csLog, m_cErrOptions);
            }
        }

        private void btnLink_Click(object sender, RoutedEventArgs e)
        {
            InstantTreeItem cElem = (sender as Button).DataContext as InstantTreeItem;
            // A root node passes its own Id, and every other node passes its root's Oid.
            if (cElem.Kind == InstantTreeItemKind.Root)
            {
                InstantHelper.OpenInBrowser(cElem.Id);
            }
            else
            {
                InstantHelper.OpenInBrowser(cElem.Root.Oid);
            }
        }
        
        private void instantDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // While nothing has been published, only an Affirmative answer lets the window close;
            // any other answer cancels the close and removes the blur. After that, cleanup errors
            // are ignored.
            if (OutPublishedTimes == 0)
            {
                _showBlurFX(true);
                MessageDialogResult cResult = this.ShowModalMessageExternal(Locale.NotYetPublish,
                                    Locale.QuestionNotPublish, MessageDialogStyle.AffirmativeAndNegative,
                                    new MetroDialogSettings { AffirmativeButtonText = Locale.Yes, NegativeButtonText = Locale.No });
                if (cResult != MessageDialogResult.Affirmative)
                {
                    _showBlurFX(false);
                    e.Cancel = true; 
                    return;
                }
            }

            try
            {
                m_cNotifier.ClearMessages(new ClearAll());
                m_cNotifier.Dispose();

                m_ctsLoad?.Dispose();
                m_ctsPublish?.Dispose();
                m_ctsQR?.Dispose();

                // Also disposes the sources of item loads still listed in m_cQueues.
                foreach (var cPair in m_cQueues)
                {
                    cPair.Value.Item2?.Dispose();
                }
            }
            catch { }
        }

        private void btn404Retry_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button before reloading keeps the load from being started twice;
            // _show404 enables it again after a new failure.
            btn404Retry.IsEnabled = false;
            err404.Visibility     = Visibility.Collapsed; 
            _loadDradarixAsync();
        }

        private async void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            // SelectedSection must already be set, since both the publish and the QR fetch read
            // it. The QR is fetched only after a successful publish.
            if (_validateFields())
            {
                if(await _publishCurrentInstantItemAsync(SelectedSection))
                {
                    _getQRAsync(SelectedSection.Root.Oid);
                }
            }
        }

        private async void btnNewInstant_Click(object sender, RoutedEventArgs e)
        {
            // If the template's overlay grid is found, it gets a nearly opaque light gray
            // background (alpha 240 of 255) before the inner dialog opens.
            if (newinstantDlg.Template.FindName("PART_Overlay", newinstantDlg) is Grid cGrid)
            {
                var cCol = (cGrid.Background as SolidColorBrush).Color;
                cGrid.Background = new SolidColorBrush(Color.FromArgb(240, 210, 210, 210));
            }
            
            newinstantDlg.IsOpen = true;
        }

        private void instantDlg_Closed(object sender, EventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion
    }
}
