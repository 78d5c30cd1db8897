/*
 * A child window that shows two products side by side in two data grids and keeps their selected
 * row and vertical scroll position in step. Each grid's events call one shared routine with the
 * source grid first. Setting the other grid's selection raises that grid's SelectionChanged event,
 * and a one-shot flag swallows that echo. The filter and quick-search buttons pass the row's
 * property to a callback set by the caller, with a flag that tells the two buttons apart.
 */
using BrateBex.NewPresentation.Models;
using MahApps.Metro.SimpleChildWindow;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DraroVik
{
    // https://www.codeproject.com/Articles/491247/WPF-Scroll-Synchronization-Using-Behavior
    /// <summary>
    /// Interaction logic for CompareDialog.xaml
    /// </summary>
    public partial class CompareDialog : ChildWindow
    {
        public ProductEntity Item1 { get; private set; }
        public ProductEntity Item2 { get; private set; }

        private bool _flagSelectionChanged = false;

        public Action<AtomicProductProperty, bool> FilterCallback { get; set; }

        public CompareDialog(ProductEntity item1, ProductEntity item2)
        {
            Item1 = item1;
            Item2 = item2;
            // The window is its own DataContext and is set before InitializeComponent, so bindings
            // to Item1 and Item2 resolve as soon as the XAML loads.
            DataContext = this;
            this.InitializeComponent();
        }

        /// <summary>
        /// Searches the visual tree depth-first and stops at the first ScrollViewer found. Children
        /// that are not UIElements are searched as null and yield nothing. Before the template has
        /// been applied there are no children, so the result is null.
        /// </summary>
        public static ScrollViewer GetScrollViewer(UIElement element)
        {
            if (element == null) return null;

            ScrollViewer retour = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element) && retour == null; i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                {
                    retour = (ScrollViewer)(VisualTreeHelper.GetChild(element, i));
                }
                else
                {
                    retour = GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement);
                }
            }
            return retour;
        }

        #region UI Events
        /// <summary>
        /// Handles the BtnFilter button Click event and executes the callback using the CompareCell instance.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnFilter_Click(object sender, RoutedEventArgs e)
        {
            if (FilterCallback != null)
            {
                // The row comes from the clicked button's DataContext; if that is not an
                // AtomicProductProperty, null is passed to the callback.
                var compareCell = (sender as Button).DataContext as AtomicProductProperty;
                FilterCallback(compareCell, false);
            }
        }

        private void BtnQuickSearch_Click(object sender, RoutedEventArgs e)
        {
            if (FilterCallback != null)
            {
                var compareCell = (sender as Button).DataContext as AtomicProductProperty;
                // true here and false in BtnFilter_Click is the only difference between the two
                // buttons; the callback decides what each flag means.
                FilterCallback(compareCell, true);
            }
        }

        private void Grid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _onSelectionChanged(grid1, grid2);
        }

        private void Grid2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _onSelectionChanged(grid2, grid1);
        }

        private void Grid1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _onScrollChanged(grid1, grid2);
        }

        private void Grid2_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _onScrollChanged(grid2, grid1);
        }
        #endregion

        private void _onSelectionChanged(DataGrid a, DataGrid b)
        {
            // The flag is set only when b's selection really changes, so its one echo is ignored
            // and the skipping call clears it.
            if (_flagSelectionChanged)
            {
                _flagSelectionChanged = false;
                return;
            }

            int selectedIndex = a.SelectedIndex;
            if (selectedIndex > -1)
            {
                // The selection is copied only if the index exists in the other grid. For example,
                // selecting row 5 while the other grid has 3 rows (lastIndex 2) leaves it
                // untouched.
                int lastIndex = b.Items.Count - 1;
                if (selectedIndex <= lastIndex)
                {
                    _flagSelectionChanged = b.SelectedIndex != selectedIndex;
                    b.SelectedIndex = selectedIndex;
                    // After the selection moves, the scroll position is aligned too, so the
                    // matching row is shown at the same height.
                    _onScrollChanged(a, b);
                }
            }
        }

        private void _onScrollChanged(DataGrid a, DataGrid b)
        {
            try
            {
                ScrollViewer sv1 = GetScrollViewer(a);
                ScrollViewer sv2 = GetScrollViewer(b);
                // If either grid has no ScrollViewer yet, GetScrollViewer returns null and the
                // resulting exception is swallowed, so nothing is scrolled.
                sv2.ScrollToVerticalOffset(sv1.VerticalOffset);
            }
            catch { }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
