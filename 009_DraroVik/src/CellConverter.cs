using BrateBex.NewPresentation.Models;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace DraroVik
{
    //The CellConverter:
    //It takes 3 values:
    //     1.A compare value(CellValue)
    //     2.The top level List(CellCollection)
    //     3.The bottom level List(CellCollection)
    //It gets the index of the CellValue in the top list and takes the cell at the same index in the bottom list.
    //It then bases the return upon the relationship of the 2 cell instances.
    public class CellConverter : IMultiValueConverter
    {
        static private System.Windows.Media.Brush BorderBrushColor = new SolidColorBrush(System.Windows.Media.Colors.DarkGreen);

        /// <summary>
        /// values[0] is the cell, values[1] and values[2] are the two property lists; the parameter
        /// selects comparing "name", "value" or both.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var resultColor = System.Windows.Media.Brushes.Transparent;

            var q1Property = values[1] as AtomicPropertyList;
            var q2Property = values[2] as AtomicPropertyList;

            // Lists of different length cannot be paired by index, so their cells are never
            // highlighted.
            if (values[0] == null || q1Property == null || q2Property == null || q1Property.Count != q2Property.Count)
                return resultColor;

            string selector = parameter.ToString();
            var item1 = values[0] as AtomicProductProperty;
            // IndexOf finds the first equal entry, so duplicates in the first list are all
            // compared with the first match's partner.
            int position = q1Property.IndexOf(item1);
            var item2 = q2Property.ElementAt(position);
            
            // The parameter is matched with Contains, so "namevalue" treats a match on either
            // field as equal.
            if (selector.Contains("name") && item1.Name == item2.Name)
                return resultColor;
            if (selector.Contains("value") && item1.Value == item2.Value)
                return resultColor;
            return BorderBrushColor;
        }
        
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
