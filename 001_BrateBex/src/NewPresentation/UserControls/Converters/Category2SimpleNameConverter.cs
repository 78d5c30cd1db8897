/*
 * WPF converter that turns an IFC class name into a localized display word from the resource
 * strings. It gives the plural when the binding parameter is "s" and the singular otherwise.
 * Matching ignores case, and unknown or null values fall back to the generic component word.
 */
using System;
using System.Windows.Data;

namespace BrateBex.NewPresentation.UserControls.Converters
{
    public class Category2SimpleNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any parameter other than the string "s", including null, selects the singular.
            var plural = parameter?.ToString() == "s";
            switch (value?.ToString().ToLower())
            {
                case "ifcdoor":
                    return plural ? Properties.Resources.Doors : Properties.Resources.Door;
                case "ifcwindow":
                    return plural ? Properties.Resources.Windows : Properties.Resources.Window;
                case "ifcwall":
                // Standard-case walls are shown with the same word as ordinary walls.
                case "ifcwallstandardcase":
                    return plural ? Properties.Resources.Walls : Properties.Resources.Wall;
                case "ifcslab":
                    return plural ? Properties.Resources.Slabs : Properties.Resources.Slab;
                case "ifccolumn":
                    return plural ? Properties.Resources.Columns : Properties.Resources.Column;
                case "ifcrailing":
                    return plural ? Properties.Resources.Railings : Properties.Resources.Railing;
                case "ifcstair":
                    // Stairs has one word for both forms, so the parameter has no effect here.
                    return Properties.Resources.Stairs;
                case "ifcplate":
                    return plural ? Properties.Resources.Parts : Properties.Resources.Part;
                case "ifcbeam":
                    // Beams use the Structural word in both forms.
                    return plural ? Properties.Resources.Structural : Properties.Resources.Structural;
            }
            return plural ? Properties.Resources.Components : Properties.Resources.Component;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is display-only, so binding a value back to the source throws.
            throw new NotSupportedException();
        }
    }
}
