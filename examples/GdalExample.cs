using System;
using AnGdalNet.Support;

namespace Examples
{
    /// <summary>gdal &lt;in.tif&gt; &lt;epsg&gt;: reprojects a GeoTIFF (with a .tfw beside it) and prints the output path and central meridian.</summary>
    public static class GdalExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2) { Console.Error.WriteLine("usage: Examples.exe gdal <in.tif> <epsg>"); return 2; }
            AnGdalNet.AnGdalNet.Init();
            AnGdalNet.AnGdalNet.SetVariablesEx();
            string output;
            if (AnGdalNet.AnGdalNet.GeoTiff2Twf(args[0], args[1], out output) != AnGdalNet.Status.SUCCESS) { Console.Error.WriteLine(AnGdalNet.AnGdalNet.LastError); return 1; }
            AnGdalData data = new AnGdalData { Info = InfoType.CENTRAL_MERIDIAN };
            AnGdalNet.AnGdalNet.GDALInfo(output, ref data);
            Console.WriteLine("output: " + output);
            Console.WriteLine("central meridian: " + data.Value);
            return 0;
        }
    }
}
