/*
 * A panel where the user builds a list of property filters and runs them as one query against
 * entities in the IFC viewer of the main window. Search picks a number culture, joins the filters
 * with && or ||, and runs IFCQueryAPI.Query on a background task. That task posts throttled
 * progress back to the UI thread through the captured synchronization context. A
 * CancellationTokenSource held in _cts lets a new search or RequestCurrentQueryAbort stop the
 * running query. When the query finishes uncancelled, its matches replace the viewer's selection.
 */
using BrateBex;
using BrateBex.NewPresentation;
using BrateBex.NewPresentation.Models;
using BrateBex.NewPresentation.UserControls;
using BrateBex.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ToastNotifications;
using ToastNotifications.Lifetime;
using ToastNotifications.Lifetime.Clear;
using ToastNotifications.Messages;
using Xbim.Common;

namespace DraroVik
{
    public partial class FilterControl : UserControl, INotifyPropertyChanged
    {
        public FilterList FilterProperties { get; private set; } = new FilterList();
        public CultureInfo CustomCulture { get; private set; }

        /// <summary>
        /// Integer codes read only by the search handler. FilterMode chooses between all model
        /// instances and the current selection, FilterCulture chooses the number culture, and
        /// LogicalOp chooses "&amp;&amp;" or "||" as the joiner.
        /// </summary>
        public const int MODE_SEL = 0;
        public const int MODE_ALL = 1;
        public const int CULTURE_INVARIANT = 0;
        public const int CULTURE_LOCAL = 1;
        public const int CULTURE_CUSTOM = 2;
        public const int LOGIC_AND = 0;
        public const int LOGIC_OR = 1;

        public int FilterMode { get; set; } = MODE_SEL;
        public int FilterCulture { get; set; } = CULTURE_INVARIANT;
        public int LogicalOp { get; set; } = LOGIC_AND;

        /// <summary>
        /// Shared by all progress callbacks and is not reset when a search starts, so a new search
        /// may post its first update at once if 500 ms have passed since the last post.
        /// </summary>
        private DateTime _previousTime = DateTime.Now;

        private readonly SynchronizationContext _synchronizationContext;
        private CancellationTokenSource _cts;
        private CancellationToken _ct;
        private DateTime _startTime;
        /// <summary>
        /// Turns false as soon as RequestCurrentQueryAbort sets _cts to null, even though _ct keeps
        /// the old token.
        /// </summary>
        public bool HasPendingQuery { get { return _cts != null && !_ct.IsCancellationRequested; } }

        public FilterControl()
        {
            InitializeComponent();
            // InvariantCulture is read-only, so a clone is edited instead. With "." as the decimal
            // separator and no group separator, 1234.5 is written "1234.5", not "1,234.5".
            CustomCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            CustomCulture.NumberFormat.NumberDecimalSeparator = ".";
            CustomCulture.NumberFormat.NumberGroupSeparator = "";
            // Captured on the UI thread at construction, so the background query's progress
            // callback can post UI updates to it.
            _synchronizationContext = SynchronizationContext.Current;
            // The XAML binds to this control's own properties, such as FilterProperties and the
            // mode settings.
            DataContext = this;
        }

        public void ClearAll()
        {
            FilterProperties.Clear();
            btnSearch.IsEnabled = false;
        }

        public void CallSearch()
        {
            // Reuses the click handler; it never reads sender or event arguments, so nulls are
            // accepted.
            BtnSearch_Click(null, null);
        }

        public bool AddFilter(AtomicProductProperty prop)
        {
            if (!_validateProp(prop))
                return false;

            // The name indexer returning FilterList.DefaultItem means no filter with that name
            // exists yet. Each name can be added only once. The new row is selected and search is
            // enabled.
            if (FilterProperties[prop.Name] == FilterList.DefaultItem)
            {
                FilterProperties.Add(new PropertyFilterAdapter(prop));
                filterGrid.SelectedIndex = FilterProperties.Count - 1;
                btnSearch.IsEnabled = true;
                return true;
            }
            return false;
        }

        public bool RemoveFilter(AtomicProductProperty prop)
        {
            if (!_validateProp(prop))
                return false;

            var item = FilterProperties[prop.Name];
            if (item != FilterList.DefaultItem)
            {
                FilterProperties.Remove(item);
                // Search stays enabled only while at least one filter remains.
                btnSearch.IsEnabled = FilterProperties.Count > 0;
                return true;
            }
            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Events

        private bool _validateProp(AtomicProductProperty prop)
        {
            // The counter is set to 0 before each Validate call so the name check does not start
            // from the property check's result.
            int valid = 0;
            if (Valid.Validate(ref valid, prop) != Status.Success)
                return false;

            valid = 0;
            if (Valid.Validate(ref valid, prop.Name) != Status.Success)
                return false;

            return true;
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Adds a placeholder filter named "*". While one with that name exists, further clicks
            // add nothing.
            AddFilter(new AtomicProductProperty("*", "*"));
        }

        private async void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            // A value outside the three codes leaves FilterProperties.Culture as it was.
            switch (FilterCulture)
            {
                case CULTURE_INVARIANT:
                    FilterProperties.Culture = CultureInfo.InvariantCulture;
                    break;
                case CULTURE_LOCAL:
                    FilterProperties.Culture = CultureInfo.CurrentCulture;
                    break;
                case CULTURE_CUSTOM:
                    FilterProperties.Culture = CustomCulture;
                    break;
            }
            // The conversion engine gets the same culture, so values are converted with the
            // separators the query was built with.
            ConversionEngine.ConversionCulture = FilterProperties.Culture;

            // An empty query returns before any UI change or cancellation of a running query.
            string queryStr = FilterProperties.GetQueryString(LogicalOp == LOGIC_AND ? "&&" : "||");
            if (string.IsNullOrWhiteSpace(queryStr))
              return;

            // ------------ IFC Viewer reference ------------ //
            var main = Application.Current.MainWindow as MainWindow;
            var ifcViewer = main.BimUC?.Viewer3D;
            if (ifcViewer == null)
              return;

            List<IPersistEntity> entities = null;
            if (FilterMode == MODE_ALL)
                entities = ifcViewer.ModelIFC?.Instances?.ToList();
            else
                entities = ifcViewer.SelectedEntities;

            // At least two entities are required. MODE_ALL takes every instance of the loaded
            // model, and any other mode takes the viewer's current selection.
            if (entities == null || entities.Count < 2)
              return;

            main.Notifier.ClearMessages(new ClearAll());
            // ------------ QUERY START ------------ //

            RequestCurrentQueryAbort();
            List<ProductEntity> filterEntities = null;
            // Stays 0 if the background lambda never assigns it.
            int countQuery = 0;

            // Start the cancellation source for the running query
            _cts = new CancellationTokenSource();
            _ct = _cts.Token;
            // The lambda captures this local copy, so a later search that replaces _cts and _ct
            // does not change which token this query checks.
            var ct = _ct;
            _startTime = DateTime.Now;

            var task = Task.Run(() => countQuery = IFCQueryAPI.Query(entities, queryStr, out filterEntities, (i, max) =>
            {
                // The progress callback returns false once cancellation has been requested and
                // true otherwise.
                if (ct.IsCancellationRequested)
                    return false;

                var timeNow = DateTime.Now;
                var elapsed = (timeNow - _previousTime).TotalMilliseconds;
                // UI updates are throttled to one post per 500 ms. For example, i = 37 and max =
                // 200 give 37 / 200 × 100 = 18.5, which is truncated and shown as "18 %".
                if (elapsed > 500)
                {
                    _synchronizationContext.Post(new SendOrPostCallback(o => {

                        main.SetBusyOfOperativeButtons(true);
                        main.pnlLoading.Visibility = Visibility.Visible;
                        main.labLoadingLog.Content = o;

                        // Minutes is the minutes component of the elapsed span, so the busy panel
                        // appears once at least two whole minutes have passed.
                        if ((timeNow - _startTime).Minutes > 1)
                            main.pnlBusyLoading.Visibility = Visibility.Visible;

                    }), string.Format("{0} %", (int)((float)i / (float)max * 100f)));
                    _previousTime = timeNow;
                }
                return true;
            }), ct);

            // The handler resumes on the UI thread after the await, so the loading panels and
            // buttons are reset directly, cancelled or not.
            await task;
            var isCanceled = ct.IsCancellationRequested || task.IsCanceled;
            // ------------ QUERY END ------------ //
            // Updating interface
            main.pnlLoading.Visibility = Visibility.Collapsed;
            main.labLoadingLog.Content = "";
            main.pnlBusyLoading.Visibility = Visibility.Collapsed;
            main.SetBusyOfOperativeButtons(false);

            // Zero means no match and brings an information toast. A negative count brings a
            // warning that includes ErrorMngr.LastEx's message. Neither toast appears for a
            // cancelled query.
            if (countQuery < 1)
            {
              if (!isCanceled)
              {
                if (countQuery > -1)
                {
                  // Not found elements.
                  main.Notifier.ShowInformation(BrateBex.Properties.Resources.NoItemsFound);
                }
                else
                {
                  // Error found.
                  main.Notifier.ShowWarning(BrateBex.Properties.Resources.ErrorsFound + "\n" + BrateBex.Properties.Resources.Error + " " + ErrorMngr.LastEx?.Message, main.ErrorNotificationOptions);
                }
                // Releases the token source, so HasPendingQuery reports false after a finished
                // query.
                RequestCurrentQueryAbort();
              }
              return;
            }

            if (!isCanceled)
            {
              // ------------ SAVE SELECTION ------------ //
              RequestCurrentQueryAbort();
              // Found entries are mapped back to their raw entity references and replace the
              // viewer's whole selection. RegenSelection then refreshes the viewer for the new
              // selection.
              var filtered = filterEntities?.Select(prop => prop.RawReference).ToList();
              ifcViewer.SelectedEntities?.Clear();

              if (filtered != null && filtered.Count > 0)
                ifcViewer.SelectedEntities?.AddRange(filtered);

              ifcViewer.RegenSelection();
            }
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            FilterProperties.Remove((PropertyFilterAdapter)(sender as Button).DataContext);
            // Each delete button's DataContext is the PropertyFilterAdapter of its row.
            btnSearch.IsEnabled = FilterProperties.Count > 0;
        }

        // ---------- Events ---------- //

        public void Raise(string field)
        {
            // Lets code outside the control raise change notifications for any property name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(field));
        }

        public void RequestCurrentQueryAbort()
        {
            // With no query running, _cts is already null and these calls do nothing. Otherwise
            // the running query's callback sees cancellation on its next check.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }
        #endregion

    }
}
