/*
 * Holds the rounding precisions and format strings shared by the export, import and measure code;
 * Create resets every precision to 2 and replaces the calling thread's culture.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;


namespace IxlaLor
{
    //Runtime decimal config
    public static class WDec
    {
        public static void Create()
        {
            Pu = 2;
            Lu = 2;
            La = 2;
            Al = 2;
            Pd = 2;
            Qta = 2;
            Imp = 2;

            // A copy of the UI culture that ignores user overrides, with '.' decimals and no
            // grouping, set only on the calling thread; other threads keep their own culture.
            CultureInfo cCu = new CultureInfo(Thread.CurrentThread.CurrentUICulture.ToString(), false);

            cCu.NumberFormat.NumberDecimalSeparator = ".";
            cCu.NumberFormat.NumberGroupSeparator = "";
            cCu.NumberFormat.NumberDecimalDigits = 6;
            Thread.CurrentThread.CurrentCulture = cCu;
            Thread.CurrentThread.CurrentUICulture = cCu;
        }

        public static int Pu { get; set; }
        public static int Lu { get; set; }
        public static int La { get; set; }
        public static int Al { get; set; }

        public static int Pd { get; set; }
        public static int Qta { get; set; }
        public static int Imp { get; set; }

        public static string SQta = "{0:N2}";
        public static string STot = "{0:N2}";
    }
}
