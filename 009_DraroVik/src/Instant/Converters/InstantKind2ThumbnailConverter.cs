/*
 * Maps a tree item kind to one of three icons for display in bindings. The bitmaps are loaded once
 * in the static constructor and shared by every conversion. A null value counts as None. None and
 * any kind other than Section or Item get the root icon, and ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace Instant.Converters
{
    public class InstantKind2ThumbnailConverter : IValueConverter
    {
        internal static BitmapSource _gInst;
        internal static BitmapSource _gSection;
        internal static BitmapSource _gItem;

        static InstantKind2ThumbnailConverter()
        {
            _gInst = new BitmapImage(new Uri("DradaRix.png", UriKind.RelativeOrAbsolute));
            _gSection = new BitmapImage(new Uri("InstantSection.png", UriKind.RelativeOrAbsolute));
            _gItem = new BitmapImage(new Uri("InstantItem.png", UriKind.RelativeOrAbsolute));
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-null value that is not an InstantTreeItemKind fails the unboxing cast and
            // throws.
            switch (value == null ? DraroVik.Instant.InstantTreeItemKind.None : (DraroVik.Instant.InstantTreeItemKind)value)
            {
                case DraroVik.Instant.InstantTreeItemKind.Root:
                    return _gInst;
                case DraroVik.Instant.InstantTreeItemKind.Section:
                    return _gSection;
                case DraroVik.Instant.InstantTreeItemKind.Item:
                    return _gItem;
                default:
                    return _gInst;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
