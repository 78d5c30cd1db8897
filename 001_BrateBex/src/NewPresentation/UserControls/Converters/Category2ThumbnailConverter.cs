/*
 * Picks a thumbnail image for an IFC class name in a WPF binding. The static constructor creates
 * all the bitmaps once from relative Media paths, and every converter instance shares them.
 * Convert lower-cases the bound value, returns the shared bitmap for a known class, and otherwise
 * returns the gear image, including for null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace BrateBex.NewPresentation.UserControls.Converters
{
	public class Category2ThumbnailConverter : IValueConverter
	{
		/// <summary>
		/// These are static, so each image is created once for the type rather than once per
		/// converter instance declared in XAML.
		/// </summary>
		internal static BitmapSource _gColumn,
			_gCom,
			_gCom2,
			_gCom3,
			_gElectric,
			_gWindow,
			_gWall,
			_gGear,
			_gPlate,
			_gDoor,
			_gRail,
			_gStairs,
			_gSlab,
			_gRoof,
			_gBeam;

		static Category2ThumbnailConverter()
		{
			_gColumn = new BitmapImage(new Uri("Media/COLONNA.png", UriKind.RelativeOrAbsolute));
			_gCom = new BitmapImage(new Uri("Media/COM.png", UriKind.RelativeOrAbsolute));
			_gCom2 = new BitmapImage(new Uri("Media/COM_2.png", UriKind.RelativeOrAbsolute));
			_gCom3 = new BitmapImage(new Uri("Media/COM_3.png", UriKind.RelativeOrAbsolute));

			_gElectric = new BitmapImage(new Uri("Media/ELETTRICO.png", UriKind.RelativeOrAbsolute));
			_gWindow = new BitmapImage(new Uri("Media/FINESTRA.png", UriKind.RelativeOrAbsolute));
			_gWall = new BitmapImage(new Uri("Media/MURO.png", UriKind.RelativeOrAbsolute));
			_gGear = new BitmapImage(new Uri("Media/MECCANICA.png", UriKind.RelativeOrAbsolute));

			_gPlate = new BitmapImage(new Uri("Media/PLATE.png", UriKind.RelativeOrAbsolute));
			_gDoor = new BitmapImage(new Uri("Media/PORTA.png", UriKind.RelativeOrAbsolute));
			_gRail = new BitmapImage(new Uri("Media/RINGHIERA.png", UriKind.RelativeOrAbsolute));
			_gStairs = new BitmapImage(new Uri("Media/SCALE.png", UriKind.RelativeOrAbsolute));

			_gSlab = new BitmapImage(new Uri("Media/SOLAIO.png", UriKind.RelativeOrAbsolute));
			_gRoof = new BitmapImage(new Uri("Media/TETTO.png", UriKind.RelativeOrAbsolute));
			_gBeam = new BitmapImage(new Uri("Media/TRAVE.png", UriKind.RelativeOrAbsolute));
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null value gives null from the ?. chain, which matches no case and falls through
			// to the gear default.
			switch (value?.ToString().ToLower())
			{
				case "ifcdoor":
					return _gDoor;
				case "ifcwindow":
					return _gWindow;
				case "ifcwall":
				// Both wall classes share one image, as they do in the name converter.
				case "ifcwallstandardcase":
					return _gWall;
				case "ifcslab":
					return _gSlab;
				case "ifccolumn":
					return _gColumn;
				case "ifcrailing":
					return _gRail;
				case "ifcstair":
					return _gStairs;
				case "ifcplate":
					return _gPlate;
				case "ifcbeam":
					return _gBeam;
				case "ifcfurnishingelement":
					return _gCom3;
				case "ifcbuildingelementproxy":
					return _gCom;
			}
			// This is the default for any other class. For example, "IfcFlowTerminal" matches no
			// case above and gets the gear image.
			return _gGear;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The conversion is one-way, so converting back throws.
			throw new NotSupportedException();
		}
	}
}
