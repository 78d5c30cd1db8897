/*
 * Code-behind for a WPF panel that lists selected model entities, grouped by IFC class. It
 * forwards user actions to the attached 3D viewer or, through events, to listeners. SetSelection
 * fills the list: it wraps each entity in a ProductEntity, installs grouping on the list's default
 * collection view, and updates the help hint and the compare button. The isolate and hide buttons
 * carry a query string in their Tag, which IFCQueryAPI resolves against the viewer's model. Zoom,
 * highlight, filter and compare act on the item that was clicked.
 */
using BrateBex.NewPresentation.Models;
using BrateBex.NewPresentation.UserControls;
using BrateBex.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Xbim.Common;
using Xbim.Ifc;

namespace BrateBex.NewPresentation.UserControls
{
    /// <summary>
    /// Interaction logic for ProductsView.xaml
    /// </summary>
    public partial class ProductsView : UserControl
    {
        /// <summary>
        /// This is null until SetSelection first runs, and ItemsCount treats that as 0.
        /// </summary>
        List<ProductEntity> _selectedEntities;

        public IFCViewer Viewer3D { get; set; }

        public List<ProductEntity> SelectedProducts => _selectedEntities;

        /// <summary>
        /// Null when no viewer is attached.
        /// </summary>
        public IfcStore ModelIFC => Viewer3D?.ModelIFC;

        public int ItemsCount => _selectedEntities != null ? _selectedEntities.Count : 0;

        /// <summary>
        /// Number of distinct ClassType values in the last selection.
        /// </summary>
        public int GroupsCount { get; private set; }
    

        public ProductsView()
        {
            InitializeComponent();
        }

     

        public void SetSelection(List<IPersistEntity> entities)
        {
            // A fresh list replaces the old one. A null entities argument leaves it empty, which
            // shows the quick help.
            _selectedEntities = new List<ProductEntity>();
            entities?.ForEach(entity => _selectedEntities.Add(new ProductEntity(entity)));
            this.list.ItemsSource = _selectedEntities;
            // Grouping is installed on the default view of the new source and cleared first, so
            // repeated calls do not stack group levels.
            var view = (CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(list.ItemsSource);
            view?.GroupDescriptions?.Clear();
            view?.GroupDescriptions?.Add(new PropertyGroupDescription("ClassType"));
            this.GroupsCount = _selectedEntities.GroupBy(item => item.ClassType).Count();

            if (_selectedEntities.Count == 0)
                quickHelp.Visibility = Visibility.Visible;
            else
                quickHelp.Visibility = Visibility.Collapsed;

			// Compare is offered only for exactly two items of the same class, such as two doors.
			// A door and a window give two groups and hide the button.
			if (GroupsCount == 1 && ItemsCount == 2)
				btnCompare.Visibility = Visibility.Visible;
			else
				btnCompare.Visibility = Visibility.Collapsed;
		}

        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }



        private void BtnIsolate_Click(object sender, RoutedEventArgs e)
        {
            var selection = new List<IPersistEntity>();
            var criteria = (sender as Button).Tag?.ToString();
            // FilterBy fills selection. When it returns 0 or less, the viewer is left untouched.
            if (IFCQueryAPI.FilterBy(ModelIFC, criteria, selection) > 0)
            {
                // The viewer's selection is replaced, not extended, before isolating.
                Viewer3D?.SelectedEntities?.Clear();
                Viewer3D?.SelectedEntities?.AddRange(selection);
                Viewer3D?.IsolateSelection();
            }
        }

        private void BtnZoom_Click(object sender, RoutedEventArgs e)
        {
            var entityToZoom = (((Button)sender).Tag as ProductEntity);
            // A Tag that is not a ProductEntity passes null to both Highlight and ZoomTo.
            Viewer3D.Highlight(entityToZoom?.RawReference);
            Viewer3D.ZoomTo(entityToZoom?.RawReference);
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Expanding an item highlights its entity. The expander's DataContext is the bound
            // ProductEntity.
            var entityToHighlight = (((Expander)sender).DataContext as ProductEntity);
            Viewer3D.Highlight(entityToHighlight?.RawReference);
        }

        /// <summary>
        /// The bool is false from the filter button and true from quick search.
        /// </summary>
        public event Action<AtomicProductProperty, bool> FilterChanged;
        public event Action CompareClicked;

		private void BtnFilter_Click(object sender, RoutedEventArgs e)
        {
             // The button's DataContext must be the AtomicProductProperty row it sits on, or the
             // cast throws.
             FilterChanged?.Invoke((AtomicProductProperty)(sender as Button).DataContext,  false);
        }

        private void BtnQuickSearch_Click(object sender, RoutedEventArgs e)
        {
            FilterChanged?.Invoke((AtomicProductProperty)(sender as Button).DataContext, true);
        }

        private void BtnCompare_Click(object sender, RoutedEventArgs e)
        {
			CompareClicked?.Invoke();
		}

        private void BtnRemoveSel_Click(object sender, RoutedEventArgs e)
        {
        }
				
		private void BtnHide_Click(object sender, RoutedEventArgs e)
		{
			var selection = new List<IPersistEntity>();
			var criteria = (sender as Button).Tag?.ToString();
			// This is the same lookup as isolate, but the matches are hidden rather than isolated.
			if (IFCQueryAPI.FilterBy(ModelIFC, criteria, selection) > 0)
			{
				Viewer3D?.SelectedEntities?.Clear();
				Viewer3D?.SelectedEntities?.AddRange(selection);
				Viewer3D?.HideEntities(selection);
			}
		}
	}


    /// <summary>
    /// Minimal data to transfer from and to view control to implemente
    /// filter action.
    /// </summary>
    public class FilterPropertyEventArgs
    {
        /// <summary>
        /// Toggle button visual item.
        /// </summary>
        public ToggleButton VisualButton { get; internal set; }

        /// <summary>
        /// The item used to filter the results
        /// </summary>
        public AtomicProductProperty Property { get; internal set; }

        /// <summary>
        /// The Button checkstatus True/False
        /// </summary>
        public bool CheckStatus { get; internal set; }
    }

    /// <summary>
    /// Narrows a bound width by a margin, 30 by default or the integer given as parameter. For
    /// example, a width of 200 with parameter "50" gives 150. A parameter that is not an integer
    /// throws from int.Parse.
    /// </summary>
    public class ActualWidth2IdealWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var margin = 30;
            if (parameter != null)
                margin = int.Parse(parameter.ToString());
            return (double)value - margin;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class Value2BoolConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // True when either of the first two bound values is 1. If there are fewer than two
                // values, or a value checked is not a boxed int, the catch gives false.
                // Short-circuiting means (1, anything) gives true.
                return (int)values[0] == 1 || (int)values[1] == 1;
            }
            catch
            {
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
