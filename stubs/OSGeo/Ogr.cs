// Stand-in for the OSGeo.OGR C# binding: the members AnGdalNet calls, each forwarding to the OGR C API
// of Debian's libgdal by P/Invoke.
using System;
using System.Runtime.InteropServices;
using OSGeo.GDAL;

namespace OSGeo.OGR
{
    public enum wkbGeometryType
    {
        wkbUnknown = 0,
        wkbPoint = 1,
        wkbLineString = 2,
        wkbPolygon = 3,
        wkbMultiPoint = 4,
        wkbMultiLineString = 5,
        wkbMultiPolygon = 6,
        wkbGeometryCollection = 7
    }

    public class Ogr
    {
        [DllImport(Gdal.Lib)] static extern void OGRRegisterAll();
        [DllImport(Gdal.Lib)] static extern IntPtr OGROpen(string pszName, int bUpdate, IntPtr pahDriverList);
        [DllImport(Gdal.Lib)] internal static extern void VSIFree(IntPtr p);

        public static void RegisterAll() { OGRRegisterAll(); }

        public static DataSource Open(string utf8_path, int update)
        {
            IntPtr h = OGROpen(utf8_path, update, IntPtr.Zero);
            return h == IntPtr.Zero ? null : new DataSource { Handle = h };
        }

        /// <summary>Copies a string the library allocated and frees it.</summary>
        internal static string TakeString(IntPtr p)
        {
            string s = Marshal.PtrToStringAnsi(p);
            VSIFree(p);
            return s;
        }
    }

    public class DataSource : IDisposable
    {
        [DllImport(Gdal.Lib)] static extern int OGR_DS_GetLayerCount(IntPtr hDS);
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_DS_GetLayer(IntPtr hDS, int iLayer);
        [DllImport(Gdal.Lib)] static extern void OGR_DS_Destroy(IntPtr hDS);

        internal IntPtr Handle;

        public int GetLayerCount() { return OGR_DS_GetLayerCount(Handle); }

        public Layer GetLayerByIndex(int index)
        {
            IntPtr h = OGR_DS_GetLayer(Handle, index);
            return h == IntPtr.Zero ? null : new Layer { Handle = h, Owner = this };
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                OGR_DS_Destroy(Handle);
            Handle = IntPtr.Zero;
        }
    }

    /// <summary>A layer belongs to its data source, which Dispose leaves open.</summary>
    public class Layer : IDisposable
    {
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_L_GetName(IntPtr hLayer);
        [DllImport(Gdal.Lib)] static extern void OGR_L_ResetReading(IntPtr hLayer);
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_L_GetNextFeature(IntPtr hLayer);

        internal IntPtr Handle;
        internal DataSource Owner;

        public string GetName() { return Marshal.PtrToStringAnsi(OGR_L_GetName(Handle)); }

        public void ResetReading() { OGR_L_ResetReading(Handle); }

        public Feature GetNextFeature()
        {
            IntPtr h = OGR_L_GetNextFeature(Handle);
            return h == IntPtr.Zero ? null : new Feature { Handle = h };
        }

        public void Dispose() { }
    }

    /// <summary>
    /// This stub's Feature has no Dispose and is destroyed only by its finalizer, unlike the
    /// binding's Feature, which is IDisposable.
    /// </summary>
    public class Feature
    {
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_F_GetGeometryRef(IntPtr hFeat);
        [DllImport(Gdal.Lib)] static extern void OGR_F_Destroy(IntPtr hFeat);

        internal IntPtr Handle;

        /// <summary>The geometry stays owned by the feature; the feature lives while the geometry is referenced.</summary>
        public Geometry GetGeometryRef()
        {
            IntPtr h = OGR_F_GetGeometryRef(Handle);
            return h == IntPtr.Zero ? null : new Geometry { Handle = h, Owner = this };
        }

        ~Feature() { OGR_F_Destroy(Handle); }
    }

    public class Geometry : IDisposable
    {
        [DllImport(Gdal.Lib)] static extern int OGR_G_GetGeometryCount(IntPtr hGeom);
        [DllImport(Gdal.Lib)] static extern wkbGeometryType OGR_G_GetGeometryType(IntPtr hGeom);
        [DllImport(Gdal.Lib)] static extern IntPtr OGR_G_ExportToGML(IntPtr hGeom);

        internal IntPtr Handle;
        internal Feature Owner;

        public int GetGeometryCount() { return Call(OGR_G_GetGeometryCount(Handle)); }

        public wkbGeometryType GetGeometryType() { return Call(OGR_G_GetGeometryType(Handle)); }

        public string ExportToGML() { return Call(Ogr.TakeString(OGR_G_ExportToGML(Handle))); }

        /// <summary>Keeps the owning feature alive until the native call has returned.</summary>
        T Call<T>(T result)
        {
            GC.KeepAlive(Owner);
            return result;
        }

        /// <summary>Only geometries taken by reference are handed out; their feature frees them.</summary>
        public void Dispose() { }
    }
}
