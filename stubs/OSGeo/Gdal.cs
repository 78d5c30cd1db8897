// Stand-in for the OSGeo.GDAL C# binding: the members AnGdalNet calls, each forwarding to the GDAL C API
// of Debian's libgdal by P/Invoke.
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace OSGeo.GDAL
{
    public enum Access
    {
        GA_ReadOnly = 0,
        GA_Update = 1
    }

    public class Gdal
    {
        internal const string Lib = "gdal";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int GDALProgressFuncDelegate(double Complete, IntPtr Message, IntPtr Data);

        [DllImport(Lib)] static extern void GDALAllRegister();
        [DllImport(Lib)] static extern IntPtr GDALOpen(string pszFilename, Access eAccess);
        [DllImport(Lib)] static extern void CPLSetConfigOption(string pszKey, string pszValue);
        [DllImport(Lib)] static extern void CPLPushFinderLocation(string pszLocation);
        [DllImport(Lib)] static extern IntPtr GDALWarp(string pszDest, IntPtr hDstDS, int nSrcCount, IntPtr pahSrcDS, IntPtr psOptions, IntPtr pbUsageError);
        [DllImport(Lib)] static extern IntPtr GDALTranslate(string pszDest, IntPtr hSrcDataset, IntPtr psOptions, IntPtr pbUsageError);
        [DllImport(Lib)] static extern void GDALWarpAppOptionsSetProgress(IntPtr psOptions, GDALProgressFuncDelegate pfnProgress, IntPtr pProgressData);
        [DllImport(Lib)] static extern void GDALTranslateOptionsSetProgress(IntPtr psOptions, GDALProgressFuncDelegate pfnProgress, IntPtr pProgressData);

        public static void AllRegister() { GDALAllRegister(); }

        public static Dataset Open(string utf8_path, Access eAccess) { return Dataset.Wrap(GDALOpen(utf8_path, eAccess)); }

        public static void SetConfigOption(string pszKey, string pszValue) { CPLSetConfigOption(pszKey, pszValue); }

        public static void PushFinderLocation(string utf8_path) { CPLPushFinderLocation(utf8_path); }

        /// <summary>gdalwarp of object_list_count source datasets (a GDALDatasetH array) into the file dest.</summary>
        public static Dataset wrapper_GDALWarpDestName(string dest, int object_list_count, SWIGTYPE_p_p_GDALDatasetShadow poObjects, GDALWarpAppOptions warpAppOptions, GDALProgressFuncDelegate callback, string callback_data)
        {
            // callback_data is ignored here and the progress callback always gets a null Data
            // pointer, unlike the binding, which passes callback_data through.
            if (callback != null)
                GDALWarpAppOptionsSetProgress(warpAppOptions.Handle, callback, IntPtr.Zero);
            Dataset ds = Dataset.Wrap(GDALWarp(dest, IntPtr.Zero, object_list_count, poObjects.Handle, warpAppOptions.Handle, IntPtr.Zero));
            GC.KeepAlive(warpAppOptions);
            GC.KeepAlive(callback);
            return ds;
        }

        /// <summary>gdal_translate of dataset into the file dest.</summary>
        public static Dataset wrapper_GDALTranslate(string dest, Dataset dataset, GDALTranslateOptions translateOptions, GDALProgressFuncDelegate callback, string callback_data)
        {
            if (callback != null)
                GDALTranslateOptionsSetProgress(translateOptions.Handle, callback, IntPtr.Zero);
            Dataset ds = Dataset.Wrap(GDALTranslate(dest, dataset.Handle, translateOptions.Handle, IntPtr.Zero));
            GC.KeepAlive(translateOptions);
            GC.KeepAlive(callback);
            return ds;
        }

        /// <summary>argv as a NULL-terminated char** for the *OptionsNew calls.</summary>
        internal static string[] Argv(string[] options) { return (options ?? new string[0]).Concat(new string[] { null }).ToArray(); }
    }

    public class Dataset : IDisposable
    {
        [DllImport(Gdal.Lib)] static extern int GDALGetRasterXSize(IntPtr hDS);
        [DllImport(Gdal.Lib)] static extern int GDALGetRasterYSize(IntPtr hDS);
        [DllImport(Gdal.Lib)] static extern IntPtr GDALGetDatasetDriver(IntPtr hDS);
        [DllImport(Gdal.Lib)] static extern IntPtr GDALGetProjectionRef(IntPtr hDS);
        [DllImport(Gdal.Lib)] static extern int GDALGetGeoTransform(IntPtr hDS, [Out] double[] padfTransform);
        [DllImport(Gdal.Lib)] static extern void GDALFlushCache(IntPtr hDS);
        [DllImport(Gdal.Lib)] static extern void GDALClose(IntPtr hDS);

        internal IntPtr Handle;

        internal static Dataset Wrap(IntPtr h) { return h == IntPtr.Zero ? null : new Dataset { Handle = h }; }

        public static HandleRef getCPtr(Dataset obj) { return new HandleRef(obj, obj == null ? IntPtr.Zero : obj.Handle); }

        public int RasterXSize { get { return GDALGetRasterXSize(Handle); } }

        public int RasterYSize { get { return GDALGetRasterYSize(Handle); } }

        public Driver GetDriver() { return new Driver { Handle = GDALGetDatasetDriver(Handle) }; }

        public string GetProjectionRef() { return Marshal.PtrToStringAnsi(GDALGetProjectionRef(Handle)); }

        public int GetGeoTransform(double[] argout) { return GDALGetGeoTransform(Handle, argout); }

        public void FlushCache() { GDALFlushCache(Handle); }

        /// <summary>
        /// With no finalizer here, a dataset that is never disposed is never closed, unlike the
        /// binding, whose finalizer closes it.
        /// </summary>
        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                GDALClose(Handle);
            Handle = IntPtr.Zero;
        }
    }

    public class Driver
    {
        internal IntPtr Handle;
    }

    /// <summary>A GDALDatasetH* (array of dataset handles) the caller owns.</summary>
    public class SWIGTYPE_p_p_GDALDatasetShadow
    {
        internal IntPtr Handle;

        public SWIGTYPE_p_p_GDALDatasetShadow(IntPtr cPtr, bool futureUse, object owner) { Handle = cPtr; }
    }

    /// <summary>gdalwarp command-line options.</summary>
    public class GDALWarpAppOptions
    {
        [DllImport(Gdal.Lib)] static extern IntPtr GDALWarpAppOptionsNew(string[] papszArgv, IntPtr psOptionsForBinary);
        [DllImport(Gdal.Lib)] static extern void GDALWarpAppOptionsFree(IntPtr psOptions);

        internal IntPtr Handle;

        public GDALWarpAppOptions(string[] options) { Handle = GDALWarpAppOptionsNew(Gdal.Argv(options), IntPtr.Zero); }

        ~GDALWarpAppOptions() { GDALWarpAppOptionsFree(Handle); }
    }

    /// <summary>gdal_translate command-line options.</summary>
    public class GDALTranslateOptions
    {
        [DllImport(Gdal.Lib)] static extern IntPtr GDALTranslateOptionsNew(string[] papszArgv, IntPtr psOptionsForBinary);
        [DllImport(Gdal.Lib)] static extern void GDALTranslateOptionsFree(IntPtr psOptions);

        internal IntPtr Handle;

        public GDALTranslateOptions(string[] options) { Handle = GDALTranslateOptionsNew(Gdal.Argv(options), IntPtr.Zero); }

        ~GDALTranslateOptions() { GDALTranslateOptionsFree(Handle); }
    }
}
