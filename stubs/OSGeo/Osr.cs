// Stand-in for the OSGeo.OSR C# binding: the members AnGdalNet calls, each forwarding to the OSR C API
// of Debian's libgdal by P/Invoke.
using System;
using System.Runtime.InteropServices;
using OSGeo.GDAL;
using OSGeo.OGR;

namespace OSGeo.OSR
{
    /// <summary>
    /// Neither this class nor CoordinateTransformation ever frees its native object here, unlike
    /// the binding, whose finalizers free them.
    /// </summary>
    public class SpatialReference
    {
        [DllImport(Gdal.Lib)] static extern IntPtr OSRNewSpatialReference(string pszWKT);
        [DllImport(Gdal.Lib)] static extern void OSRSetAxisMappingStrategy(IntPtr hSRS, int strategy);
        [DllImport(Gdal.Lib)] static extern int OSRImportFromEPSG(IntPtr hSRS, int nCode);
        [DllImport(Gdal.Lib)] static extern int OSRImportFromWkt(IntPtr hSRS, ref IntPtr ppszInput);
        [DllImport(Gdal.Lib)] static extern int OSRExportToPrettyWkt(IntPtr hSRS, out IntPtr ppszReturn, int bSimplify);
        [DllImport(Gdal.Lib)] static extern double OSRGetProjParm(IntPtr hSRS, string pszParmName, double dfDefault, IntPtr pnErr);

        internal IntPtr Handle;

        /// <summary>Axes stay in the traditional x = easting/longitude order the 2.x binding used.</summary>
        public SpatialReference(string wkt)
        {
            Handle = OSRNewSpatialReference(wkt);
            OSRSetAxisMappingStrategy(Handle, 0);
        }

        public int ImportFromEPSG(int arg) { return OSRImportFromEPSG(Handle, arg); }

        public int ImportFromWkt(ref string ppszInput)
        {
            IntPtr p = Marshal.StringToHGlobalAnsi(ppszInput);
            IntPtr cursor = p;
            int err = OSRImportFromWkt(Handle, ref cursor);
            Marshal.FreeHGlobal(p);
            return err;
        }

        public int ExportToPrettyWkt(out string argout, int simplify)
        {
            IntPtr p;
            int err = OSRExportToPrettyWkt(Handle, out p, simplify);
            argout = Ogr.TakeString(p);
            return err;
        }

        public double GetProjParm(string name, double default_val) { return OSRGetProjParm(Handle, name, default_val, IntPtr.Zero); }
    }

    public class CoordinateTransformation
    {
        [DllImport(Gdal.Lib)] static extern IntPtr OCTNewCoordinateTransformation(IntPtr hSourceSRS, IntPtr hTargetSRS);
        [DllImport(Gdal.Lib)] static extern int OCTTransform(IntPtr hCT, int nCount, ref double x, ref double y, ref double z);

        internal IntPtr Handle;

        public CoordinateTransformation(SpatialReference src, SpatialReference dst)
        {
            Handle = OCTNewCoordinateTransformation(src.Handle, dst.Handle);
            GC.KeepAlive(src);
            GC.KeepAlive(dst);
        }

        /// <summary>Transforms inout[0..2] (x, y, z) in place.</summary>
        public void TransformPoint(double[] inout) { OCTTransform(Handle, 1, ref inout[0], ref inout[1], ref inout[2]); }
    }
}
